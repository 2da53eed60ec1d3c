/*
 * Wraps one row of the Contact table as a typed record. Most properties read and write through the
 * base GetData/SetData using the index constants in NextDbContactMetaData. ContactDetail and the
 * two date properties read DataObject.Fields by column title instead. The referenced contact
 * detail is resolved through the injected detail manager on every read, while the contact manager
 * is exposed as this record's data manager. The metadata class defines the table, an empty link
 * and trigger list, and the compatibility column array.
 */
using System;

namespace VELBELIO.Data.NextDB.Objects
{
    using VELBELIO.Data.DB;
    using VELBELIO.Data.DF.DataObjects;
    using VELBELIO.Data.DF.Utils;
    using VELBELIO.Data.NextDB.Managers;
    using VELBELIO.Data.NextDB.Managers.Data;

    public class NextDbContact : NextDbRecord, IDbContact
    {
        #region Constants
        public const string ColumnTitleInvitationSource = "InvitationSource";
        public const string ColumnTitleInvitationSourceType = "InvitationSourceType";
        public const string ColumnTitleStatus = "Status";
        public const string ColumnTitleHidden = "Hidden";
        public const string ColumnTitleAuthorID = "AuthorID";
        public const string ColumnTitleContactDetailID = "ContactDetailID";
        public const string ColumnAcceptedModifyDate = "AcceptedModifyDate";
        public const string ColumnDocViewedDate = "DocViewedDate";

        #endregion

        #region Fields

        /// <summary>
        /// A single static instance is returned by GetMetaData for every contact.
        /// </summary>
        public static NextDbContactMetaData MetaData = new NextDbContactMetaData();

        private readonly IDbContactManager _contactManager;
        private readonly IDbContactDetailManager _contactDetailManager;

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// contactManager becomes the DbDataManager. contactDetailManager is used only to look up
        /// ContactDetail.
        /// </summary>
        public NextDbContact(IDataObject dataObj, IDbContactManager contactManager, IDbContactDetailManager contactDetailManager)
            : base(dataObj)
        {
            _contactManager = contactManager;
            _contactDetailManager = contactDetailManager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        #endregion

        #region Properties
        public override IDbDataManager DbDataManager => _contactManager;

        public string InvitationSource
        {
            get => GetData<string>(NextDbContactMetaData.ColumnInvitationSource);
            set => SetData(NextDbContactMetaData.ColumnInvitationSource, value);
        }

        public InvitationSourcesType InvitationSourceType
        {
            get
            {
                // Only stored values 0 to 2 are cast to the enum; anything else, such as -1 or 5,
                // reads as Person. The setter writes the enum's integer value unchecked.
                int ft = GetData<int>(NextDbContactMetaData.ColumnInvitationSourceType);
                if (ft >= 0 && ft <= 2)
                    return (InvitationSourcesType)ft;
                return InvitationSourcesType.Person;
            }
            set => SetData(NextDbContactMetaData.ColumnInvitationSourceType, (int)value);
        }

        public InvitationStatus Status
        {
            get
            {
                // Values 0 to 3 map directly; any other stored number, for example 7, reads as
                // Sent.
                int st = GetData<int>(NextDbContactMetaData.ColumnStatus);
                if (st >= 0 && st <= 3)
                    return (InvitationStatus)st;
                return InvitationStatus.Sent;
            }
            set => SetData(NextDbContactMetaData.ColumnStatus, (int)value);
        }

        public bool Hidden
        {
            get => GetData<bool>(NextDbContactMetaData.ColumnHidden);
            set => SetData(NextDbContactMetaData.ColumnHidden, value);
        }

        public string AuthorID
        {
            get => GetData<string>(NextDbContactMetaData.ColumnAuthorID);
            set => SetData(NextDbContactMetaData.ColumnAuthorID, value);
        }

        public IDbContactDetail ContactDetail
        {
            get
            {
                // A null field becomes id 0 before the lookup. Whatever the manager returns that
                // is not an IDbContactDetail comes back as null because of the 'as' cast. The
                // setter stores the detail's ID, or null when the detail is null.
                var id = DataObject.Fields[ColumnTitleContactDetailID].ToNInt32();
                return _contactDetailManager.GetDataObject(id ?? 0) as IDbContactDetail;
            }
            set => SetData(NextDbContactMetaData.ColumnContactDetailID, value?.ID);
        }
        
        public DateTime? AcceptedModifyDate
        {
            get
            {
                // A null field gives null. Otherwise the boxed value is unboxed as DateTime, which
                // throws InvalidCastException if the field holds another type.
                var val = DataObject.Fields[ColumnAcceptedModifyDate];
                return val == null ? (DateTime?)null : (DateTime)val;
            }
            set => SetData(NextDbContactMetaData.ColumnAcceptedModifyDate, value);
        }

        public DateTime? DocViewedDate
        {
            get
            {
                var val = DataObject.Fields[ColumnDocViewedDate];
                return val == null ? (DateTime?) null : (DateTime) val;
            }
            set => SetData(NextDbContactMetaData.ColumnDocViewedDate, value);
        }

        /// <summary>
        /// These are plain auto-properties held on this object only; they are not read from or
        /// written to DataObject, and the Contact table declares no date columns for them.
        /// </summary>
        public override DateTime CreateDate { get; set; }
        public override DateTime UpdateDate { get; set; }

        #endregion
    }

    /// <summary>
    /// Describes the Contact table. NextDbContactDetailMetaData also uses ColumnContactDetailID to
    /// build its link into this table.
    /// </summary>
    public class NextDbContactMetaData : IDbRecordMetaData
    {
        #region Columns

        /// <summary>
        /// Each constant is a position in TableData's column array; ColumnDocViewedDate = 8 is the
        /// ninth DbColumn.
        /// </summary>
        public const int ColumnID = 0;
        public const int ColumnInvitationSource = 1;
        public const int ColumnInvitationSourceType = 2;
        public const int ColumnStatus = 3;
        public const int ColumnHidden = 4;
        public const int ColumnAuthorID = 5;
        public const int ColumnContactDetailID = 6;
        public const int ColumnAcceptedModifyDate = 7;
        public const int ColumnDocViewedDate = 8;


        #endregion

        #region Table Data

        static NextDbTable TableData = new NextDbTable("Contact", "Contact", new[]
        {
            new DbColumn("ID", ColumnType.Int32, 0, IndexType.ForeignKey) { AllowDBNull = false },
            new DbColumn("InvitationSource", ColumnType.String, 0, IndexType.None),
            new DbColumn("InvitationSourceType", ColumnType.Int32),
            new DbColumn("Status", ColumnType.Int32),
            new DbColumn("Hidden", ColumnType.Boolean),
            new DbColumn("AuthorID", ColumnType.String),
            new DbColumn("ContactDetailID", ColumnType.Int32) { AllowDBNull = false },
            new DbColumn("AcceptedModifyDate", ColumnType.DateTime),
            new DbColumn("DocViewedDate", ColumnType.DateTime, 0, IndexType.ForeignKey)
        });

        #endregion

        #region Links

        static DbLink[] LinkData = new DbLink[0];

        #endregion

        #region Triggers

        static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        #endregion


        #region Properties

        /// <summary>
        /// The static Link and Table serve callers without an instance. The explicit interface
        /// members return the same static arrays.
        /// </summary>
        public static DbLink[] Link => LinkData;
        public static DbTable Table => TableData;
        DbTable IDbDataObjectMetaData.Table => TableData;
        DbLink[] IDbDataObjectMetaData.Link => Link;
        NextDbTrigger[] IDbRecordMetaData.Triggers => TriggersData;

        #endregion

        #region Fields
        private int[] _rowDataLong2IntComns;
        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Built on first call and reused. It lists only ColumnID (0).
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new[]
                {
                    ColumnID
                };
            }

            return _rowDataLong2IntComns;
        }

        #endregion
    }
}
