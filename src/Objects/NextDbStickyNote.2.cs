/*
 * Wraps a generic data object as a sticky-note record and exposes its columns through
 * IDbStickyNote. Most properties read and write by column index through GetData and SetData, using
 * the positions defined in NextDbStickyNoteMetaData. The two dates instead go through
 * DataObject.Fields by column title. The record reports a shared static metadata instance, and it
 * reports the manager given at construction as its data manager.
 */
#region Using Directives

using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;

using Newtonsoft.Json;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbStickyNote : NextDbRecord, IDbStickyNote
    {
        /// <summary>
        /// Column titles for name-based field access. Only the CreateDate and UpdateDate titles are
        /// read in this class; the rest mirror the DbColumn names in the metadata.
        /// </summary>
        public const string ColumnTitlePersonID     = "PersonID";
        public const string ColumnTitleNoteID       = "NoteID";
        public const string ColumnTitleText         = "Text";
        public const string ColumnTitleCreatorEmail = "CreatorEmail";
        public const string ColumnTitleCreatorAlias = "CreatorAlias";
        public const string ColumnTitleIsHint       = "IsHint";
        public const string ColumnTitleIsRead       = "IsRead";
        public const string ColumnTitleIsProcessed  = "IsProcessed";
        public const string ColumnTitleIsDetached   = "IsDetached";
        public const string ColumnTitleIsUpdated    = "IsUpdated";
        public const string ColumnTitleCreateDate   = "CreateDate";
        public const string ColumnTitleUpdateDate   = "UpdateDate";
        public const string ColumnTitleAuthorID     = "AuthorID";
        public const string ColumnTitleAuthorPersonID = "AuthorPersonID";
        public const string ColumnTitleIsDeleted    = "IsDeleted";

        /// <summary>
        /// One metadata instance is shared by all sticky notes, so its cached long-to-int column
        /// list is built only once for every record.
        /// </summary>
        public static NextDbStickyNoteMetaData MetaData = new NextDbStickyNoteMetaData();

        /// <summary>
        /// Holds the manager passed in at construction, which is returned as DbDataManager.
        /// </summary>
        private IDbStickyNoteManager _manager;

        public NextDbStickyNote(IDataObject dataObj, IDbStickyNoteManager manager)
            : base(dataObj)
        {
	        _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
	        return MetaData;
        }

        public override IDbDataManager DbDataManager => _manager;

        /// <summary>
        /// These explicit interface implementations are reachable only through an IDbStickyNote
        /// reference. Each one uses the metadata index constant of the same name, so the index
        /// constants and the DbColumn order must stay in step.
        /// </summary>
        long? IDbStickyNote.PersonID
        {
	        get => GetData<long?>(NextDbStickyNoteMetaData.ColumnPersonID);
	        set => SetData(NextDbStickyNoteMetaData.ColumnPersonID, value);
        }

        string IDbStickyNote.NoteID
        {
	        get => GetData<string>(NextDbStickyNoteMetaData.ColumnNoteID);
	        set => SetData(NextDbStickyNoteMetaData.ColumnNoteID, value);
        }

        string IDbStickyNote.Text
        {
	        get => GetData<string>(NextDbStickyNoteMetaData.ColumnText);
	        set => SetData(NextDbStickyNoteMetaData.ColumnText, value);
        }

        string IDbStickyNote.CreatorEmail
        {
	        get => GetData<string>(NextDbStickyNoteMetaData.ColumnCreatorEmail);
	        set => SetData(NextDbStickyNoteMetaData.ColumnCreatorEmail, value);
        }

        string IDbStickyNote.CreatorAlias
        {
	        get => GetData<string>(NextDbStickyNoteMetaData.ColumnCreatorAlias);
	        set => SetData(NextDbStickyNoteMetaData.ColumnCreatorAlias, value);
        }

        bool IDbStickyNote.IsHint
        {
	        get => GetData<bool>(NextDbStickyNoteMetaData.ColumnIsHint);
	        set => SetData(NextDbStickyNoteMetaData.ColumnIsHint, value);
        }

        bool IDbStickyNote.IsRead
        {
	        get => GetData<bool>(NextDbStickyNoteMetaData.ColumnIsRead);
	        set => SetData(NextDbStickyNoteMetaData.ColumnIsRead, value);
        }

        bool IDbStickyNote.IsProcessed
        {
	        get => GetData<bool>(NextDbStickyNoteMetaData.ColumnIsProcessed);
	        set => SetData(NextDbStickyNoteMetaData.ColumnIsProcessed, value);
        }

        bool IDbStickyNote.IsDetached
        {
	        get => GetData<bool>(NextDbStickyNoteMetaData.ColumnIsDetached);
	        set => SetData(NextDbStickyNoteMetaData.ColumnIsDetached, value);
        }

        bool IDbStickyNote.IsUpdated
        {
	        get => GetData<bool>(NextDbStickyNoteMetaData.ColumnIsUpdated);
	        set => SetData(NextDbStickyNoteMetaData.ColumnIsUpdated, value);
        }

        string IDbStickyNote.AuthorID
        {
	        get => GetData<string>(NextDbStickyNoteMetaData.ColumnAuthorID);
	        set => SetData(NextDbStickyNoteMetaData.ColumnAuthorID, value);
        }

        long? IDbStickyNote.AuthorPersonID
        {
	        get => GetData<long?>(NextDbStickyNoteMetaData.ColumnAuthorPersonID);
	        set => SetData(NextDbStickyNoteMetaData.ColumnAuthorPersonID, value);
        }

        bool IDbStickyNote.IsDeleted
        {
	        get => GetData<bool>(NextDbStickyNoteMetaData.ColumnIsDeleted);
	        set => SetData(NextDbStickyNoteMetaData.ColumnIsDeleted, value);
        }

        /// <summary>
        /// The dates bypass the index-based helpers and cast the field fetched by title. The cast
        /// to DateTime throws unless the field holds a DateTime.
        /// </summary>
        public override DateTime CreateDate
        {
	        get => (DateTime)DataObject.Fields[ColumnTitleCreateDate];
	        set => DataObject.Fields[ColumnTitleCreateDate] = value;
        }

        public override DateTime UpdateDate
        {
	        get => (DateTime)DataObject.Fields[ColumnTitleUpdateDate];
	        set => DataObject.Fields[ColumnTitleUpdateDate] = value;
        }
    }
}
