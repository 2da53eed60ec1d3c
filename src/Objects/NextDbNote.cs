/*
 * Wraps one note row that points at another record through a link ID and a link-table ID; Attach
 * writes both and saves at once. Before each save, OnBeginSaving checks whether the note is
 * private or whether Private is the only changed field apart from the update date. If so, it sets
 * a static saving flag, and GetSyncVersionForSaving keeps the record's current sync version
 * instead of the base value. OnEndSaving resets the flag only when _resetAUS shows this note set
 * it, so the two hooks must run as a pair.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Search;
using VELBELIO.Data.NextDB.Search.Criteria;
using VELBELIO.Data.NextDB.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Web.UI.WebControls;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbNote: NextDbModifyCreateSyncRecord, IDbNote
    {
        public static NextDbNoteMetaData MetaData = new NextDbNoteMetaData();

        public const string ColumnTitleLinkID = "LinkID";
        public const string ColumnTitleLinkTableID = "LinkTableID";
        public const string ColumnTitleCategory = "Category";
        public const string ColumnTitlePrivate = "Private";
        public const string ColumnTitleNoteText = "NoteText";
        public const string ColumnTitleUID = "UID";

        private IDbNoteManager _manager;
        /// <summary>
        /// True only between an OnBeginSaving that set the static flag and the OnEndSaving that
        /// resets it.
        /// </summary>
        private bool _resetAUS;

        public NextDbNote(IDataObject dataObj, IDbNoteManager manager) : base(dataObj)
        {
            _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager => _manager;

        #region IDbLinkObject

        int IDbLinkObject.LinkId
        {
            get => GetInt32Data(ColumnTitleLinkID);

            set => DataObject.Fields[ColumnTitleLinkID] = value;
        }

        int IDbLinkObject.TableId
        {
            get => GetInt32Data(ColumnTitleLinkTableID);
            set => DataObject.Fields[ColumnTitleLinkTableID] = value;
        }

        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            get => _manager.GetLinkedObject(this);
            // Assigning a linked object goes through Attach, so it saves the note at once.
            set => ((IDbNote)this).Attach(value);
        }

        #endregion IDbLinkObject


        #region IDbNote

        string IDbNote.Category
        {
            get => (string)DataObject.Fields[ColumnTitleCategory] ?? string.Empty;

            set => DataObject.Fields[ColumnTitleCategory] = value ?? string.Empty;
        }

        bool IDbNote.Private
        {
            // A direct unboxing cast that throws if the column holds no bool.
            get => (bool)DataObject.Fields[ColumnTitlePrivate];

            set => DataObject.Fields[ColumnTitlePrivate] = value;
        }

        string IDbNote.Text
        {
            // Note text is read and written by field index, unlike the other columns, which go by
            // name; null is stored as empty text.
            get => GetData<string>((int)FieldId.NoteText) ?? string.Empty;

            set => SetData((int)FieldId.NoteText, value ?? string.Empty);
        }

        void IDbNote.Attach(IDbDataObject dataObject)
        {
            // Both link columns are filled from the target, and the target must also implement
            // IDbDataObjectMetaData. A null target throws before anything is saved.
            DataObject.Fields[ColumnTitleLinkID] = dataObject.ID;
            DataObject.Fields[ColumnTitleLinkTableID] = ((IDbDataObjectMetaData)dataObject).Table.LinkTableID;

            Save();
        }

        #endregion IDbNote


        #region IComparable

        int IComparable.CompareTo(object obj)
        {
            var note = obj as IDbNote;

            if (note != null)
            {
                // Notes are ordered by their ToString text; a null argument or any other type
                // throws ArgumentException.
                return ToString().CompareTo(note.ToString());
            }
            
            var builder = new System.Text.StringBuilder();
            builder.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(builder.ToString());
        }

        #endregion // IComparable

        protected override long GetSyncVersionForSaving()
        {
            // For private notes and Private-only edits, the record keeps its present SyncVersion
            // instead of taking the base class's value.
            if (IsAncestryUnsyncableChangesOnly())
            {
                return ((IDbSyncVersion)this).SyncVersion;
            }

            return base.GetSyncVersionForSaving();
        }

        private bool IsAncestryUnsyncableChangesOnly()
        {
            // A private note always qualifies, whatever else changed.
            if (((IDbNote)this).Private) // When private set to true, won't be updgraded to Ancestry so it doesn't matter if other changes happened before
            {
                return true;
            }

            // Changed keys {UpdateDate, Private} leave just Private, which gives true; {Private,
            // NoteText} gives false, and no changes also give false.
            var updatedFields = DataObject.GetKeysOfChangedValues().Where(item => !item.Equals(ColumnTitleUpdateDate, StringComparison.OrdinalIgnoreCase));
            return updatedFields.Count() == 1 && 
                   updatedFields.First().Equals(ColumnTitlePrivate, StringComparison.OrdinalIgnoreCase);
        }

        protected override void OnBeginSaving()
        {
            if (IsAncestryUnsyncableChangesOnly())
            {
                // The flag is static and not per note, so OnEndSaving must reset it after the
                // save.
                AncestryUnsyncableSaving.SetIsAnsyncableSaving();
                _resetAUS = true;
            }
        }

        protected override void OnEndSaving()
        {
            // Resets only when this note set the flag, then clears the marker for the next save.
            if (_resetAUS)
            {
                 AncestryUnsyncableSaving.ResetIsAnsyncableSaving();
                 _resetAUS = false;
            }
        }
    }
}
