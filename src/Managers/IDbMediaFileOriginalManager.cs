/*
 * Declares how to fetch an original-file record by media file ID and how to insert one with a hash
 * string.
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
