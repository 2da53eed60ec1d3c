#region Name Space References

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
	
	/// <summary>
	/// Summary description for NextDbDeleted.
	/// </summary>
	public sealed class NextDbDeleted : NextDbRecord, IDbLinkObject
	{
		#region Data Members

		// The column ID's are used for ease of indexing only and therefore can be in any order.
		// However, each of these IDs must match up with the IDs used in the Table, Column, and Link assignments below.

		/// <summary>
		/// Column index for the Linked Deleted Item
		/// </summary>
		public const int ColumnItemId = (int) NextDbDeletedMetaData.EnumColumn.LinkItemID;

		/// <summary>
		/// Column index for the Linked Deleted TableID
		/// </summary>
		public const int ColumnTableId = (int) NextDbDeletedMetaData.EnumColumn.LinkTableID;

		/// <summary>
		/// Column index for the Data this item was deleted.
		/// </summary>
		public const int ColumnDeleteDate = (int) NextDbDeletedMetaData.EnumColumn.DeleteDate;

		/// <summary>
		/// Column title for the LinkId
		/// </summary>
		public const string ColumnTitleItemId = "ItemID";

		/// <summary>
		/// Column title for the LinkTableId
		/// </summary>
		public const string ColumnTitleTableId = "TableID";

		/// <summary>
		/// Column title for the Deleted Date 
		/// </summary>
		public const string ColumnTitleDeleteDate = "DeleteDate";

		/// <summary>
		/// NextDbDeleted MetaData (Singleton)
		/// </summary>
		public static NextDbDeletedMetaData MetaData = new NextDbDeletedMetaData();

		/// <summary>
		/// The Manager Used for this Implementation
		/// </summary>
		private IDbDeletedManager _manager;
		
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="NextDbDeleted"/> class.
		/// </summary>
		/// <param name="dataObj">data object</param>
		/// <param name="manager">data row manager</param>
		public NextDbDeleted(IDataObject dataObj, IDbDeletedManager manager)
			: base(dataObj)
		{
			_manager = manager;
		}

		/// <summary>
		/// Returns the generic table type information for the NextDbDeleted class
		/// </summary>
		/// <returns></returns>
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

		/// <summary>
		/// Get/Set the date when this object/row was deleted.
		/// </summary>
		public override System.DateTime CreateDate
		{
			get
			{
				// CreateDate and UpdateDate both read DeleteDate, so the two are always equal.
				return (System.DateTime) DataObject.Fields[ColumnTitleDeleteDate];
			}
			// Writes are discarded. Only the UpdateDate setter changes DeleteDate.
			set
			{
				//nothing, very important for the compatibility only
			}
		}

		/// <summary>
		/// Get/Set the date & time when the object/row was last updated.
		/// </summary>
		public override System.DateTime UpdateDate
		{
			get
			{
				return (System.DateTime) DataObject.Fields[ColumnTitleDeleteDate];
			}
			set
			{
				// This is the only way DeleteDate is written through this class.
				DataObject.Fields[ColumnTitleDeleteDate] = value;
			}
		}

		#region IDbLinkObject Members

		public int LinkId
		{
			get
			{
				// This is a direct unboxing to int with no null handling.
				return (int) DataObject.Fields[ColumnTitleItemId];
			}
			set
			{
				// A marker's link fields can be read but not changed. All three setters throw
				// NotSupportedException.
				throw new System.NotSupportedException();
			}
		}

		public int TableId
		{
			get
			{
				return (int) DataObject.Fields[ColumnTitleTableId];
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		public IDbDataObject LinkedDataObject
		{
			get
			{
				// This always returns null, because the marker keeps only the ids and not the
				// deleted object.
				return null;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		#endregion
	}
}
