/*
 * Looks up or inserts the original record for a media file id, and the insert also takes a hash.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbMediaFileOriginalManager : IDbDataManager
    {
        IDbMediaFileOriginal GetByMediaFileId(int mediaFileId);
        IDbMediaFileOriginal Insert(int mediaFileId, string hash);
    }
}
