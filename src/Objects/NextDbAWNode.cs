using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
	#pragma warning disable 0649
	/// <summary>
	/// Research-workspace node; its fields are read by ordinal through GetData and SetData, and
	/// related nodes and media are resolved through the managers.
	/// </summary>
	public class NextDbAWNode : NextDbRecord, IDbAWNode
	{
		private readonly IDbAWNodeManager _manager;
		private readonly IDbAWNodeMediaManager _dbAWNodeMediaManager;
		private readonly IDbMediaFileManager _dbMediaFileManager;

		public NextDbAWNode(IDataObject dbObj, IDbAWNodeManager manager, IDbAWNodeMediaManager dbAwNodeMediaManager, IDbMediaFileManager dbMediaFileManager) : base(dbObj)
		{
			_manager = manager;
			_dbMediaFileManager = dbMediaFileManager;
			_dbAWNodeMediaManager = dbAwNodeMediaManager;
		}

		/// <summary>
		/// One metadata instance is shared by all nodes.
		/// </summary>
		public static NextDbAWNodeMetaData MetaData = new NextDbAWNodeMetaData();

		protected override IDbRecordMetaData GetMetaData()
		{
			return MetaData;
		}

		public override IDbDataManager DbDataManager => _manager;

		/// <summary>
		/// Within the data tree table the parent ID of a node
		/// </summary>
		public long? ParentID
		{
			// Null for a root node, as ParentNode shows.
			get { return GetData<long?>(1); }
			set { SetData(1, value); }
		}

		/// <summary>
		/// An optional <see cref="IDbMediaFile"/> which is used as the node card thumbnail
		/// </summary>
		public long? MediaFileID
		{
			get { return GetData<long?>(2); }
			set { SetData(2, value); }
		}

		/// <summary>
		/// Type of object at that particular node card
		/// </summary>
		public DbAWNodeObjectType ObjectType
		{
			get
			{
				// Stored as the enum name. Enum.TryParse also accepts numeric text, so a number
				// outside the enum is returned as it stands.
				if (!Enum.TryParse(GetData<string>(3), out DbAWNodeObjectType nodeType))
				{
					// If the above type is missing, or invalid, default to text
					return DbAWNodeObjectType.Text;
				}

				return nodeType;
			}
			// Written as the name, so DbAWNodeObjectType.Text is stored as "Text".
			set { SetData(3, value.ToString()); }
		}

		/// <summary>
		/// An integer that represents the count of all nodes directly and indirectly connected to that node
		/// i.e. the children of that node and their
		/// </summary>
		public long ActiveChildren
		{
			get { return GetData<long>(4); }
			set { SetData(4, value); }
		}

		/// <summary>
		/// A payload Json object -> this should be loaded and parsed to produce nodes with references to entities outside of the data tree
		/// i.e. media, last visited page, a searched regex, etc.
		/// 
		/// Anything goes, so long as it has meaning to AW
		/// </summary>
		public string Payload
		{
			get { return GetData<string>(5); }
			set { SetData(5, value); }
		}

		public IDbMediaFile MediaFile
		{
			get
			{
				if (!MediaFileID.HasValue)
				{
					return null;
				}

				// The ID is stored as a long and narrowed to int for the manager.
				return _dbMediaFileManager.Get((int)MediaFileID.Value);
			}
		}

		public IDbAWNode ParentNode
		{
			get
			{
				if (!ParentID.HasValue)
				{
					// A root node
					return null;
				}

				return _manager.GetNode(ParentID.Value);
			}
		}

		/// <summary>
		/// Queried on every read, with no caching; ChildrenNodes works the same way.
		/// </summary>
		public IList<IDbAWNodeMedia> NodeMedia => _dbAWNodeMediaManager.GetNodeMedia(ID);

		public IList<IDbAWNode> ChildrenNodes => _manager.GetChildrenNodes(this);

		public const string ColumnTitleCreateDate = "CreateDate";
		public override DateTime CreateDate
		{
			// The stored value is converted on each read, so text or another date type still
			// yields a DateTime; a missing value throws.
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
