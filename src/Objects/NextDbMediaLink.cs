/*
 * Exposes one media-link row as IDbMediaLink, tying a media file to a record elsewhere through a
 * link id and a link table id. Integer fields are read through the base GetInt32Data and written
 * straight into the data object, and the manager given at construction resolves the linked object.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
	public sealed class NextDbMediaLink : NextDbUpdateCreateSyncRecord, IDbMediaLink
	{
		public const string ColumnTitleLinkID = "LinkID";
		public const string ColumnTitleLinkTableID = "LinkTableID";
		public const string ColumnTitleMediaFileID = "MediaFileID";
		public const string ColumnTitlePrivate = "Private";
		public const string ColumnTitleFileOrder = "FileOrder";
		public const string ColumnTitleUID = "UID";

		private IDbMediaLinkManager _manager;

		public NextDbMediaLink(IDataObject dataObj, IDbMediaLinkManager manager)
			: base(dataObj)
		{
			_manager = manager;
		}

		protected override IDbRecordMetaData GetMetaData()
		{
			return MetaData;
		}

		public override IDbDataManager DbDataManager
		{
			get
			{
				return _manager;
			}
		}

		public static NextDbMediaLinkMetaData MetaData = new NextDbMediaLinkMetaData();

		int IDbMediaLink.MediaFileID
		{
			get
			{
				return GetInt32Data(ColumnTitleMediaFileID);
			}
			set
			{
				DataObject.Fields[ColumnTitleMediaFileID] = value;
			}
		}

		int IDbMediaLink.FileOrder
		{
			get
			{
				return GetInt32Data(ColumnTitleFileOrder);
			}
			set
			{
				DataObject.Fields[ColumnTitleFileOrder] = value;
			}
		}

		int IComparable.CompareTo(object obj)
		{
			// Ordering is by each object's ToString text, not by FileOrder; any other type, or
			// null, throws ArgumentException.
			IDbMediaLink o = (obj as IDbMediaLink);
			if (o != null)
			{
				return this.ToString().CompareTo(o.ToString());
			}
			else
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
				throw new System.ArgumentException(sb.ToString());
			}
		}

		int IDbLinkObject.LinkId
		{
			get
			{
				return GetInt32Data(ColumnTitleLinkID);
			}
			set
			{
				DataObject.Fields[ColumnTitleLinkID] = value;
			}
		}
		int IDbLinkObject.TableId
		{
			get
			{
				return GetInt32Data(ColumnTitleLinkTableID);
			}
			set
			{
				DataObject.Fields[ColumnTitleLinkTableID] = value;
			}
		}

		IDbDataObject IDbLinkObject.LinkedDataObject
		{
			get
			{
				// Resolved by the manager on each read rather than cached here.
				return _manager.GetLinkedObject(this);
			}
			set
			{
				// A null value clears both ids to 0; otherwise value must also implement
				// IDbDataObjectMetaData, or the cast on the next line throws.
				DataObject.Fields[ColumnTitleLinkID] = value == null ? 0 : value.ID;
				DataObject.Fields[ColumnTitleLinkTableID] = value == null ? 0 : ((IDbDataObjectMetaData)value).Table.LinkTableID;
				// Unlike the other setters, this one persists at once, so both id fields are saved
				// together.
				Save();
			}
		}
	}
}
