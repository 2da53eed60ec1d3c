/*
 * Wraps one master-source record: a base-class data object read and written by column name or by
 * the column index from NextDbMasterSourceMetaData. Text getters turn a stored null into an empty
 * string, and most setters store an empty string as null, so the two sides normalise blanks to
 * each other. Repository, media, associated-source and media-count members query managers reached
 * through the injected manager's NextDB, so each call goes back to a manager. Template data is
 * kept in the TemplateData column as a small XML document and is cached in memory after the first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;


namespace VELBELIO.Data.NextDB.Objects {

	public class NextDbMasterSource : NextDbRecord, IDbMasterSource {

		public static new NextDbMasterSourceMetaData MetaData = new NextDbMasterSourceMetaData();

		public const string ColumnTitleTitle = "Title";
		public const string ColumnTitleAuthor = "Author";
		public const string ColumnTitlePublisher = "PublisherName";
		public const string ColumnTitlePublisherLocation = "PublisherLocation";
		public const string ColumnTitlePublishDate = "PublishDate";
		public const string ColumnTitleRepositoryId = "RepositoryID";
		public const string ColumnTitleCallNumber = "CallNumber";
		public const string ColumnTitleComments = "Comments";
		public const string ColumnTitlePID = "PID";
		public const string ColumnTitleSourceType = "SourceType";
		public const string ColumnTitleData = "TemplateData";
		public const string ColumnTitleCreateDate = "CreateDate";
		public const string ColumnTitleUpdateDate = "UpdateDate";
		public const string ColumnTitleUID = "UID";

		/// <summary>
		/// Cache for the parsed TemplateData column; null means not parsed yet or cleared by the
		/// setter.
		/// </summary>
		private object[] _templateData;

		private IDbMasterSourceManager _manager;

		/// <summary>
		/// The data object goes to the base record; the manager is kept for DbDataManager and for
		/// every NextDB lookup below.
		/// </summary>
		public NextDbMasterSource(IDataObject masterSourceObj, IDbMasterSourceManager manager) : base(masterSourceObj) {
			_manager = manager;
		}

		protected override IDbRecordMetaData GetMetaData() {
			return MetaData;
		}

		public override IDbDataManager DbDataManager {
			get { return _manager; }
		}

		string IDbMasterSource.Title {
			// Unlike the other text setters, Title stores an empty string rather than null for
			// blank input, so its column is only null if something else wrote it.
			get { return (string) DataObject.get_Fields(ColumnTitleTitle) ?? String.Empty; }
			set { DataObject.set_Fields(ColumnTitleTitle, value ?? String.Empty); }
		}
		string IDbMasterSource.Author {
			get { return (string) DataObject.get_Fields(ColumnTitleAuthor) ?? String.Empty; }
			// An empty or null value is stored as null, and the getter maps null back to "", so
			// callers never see a null Author.
			set { DataObject.set_Fields(ColumnTitleAuthor, String.IsNullOrEmpty(value) ? null : value); }
		}
		string IDbMasterSource.PublisherName {
			get { return (string) DataObject.get_Fields(ColumnTitlePublisher) ?? String.Empty; }
			set { DataObject.set_Fields(ColumnTitlePublisher, String.IsNullOrEmpty(value) ? null : value); }
		}
		string IDbMasterSource.PublisherLocation {
			get { return (string) DataObject.get_Fields(ColumnTitlePublisherLocation) ?? String.Empty; }
			set { DataObject.set_Fields(ColumnTitlePublisherLocation, String.IsNullOrEmpty(value) ? null : value); }
		}
		string IDbMasterSource.PublishDate {
			get { return (string)DataObject.get_Fields(ColumnTitlePublishDate) ?? String.Empty; }
			set { DataObject.set_Fields(ColumnTitlePublishDate, String.IsNullOrEmpty(value) ? null : value); }
		}
		int IDbMasterSource.RepositoryID {
			get { return GetNInt32Data(ColumnTitleRepositoryId) ?? 0; }
			// Zero and "no repository" mean the same thing: 0 is stored as null, and a null column
			// reads back as 0.
			set { DataObject.set_Fields(ColumnTitleRepositoryId, value == 0 ? (int?)null : value); }
		}
		IDbRepository IDbMasterSource.Repository {
			// Resolved on every read by passing RepositoryID to the repository manager, so the
			// result follows the current ID; the setter only stores the ID, or 0 for null.
			get { return _manager.NextDB.DbRepositoryManager.Get(((IDbMasterSource) this).RepositoryID); }
			set { ((IDbMasterSource) this).RepositoryID = (value == null ? 0 : value.ID); }
		}
		string IDbMasterSource.CallNumber {
			get { return (string) DataObject.get_Fields(ColumnTitleCallNumber) ?? String.Empty; }
			set { DataObject.set_Fields(ColumnTitleCallNumber, String.IsNullOrEmpty(value) ? null : value); }
		}
		string IDbMasterSource.Comments {
			// Reads by column index through the metadata, not by column name like the neighbouring
			// properties.
			get { return GetData<string>(NextDbMasterSourceMetaData.ColumnComments) ?? String.Empty; }
			set { SetData(NextDbMasterSourceMetaData.ColumnComments, String.IsNullOrEmpty(value) ? null : value); }
		}
		string IDbMasterSource.PID {
			get { return (string) DataObject.get_Fields(ColumnTitlePID) ?? String.Empty; }
			set { DataObject.set_Fields(ColumnTitlePID, String.IsNullOrEmpty(value) ? null : value); }
		}
		int IDbMasterSource.SourceType {
			get { return GetInt32Data(ColumnTitleSourceType); }
			set { DataObject.set_Fields(ColumnTitleSourceType, value); }
		}
		string IDbMasterSource.SourceData {
			get { return (string) DataObject.get_Fields(ColumnTitleData) ?? String.Empty; }
		}

        object[] IDbMasterSource.TemplateData {
			get {
				// Parses only on the first read, and only when SourceType is above zero; with
				// SourceType 0 and nothing cached, the result is null.
				if ((_templateData == null) && (int)DataObject.get_Fields(ColumnTitleSourceType) > 0) {
					object[] templateData = DeserializeTemplateData(GetData<string>(NextDbMasterSourceMetaData.ColumnData) ?? string.Empty);
					_templateData = templateData;
				}
				return _templateData;
			}
			set {
				// Clearing the cache makes the next read parse the stored XML again, so what it
				// returns is the round-tripped form, not the array passed in.
				_templateData = null;
				SetData(NextDbMasterSourceMetaData.ColumnData, value == null ? null : SerializeTemplateData(value));
			}
		}
		IList<IDbSource> IDbMasterSource.AssociatedSources {
			get { return _manager.NextDB.DbCitationManager.GetAssociatedSources(this); }
		}

		IDbMediaFile IDbMasterSource.CreateMediaFile() {
			return _manager.NextDB.DbMediaFileManager.CreateMediaFile(this, -1);
		}
		bool IDbMasterSource.AddMediaFile(IDbMediaFile mediaFile) {
			return _manager.NextDB.DbMediaLinkManager.AddMediaFile(this, mediaFile, -1);
		}
		void IDbMasterSource.Remove(IDbMediaFile mediaFile) {
			_manager.NextDB.DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
		}
		IList<IDbMediaFile> IDbMasterSource.MediaFiles {
			get { return _manager.NextDB.DbMediaFileManager.GetMediaFiles(this); }
		}
		IList<long> IDbMasterSource.MediaFilesIds(bool includePrivate) {
			return _manager.NextDB.DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
		}
		IDbMediaLink IDbMasterSource.GetMediaLink(int mediaId) {
			return _manager.NextDB.DbMediaLinkManager.GetMediaLink(mediaId, this);
		}

		/// <summary>
		/// Ordering uses ToString() text of both objects; any object that is not an IDbMasterSource
		/// raises ArgumentException.
		/// </summary>
		int IComparable.CompareTo(object obj) {
			IDbMasterSource dbMasterSource = obj as IDbMasterSource;
			if (dbMasterSource != null) {
				return ToString().CompareTo(dbMasterSource.ToString());
			}
			StringBuilder text = new StringBuilder();
			text.AppendFormat("Object is not a(n) {0}", GetType().Name);
			throw new ArgumentException(text.ToString());
		}

		public override DateTime CreateDate {
			get { return (DateTime)DataObject.get_Fields(ColumnTitleCreateDate); }
			set { DataObject.set_Fields(ColumnTitleCreateDate, value); }
		}

		public override DateTime UpdateDate {
			get { return (DateTime)DataObject.get_Fields(ColumnTitleUpdateDate); }
			set { DataObject.set_Fields(ColumnTitleUpdateDate, value); }
		}

		#region IDbMediaCounter Members

		IList<IDbMediaCounter> IDbMediaCounter.UpLinkedMediaCounterObjects {
			// A master source has no up-linked counters; a new empty list is returned on every
			// call.
			get { return new List<IDbMediaCounter>(); }
		}

		int IDbMediaCounter.MediaDirectlyLinkedCount {
			get { return _manager.NextDB.DbMediaLinkManager.GetDirectlyLinkedMediaCount(this); }
			// Writes are ignored; the count always comes from the media link manager.
			set { }
		}

		int IDbMediaCounter.MediaIndirectlyLinkedCount {
			get { return _manager.NextDB.DbMediaLinkManager.GetIndirectlyLinkedMediaCount(this); }
			set { }
		}

		int IDbMediaCounter.MediaLinkedCount {
			// Makes two separate manager calls, direct then indirect, and adds the results.
			get { return ((IDbMediaCounter) this).MediaDirectlyLinkedCount + ((IDbMediaCounter) this).MediaIndirectlyLinkedCount; }
		}

		bool IDbMediaCounter.HasLinkedMedia {
			get { return _manager.NextDB.DbMediaLinkManager.HasAssociatedMedia(this); }
		}

		#endregion

		/// <summary>
		/// Null input returns null, and an empty string returns an empty array. Otherwise the text
		/// of each "f" element becomes one string item.
		/// </summary>
		public static object[] DeserializeTemplateData(string s) {
			if (s == null) {
                return null;
			}
			List<object> dataList = new List<object>();
			if (!string.IsNullOrEmpty(s)) {
				try {
					// DTD content is ignored and no resolver is set, so external entities are not
					// fetched. XPathDocument parses the whole text before the loop, so malformed
					// XML hits the empty catch and yields an empty array.
					XPathNavigator xPathNavigator = new XPathDocument(XmlReader.Create(new System.IO.StringReader(s), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })).CreateNavigator();
					// "//f" matches f elements at any depth, in document order, not just children
					// of the root.
					XPathNodeIterator xPathNodeIterator = xPathNavigator.Select("//f");
					while (xPathNodeIterator.MoveNext()) {
						string text = xPathNodeIterator.Current.Value;
                        dataList.Add(text);
					}
				} catch {
				}
			}
			return dataList.ToArray();
		}

		/// <summary>
		/// Writes one "s" root element with one "f" child per array item, in array order.
		/// </summary>
		public static string SerializeTemplateData(object[] data) {
			StringBuilder sb = new StringBuilder();
			XmlWriter xmlWriter = XmlWriter.Create(sb);
			xmlWriter.WriteStartElement("s");
			foreach (object obj in data) {
				// DBNull becomes a null value, which writes an empty f element; any item that is
				// neither string nor DBNull fails this cast with InvalidCastException.
				string value = obj is DBNull ? null : (string) obj;
				xmlWriter.WriteElementString("f", value);
			}
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			// For example, {"a", DBNull.Value} produces <s><f>a</f><f /></s> after the XML
			// declaration, and DeserializeTemplateData turns it back into {"a", ""}, so DBNull
			// does not survive the round trip.
			return sb.ToString();
		}
	}
}
