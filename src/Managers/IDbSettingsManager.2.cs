/*
 * Declares settings storage: lookup by name or id, insertion from a raw object array, save,
 * removal and listing, plus a read-write HomePerson id.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbSettingsManager : IDbDataManager
    {
        ISettingsProvider SettingsProvider { get; }

        IDbSetting Get(string name);
        IDbSetting Get(int id);
        IDbSetting InsertObject(object[] data);
        bool SaveObject(IDbSetting dbDO);
        bool RemoveObject(IDbSetting dbDO);

        int HomePerson { get; set; }

        IList<IDbSetting> GetAll();
        IEnumerator<IDbSetting> EnumerateAllObjects();
    }
}
