/*
 * Enumerates the two media file sort keys: caption or file name.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    public enum MediaFileSortOrder
    {
        FileCaption,
        FileName
    }
}
