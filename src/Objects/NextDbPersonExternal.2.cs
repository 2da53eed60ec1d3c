/*
 * Exposes one person-external record, a row linking a person ID and a provider ID to an external
 * ID with a status, as typed properties read from and written to the underlying IDataObject by
 * column title. Metadata comes from one static instance shared by all records, and DbDataManager
 * returns the manager passed at construction. Person, provider and external IDs are read-only
 * here, while the status and both dates can be set.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbPersonExternal : NextDbRecord, IDbPersonExternal
    {
        /// <summary>
        /// Static and shared by every instance; GetMetaData returns this object.
        /// </summary>
        public static NextDbPersonExternalMetaData MetaData = new NextDbPersonExternalMetaData();
        public const string ColumnTitlePersonID = "PersonID";
        public const string ColumnTitleProviderID = "ProviderID";
        public const string ColumnTitleExternalID = "ExternalID";
        public const string ColumnTitleStatus = "Status";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";

        private IDbPersonExternalManager _manager;

        public NextDbPersonExternal(IDataObject dataObj, IDbPersonExternalManager manager) : base(dataObj)
        {
            _manager = manager;
        }
        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        public override DateTime CreateDate
        {
            get
            {
                // The cast requires the field to hold a DateTime; a null or any other type throws
                // on unboxing.
                return (DateTime)DataObject.get_Fields(ColumnTitleCreateDate);
            }
            set
            {
                DataObject.set_Fields(ColumnTitleCreateDate, value);
            }
        }

        public override DateTime UpdateDate
        {
            get
            {
                return (DateTime)DataObject.get_Fields(ColumnTitleUpdateDate);
            }
            set
            {
                DataObject.set_Fields(ColumnTitleUpdateDate, value);
            }
        }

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
            // A reference cast, so a null field gives null rather than an exception.
            get { return (string)DataObject.get_Fields(ColumnTitleExternalID); }
        }

        public string Status
        {
            get { return (string)DataObject.get_Fields(ColumnTitleStatus); }
            set { DataObject.set_Fields(ColumnTitleStatus, value); }
        }
    }
}
