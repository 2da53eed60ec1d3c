#region Using

using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
	public partial class NextDbDeletedMetaData : IDbRecordMetaData, IDbDataObjectMetaData
	{
		#region Types

		/// <summary>
		/// Table description
		/// </summary>
		private static NextDbTable TableData = new NextDbTable(
										"Deleted",
										"Deleted",
										new[]
							{
							// the DB will be responsible for the uniqueness of this index. Column assignments here will help 
							// the low level db reconnect data after the table object is reinitialized.
							new DbColumn("ItemID", ColumnType.Long, 0, IndexType.None, LoadType.NoLoad){AllowDBNull =false},
							// the DB will be responsible for the uniqueness of this index. Column assignments here will help 
							// the low level db reconnect data after the table object is reinitialized.
							new DbColumn("TableID", ColumnType.Long, 0, IndexType.None, LoadType.NoLoad){AllowDBNull = false},
							// this column is the DataTime that the item was deleted.  It can pe for all intent and purpose ignored
							// because it is not used other than to mark an item as deleted. In most circumstances it should be left 
							// alone (except by NextDB..)
							new DbColumn("DeleteDate", ColumnType.Date, 0, IndexType.None, LoadType.NoLoad) {AllowDBNull = false}
							});
		/// <summary>
		/// Link description
		/// </summary>
		private static DbLink[] LinkData =
		{
		};
		/// <summary>
		/// Triggers description
		/// </summary>
		private static NextDbTrigger[] TriggersData =
		{
		};

		#endregion

		#region Public properties

		/// <summary>
		/// Sql table description
		/// </summary>
		public static DbTable Table
		{
			// The static property and the interface property return the same shared table
			// instance.
			get { return TableData; }
		}

		/// <summary>
		/// Sql table description
		/// </summary>
		DbTable IDbDataObjectMetaData.Table
		{
			get { return TableData; }
		}

		/// <summary>
		/// Sql links list
		/// </summary>
		DbLink[] IDbDataObjectMetaData.Link
		{
			// Deleted markers declare no links, so an empty array is returned, never null.
			get { return LinkData; }
		}

		/// <summary>
		/// Sql triggers list
		/// </summary>
		NextDbTrigger[] IDbRecordMetaData.Triggers
		{
			// No triggers are defined for this table.
			get { return TriggersData; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// agruments indexes
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			// No columns are listed for long-to-int conversion here. Callers receive null, not an
			// empty array.
			return null;
		}
		#endregion
	}
	public partial class NextDbHistoryListMetaData : IDbRecordMetaData, IDbDataObjectMetaData
	{
		#region Column indexes

		/// <summary>
		/// Id column
		/// </summary>
		public const int ColumnId = (int)EnumColumn.ID;
		/// <summary>
		/// ObjectID column
		/// </summary>        
		public const int ColumnObjectID = (int)EnumColumn.ObjectID;
		/// <summary>
		/// ActionDescription column
		/// </summary>        
		public const int ColumnActionDescription = (int)EnumColumn.ActionDescription;
		/// <summary>
		/// HistoryDate column
		/// </summary>        
		public const int ColumnHistoryDate = (int)EnumColumn.HistoryDate;
		/// <summary>
		/// ObjectType column
		/// </summary>        
		public const int ColumnObjectType = (int)EnumColumn.ObjectType;
		/// <summary>
		/// UpdateDate column
		/// </summary>        
		public const int ColumnUpdateDate = (int)EnumColumn.UpdateDate;
		/// <summary>
		/// UID column
		/// </summary>        
		public const int ColumnUID = (int)EnumColumn.UID;

		#endregion

		#region Types
		/// <summary>
		/// Table description
		/// </summary>
		private static NextDbTable TableData = new NextDbTable(
										"HistoryList",
										"HistoryLists",
										new[]		
							{
							// the DB will be responsible for the uniqueness of this index. Column assignments here will help 
							// the low level db reconnect data after the table object is reinitialized.
							new DbColumn("ID", ColumnType.Long, 0, IndexType.None, LoadType.NoLoad){AllowDBNull =false},
                            new DbColumn("ObjectID", ColumnType.Long, 0, IndexType.Nondestructive, LoadType.NoLoad),
                            new DbColumn("ActionDescription", ColumnType.Text, 1001, IndexType.Nondestructive, LoadType.NoLoad),
                            new DbColumn("HistoryDate", ColumnType.Date, 0, IndexType.Nondestructive, LoadType.NoLoad),
                            new DbColumn("ObjectType", ColumnType.Long, 0, IndexType.Nondestructive, LoadType.NoLoad),
                            new DbColumn("UpdateDate", ColumnType.Date, 0, IndexType.None, LoadType.NoLoad),
							new DbColumn("UID", ColumnType.Text, 0, IndexType.Nondestructive, LoadType.NoLoad) { AllowDBNull = false },
							});

		/// <summary>
		/// Link description
		/// </summary>
		private static DbLink[] LinkData = null;


		/// <summary>
		/// Triggers description
		/// </summary>
		private static NextDbTrigger[] TriggersData =
		{
		};

		/// <summary>
		/// Long to int columns cache
		/// </summary>
		private int[] _rowDataLong2IntComns;

		/// <summary>
		/// Link description
		/// </summary>
		public static DbLink[] Link
		{
			get
			{
				// The array is built on first read, and after that the same array is returned. The
				// single link ties the ObjectID column to the Note table, and orphaned rows are
				// removed.
				if(LinkData == null) LinkData =new[]{
			// link to the note
			new DbLink(NextDbUtil.Note, (int)EnumColumn.ObjectID, LinkRemove.RemoveWhenOrphaned),
		};
				return LinkData;
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Property returns data table description
		/// </summary>
		public static DbTable Table
		{
			get { return TableData; }
		}

		/// <summary>
		/// Sql table description
		/// </summary>
		DbTable IDbDataObjectMetaData.Table
		{
			get { return TableData; }
		}

		/// <summary>
		/// Sql links list
		/// </summary>
		DbLink[] IDbDataObjectMetaData.Link
		{
			// The interface goes through the static property rather than the field, because
			// LinkData is null until that property is first read.
			get { return NextDbHistoryListMetaData.Link; }
		}

		/// <summary>
		/// Sql triggers list
		/// </summary>
		NextDbTrigger[] IDbRecordMetaData.Triggers
		{
			// No triggers are defined for this table.
			get { return TriggersData; }
		}
		#endregion
		#region Methods

		/// <summary>
		/// agruments indexes
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			// The array is built once and cached. It lists the EnumColumn indexes of ID and
			// ObjectID, the two Long columns that are converted to int.
			return this._rowDataLong2IntComns ??
				(this._rowDataLong2IntComns = new[]{
				 (int)EnumColumn.ID,(int)EnumColumn.ObjectID});
		}
		#endregion
	}
}
