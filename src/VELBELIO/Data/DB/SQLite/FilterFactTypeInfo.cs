/*
 * Named integer codes 0 to 4, each pinned by an explicit value.
 */
namespace VELBELIO.Data.DB.SQLite
{
    public enum FilterFactTypeInfo
    {
        FactTypeInfoNone = 0,
        FactTypeInfoDate = 1,
        FactTypeInfoPlace = 2,
        TypeInfoDescription = 3,
        TypeInfoAnyData = 4
    }
}
