using VELBELIO.Data.DF.DataObjectProvider;
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for deletion records, used to report which objects were removed within a time range.
    /// </summary>
    public interface IDbDeletedManager : IDbDataManager
    {
        IDeletedProvider DeletedProvider { get; }

        /// <summary>
        /// Returns change entries rather than data objects, because the deleted rows can no longer
        /// be loaded.
        /// </summary>
        ICollection<DataChangeEntry> GetDeletes(DateTime begin, DateTime end);

        /// <summary>
        /// Method will ONLY default the Delete object date time property if there is not one
        /// </summary>
        /// <param name="defaultDateTime"></param>
        void SetCustomDefaultDateTimeForDeleteDate(DateTime defaultDateTime);

        /// <summary>
        /// Sets the property <paramref name="OverrideUninitializedDateTimeKindWithDatabaseDefaultSetting"/> in the provider to null
        /// which will cause it to use the database default.
        /// </summary>
        void ResetCustomDefaultDateTimeForDeleteDate();
    }
}
