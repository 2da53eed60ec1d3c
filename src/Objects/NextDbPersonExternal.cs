/*
 * Wraps a person-external row, exposing its person, provider, external-identifier and status
 * columns by title. Create, update and sync-version handling come from
 * NextDbUpdateCreateSyncRecord. The manager given to the constructor is kept and returned as the
 * record's data manager. The static MetaData instance describes the table and is returned from
 * GetMetaData for every instance.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbPersonExternal : NextDbUpdateCreateSyncRecord, IDbPersonExternal
    {
        public const string ColumnTitlePersonID = "PersonID";
        public const string ColumnTitleProviderID = "ProviderID";
        public const string ColumnTitleExternalID = "ExternalID";
        public const string ColumnTitleStatus = "Status";

        private IDbPersonExternalManager _manager;


        public NextDbPersonExternal(IDataObject dataObj, IDbPersonExternalManager manager) : base(dataObj)
        {
            _manager = manager;

        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        #region IDbSkrunDataObject implementation
        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }
        #endregion

        #region IDbPersonExternal implementation
        /// <summary>
        /// No setter is exposed, so through this class PersonId and ProviderId can only be read;
        /// GetInt32Data looks the value up by column title.
        /// </summary>
        public int PersonId
        {
            get { return GetInt32Data(ColumnTitlePersonID); }
        }

        public int ProviderId
        {
            get { return GetInt32Data(ColumnTitleProviderID); }
        }

        public string ExternalId
        {
            // The as-cast returns null instead of throwing when the stored value is null or not a
            // string; Status below behaves the same way.
            get { return DataObject[ColumnTitleExternalID] as string; }
            set { DataObject[ColumnTitleExternalID] = value; }
        }

        public string Status
        {
            get { return DataObject[ColumnTitleStatus] as string; }
            set { DataObject[ColumnTitleStatus] = value; }
        }
        #endregion

        /// <summary>
        /// One instance is shared by all records of this type, and GetMetaData returns it.
        /// </summary>
        public static NextDbPersonExternalMetaData MetaData = new NextDbPersonExternalMetaData();
    }
}
