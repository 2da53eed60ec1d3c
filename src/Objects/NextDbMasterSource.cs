/*
 * Wraps one MasterSource row and implements IDbMasterSource and IDbMediaCounter over it. Scalar
 * members read and write named fields of the data object, converting between the interface's empty
 * values (empty string, zero) and the stored form. Comments and TemplateData instead go through
 * index-based GetData and SetData, using positions from NextDbMasterSourceMetaData. The
 * repository, citation and media members hold no data and forward each call to managers reached
 * through _manager.NextDB. Template data is stored as a small XML document of f elements under an
 * s root and parsed lazily into a cached array.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    [Serializable()]
    public class NextDbMasterSource : NextDbUpdateCreateSyncRecord, IDbMasterSource
    {
        // Column titles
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
        public const string ColumnTitleUID = "UID";

        // Meta Data
        public static NextDbMasterSourceMetaData MetaData = new NextDbMasterSourceMetaData();
        
        /// <summary>
        /// Holds the parsed template values: the TemplateData getter fills it and the setter clears
        /// it. Null means not yet parsed.
        /// </summary>
        private object[] _templateData = null;
        /// <summary>
        /// Besides serving DbDataManager, this is the only route to the other managers used below,
        /// so every member that reaches NextDB through it throws if it is null.
        /// </summary>
        private IDbMasterSourceManager _manager = null;
        
        public NextDbMasterSource(IDataObject masterSourceObj, IDbMasterSourceManager manager) : base(masterSourceObj)
        {
            _manager = manager;
        }

        #region IDbRecord Members

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        #endregion

        #region IDbMasterSource Members

        string IDbMasterSource.Title
        {
            get { return (string) DataObject.Fields[ColumnTitleTitle] ?? String.Empty; }
            // Title differs from the fields below: null is stored as an empty string, whereas the
            // others store null for an empty value.
            set { DataObject.Fields[ColumnTitleTitle] = value ?? String.Empty; }
        }

        string IDbMasterSource.Author
        {
            get { return (string) DataObject.Fields[ColumnTitleAuthor] ?? String.Empty; }
            // Empty input is stored as a database null and read back as an empty string, so "" and
            // null round-trip the same way.
            set { DataObject.Fields[ColumnTitleAuthor] = String.IsNullOrEmpty(value) ? null : value; }
        }

        string IDbMasterSource.PublisherName
        {
            get { return (string) DataObject.Fields[ColumnTitlePublisher] ?? String.Empty; }
            set { DataObject.Fields[ColumnTitlePublisher] = String.IsNullOrEmpty(value) ? null : value; }
        }

        string IDbMasterSource.PublisherLocation
        {
            get { return (string) DataObject.Fields[ColumnTitlePublisherLocation] ?? String.Empty; }
            set { DataObject.Fields[ColumnTitlePublisherLocation] = String.IsNullOrEmpty(value) ? null : value; }
        }

        string IDbMasterSource.PublishDate
        {
            get { return (string) DataObject.Fields[ColumnTitlePublishDate] ?? String.Empty; }
            set { DataObject.Fields[ColumnTitlePublishDate] = String.IsNullOrEmpty(value) ? null : value; }
        }

        int IDbMasterSource.RepositoryID
        {
            // Callers cannot tell zero from a missing value: a stored null reads as 0, and
            // assigning 0 stores null.
            get { return GetNInt32Data(ColumnTitleRepositoryId) ?? 0; }
            set { DataObject.Fields[ColumnTitleRepositoryId] = value == 0 ? (int?) null : value; }
        }

        IDbRepository IDbMasterSource.Repository
        {
            // Looks the repository up by the current RepositoryID, so a source without one passes
            // 0 to the repository manager.
            get { return _manager.NextDB.DbRepositoryManager.Get(((IDbMasterSource)this).RepositoryID); }
            // A null repository clears the id through RepositoryID, which stores a database null.
            set { ((IDbMasterSource)this).RepositoryID = value == null ? 0 : value.ID; }
        }

        string IDbMasterSource.CallNumber
        {
            get { return (string) DataObject.Fields[ColumnTitleCallNumber] ?? String.Empty; }
            set { DataObject.Fields[ColumnTitleCallNumber] = String.IsNullOrEmpty(value) ? null : value; }
        }

        string IDbMasterSource.Comments
        {
            // Uses column position 8 from the metadata rather than a title, so it depends on the
            // column order in NextDbMasterSourceMetaData.
            get { return GetData<string>(NextDbMasterSourceMetaData.ColumnComments) ?? String.Empty; }
            set { SetData(NextDbMasterSourceMetaData.ColumnComments, String.IsNullOrEmpty(value) ? null : value); }
        }

        string IDbMasterSource.PID
        {
            get { return (string) DataObject.Fields[ColumnTitlePID] ?? String.Empty; }
            set { DataObject.Fields[ColumnTitlePID] = String.IsNullOrEmpty(value) ? null : value; }
        }

        int IDbMasterSource.SourceType
        {
            get { return GetInt32Data(ColumnTitleSourceType); }
            set { DataObject.Fields[ColumnTitleSourceType] = value; }
        }

        string IDbMasterSource.SourceData
        {
            // Returns the raw serialized template text. It is read-only here and is written only
            // through the TemplateData setter.
            get { return (string) DataObject.Fields[ColumnTitleData] ?? String.Empty; }
        }

        object[] IDbMasterSource.TemplateData
        {
            get
            {
                // Parses only when nothing is cached and SourceType is above zero. For SourceType
                // 0 or below, the getter returns null.
                if (_templateData == null && GetInt32Data(ColumnTitleSourceType) > 0)
                {
                    string s = GetData<string>(NextDbMasterSourceMetaData.ColumnData) ?? string.Empty;
                    object[] array = DeserializeTemplateData(s);
                    _templateData = array;
                }
                return _templateData;
            }
            set
            {
                _templateData = null; // clear out the cached data since it may be different
                // Null stores a database null. Otherwise the values are serialized; for example,
                // {"a", DBNull.Value} becomes an s element holding <f>a</f> followed by an empty f
                // element.
                SetData(NextDbMasterSourceMetaData.ColumnData, value == null ? null : SerializeTemplateData(value));
            }
        }

        IList<IDbSource> IDbMasterSource.AssociatedSources
        {
            get
            {
                return _manager.NextDB.DbCitationManager.GetAssociatedSources(this);
            }
        }

        IDbMediaFile IDbMasterSource.CreateMediaFile()
        {
            // The media members keep no state here. Each call goes to the media file or media link
            // manager with this source as the owner.
            return _manager.NextDB.DbMediaFileManager.CreateMediaFile(this, -1);
        }

        bool IDbMasterSource.AddMediaFile(IDbMediaFile mediaFile)
        {
            return _manager.NextDB.DbMediaLinkManager.AddMediaFile(this, mediaFile, -1);
        }

        void IDbMasterSource.Remove(IDbMediaFile mediaFile)
        {
            _manager.NextDB.DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
        }

        IList<IDbMediaFile> IDbMasterSource.MediaFiles
        {
        	get
        	{
                return _manager.NextDB.DbMediaFileManager.GetMediaFiles(this);
            }
        }

        IList<long> IDbMasterSource.MediaFilesIds(bool includePrivate)
        {
            return _manager.NextDB.DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
        }

        IDbMediaLink IDbMasterSource.GetMediaLink(int mediaId)
        {
            return _manager.NextDB.DbMediaLinkManager.GetMediaLink(mediaId, this);
        }

        #endregion

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            if (obj is IDbMasterSource)
            {
                // Ordering uses a culture-sensitive comparison of the two ToString results. Null,
                // or any object that is not an IDbMasterSource, raises ArgumentException.
                return this.ToString().CompareTo(obj.ToString());
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
            throw new ArgumentException(sb.ToString());
        }

        #endregion

        #region IDbMediaCounter Members

        IList<IDbMediaCounter> IDbMediaCounter.UpLinkedMediaCounterObjects
        {
            // Returns a new empty list on every call, so a master source reports no counter
            // objects above it.
            get { return new List<IDbMediaCounter>(); }            
        }

        int IDbMediaCounter.MediaDirectlyLinkedCount
        {
            get { return _manager.NextDB.DbMediaLinkManager.GetDirectlyLinkedMediaCount((IDbMasterSource) this); }
            // Counts are queried from the link manager on each read, so assignments are ignored.
            set {} // no caching implemented
        }

        int IDbMediaCounter.MediaIndirectlyLinkedCount
        {
            get { return _manager.NextDB.DbMediaLinkManager.GetIndirectlyLinkedMediaCount((IDbMasterSource) this); }
            set {} // no caching implemented
        }

        int IDbMediaCounter.MediaLinkedCount
        {
            // Sum of two separate manager queries; for example, 2 direct and 3 indirect give 5.
            get { return ((IDbMediaCounter)this).MediaDirectlyLinkedCount + ((IDbMediaCounter)this).MediaIndirectlyLinkedCount; }
        }

        bool IDbMediaCounter.HasLinkedMedia
        {
            // Asked of the link manager directly rather than derived from MediaLinkedCount.
            get { return _manager.NextDB.DbMediaLinkManager.HasAssociatedMedia((IDbMasterSource) this); }            
        }

        #endregion

        /*
         * TemplateData must be serialized and Deserialized to accommodate
         * binary data within character (XML) data
         */
        public static object[] DeserializeTemplateData(string s)
        {
            // Null yields null, an empty string yields an empty array, and anything else is parsed
            // as XML.
            if (s == null)
                return null;

            List<object> properties = new List<object>();
            if (!String.IsNullOrEmpty(s))
            {
                try
                {
                    var reader = new StringReader(s);
                    // DTDs are prohibited and no resolver is set, so a document containing a DTD
                    // throws and lands in the empty catch.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    // XPathDocument loads the whole text before any node is read, so malformed XML
                    // fails here and the method returns an empty array.
                    var doc = new XPathDocument(XmlReader.Create(reader, settings));
                    var nav = doc.CreateNavigator();
                    // Selects f elements at any depth, in document order, and takes each one's
                    // text value. An empty f element therefore comes back as "" rather than
                    // DBNull; "<s><f>a</f><f/></s>" gives {"a", ""}.
                    var nodes = nav.Select("//f");
                    while (nodes.MoveNext())
                    {
                        var temp = nodes.Current.Value;
                        properties.Add(temp);
                    }
                }
                catch
                {
                    // ignored
                }
            }
            return properties.ToArray();
        }

        public static string SerializeTemplateData(object[] data)
        {
            StringBuilder sb = new StringBuilder();

            XmlWriter writer = XmlWriter.Create(sb);
            writer.WriteStartElement("s");

            foreach (object o in data)
            {
                // DBNull becomes an empty f element, and every other value is cast to string, so a
                // non-string element throws InvalidCastException. A null array throws at the loop
                // before anything is written.
                string val = o is DBNull ? null : (string)o;
                writer.WriteElementString("f", val);
            }

            writer.WriteEndElement();
            // Closing flushes the writer into sb, and the text is read only after that.
            writer.Close();

            return sb.ToString();
        }
    }
}
