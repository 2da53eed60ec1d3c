#region Using
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
#endregion

namespace VELBELIO.Data.NextDB.Objects
{
	#region NextDbHistoryList

	/// <summary>
	/// Summary description for NextDbHistoryList.
	/// </summary>
	public class NextDbHistoryList : NextDbRecord, IDbHistoryList
	{
		#region Column indexes
		/// <summary>
		/// Id column
		/// </summary>
		public const int ColumnId  = (int)NextDbHistoryListMetaData.EnumColumn.ID;

		/// <summary>
		/// ObjectID column
		/// </summary>
		public const int ColumnObjectID = (int)NextDbHistoryListMetaData.EnumColumn.ObjectID;

		/// <summary>
		/// ActionDescription column
		/// </summary>
		public const int ColumnActionDescription  = (int)NextDbHistoryListMetaData.EnumColumn.ActionDescription;

		/// <summary>
		/// HistoryDate column
		/// </summary>
		public const int ColumnHistoryDate  = (int)NextDbHistoryListMetaData.EnumColumn.HistoryDate;

		/// <summary>
		/// ObjectType column
		/// </summary>
		public const int ColumnObjectType  = (int)NextDbHistoryListMetaData.EnumColumn.ObjectType;

		/// <summary>
		/// UpdateDate column
		/// </summary>
		public const int ColumnUpdateDate  = (int)NextDbHistoryListMetaData.EnumColumn.UpdateDate;
		#endregion

		#region Column Titles
		/// <summary>
		/// ObjectID column title
		/// </summary>
		public const string ColumnTitleObjectID = "ObjectID";

		/// <summary>
		/// ActionDescription column title
		/// </summary>
		public const string ColumnTitleActionDescription = "ActionDescription";

		/// <summary>
		/// HistoryDate column title
		/// </summary>
		public const string ColumnTitleHistoryDate = "HistoryDate";

		/// <summary>
		/// ObjectType column title
		/// </summary>
		public const string ColumnTitleObjectType = "ObjectType";

		/// <summary>
		/// UpdateDate column title
		/// </summary>
		public const string ColumnTitleUpdateDate = "UpdateDate";
		#endregion

		#region Data members

		/// <summary>
		/// NextDbHistoryList MetaData (Singleton)
		/// </summary>
		public static NextDbHistoryListMetaData MetaData = new NextDbHistoryListMetaData();

		/// <summary>
		/// Manager of this object
		/// </summary>
		private IDbHistoryListManager _manager;

		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of the NextDbHistoryList
		/// </summary>
		/// <param name="dataObj"></param>
		/// <param name="manager"></param>
		public NextDbHistoryList(IDataObject dataObj, IDbHistoryListManager manager)
			: base(dataObj)
		{
			// The manager is only stored here. The date properties read DataObject.Fields directly
			// whenever they are used.
			this._manager = manager;

			// We cannot copy the overriden the CreateDate and UpdateDate properties of the IDbDataRow (from the IDataObject)
			// because fields are not initialized yet.
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Returns the generic table type information
		/// </summary>
		/// <returns></returns>
		protected override IDbRecordMetaData GetMetaData()
		{
			return NextDbHistoryList.MetaData;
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
				// There is no separate create column. CreateDate is the HistoryDate column, so
				// setting CreateDate changes the history date.
				return (DateTime) DataObject.Fields[ColumnTitleHistoryDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleHistoryDate] = value;
			}
		}

		/// <summary>
		/// Get/Set the date & time when the object/row was last updated.
		/// </summary>
		public override DateTime UpdateDate
		{
			get
			{
				// This is an unboxing cast, so it throws if the column is null or DBNull.
				return (DateTime) DataObject.Fields[ColumnTitleUpdateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleUpdateDate] = value;
			}
		}

		#endregion

		#region Implementation of IDbHistoryList
		/// <summary>
		/// HistoryDate property
		/// </summary>
		DateTime IDbHistoryList.HistoryDate
		{
			// HistoryDate is read-only through this interface. To change it, set CreateDate.
			get { return CreateDate; }
		}

		/// <summary>
		/// ActionDescription property
		/// </summary>
		string IDbHistoryList.ActionDescription
		{
			// Null becomes an empty string in both directions.
			get { return (string) DataObject.Fields[ColumnTitleActionDescription] ?? string.Empty; }
			set { DataObject.Fields[ColumnTitleActionDescription] = value ?? string.Empty; }
		}

		/// <summary>
		/// ObjectID property
		/// </summary>
		int IDbHistoryList.ChangedObjectID
		{ 
			// This is stored in the "ObjectID" column. The metadata links that column to the Note
			// table with RemoveWhenOrphaned.
			get { return GetInt32Data(ColumnTitleObjectID); }
			set { DataObject.Fields[ColumnTitleObjectID] = value; }
		}

		/// <summary>
		/// ObjectType property
		/// </summary>
		int IDbHistoryList.ChangedObjectType
		{
			// The type is stored as a plain integer in the "ObjectType" column.
			get { return GetInt32Data(ColumnTitleObjectType); }
			set { DataObject.Fields[ColumnTitleObjectType] = value; }
		}
		#endregion

		#region IComparable interface implementation

		/// <summary>
		/// Compares the history item with another one.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns>The result of the comparison.</returns>
		int IComparable.CompareTo(object obj)
		{
			IDbHistoryList historyItem = obj as IDbHistoryList;
			if (historyItem != null)
			{
				// History entries are ordered by their ToString text. Any other type throws.
				return ToString().CompareTo(historyItem.ToString());
			}

			// The objects are not comparable.

			// Throw an exception.
			throw new ArgumentException("Object is not a(n) " + GetType().Name);
		}

		#endregion
	}
	#endregion
}
