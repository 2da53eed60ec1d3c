#region Using
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
#endregion

namespace VELBELIO.Data.NextDB.Objects
{
	#region NextDbNote

	/// <summary>
	/// Summary description for NextDbNote.
	/// </summary>
	public sealed class NextDbNote : NextDbRecord, IDbNote
	{
		#region Data members

		/// <summary>
		/// LinkID column title
		/// </summary>
		public const string ColumnTitleLinkID = "LinkID";

		/// <summary>
		/// LinkTableID column title
		/// </summary>
		public const string ColumnTitleLinkTableID = "LinkTableID";

		/// <summary>
		/// Category column title
		/// </summary>
		public const string ColumnTitleCategory = "Category";

		/// <summary>
		/// CreateDate column title
		/// </summary>
		public const string ColumnTitleCreateDate = "CreateDate";

		/// <summary>
		/// UpdateDate column title
		/// </summary>
		public const string ColumnTitleUpdateDate = "ModifyDate";

		/// <summary>
		/// Private column title
		/// </summary>
		public const string ColumnTitlePrivate = "Private";

		/// <summary>
		/// NoteText column title
		/// </summary>
		public const string ColumnTitleNoteText = "NoteText";

		/// <summary>
		/// UID column title
		/// </summary> 
		public const string ColumnTitleUID = "UID"; 

		/// <summary>
		/// Manager of this object
		/// </summary>
		private IDbNoteManager _manager;

		/// <summary>
		/// NextDbNote MetaData (Singleton)
		/// </summary>
		public static NextDbNoteMetaData MetaData = new NextDbNoteMetaData();

		#endregion

		/// <summary>
		/// The manager is only stored here. CreateDate and UpdateDate read their values straight
		/// from DataObject.Fields, so nothing in the constructor touches those fields.
		/// </summary>
		public NextDbNote(IDataObject dataObj, IDbNoteManager manager)
			: base(dataObj)
		{
			_manager = manager;

			// We cannot copy the overriden the CreateDate property of the IDbDataRow (from the IDataObject)
			// because fields are not initialized yet.
		}

		#region Public properties

		/// <summary>
		/// Returns the generic table type information for the NextDbNote class
		/// </summary> 
		protected override IDbRecordMetaData GetMetaData()
		{
			return MetaData;
		}

		/// <summary>
		/// Object manager
		/// </summary>
		public override IDbDataManager DbDataManager
		{
			get { return _manager; }
		}

		#endregion

		#region IDbDataRow overriden properties

		/// <summary>
		/// Get/Set the datetime when this object/row was created.
		/// </summary>
		public override DateTime CreateDate
		{
			get
			{
				// This is a direct unboxing cast, so it throws if the field holds null or DBNull.
				return (DateTime) DataObject.Fields[ColumnTitleCreateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleCreateDate] = value;
			}
		}

		/// <summary>
		/// Get/Set the date & time when the object/row was last updated.
		/// </summary>
		public override DateTime UpdateDate
		{
			get
			{
				// For notes, UpdateDate is stored in the "ModifyDate" column, not in an
				// "UpdateDate" column as the media and history records are.
				return (DateTime) DataObject.Fields[ColumnTitleUpdateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleUpdateDate] = value;
			}
		}

		#endregion

		#region IDbLinkObject

		/// <summary>
		/// Id of the linked object.
		/// </summary>
		int IDbLinkObject.LinkId
		{
			get { return GetInt32Data(NextDbNote.ColumnTitleLinkID); }
			set { DataObject.Fields[NextDbNote.ColumnTitleLinkID] = value; }
		}

		/// <summary>
		/// The type id (=<see cref="IDbDataObjectMetaData.Table.LinkTableID"/> of the underlying object.
		/// </summary>
		int IDbLinkObject.TableId
		{
			get { return GetInt32Data(NextDbNote.ColumnTitleLinkTableID); }
			set { DataObject.Fields[NextDbNote.ColumnTitleLinkTableID] = value; }
		}

		/// <summary>
		/// Retrieve the linked IDbDataObject.
		/// </summary>
		IDbDataObject IDbLinkObject.LinkedDataObject
		{
			get { return _manager.GetLinkedObject(this); }
			// Setting the linked object goes through Attach, which also saves the note at once.
			set { ((IDbNote) this).Attach(value); }
		}

		#endregion

		#region IDbNote implementation
		
		string IDbNote.Category
		{
			// Null becomes an empty string in both directions, so callers never see null. A DBNull
			// value would still fail the string cast.
			get { return (string) DataObject.Fields[NextDbNote.ColumnTitleCategory] ?? string.Empty; }
			set { DataObject.Fields[NextDbNote.ColumnTitleCategory] = value ?? string.Empty;}
		}


		bool IDbNote.Private
		{
			// This is an unboxing cast with no null handling, so it throws if the column is null
			// or DBNull.
			get { return (bool) DataObject.Fields[NextDbNote.ColumnTitlePrivate]; }
			set { DataObject.Fields[NextDbNote.ColumnTitlePrivate] = value; }
		}

		string IDbNote.Text
		{
			// Text is read and written by column index, not by column title as the other
			// properties are.
			get { return GetData<string>((int) NextDbNoteMetaData.EnumColumn.NoteText) ?? string.Empty; }
			set { SetData((int) NextDbNoteMetaData.EnumColumn.NoteText, value ?? string.Empty); }
		}

		void IDbNote.Attach(IDbDataObject dataObject)
		{
			// LinkID is written before the cast on the next line. If dataObject does not implement
			// IDbDataObjectMetaData, the cast throws after LinkID has already been changed in
			// memory.
			DataObject.Fields[ColumnTitleLinkID] = dataObject.ID;
			DataObject.Fields[ColumnTitleLinkTableID] = ((IDbDataObjectMetaData) dataObject).Table.LinkTableID;

			// The link is saved immediately, so the caller's own Save is not needed to store it.
			Save();
		}

		#endregion

		#region IComparable interface implementation

		/// <summary>
		/// Compares the note with another one.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns>The result of the comparison.</returns>
		int IComparable.CompareTo(object obj)
		{
			IDbNote note = obj as IDbNote;
			if (note != null)
			{
				// Notes are ordered by their ToString text with the culture-sensitive string
				// comparison. Any non-note argument throws.
				return ToString().CompareTo(note.ToString());
			}

			// The objects are not comparable.

			// Throw an exception.
			throw new ArgumentException("Object is not a(n) " + GetType().Name);
		}

		#endregion

	}

	#endregion
}
