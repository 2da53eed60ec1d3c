/*
 * Abstract record base that adds a SyncVersion property, read from and written to the
 * "SyncVersion" column of the data object and converted to long when read.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Objects
{
    public abstract class NextDbSyncRecord : NextDbRecord, IDbSyncVersion
    {
        public const string ColumnTitleSyncVersion = "SyncVersion";

        internal NextDbSyncRecord(IDataObject dbObj) : base(dbObj)
        {
        }

        public long SyncVersion
        {
            get { return IntegralUnboxing.ToInt64(DataObject[ColumnTitleSyncVersion]); }
            set { DataObject[ColumnTitleSyncVersion] = value; }
        }  
    }
}
