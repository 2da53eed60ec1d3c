/*
 * Manages citation (source) records: creating them with default fields, copying values between
 * stored sources and CitationData, and querying sources by master source, repository, media and
 * link state. A source created for a data object is linked through the citation link manager, so
 * the link counters stay in step. Queries go to the source provider, and the protected Get
 * overload wraps its raw objects as IDbSource instances. Some lookups that hit
 * DataIsNotAvailableException return an empty sequence or -1 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{



    public class DbCitationManager : DbDataManager, IDbCitationManager, IExtendedDbCitationManager
    {
        #region constructors

        public DbCitationManager(IVelbelioDatabaseNext nextDB, ISourceProvider sourceProvider)
            : base(nextDB)
        {
            _sourceProvider = sourceProvider;
        }
        #endregion constructors


        #region private fields
        /// <summary>
        /// Provider given at construction; it is also the base manager's DataProvider.
        /// </summary>
        private ISourceProvider _sourceProvider;
        #endregion private fields

        #region implementation of abstract members and overridings
        protected override IDataObjectProvider DataProvider
        {
            get { return SourceProvider; }
        }

        public ISourceProvider SourceProvider
        {
            get
            {
                return _sourceProvider;
            }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Source; }
        }

        protected override bool HaveOnSavedToBeCalled
        {
            // Attaching a CitationSaved handler is enough on its own to make this true.
            get { return base.HaveOnSavedToBeCalled || CitationSaved != null; }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            if (CitationSaved != null)
            {
                CitationSaved(this, e);
            }

        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return new NextDbSource(ido, this);
        }

        #endregion implementation of abstract members and overridings

        #region implementation of interface VELBELIO.Data.DB.IDbCitationManager
        /// <summary>
        /// Inserts a new source record; IncludeComment is stored as 1 or 0, and the media count
        /// starts at zero.
        /// </summary>
        public IDbSource CreateSource(bool includeComment)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict["IncludeComment"] = (includeComment ? 1 : 0);
            dict["MediaLinkedCounts"] = 0;
            dict["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
            dict["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
            dict["UID"] = "";
            return InsertNewDataObject<IDbSource>(dict);
        }

        public IDbSource CreateSource()
        {
            return CreateSource(false);
        }

        /// <summary>
        /// The source is created before linking because AddSource uses its ID. The data object is
        /// saved afterwards to persist changes AddSource made to it, such as a fact's SourceCount.
        /// </summary>
        public IDbSource CreateSource(IDbDataObject dataObject)
        {
            IDbSource source = CreateSource();
            NextDB.DbCitationLinkManager.AddSource(dataObject, source);
            dataObject.Save();
            return source;
        }

        public IDbSource Get(int id)
        {
            return (IDbSource)GetDataObject(id);
        }

        protected IDbSource Get(IDataObject ido)
        {
            return (IDbSource)base.Get(ido);
        }

        public IDbSource InsertObject(object[] data)
        {
            return (IDbSource)InsertDataObject(data);
        }

        public bool SaveObject(IDbSource dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbSource dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// Copies CitationData into dest, turning null or empty text into empty strings and an
        /// invalid PID into an empty string. A MasterSourceID equal to a null-string SourceID
        /// becomes 0, and each boolean is set when its flag bit is on in Info. dest is saved before
        /// any web link is created, and a link is added only when Url is non-empty.
        /// </summary>
        public IDbSource InitializeDbSourceWithCitationData(IDbSource dest, CitationData src)
        {
            dest.PID = src.PID.IsValid ? src.PID.ToString() : string.Empty;
            dest.Comment = string.IsNullOrEmpty(src.CitationText) ? string.Empty : src.CitationText;
            dest.Footnote = string.IsNullOrEmpty(src.Footnote) ? string.Empty : src.Footnote;
            dest.Abbreviated = string.IsNullOrEmpty(src.Abbreviation) ? string.Empty : src.Abbreviation;
            dest.PageNumber = string.IsNullOrEmpty(src.Location) ? string.Empty : src.Location;
            dest.MasterSourceID = src.MasterSourceID == (SourceID)(string)null ? 0 : (int)src.MasterSourceID;
            dest.IncludeComment = (src.Info & CitationInfo.IncludeComment) > 0;
            dest.IncludeWebLink = (src.Info & CitationInfo.IncludeWebLink) > 0;
            dest.Save();

            if (!string.IsNullOrEmpty(src.Url))
            {
                IDbWebLink webLink = NextDB.DbWebLinkManager.CreateWebLink(dest);
                webLink.Url = src.Url;
                webLink.Save();
            }

            return dest;
        }

        /// <summary>
        /// Reverse mapping: empty strings become null, and the Omit flags are derived from the
        /// stored text. For example, an empty Footnote with a non-empty Abbreviated gives Info
        /// containing OmitFootnote but not OmitAbbreviation. Info is rebuilt from scratch, so bits
        /// already set in dest are replaced. Only the first web link's Url is copied, and no web
        /// links gives null.
        /// </summary>
        public static CitationData InitializeCitationDataWithDbSource(CitationData dest, IDbSource src)
        {
            dest.ID = (SourceID)src.ID;
            // An empty PID becomes SourceID 0.
            dest.PID = !string.IsNullOrEmpty(src.PID) ? (SourceID)src.PID : (SourceID)0;
            dest.CitationText = (!string.IsNullOrEmpty(src.Comment)) ? src.Comment : null;
            dest.Footnote = (!string.IsNullOrEmpty(src.Footnote)) ? src.Footnote : null;
            dest.Abbreviation = (!string.IsNullOrEmpty(src.Abbreviated)) ? src.Abbreviated : null;
            dest.Location = (!string.IsNullOrEmpty(src.PageNumber)) ? src.PageNumber : null;
            dest.MasterSourceID = (SourceID)src.MasterSourceID;
            dest.Info = (src.IncludeComment ? CitationInfo.IncludeComment : CitationInfo.None);
            dest.Info |= (src.IncludeWebLink ? CitationInfo.IncludeWebLink : CitationInfo.None);
            dest.Info |= (string.IsNullOrEmpty(src.Footnote) ? CitationInfo.OmitFootnote : CitationInfo.None);
            dest.Info |= (string.IsNullOrEmpty(src.Abbreviated) ? CitationInfo.OmitAbbreviation : CitationInfo.None);
            dest.Url = src.WebLinks.Count > 0 ? src.WebLinks[0].Url : null;

            return dest;
        }


        public int SourceCount
        {
            // The provider's count is narrowed to int.
            get { return (int)_sourceProvider.GetCount(); }
        }

        public IList<IDbSource> GetAssociatedSources(IDbMasterSource masterSource)
        {
            return GetObjectsByFilter<IDbSource>("MasterSourceID = ?", masterSource.ID);
        }

        public IList<IDbSource> GetAssociatedSources(IDbRepository repository)
        {
            // Each raw object from the provider is turned into an IDbSource by the protected Get
            // overload.
            return
                SourceProvider.GetAssociatedSourcesByRepositoryID(repository.ID).ToList().ConvertAll(Get);
        }

        public long GetAssociatedSourcesCount(IDbRepository repository)
        {
            return SourceProvider.GetAssociatedSourcesCountByRepositoryID(repository.ID);
        }

        /// <summary>
        /// IDs are widened to long for the provider and the results are narrowed back to int; the
        /// input array is copied, not modified.
        /// </summary>
        public IList<int> GetAssociatedSourceIDsWhichContainsMedia(int[] masterSourceIDs, int mediaFileID)
        {
            long[] array = new long[masterSourceIDs.Length];
            masterSourceIDs.CopyTo(array, 0);
            return _sourceProvider.GetSourceObjectIDsWhichContainsMedia(array, mediaFileID).Select(i=>(int)i).ToList();
        }

        /// <summary>
        /// Never returns null: missing or unavailable data yields an empty array, and otherwise the
        /// provider's objects are wrapped so that Get converts each one.
        /// </summary>
        public IEnumerable<IDbSource> EnumerateAllObjects()
        {
            IEnumerable<IDbSource> dbEnumerable = null;
            try
            {
                IEnumerable<IDataObject> enumerator = _sourceProvider.GetAllSources();

                if (enumerator != null)
                    dbEnumerable = new NextDbEnumerable<IDbSource>(enumerator, Get);
            }
            catch (DataIsNotAvailableException)
            {
            }
            return dbEnumerable ?? new IDbSource[0];
        }

        /// <summary>
        /// Uses the same empty-array fallback as EnumerateAllObjects, applied to the provider's
        /// unlinked sources for filterType.
        /// </summary>
        public IEnumerable<IDbSource> GetUnlinkedSources(SourceListFilterType filterType)
        {
            IEnumerable<IDbSource> dbEnumerable = null;
            try
            {
                IList<IDataObject> enumerator = _sourceProvider.GetUnlinkedSources(filterType);
                if (enumerator != null)
                    dbEnumerable = new NextDbEnumerable<IDbSource>(enumerator, Get);
            }
            catch (DataIsNotAvailableException)
            {
            }
            return dbEnumerable ?? new IDbSource[0];
        }

        /// <summary>
        /// Reads the "formattedText" field of a prepared object; it serves as the text accessor of
        /// the sorted list built below.
        /// </summary>
        private String PreparedCitationTextAccessor(IDataObject ido)
        {
            return (String)ido["formattedText"];
        }

        /// <summary>
        /// A faulted provider task is rethrown with its inner exception, so the returned task
        /// faults with that exception instead of a nested AggregateException. Otherwise the result
        /// is wrapped in a searchable sorted list whose text comes from
        /// PreparedCitationTextAccessor.
        /// </summary>
        public System.Threading.Tasks.Task<IDbCitationsTextSortedList> CreatePrepareCitationSortedList(IDictionary<int, string> preparedData)
        {
            return _sourceProvider.CreatePreparedSourceTextList(preparedData)
            .ContinueWith(t => {
                if (t.Status == System.Threading.Tasks.TaskStatus.Faulted)
                    throw t.Exception.InnerException;

                return (IDbCitationsTextSortedList)new DbSearchableCitationsTextSortedList(t.Result,
                    new AccessorsDbObjectProvider<string>(PreparedCitationTextAccessor));
            });
        }

        public void FilterAndProcess(Action<IDbSource> action, String sqlFilter, params Object[] parameters)
        {
            FilterAndProcess<IDbSource>(action, sqlFilter, parameters);
        }

        public IList<IDbSource> GetAll()
        {
            return GetAll<IDbSource>();
        }

        #endregion implementation of interface VELBELIO.Data.DB.IDbCitationManager

        #region implementation of VELBELIO.Data.NextDB.Managers.Extended.IExtendedDbCitationManager
        /// <summary>
        /// Returns -1 when the provider reports data as not available; otherwise it returns the
        /// provider's result narrowed to int.
        /// </summary>
        public int FindCitation(string pid, string comment, string pageNumber, string url, string masterSourceStrRepres, string masterSourcePID, int? masterSourceId, FormatInfo masterSourceFormatter)
        {
            int citationId = -1;
            try
            {
              citationId = (int)_sourceProvider.FindCitation(pid, comment, pageNumber, url, masterSourceStrRepres, masterSourcePID, masterSourceId, masterSourceFormatter);
            }
            catch (DataIsNotAvailableException)
            {
                
            }
            return citationId;
        }


        /// <summary>
        /// Materializes the provider's tuples into a list, narrowing only the first item to int.
        /// </summary>
        public IList<Tuple<int, string, string, string, string>> GetCitationInfoForSpellCheck()
        {
            return _sourceProvider.GetCitationInfoForSpellCheck()
                .Select(x => new Tuple<int, string, string, string, string>((int)x.Item1, x.Item2, x.Item3, x.Item4, x.Item5)).ToList();
        }
        #endregion implementation of VELBELIO.Data.NextDB.Managers.Extended.IExtendedDbCitationManager

        #region implementation of events
        public event EventHandler<DataEventArgs> CitationSaved;
        #endregion implementation of events
    }
}
