/*
 * Caption and FileOrder equal FileCaption, so all three have the value 0 and FileName is 1.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    public enum MediaFileSortOrder
    {
        FileCaption,
        FileName,
        Caption = FileCaption,
        FileOrder = FileCaption
    }
}
