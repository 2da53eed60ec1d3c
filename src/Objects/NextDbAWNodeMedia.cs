/*
 * Wraps one stored record that attaches a media file name to a node, reading and writing its
 * values through the base record's column-indexed GetData and SetData. The owning node is looked
 * up on demand through the node manager rather than held. The record's own manager is exposed for
 * the base class. Create and update dates go through the data object's field map by column title
 * instead of by index.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
	#pragma warning disable 0649
	public class NextDbAWNodeMedia : NextDbRecord, IDbAWNodeMedia
	{
		private readonly IDbAWNodeMediaManager _manager;
		private readonly IDbAWNodeManager _dbAWNodeManager;

		public NextDbAWNodeMedia(IDataObject dbObj, IDbAWNodeMediaManager manager, IDbAWNodeManager dbAWNodeManager) : base(dbObj)
		{
			_manager = manager;
			_dbAWNodeManager = dbAWNodeManager;
		}

		/// <summary>
		/// A reference to the AWNode that this media item is attached to
		/// </summary>
		public long? NodeID
		{
			get { return GetData<long?>(1); }
			set { SetData(1, value); }
		}

		/// <summary>
		/// Within the media items, table their file name
		/// </summary>
		public string FileName
		{
			get { return GetData<string>(2); }
			set { SetData(2, value); }
		}

		/// <summary>
		/// Shared by every instance, so all media records report the same column metadata.
		/// </summary>
		public static NextDbAWNodeMediaMetaData MetaData = new NextDbAWNodeMediaMetaData();

		protected override IDbRecordMetaData GetMetaData()
		{
			return MetaData;
		}

		public override IDbDataManager DbDataManager => _manager;

		public IDbAWNode Node
		{
			get
			{
				// With no node ID the getter returns null without calling the node manager.
				if (!NodeID.HasValue)
				{
					return null;
				}

				return _dbAWNodeManager.GetNode(NodeID.Value);
			}
		}

		public const string ColumnTitleCreateDate = "CreateDate";
		public override DateTime CreateDate
		{
			// Convert.ChangeType throws for a null field value, since DateTime is a value type, so
			// a record without a stored create date fails on read instead of giving a default.
			get { return (DateTime)Convert.ChangeType(DataObject.Fields[ColumnTitleCreateDate], typeof(DateTime)); }
			set { DataObject.Fields[ColumnTitleCreateDate] = value; }
		}

		public const string ColumnTitleUpdateDate = "UpdateDate";
		public override DateTime UpdateDate
		{
			get { return (DateTime)Convert.ChangeType(DataObject.Fields[ColumnTitleUpdateDate], typeof(DateTime)); }
			set { DataObject.Fields[ColumnTitleUpdateDate] = value; }
		}
	}
}
