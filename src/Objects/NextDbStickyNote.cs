/*
 * Wraps a sticky-note row, exposing its columns through explicit IDbStickyNote members and
 * tracking whether three flags differ from a recorded baseline. Most accessors use GetData and
 * SetData with positions from StickyNoteColumn; a few getters read by column title instead.
 * Setting IsLiked, ProcessingStatus or IsDeleted compares the new value with its baseline field.
 * It then sets or clears the matching StickyNoteChangesType bit in PendingChanges, stored in the
 * HasPendingChanges column. ResetPendingChanges copies the current values into the baselines and
 * clears all bits. Until it first runs, the baselines are the field defaults: false and the zero
 * ProcessingStatus value.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbStickyNote : NextDbRecord, IDbStickyNote
    {
        public const string ColumnTitlePersonID = "PersonID";
        public const string ColumnTitlePersoName = "PersonName";
        public const string ColumnTitleNoteID = "NoteID";
        public const string ColumnTitleText = "Text";

        public const string ColumnTitleCreatorEmail = "CreatorEmail";
        public const string ColumnTitleCreatorAlias = "CreatorAlias";

        public const string ColumnTitleIsHint = "IsHint";

        public const string ColumnTitleProcessingStatus = "ProcessingStatus";
        public const string ColumnTitleIsLiked = "IsLiked";
        public const string ColumnTitleAuthorID = "AuthorID";
        public const string ColumnTitleAuthorPersonID = "AuthorPersonID";

        public const string ColumnTitleHasPendingChanges = "HasPendingChanges";
        public const string ColumnTitleIsDeleted = "IsDeleted";

        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "UpdateDate";
        public const string ColumnTitleUID = "UID";



        public static NextDbStickyNoteMetaData MetaData = new NextDbStickyNoteMetaData();
        private IDbStickyNoteManager _manager;

        public NextDbStickyNote(IDataObject dataObj, IDbStickyNoteManager manager) : base(dataObj)
        {
            _manager = manager;

        }

        #region STANDART
        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager
        {
            get { return _manager;  }
        }

        long? IDbStickyNote.PersonID
        {
            // Read by the column title PersonID but written through the StickyNoteColumn.PersonID
            // position, so the title and the enum must name the same column; AuthorPersonID below
            // works the same way.
            get { return IntegralUnboxing.ToNInt64(DataObject[ColumnTitlePersonID]); }
            set { SetData((int)StickyNoteColumn.PersonID, value); }
        }

        string IDbStickyNote.PersonName
        {
            // PersonName is reached through StickyNoteColumn.Name.
            get { return GetData<string>((int) StickyNoteColumn.Name); }
            set {  SetData((int)StickyNoteColumn.Name, value); }
        }

        string IDbStickyNote.NoteID
        {
            get { return GetData<string>((int) StickyNoteColumn.NoteID); }
            set { SetData((int) StickyNoteColumn.NoteID, value);}
        }

        string IDbStickyNote.Text
        {
            get { return GetData<string>((int)StickyNoteColumn.Text); }
            set { SetData((int)StickyNoteColumn.Text, value);}
        }

        string IDbStickyNote.CreatorEmail
        {
            get { return GetData<string>((int) StickyNoteColumn.CreatorEmail); }
            set { SetData((int) StickyNoteColumn.CreatorEmail, value); }
        }

        string IDbStickyNote.CreatorAlias
        {
            get { return GetData<string>((int)StickyNoteColumn.CreatorAlias); }
            set { SetData((int)StickyNoteColumn.CreatorAlias, value); }
        }

        bool IDbStickyNote.IsHint
        {
            get { return GetData<bool>((int)StickyNoteColumn.IsHint); }
            set { SetData((int)StickyNoteColumn.IsHint, value);}
        }

        ProcessingStatus IDbStickyNote.ProcessingStatus
        {
            // The getter reads by title and casts the stored integer to ProcessingStatus; the
            // setter writes by position.
            get { return (ProcessingStatus)GetInt32Data(ColumnTitleProcessingStatus); }
            set
            {
                // The value is stored first and then compared with _processingStatus. A differing
                // value sets the ProcessingStatus bit, and a value equal to the baseline clears
                // it. A change undone before the next reset therefore leaves nothing pending.
                SetData((int)StickyNoteColumn.ProcessingStatus, value);
                if (_processingStatus != value)
                    PendingChanges |= StickyNoteChangesType.ProcessingStatus;
                else
                    PendingChanges &= ~StickyNoteChangesType.ProcessingStatus;
            }
        }

        bool IDbStickyNote.IsLiked
        {
            get { return GetData<bool>((int)StickyNoteColumn.IsLiked); }
            set
            {
                // Example: with baseline false, setting true sets the IsLiked bit, and setting
                // false again clears it. Bits for other columns are left untouched by the OR and
                // AND-NOT.
                SetData((int)StickyNoteColumn.IsLiked, value);
                if (_isLiked != value)
                    PendingChanges |= StickyNoteChangesType.IsLiked;
                else
                    PendingChanges &= ~StickyNoteChangesType.IsLiked;
            }
        }

        string IDbStickyNote.AuthorID
        {
            get { return GetData<string>((int)StickyNoteColumn.AuthorID); }
            set { SetData((int)StickyNoteColumn.AuthorID, value);}
        }

        long? IDbStickyNote.AuthorPersonID
        {
            get { return IntegralUnboxing.ToNInt64(DataObject[ColumnTitleAuthorPersonID]); }
            set { SetData((int)StickyNoteColumn.AuthorPersonId, value);}
        }

        bool IDbStickyNote.IsDeleted
        {
            get { return GetData<bool>((int) StickyNoteColumn.IsDeleted); }
            set
            {
                // Same baseline comparison as IsLiked, against _isDeleted and the IsDeleted bit.
                SetData((int) StickyNoteColumn.IsDeleted, value);
                if (_isDeleted != value)
                    PendingChanges |= StickyNoteChangesType.IsDeleted;
                else
                    PendingChanges &= ~StickyNoteChangesType.IsDeleted;
            }
        }

        public StickyNoteChangesType PendingChanges
        {
            // HasPendingChanges is a Long column holding the flag bits; the value is unboxed to
            // long and then cast to StickyNoteChangesType.
            get { return (StickyNoteChangesType) IntegralUnboxing.ToInt64(DataObject[ColumnTitleHasPendingChanges]); }
            // Private, so only the three tracked setters and ResetPendingChanges change the bits.
            private set { SetData((int) StickyNoteColumn.PendingChanges, value); }
        }

        public void ResetPendingChanges()
        {
            // The interface casts are needed because these properties are implemented explicitly.
            // The current values become the baselines that later setters compare against.
            _isLiked = ((IDbStickyNote) this).IsLiked;
            _processingStatus = ((IDbStickyNote) this).ProcessingStatus;
            _isDeleted = ((IDbStickyNote) this).IsDeleted;
            // Zero is the empty flag set, so every pending bit is cleared at once.
            PendingChanges = (StickyNoteChangesType) 0;
        }

        public override DateTime CreateDate
        {
            // A direct DateTime cast, so a null in CreateDate would throw; the table marks both
            // date columns non-null.
            get { return (DateTime)DataObject[ColumnTitleCreateDate]; }
            set { DataObject[ColumnTitleCreateDate] = value; }
        }

        public override DateTime UpdateDate
        {
            get { return (DateTime)DataObject[ColumnTitleUpdateDate]; }
            set { DataObject[ColumnTitleUpdateDate] = value; }
        }
        #endregion STANDART


        /// <summary>
        /// Baselines for change tracking. They are not stored in the row, so each newly built
        /// wrapper starts from the defaults.
        /// </summary>
        private bool _isLiked;
        private ProcessingStatus _processingStatus;
        private bool _isDeleted;


        
    }
}
