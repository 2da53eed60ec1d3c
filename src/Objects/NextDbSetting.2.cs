/*
 * Wraps stored records of three kinds, settings, media links and child relationships, as typed
 * objects over an IDataObject row addressed by column title. Each class passes its row to the base
 * constructor, keeps the manager passed in and returns it as DbDataManager, and hands its shared
 * static MetaData to the base through GetMetaData. Property getters and setters read and write the
 * row directly by column title; of the setters shown, only the media link's LinkedDataObject calls
 * Save. Each class implements IComparable and throws ArgumentException when the other object is
 * not of its interface type.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using System;
using System.Text;

namespace VELBELIO.Data.NextDB.Objects
{
    /// <summary>
    /// Settings are name/value pairs whose value is held as text in StringValue; IntValue converts
    /// on each read and write.
    /// </summary>
    public sealed class NextDbSetting : NextDbRecord, IDbSetting
    {
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleValue = "StringValue";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";

        #region Private Properties

        /// <summary>
        /// Manager supplied by the caller and returned unchanged as DbDataManager.
        /// </summary>
        private IDbSettingsManager _manager;

        #endregion Private Properties

        #region Public Constructors

        public NextDbSetting(IDataObject dataObj, IDbSettingsManager manager)
            : base(dataObj)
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

        /// <summary>
        /// Builds a new row's values as id, name, an empty value and two UTC times for create and
        /// update. Example: MakeData(3, "Theme") gives {3, "Theme", "", now, now}. The two times
        /// come from separate UtcNow reads, so they can differ slightly.
        /// </summary>
        public static Object[] MakeData(int id, String name)
        {
            return new Object[]
            {
                id, name, String.Empty, DateTime.UtcNow, DateTime.UtcNow
            };
        }

        #endregion Public Constructors

        public override DateTime CreateDate
        {
            get
            {
                // Unboxes directly, so the row must hold a DateTime in this column; any other
                // stored value makes the cast throw.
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

        #region IDbSetting Implementation

        /// <summary>
        /// Null in Name or StringValue comes back as an empty string, so these two getters do not
        /// return null.
        /// </summary>
        string IDbSetting.Name { get { return (String)DataObject[ColumnTitleName] ?? String.Empty; } }
        string IDbSetting.Value { get { return (String)DataObject[ColumnTitleValue] ?? String.Empty; } set { DataObject[ColumnTitleValue] = value; } }
        int IDbSetting.IntValue
        {
            // Null or empty text reads as 0; anything else goes through Convert.ToInt32, so "42"
            // gives 42 while non-numeric text throws FormatException and digits beyond the int
            // range throw OverflowException. The setter stores the decimal text, so 42 is written
            // as "42".
            get { return !String.IsNullOrEmpty((String)DataObject[ColumnTitleValue]) ? Convert.ToInt32((String)DataObject[ColumnTitleValue]) : 0; }
            set { DataObject[ColumnTitleValue] = value.ToString(); }
        }

        #endregion IDbSetting Implementation

        #region IComparable Implementation

        /// <summary>
        /// Orders settings by their ToString() text with string.CompareTo, which is
        /// culture-sensitive; a null or non-setting argument throws ArgumentException naming this
        /// type.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            IDbSetting o = obj as IDbSetting;

            if (o != null)
            {
                return this.ToString().CompareTo(o.ToString());
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("Object is not a(n) {0}", GetType().Name);

                throw new ArgumentException(sb.ToString());
            }
        }

        #endregion IComparable Implementation

        #region Static Data

        /// <summary>
        /// One metadata instance shared by all settings and returned from GetMetaData.
        /// </summary>
        public static NextDbSettingMetaData MetaData = new NextDbSettingMetaData();

        #endregion Static Data
    }

    /// <summary>
    /// A media link points at another record by holding that record's ID in LinkID and its table's
    /// LinkTableID in LinkTableID, so one table can refer to records of several kinds.
    /// </summary>
    public sealed class NextDbMediaLink : NextDbRecord, IDbMediaLink
    {
        public const string ColumnTitleLinkID = "LinkID";
        public const string ColumnTitleLinkTableID = "LinkTableID";
        public const string ColumnTitleMediaFileID = "MediaFileID";
        public const string ColumnTitlePrivate = "Private";
        public const string ColumnTitleFileOrder = "FileOrder";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";
        public const string ColumnTitleUID = "UID";

        #region Private Properties

        private IDbMediaLinkManager _manager;

        #endregion Private Properties

        #region Public Constructors

        public NextDbMediaLink(IDataObject dataObj, IDbMediaLinkManager manager)
            : base(dataObj)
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

        #endregion Public Constructors

        #region IDbMediaLink Implementation

        /// <summary>
        /// Integer reads go through the base GetInt32Data, while the setters write the int straight
        /// into the row.
        /// </summary>
        int IDbMediaLink.MediaFileID { get { return GetInt32Data(ColumnTitleMediaFileID); } set { DataObject[ColumnTitleMediaFileID] = value; } }
        int IDbMediaLink.FileOrder
        {
            get { return GetInt32Data(ColumnTitleFileOrder); }
            set { DataObject[ColumnTitleFileOrder] = value; }
        }

        #endregion IDbMediaLink Implementation

        #region IComparable Implementation

        /// <summary>
        /// Same text-based ordering and ArgumentException rule as for settings, checked against
        /// IDbMediaLink.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            IDbMediaLink o = obj as IDbMediaLink;

            if (o != null)
            {
                return this.ToString().CompareTo(o.ToString());
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("Object is not a(n) {0}", GetType().Name);

                throw new ArgumentException(sb.ToString());
            }
        }

        #endregion IComparable Implementation

        public override DateTime CreateDate
        {
            get
            {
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

        int IDbLinkObject.LinkId
        {
            get
            {
                return GetInt32Data(ColumnTitleLinkID);
            }

            set
            {
                DataObject[ColumnTitleLinkID] = value;
            }
        }

        int IDbLinkObject.TableId
        {
            get
            {
                return GetInt32Data(ColumnTitleLinkTableID);
            }

            set
            {
                DataObject[ColumnTitleLinkTableID] = value;
            }
        }

        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            get
            {
                // Delegates the lookup to the manager, passing this link.
                return _manager.GetLinkedObject(this);
            }

            set
            {
                // Null clears both columns to 0; otherwise the value must also implement
                // IDbDataObjectMetaData, or the cast throws, and its table's LinkTableID is
                // stored. Example: a record with ID 12 in a table whose LinkTableID is 4 gives
                // LinkID 12 and LinkTableID 4. Save() then runs straight away, unlike the other
                // setters, which only write into DataObject.
                DataObject[ColumnTitleLinkID] = value == null ? 0 : value.ID;
                DataObject[ColumnTitleLinkTableID] = value == null ? 0 : ((IDbDataObjectMetaData)value).Table.LinkTableID;
                Save();
            }
        }

        #region Static Data

        /// <summary>
        /// One metadata instance shared by all media links.
        /// </summary>
        public static NextDbMediaLinkMetaData MetaData = new NextDbMediaLinkMetaData();

        #endregion Static Data
    }

    /// <summary>
    /// Child relationships join a PersonID to a RelationshipID and carry Nature1, Nature2,
    /// ChildOrder and the Private and Preferred flags.
    /// </summary>
    public sealed class NextDbChildRelationship : NextDbRecord, IDbChildRelationship
    {
        public const string ColumnTitlePersonId = "PersonID";
        public const string ColumnTitleRelationshipId = "RelationshipID";
        public const string ColumnTitleNature1 = "Nature1";
        public const string ColumnTitleNature2 = "Nature2";
        public const string ColumnTitleChildOrder = "ChildOrder";
        public const string ColumnTitlePrivate = "Private";
        public const string ColumnTitlePreferred = "Preferred";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";
        public const string ColumnTitleUID = "UID";

        #region Private Properties

        private IDbChildRelationshipManager _manager;

        #endregion Private Properties

        #region Public Constructors

        public NextDbChildRelationship(IDataObject dataObj, IDbChildRelationshipManager manager)
            : base(dataObj)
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

        #endregion Public Constructors

        public override DateTime CreateDate
        {
            get
            {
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

        /// <summary>
        /// The ID setters write the value as long and the getters read it back through ToInt32, so
        /// callers work with int while the row holds long values.
        /// </summary>
        int IDbChildRelationship.PersonId { get { return DataObject[ColumnTitlePersonId].ToInt32(); } set { DataObject[ColumnTitlePersonId] = (long)value; } }
        int IDbChildRelationship.RelationshipId
        {
            get { return DataObject[ColumnTitleRelationshipId].ToInt32(); }
            set { DataObject[ColumnTitleRelationshipId] = (long)value; }
        }
        IDbRelationship IDbChildRelationship.Relationship
        {
            // Looks the relationship up on every read through the relationship manager reached
            // from DbDataManager.NextDB; nothing is cached. The setter stores only the ID, 0L for
            // null, and does not save.
            get { return ((IDbManagersProvider)DbDataManager.NextDB).DbRelationshipManager.Get(DataObject[ColumnTitleRelationshipId].ToInt32()); }
            set { DataObject[ColumnTitleRelationshipId] = (value == null ? 0L : ((IDbDataObject)value).ID); }
        }
        int IDbChildRelationship.Nature1 { get { return DataObject[ColumnTitleNature1].ToInt32(); } set { DataObject[ColumnTitleNature1] = value; } }
        int IDbChildRelationship.Nature2 { get { return DataObject[ColumnTitleNature2].ToInt32(); } set { DataObject[ColumnTitleNature2] = value; } }
        int IDbChildRelationship.Order
        {
            get { return DataObject[ColumnTitleChildOrder].ToInt32(); }
            set { DataObject[ColumnTitleChildOrder] = value; }
        }
        /// <summary>
        /// Private and Preferred unbox directly, so the row must hold a Boolean in these columns.
        /// </summary>
        bool IDbChildRelationship.Private { get { return (Boolean)DataObject[ColumnTitlePrivate]; } set { DataObject[ColumnTitlePrivate] = value; } }
        bool IDbChildRelationship.Preferred { get { return (Boolean)DataObject[ColumnTitlePreferred]; } set { DataObject[ColumnTitlePreferred] = value; } }

        #region IComparable Implementation

        int IComparable.CompareTo(Object obj)
        {
            IDbChildRelationship o = obj as IDbChildRelationship;

            if (o != null)
            {
                // Sorts by child order: this row's ChildOrder is unboxed as int and compared with
                // the other's Order, so 1 against 3 gives a negative result. Any other argument,
                // including null, throws ArgumentException.
                return ((int)DataObject[ColumnTitleChildOrder]).CompareTo(((IDbChildRelationship)o).Order);
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("Object is not a(n) {0}", GetType().Name);

                throw new ArgumentException(sb.ToString());
            }
        }

        #endregion IComparable Implementation

        #region Static Data

        /// <summary>
        /// One metadata instance shared by all child relationships and returned from GetMetaData.
        /// </summary>
        public static NextDbChildRelationshipMetaData MetaData = new NextDbChildRelationshipMetaData();

        #endregion Static Data
    }
}
