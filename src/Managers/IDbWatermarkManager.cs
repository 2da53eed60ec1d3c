/*
 * Contract for named watermark options: get, save and delete them by name, look up ids, get
 * options by id and read the highest version. A null name is allowed where the parameter defaults
 * to it.
 */
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbWatermarkManager: IDbDataManager
    {
        IWatermarkOptions GetWatermarkOptionsByName(string name = null);
        void SaveWatermark(string name, IWatermarkOptions watermarkOptions);
        void DeleteWatermark(string name);
        string DefaultWatermarkName { get; }
        long? GetWatermarkIdByName(string name = null);
        IWatermarkOptions GetWatermarkOptionsById(long? id);
        long GetMaxVersion();
    }
}
