/*
 * Base for records that carry a SyncVersion column, exposed as a long.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using DF.DataObjects;
    using DF.Utils;

    using DB;

    public abstract class NextDbSyncRecord : NextDbRecord, IDbSyncVersion
    {
        public const string ColumnTitleSyncVersion = "SyncVersion";

        internal NextDbSyncRecord(IDataObject dbObj)
            : base(dbObj)
        {
        }

        public long SyncVersion
        {
            // Goes through IntegralUnboxing.ToInt64 rather than a direct (long) cast. In C#, a
            // direct cast throws if the box holds another integral type such as int.
            get => IntegralUnboxing.ToInt64(DataObject.Fields[ColumnTitleSyncVersion]);
            set => DataObject.Fields[ColumnTitleSyncVersion] = value;
        }
    }
}
