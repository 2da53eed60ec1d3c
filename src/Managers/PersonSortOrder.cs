/*
 * Values are implicit and start at zero, so FamilyName is 0 and Predicate is 11. Inserting a
 * member shifts the value of every member after it.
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
        PersonNameFormatterFunctionReversed,
        StickyNode,
        Age,
        Predicate
    }
}
