/*
 * Wraps a data object row as a repository record, reading and writing its columns by title and
 * exposing them through IDbRepository. The constructor stores the manager, which DbDataManager
 * returns and which is also used to reach the master source manager. Every string property turns
 * null into an empty string in both directions, so callers never get null back. The column layout,
 * links and triggers come from the shared static MetaData instance that GetMetaData returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Shared;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbRepository : NextDbRecord, VELBELIO.Data.DB.IDbRepository
    {
        #region Public Fields

        /// <summary>
        /// One metadata object shared by all repository records.
        /// </summary>
        public static NextDbRepositoryMetaData MetaData = new NextDbRepositoryMetaData();

        /// <summary>
        /// These titles must match the column names declared in the NextDbRepositoryMetaData table,
        /// because DataObject is indexed by them.
        /// </summary>
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleContact = "Contact";
        public const string ColumnTitleAddress = "Address";
        public const string ColumnTitlePhone = "Phone";
        public const string ColumnTitleEmail = "Email";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";
        public const string ColumnTitleUID = "UID";

        #endregion Public Fields

        #region Public Constructors

        public NextDbRepository(IDataObject dataObj, IDbRepositoryManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        #endregion Public Constructors

        #region Public Properties

        public override IDbDataManager DbDataManager
        {
            get
            {
                return _manager;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        #endregion Protected Methods

        #region IDbRepository implementation
        string IDbRepository.Name
        {
            get
            {
                // The cast yields null for an empty cell, and ?? turns that into string.Empty. The
                // setter likewise stores string.Empty for null, so assigning Name = null saves "".
                return (string)DataObject[ColumnTitleName] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleName] = value ?? string.Empty;
            }
        }

        string IDbRepository.Contact
        {
            get
            {
                return (string)DataObject[ColumnTitleContact] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleContact] = value ?? string.Empty;
            }
        }

        string IDbRepository.Address
        {
            get
            {
                return (string)DataObject[ColumnTitleAddress] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleAddress] = value ?? string.Empty;
            }
        }

        string IDbRepository.Phone
        {
            get
            {
                return (string)DataObject[ColumnTitlePhone] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitlePhone] = value ?? string.Empty;
            }
        }

        string IDbRepository.Email
        {
            get
            {
                return (string)DataObject[ColumnTitleEmail] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleEmail] = value ?? string.Empty;
            }
        }

        System.Collections.Generic.IList<IDbMasterSource> IDbRepository.AssociatedMasterSources
        {
            // Goes from the repository manager to its NextDB, casts that to IDbManagersProvider
            // and asks its master source manager for the sources associated with this repository.
            get { return ((IDbManagersProvider)_manager.NextDB).DbMasterSourceManager.AssociatedMasterSources(this); }
        }

        #endregion
        #region Implementation of IComparable

        /// <summary>
        /// Orders repositories by comparing the ToString text of both objects with string
        /// CompareTo. Anything that is not an IDbRepository, including null, raises an
        /// ArgumentException whose message names this runtime type.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IDbRepository other = obj as IDbRepository;
            if (other is object)
            {
                return this.ToString().CompareTo(other.ToString()); 
            }
            else
            {
                StringBuilder buf = new StringBuilder();
                buf.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
                throw new ArgumentException(buf.ToString());
            }
        }

        #endregion
		#region Public Properties

		public override DateTime CreateDate
		{
			get
			{
				// Unboxes the stored value, so the cell must hold a DateTime; a null cell or any
				// other type makes the cast throw.
				return (DateTime)DataObject[ColumnTitleCreateDate];
			}
			set
			{
				DataObject[ColumnTitleCreateDate] = value;
			}
		}

		public override DateTime UpdateDate
		{
			get
			{
				return (DateTime)DataObject[ColumnTitleUpdateDate];
			}
			set
			{
				DataObject[ColumnTitleUpdateDate] = value;
			}
		}

		#endregion Public Properties

		#region Private Fields

		/// <summary>
		/// Set once in the constructor and returned by DbDataManager.
		/// </summary>
		private IDbRepositoryManager _manager;

		#endregion Private Fields
	}
}
