/*
 * Presents a generic data object as a repository record, reading and writing its contact fields by
 * column title through IDbRepository. Getters return an empty string for a null field. Setters
 * always write, with no check for an unchanged value, and store null as an empty string.
 * AssociatedMasterSources reaches the master-source manager through this record's manager. Records
 * are ordered by their ToString text.
 */
using System;
using System.Collections.Generic;
using System.Text;

using VELBELIO.Data.DB;
using VELBELIO.Data.DB.Enumerations;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbRepository : NextDbUpdateCreateSyncRecord, IDbRepository
    {
        /// <summary>
        /// One shared metadata instance, which GetMetaData returns for every repository record.
        /// </summary>
        public static NextDbRepositoryMetaData MetaData = new NextDbRepositoryMetaData();

        #region Members

        public const string ColumnTitleName = "Name";
        public const string ColumnTitleContact = "Contact";
        public const string ColumnTitleAddress = "Address";
        public const string ColumnTitlePhone = "Phone";
        public const string ColumnTitleEmail = "Email";
        public const string ColumnTitleUID = "UID";

        private IDbRepositoryManager _manager;

        public NextDbRepository(IDataObject dataObj, IDbRepositoryManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        /// <summary>
        /// Returns the database manager for this record.
        /// </summary>
        public override IDbDataManager DbDataManager
        {
            get { return this._manager; }
        }

        #endregion

        #region IDbRepository Members

        string IDbRepository.Name
        {
            get { return (string)DataObject.Fields[ColumnTitleName] ?? string.Empty; }
            // Writes on every assignment, even when the value is unchanged; a null value is stored
            // as "".
            set { DataObject.Fields[ColumnTitleName] = value ?? string.Empty; }
        }

        string IDbRepository.Contact
        {
            get { return (string)DataObject.Fields[ColumnTitleContact] ?? string.Empty; }
            set { DataObject.Fields[ColumnTitleContact] = value ?? string.Empty; }
        }

        string IDbRepository.Address
        {
            get { return (string)DataObject.Fields[ColumnTitleAddress] ?? string.Empty; }
            set { DataObject.Fields[ColumnTitleAddress] = value ?? string.Empty; }
        }

        string IDbRepository.Phone
        {
            get { return (string)DataObject.Fields[ColumnTitlePhone] ?? string.Empty; }
            set { DataObject.Fields[ColumnTitlePhone] = value ?? string.Empty; }
        }

        string IDbRepository.Email
        {
            get { return (string)DataObject.Fields[ColumnTitleEmail] ?? string.Empty; }
            set { DataObject.Fields[ColumnTitleEmail] = value ?? string.Empty; }
        }

        IList<IDbMasterSource> IDbRepository.AssociatedMasterSources
        {
            // Queries again on every access. The manager's NextDB must implement
            // IDbManagersProvider, because the `as` cast otherwise yields null and the member
            // access throws a NullReferenceException.
            get { return (_manager.NextDB as IDbManagersProvider).DbMasterSourceManager.AssociatedMasterSources(this); }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by ToString text; null or a non-IDbRepository argument throws an
        /// ArgumentException naming this type.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IDbRepository objRepository = obj as IDbRepository;

            if (objRepository != null) return this.ToString().CompareTo(objRepository.ToString());

            StringBuilder sbError = new StringBuilder();

            sbError.AppendFormat("Object is not a(n) {0}", this.GetType().Name);

            throw new ArgumentException(sbError.ToString());
        }

        #endregion
    }
}
