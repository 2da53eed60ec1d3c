/*
 * Enumerates nine person sort keys: name parts, three event dates, and full or formatter names,
 * each of the last two also reversed.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    public enum PersonSortOrder
    {
        FamilyName,
        GivenName,
        BirthDate,
        MarrDate,
        DeathDate,
        FullName,
        FullNameReversed,
        PersonNameFormatterFunction,
        PersonNameFormatterFunctionReversed
    }

}
