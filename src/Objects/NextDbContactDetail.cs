/*
 * Wraps one row of the ContactDetail table as a typed record. Most properties are thin
 * GetData/SetData wrappers keyed by NextDbContactDetailMetaData's index constants. Provider maps
 * out-of-range stored numbers to a default. Thumbnail decodes the stored blob into an Image, keeps
 * it cached on the instance, and writes re-encoded bytes back on set. Contacts queries the contact
 * manager by this record's ID on every access. The metadata class defines the table, a lazily
 * built link from Contact's ContactDetailID column back to this table, and the compatibility
 * column array.
 */
#region

using System.Drawing;
using System.IO;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared.Contacts;
using System.Collections.Generic;
using System;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbContactDetail : NextDbRecord, IDbContactDetail
    {
        #region Constants

        public const string ColumnTitleFamilyName = "FamilyName";
        public const string ColumnTitleGivenName = "GivenName";
        public const string ColumnTitleNameSuffix = "NameSuffix";
        public const string ColumnTitleBirthDate = "BirthDate";
        public const string ColumnTitleSex = "Sex";
        public const string ColumnTitleNotes = "Notes";
        public const string ColumnTitlePreferredEmailContactID = "PreferredEmailContactID";
        public const string ColumnTitlePersonID = "PersonID";
        public const string ColumnTitleProvider = "Provider";
        public const string ColumnTitleProviderID = "ProviderID";
        public const string ColumnTitleGuestID = "GuestID";
        public const string ColumnTitleFlags = "Flags";
        public const string ColumnTitleInvitationData = "InvitationData";
        public const string ColumnTitleThumbnail = "Thumbnail";
        #endregion

        #region Fields 

        /// <summary>
        /// Shared by every instance through GetMetaData.
        /// </summary>
        public static NextDbContactDetailMetaData MetaData = new NextDbContactDetailMetaData();

        private readonly IDbContactDetailManager _manager;
        private readonly IDbContactManager _dbContactManager;

        #endregion

        #region Construction / Destruction
        /// <summary>
        /// The detail manager passed to the constructor serves as this record's data manager; the
        /// contact manager is used only by Contacts.
        /// </summary>
        public override IDbDataManager DbDataManager => _manager;
        /// <summary>
        /// Auto-properties kept on the object; no matching columns exist in TableData.
        /// </summary>
        public override DateTime CreateDate { get; set; }
        public override DateTime UpdateDate { get; set; }

        public NextDbContactDetail(IDataObject dbObj, IDbContactDetailManager manager, IDbContactManager dbContactManager)
            : base(dbObj)
        {
            _manager = manager;
            _dbContactManager = dbContactManager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        #endregion

        #region Properties

        public string FamilyName
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnFamilyName);
            set => SetData(NextDbContactDetailMetaData.ColumnFamilyName, value);
        }

        public string GivenName
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnGivenName);
            set => SetData(NextDbContactDetailMetaData.ColumnGivenName, value);
        }

        public string NameSuffix
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnNameSuffix);
            set => SetData(NextDbContactDetailMetaData.ColumnNameSuffix, value);
        }

        public string BirthDate
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnBirthDate);
            set => SetData(NextDbContactDetailMetaData.ColumnBirthDate, value);
        }

        public string Sex
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnSex);
            set => SetData(NextDbContactDetailMetaData.ColumnSex, value);
        }

        public string Notes
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnNotes);
            set => SetData(NextDbContactDetailMetaData.ColumnNotes, value);
        }

        public long? PreferredEmailContactID
        {
            get => GetData<long?>(NextDbContactDetailMetaData.ColumnPreferredEmailContactID);
            set => SetData(NextDbContactDetailMetaData.ColumnPreferredEmailContactID, value);
        }

        public long? PersonID
        {
            get => GetData<long?>(NextDbContactDetailMetaData.ColumnPersonID);
            set => SetData(NextDbContactDetailMetaData.ColumnPersonID, value);
        }

        public ContactProvider Provider
        {
            get
            {
                // The value is read as object and converted with ToInt32, so stored numbers of
                // other integer types are accepted. Values 0 to 8 map directly. Anything else,
                // such as -1 or 9, reads as VelbelioDesktop.
                var ft = GetData<object>(NextDbContactDetailMetaData.ColumnProvider).ToInt32();
                if (ft > -1 && ft <= 8)
                    return (ContactProvider)ft;
                return ContactProvider.VelbelioDesktop;
            }
            set => SetData(NextDbContactDetailMetaData.ColumnProvider, (int)value);
        }

        public string ProviderID
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnProviderID);
            set => SetData(NextDbContactDetailMetaData.ColumnProviderID, value);
        }

        public string GuestID
        {
            get => GetData<string>(NextDbContactDetailMetaData.ColumnGuestID);
            set => SetData(NextDbContactDetailMetaData.ColumnGuestID, value);
        }

        /// <summary>
        /// The setter stores the flags widened to long, and the getter reads a long and casts it
        /// back to the enum.
        /// </summary>
        public ContactFlag Flags
        {
            get => (ContactFlag)GetData<long>(NextDbContactDetailMetaData.Flags);
            set => SetData(NextDbContactDetailMetaData.Flags, (long)value);
        }

        public string InvitationData
        {
            get => GetData<string>(NextDbContactDetailMetaData.InvitationData);
            set => SetData(NextDbContactDetailMetaData.InvitationData, value);
        }

        /// <summary>
        /// _cachedThumbnail holds the decoded image once read or set. _szThumbnail remembers its
        /// size, with (-1, -1) meaning no usable size. _thumbnailModified is set to true by the
        /// setter.
        /// </summary>
        private Image _cachedThumbnail;
        private bool _thumbnailModified = false;
        private Size _szThumbnail = new Size(-1, -1);
      
        public Image Thumbnail
        {
            get
            {
                // A cached image is returned without rereading the column, so the blob is decoded
                // at most once per cached image.
                if (_cachedThumbnail != null)
                {
                    return _cachedThumbnail;
                }

                // Any exception during decoding or regeneration makes the getter return null. If
                // the Bitmap was already assigned before the failure, it stays cached.
                try
                {
                    // Attempt to load the image
                    var r2 = GetData<byte[]>(NextDbContactDetailMetaData.ColumnThumbnail);
                    if ((r2 != null) && (r2.Length > 0))
                    {
                        // The stream is left open because a Bitmap built from a stream needs that
                        // stream for the bitmap's lifetime.
                        var ms = new MemoryStream(r2);
                        _cachedThumbnail = new Bitmap(ms);

                        // This runs only when a usable size was recorded earlier. If the decoded
                        // width differs from it (say 64 remembered, 128 decoded), the image is
                        // regenerated; the height is compared only when the width test does not
                        // apply.
                        if ((_szThumbnail.Width > 1) && (_cachedThumbnail.Width != _szThumbnail.Width))
                        {
                            _cachedThumbnail = ImageUtils.CreateThumbnail(((IDbMediaFile)this).FileName) as Image;
                        }
                        else if ((_szThumbnail.Height > 1) && (_cachedThumbnail.Height != _szThumbnail.Height))
                        {
                            _cachedThumbnail = ImageUtils.CreateThumbnail(((IDbMediaFile)this).FileName) as Image;
                        }
                    }

                }
                catch
                {
                    return null;
                }

                // Return the thumbnail image (if it exists and has dimensions)
                if ((_cachedThumbnail != null) && (_cachedThumbnail.Width > 1) && (_cachedThumbnail.Height > 1))
                {
                    _szThumbnail = new Size(_cachedThumbnail.Width, _cachedThumbnail.Height);
                    return _cachedThumbnail;
                }

                return null;
            }
            set
            {
                // The bytes come from ImageUtils.SaveThumbnail, which receives null when the value
                // is not a Bitmap. The cache is replaced before the column is written, so the next
                // get returns this object without decoding.
                var b = ImageUtils.SaveThumbnail(value as Bitmap);
                _cachedThumbnail = value;
                SetData(NextDbContactDetailMetaData.ColumnThumbnail, b);

                // Use 'width' and 'height' to test if thumbnail has been modified
                if ((value != null) && (value.Width > 1) && (value.Height > 1))
                {
                    // A null or 1-pixel image resets the remembered size to (-1, -1), which
                    // disables the size comparison in the getter.
                    _szThumbnail = new Size(value.Width, value.Height);
                }
                else
                {
                    _szThumbnail = new Size(-1, -1);
                }

                // Modified
                _thumbnailModified = true;
            }
        }

        /// <summary>
        /// Not cached; each read asks the contact manager for contacts whose detail id equals this
        /// ID.
        /// </summary>
        public IEnumerable<IDbContact> Contacts => _dbContactManager.GetContactsByContactDetailId(ID);

        #endregion

    }

    /// <summary>
    /// Describes the ContactDetail table. Flags and InvitationData are index constants despite
    /// lacking the Column prefix.
    /// </summary>
    public class NextDbContactDetailMetaData : IDbRecordMetaData
    {
        #region Columns

        /// <summary>
        /// Each constant is a position in TableData below; ColumnThumbnail = 14 is the fifteenth
        /// column.
        /// </summary>
        public const int ColumnID = 0;
        public const int ColumnFamilyName = 1;
        public const int ColumnGivenName = 2;
        public const int ColumnNameSuffix = 3;
        public const int ColumnBirthDate = 4;
        public const int ColumnSex = 5;
        public const int ColumnNotes = 6;
        public const int ColumnPreferredEmailContactID = 7;
        public const int ColumnPersonID = 8;
        public const int ColumnProvider = 9;
        public const int ColumnProviderID = 10;
        public const int ColumnGuestID = 11;
        public const int Flags = 12;
        public const int InvitationData = 13;
        public const int ColumnThumbnail = 14;
        #endregion

        #region Links
        /// <summary>
        /// Built on first read into the static LinkData field declared further down. It pairs the
        /// Contact table with that table's ColumnContactDetailID (6).
        /// </summary>
        public static DbLink[] Link => LinkData ?? (LinkData = new[]
        {
            new DbLink(NextDbUtil.Contact, NextDbContactMetaData.ColumnContactDetailID, LinkRemove.Default),
        });

        #endregion

        #region Table Data

        /// <summary>
        /// The column order must match the index constants above; Thumbnail is stored as a Blob and
        /// decoded by the record's Thumbnail property.
        /// </summary>
        static NextDbTable TableData = new NextDbTable("ContactDetail", "ContactDetail", new[]
        {
            new DbColumn("ID", ColumnType.Int32, 0, IndexType.ForeignKey) { AllowDBNull = false },
            new DbColumn("FamilyName", ColumnType.String, 0, IndexType.ForeignKey),
            new DbColumn("GivenName", ColumnType.String, 0, IndexType.ForeignKey),
            new DbColumn("NameSuffix", ColumnType.String, 0, IndexType.ForeignKey),
            new DbColumn("BirthDate", ColumnType.String, 255),
            new DbColumn("Sex", ColumnType.String, 10),
            new DbColumn("Notes", ColumnType.String, 255),
            new DbColumn("PreferredEmailContactID", ColumnType.Int64),
            new DbColumn("PersonID", ColumnType.Int32),
            new DbColumn("Provider", ColumnType.Int32),
            new DbColumn("ProviderID", ColumnType.String),
            new DbColumn("GuestID", ColumnType.String, 0, IndexType.ForeignKey),
            new DbColumn("Flags", ColumnType.Int32),
            new DbColumn("InvitationData", ColumnType.String, 0, IndexType.ForeignKey),
            new DbColumn("Thumbnail", ColumnType.Blob)
        });

        #endregion

        #region Links

        static DbLink[] LinkData;

        #endregion

        #region Triggers

        static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        #endregion


        #region Properties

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
        /// Created once per instance and reused; its single entry 0 is ColumnID.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            return _rowDataLong2IntComns ?? (_rowDataLong2IntComns = new[] { 0 });
        }

        #endregion
    }
}
