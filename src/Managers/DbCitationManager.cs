/*
 * Manages citation (source) records: it creates new source rows with default values, copies fields
 * between stored sources and CitationData, and wraps source-provider queries. Most query methods
 * catch DataIsNotAvailableException, pass it to HandleException and then return an empty or
 * default result instead of throwing. The constructor stores the provider before calling
 * OnProviderSetup, because DataProvider and SourceProvider both read that field. After a save,
 * OnSaved runs the base handling and then raises CitationSaved. HaveOnSavedToBeCalled reports that
 * this notification is needed while any handler is attached.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    using DB;
    using DF.DataObjects;
    using DF.DataObjectProvider;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Objects;
    using TaldaTor.Shared;
    using TaldaTor.Shared.Interfaces;
    using System.Collections.Specialized;
    using Commands;
    using Extended;
    using VELBELIO.Data.NextDB.Sort;
    using VELBELIO.Shared;
    using System.Threading.Tasks;
    
    /// <summary>
    /// Summary description for DbCitationManager.
    /// </summary>
    public class DbCitationManager : DbDataManager, IDbCitationManager, IExtendedDbCitationManager
    {
        /// <summary>
        /// Source provider
        /// </summary>
        private ISourceProvider _sourceProvider;

        /// <summary>
        /// Implements method from AutoTryDataObject
        /// </summary>
        /// <param name="ido">Source DataObject that has containing data</param>
        /// <returns>New Source DB data object</returns>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            // Every provider data object handled by this manager is wrapped in a NextDbSource tied
            // to this manager, so the Get overloads can cast the result to IDbSource.
            return new NextDbSource(ido, this);
        }
        
        #region Events

        /// <summary>
        /// Raised by OnSaved after the base save handling has finished, with the same event data.
        /// </summary>
        public event EventHandler<DataEventArgs> CitationSaved;

        #endregion

        #region Init

        /// <summary>
        /// Gets history command description builder.
        /// </summary>
        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        /// <summary>
        /// The history command builder is created for this manager type and the exception notifier
        /// is attached to the source provider.
        /// </summary>
        public DbCitationManager(IVelbelioDatabaseNext nextDB, ISourceProvider sourceProvider)
            : base(nextDB)
        {
            // Must be assigned before OnProviderSetup and before any base data operation, since
            // DataProvider returns this field.
            _sourceProvider = sourceProvider;   
            
            //Command builder
            this.HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbCitationManager>();

            // Exceptions notificator
            OnProviderSetup(_sourceProvider);
        }

        /// <summary>
        /// Get base provider.
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            // Routes every base-class data operation (insert, save, remove, filter) through the
            // source provider.
            get { return this.SourceProvider; }
        }

        /// <summary>
        /// Gets Source provider.
        /// </summary>
        /// <value>
        /// Source provider.
        /// </value>
        public ISourceProvider SourceProvider
        {
            get { return _sourceProvider; }
        }
        
        /// <summary>
        /// Gets database metadata for current object.
        /// </summary>
        /// <value>
        /// Metadata for database
        /// </value>
        protected override IDbDataObjectMetaData MetaData
        {
            // Supplies the source table metadata that the base class uses to map columns for this
            // manager.
            get { return NextDbUtil.Source; }
        }

        #endregion
        
        protected override bool HaveOnSavedToBeCalled
        {
            // Adds attached CitationSaved handlers to the base condition, so a subscriber alone
            // makes this true.
            get { return base.HaveOnSavedToBeCalled || CitationSaved != null; }
        }

        /// <summary>
        /// Handler for <c>Saved</c> event.
        /// </summary>
        /// <param name="e">event data</param>
        protected override void OnSaved(VELBELIO.Data.DB.DataEventArgs e)
        {
            base.OnSaved(e);

            // With no subscribers the event is skipped; the base OnSaved call above still runs.
            if (CitationSaved != null)
            {
                CitationSaved(this, e);
            }
        }
        
        #region IDbCitationManager Members

        /// <summary>
        /// Builds the initial column values and inserts a new source row straight away, so the
        /// returned source already exists in the database.
        /// </summary>
        public IDbSource CreateSource(bool includeComment)
        {
            var initValue = new Dictionary<string, object>();
            var now = DateTimeProvider.Instance.CurrentUTC;
            // The flag is stored as an integer column: true becomes 1, false becomes 0.
            initValue["IncludeComment"] = includeComment ? 1 : 0;
            initValue["MediaLinkedCounts"] = (Int32)0;
            // Create and update dates share one UTC reading, so a fresh row shows identical
            // timestamps.
            initValue["CreateDate"] = now;
            initValue["UpdateDate"] = now;
            // Stamps the row with the current sync version, so it falls inside sync-version ranges
            // that include that version.
            initValue["SyncVersion"] = NextDB.SyncVersionManager.Version;
            initValue["UID"] = String.Empty;

            // Inserts with only these columns set; the caller fills the text fields and saves
            // again, as InitializeDbSourceWithCitationData does.
            return this.InsertNewDataObject<IDbSource>(initValue);
        }

        public IDbSource CreateSource()
        {
            // New sources default to IncludeComment = false.
            return this.CreateSource(false);
        }

        public IDbSource CreateSource(IDbDataObject dataObject)
        {
            IDbSource source = this.CreateSource();
            // The source is already inserted; this links it to the given object, and the object is
            // then saved so the link is stored with it.
            this.NextDB.DbCitationLinkManager.AddSource(dataObject, source);

            dataObject.Save();
            return source;
        }

        public IDbSource Get(Int32 id)
        {
            // Any object returned for the ID is cast to IDbSource; an object of another type
            // causes InvalidCastException.
            return (IDbSource)GetDataObject(id);
        }

        protected IDbSource Get(IDataObject ido)
        {
            // Used as the converter delegate that turns raw provider objects into IDbSource
            // wrappers in the list and enumeration methods below.
            return (IDbSource)base.Get(ido);
        }

        public IDbSource InsertObject(object[] data)
        {
            return (IDbSource)InsertDataObject(data);
        }
        public Boolean SaveObject(IDbSource dbDO)
        {
            return SaveDataObject(dbDO);
        }

        /// <summary>
        /// Remove database object.
        /// </summary>
        /// <param name="dbDO">Database object</param>
        /// <returns>Return true when data object has been removed</returns>
        public Boolean RemoveObject(IDbSource dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// Copies a CitationData into an existing source, turning nulls into empty strings. An
        /// invalid PID is stored as an empty string and a null MasterSourceID as 0. The source is
        /// saved before any web link is created.
        /// </summary>
        public IDbSource InitializeDbSourceWithCitationData(IDbSource dest, CitationData src)
        {
             //PID
            dest.PID = src.PID.IsValid ? src.PID.ToString() : String.Empty;

            dest.Comment = src.CitationText ?? String.Empty;
            dest.Footnote = src.Footnote ?? String.Empty;
            dest.Abbreviated = src.Abbreviation ?? String.Empty;            
            dest.PageNumber = src.Location ?? String.Empty;
            // Example: MasterSourceID null gives 0, and 42 gives 42.
            dest.MasterSourceID = src.MasterSourceID != null ? (Int32)src.MasterSourceID : 0;
            
            //flags
            dest.IncludeComment = (src.Info & CitationInfo.AllowNoComment) > 0;
            // Each flag is true when its CitationInfo bit is set.
            // InitializeCitationDataWithDbSource sets the same two bits from these properties, so
            // the two methods mirror each other.
            dest.IncludeWebLink = (src.Info & CitationInfo.AllowNoWebLink) > 0;

            // Saves the source fields before the web link is created against it.
            dest.Save();

            // A link is only added for a non-empty Url. Existing web links on the source are
            // neither updated nor removed, so calling this again with a Url adds another link.
            if (!string.IsNullOrEmpty(src.Url))
            {
                IDbWebLink webLink = NextDB.DbWebLinkManager.CreateWebLink(dest);
                webLink.Url = src.Url;
                webLink.Save();
            }

            return dest;
        }

        static public CitationData InitializeCitationDataWithDbSource(
            CitationData dest, 
            IDbSource src)
        {
            // Only the first web link is used; a source with no links gives a null Url.
            var webLinkUrl = src.WebLinks.Count > 0 ? src.WebLinks[0].Url : null;
            return InitializeCitationDataWithDbSource(dest, src, webLinkUrl);
        }
        
        static public CitationData InitializeCitationDataWithDbSource(
            CitationData dest, 
            IDbSource src,
            String webLinkUrl)
        {
            dest.ID = (SourceID)src.ID;
            // An empty PID becomes 0; otherwise the string is converted to SourceID.
            dest.PID = !String.IsNullOrEmpty(src.PID) ? (SourceID)src.PID : 0;
            
            // Empty strings become null here, the reverse of InitializeDbSourceWithCitationData.
            // For example, a stored "" comes back as null, and writing it back stores "" again.
            dest.CitationText = (String.IsNullOrEmpty(src.Comment)) 
                ? null : src.Comment;
            dest.Footnote = (String.IsNullOrEmpty(src.Footnote))
                ? null : src.Footnote;
            dest.Abbreviation = (String.IsNullOrEmpty(src.Abbreviated))
                ? null : src.Abbreviated;
            dest.Location = (String.IsNullOrEmpty(src.PageNumber))
                ? null : src.PageNumber;
            
            // Info is rebuilt from scratch. AllowNoFootnote and AllowNoAbbreviation are set when
            // those texts are empty. Example: IncludeComment true, IncludeWebLink false and an
            // empty footnote give AllowNoComment | AllowNoFootnote.
            dest.MasterSourceID = src.MasterSourceID;

            //flags
            dest.Info =
                (src.IncludeComment ? CitationInfo.AllowNoComment : 0)
                | (src.IncludeWebLink ? CitationInfo.AllowNoWebLink : 0)
                | (String.IsNullOrEmpty(src.Footnote) ? CitationInfo.AllowNoFootnote : 0)
                | (String.IsNullOrEmpty(src.Abbreviated) ? CitationInfo.AllowNoAbbreviation : 0);
            // Taken from the caller and may be null; the two-argument overload passes the first
            // web link's Url.
            dest.Url = webLinkUrl;

            return dest;
        }

        public Int32 SourceCount
        {
            get
            {
                var count = 0;

                try
                {
                    // The provider count is cast to Int32. When data is unavailable, count stays 0
                    // after the exception is handled.
                    count = (Int32)_sourceProvider.GetCount(false);
                }
                catch (DataIsNotAvailableException ex)
                {
                    HandleException(ex);
                }
                
                return count;
            }
        }

        /// <summary>
        /// Get list of associated sources
        /// </summary>
        /// <param name="masterSource">Master Source</param>
        /// <returns></returns>
        public IList<IDbSource> GetAssociatedSources(IDbMasterSource masterSource)
        {
            // The master source ID fills the single ? placeholder of the filter.
            return this.GetObjectsByFilter<IDbSource>(
                "MasterSourceID = ?",
                masterSource.ID);
        }

        /// <summary>
        /// Get list of associated sources
        /// </summary>
        /// <param name="repository">Repository</param>
        /// <returns></returns>
        public IList<IDbSource> GetAssociatedSources(IDbRepository repository)
        {
            IList<IDbSource> result = null;
            try
            {
                // The provider returns raw data objects for the repository, and each is wrapped
                // through the protected Get overload.
                result =
                    SourceProvider
                        .GetAssociatedSourcesByRepositoryID(repository.ID)
                        .ToList()
                        .ConvertAll(new Converter<IDataObject, IDbSource>(this.Get));
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            // Returns an empty list when the exception was handled and result was never assigned.
            return result ?? new List<IDbSource>();
        }

        /// <summary>
        /// Get count of associated sources
        /// </summary>
        /// <param name="repository">Repository</param>
        /// <returns></returns>
        public long GetAssociatedSourcesCount(IDbRepository repository)
        {
            long count = 0;
            try
            {
                // Stays 0 when data is unavailable.
                count = SourceProvider.GetAssociatedSourcesCountByRepositoryID(repository.ID);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            return count;
        }

        /// <summary>
        /// Gets IDs of sources that link master sources with passed IDs and media file with passed id.
        /// </summary>
        /// <param name="masterSourceIDs">IDs of master sources.</param>
        /// <param name="mediaFileID">ID of media file.</param>
        /// <returns></returns>
        public IList<int> GetAssociatedSourceIDsWhichContainsMedia(int[] masterSourceIDs, int mediaFileID)
        {
            // The provider takes long IDs, so the int array is widened into a new long array of
            // the same length.
            var ids = new long[masterSourceIDs.Length];
            masterSourceIDs.CopyTo(ids, 0);
            
            IList<int> result = null;

            try
            {
                result = _sourceProvider.GetSourceObjectIDsWhichContainsMedia(ids, mediaFileID).Cast<int>().ToList();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);

                // Unlike most methods here, the empty result is assigned inside the catch block.
                result = new List<int>();
            }

            return result;
        }

        /// <summary>
        /// Enumerates all data objects.
        /// </summary>
        /// <returns>Enumerator of IDbSource objects.</returns>
        public IEnumerable<IDbSource> EnumerateAllObjects()
        {
            IEnumerable<IDbSource> result = null;

            try
            {
                IEnumerable<IDataObject> individual = _sourceProvider.GetAllSources();
                if (individual != null)
                {
                    // Wraps the provider sequence so each element is converted by Get; a null
                    // sequence leaves result null.
                    result = new NextDbEnumerable<IDbSource>(individual, this.Get);
                }                
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            // A null sequence and unavailable data both yield an empty array.
            return result ?? new IDbSource[] { };
        }

        /// <summary>
        /// Gets All non-linked to Repository, Media and Events (non-evidences) 
        /// sources stored in the Citation manager depending on the filter type.
        /// </summary>
        /// <param name="filterType">Filter type.</param>
        /// <returns>IEnumerator that iterates through the sources.</returns>
        public IEnumerable<IDbSource> GetUnlinkedSources(SourceListFilterType filterType)
        {
            IEnumerable<IDbSource> result = null;

            try
            {
                IList<IDataObject> dataSources = _sourceProvider.GetUnlinkedSources(filterType);
                if (dataSources != null)
                {
                    // Same wrapping as EnumerateAllObjects, applied to the filtered unlinked list.
                    result = new NextDbEnumerable<IDbSource>(dataSources, this.Get);
                }
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return result ?? new IDbSource[] { };
        }

        private string PreparedCitationTextAccessor(IDataObject ido)
        {
            // Reads the pre-formatted citation text field that the sorted list uses as its sort
            // key.
            return (string) ido["formattedText"];
        }

        public Task<IDbCitationsTextSortedList> CreatePrepareCitationSortedList(IDictionary<Int32, string> preparedData)
        {
            // The continuation runs after the provider has built the prepared text list, whether
            // it succeeded or failed.
            return _sourceProvider.CreatePreparedSourceTextList(preparedData)
                .ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.Faulted)
                    {
                        // Rethrows the provider's inner exception, so the returned task faults
                        // with that exception inside its AggregateException rather than a doubly
                        // nested one.
                        throw t.Exception.InnerException;
                    }

                    // Wraps the provider result in a searchable sorted list. The accessor reads
                    // formattedText from each object, and the manager's exception notifier is
                    // passed along.
                    return (IDbCitationsTextSortedList) new DbSearchableCitationsTextSortedList(t.Result,
                        new AccessorsDbObjectProvider<string>(PreparedCitationTextAccessor, null), GetExceptionNotifyee()
                        );
                });
        }

        #endregion

        #region IExtendedDbCitationManager implementation
        
        /// <summary>
        /// Filter and process citations
        /// </summary>
        /// <param name="action">Action to perform for the item</param>
        /// <param name="sqlFilter">SQL filter that will be using for performing query.</param>
        /// <param name="parameters">Parameters that will be attached to request.</param>
        /// <exception cref="SqlFilterException">SQL is not correct.</exception>
        public void FilterAndProcess(Action<IDbSource> action, string sqlFilter, params object[] parameters)
        {
            // Delegates to the generic base filter, with IDbSource as the object type passed to
            // the action.
            this.FilterAndProcess<IDbSource>(action, sqlFilter, parameters);
        }

        /// <summary>
        /// Get all citations
        /// </summary>
        /// <returns>Collection of citations</returns>
        public IList<IDbSource> GetAll()
        {
            // Delegates to the generic base GetAll for source objects.
            return this.GetAll<IDbSource>();
        }

        #endregion

        #region ICitationService Members

        public Int32 FindCitation(string pid, string comment, string pageNumber, string url, string masterSourceStrRepres, string masterSourcePID, Int32? masterSourceId, FormatInfo masterSourceFormatter)
        {
            // -1 is returned when data is unavailable, because the provider call never assigns
            // result.
            Int32 result=-1;
            try
            {
                result = (Int32)_sourceProvider.FindCitation(pid, comment, pageNumber, url, masterSourceStrRepres, masterSourcePID, masterSourceId, masterSourceFormatter);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return result;
        }
        #endregion

        #region Implementation of Find information
        /// <summary>
        /// Get citation id by web link id
        /// </summary>
        /// <param name="webLinkId">Web link id</param>
        /// <returns>Collection of citation ids</returns>
        public IEnumerable<Int32> GetCitationIdByWebLinkId(Int32 webLinkId)
        {
            IEnumerable<Int32> result = null;
            try
            {
                // Each provider ID is cast to Int32 in a deferred Select.
                result = _sourceProvider.GetCitationIdByWebLinkId(webLinkId).Select(x => (Int32)x);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return result ?? Enumerable.Empty<Int32>();
        }
 #endregion

        #region ID Checker implementation

        /// <summary>
        /// Gets citation info[ID, Comment, Footnote, PageNumber and URL] for spell check.
        /// </summary>
        /// <returns>List of citation ids and text values.</returns>
        public IList<Tuple<Int32, string, string, string, string>> GetCitationInfoForSpellCheck()
        {
            IList<Tuple<Int32, string, string, string, string>> result = null;
            try
            {
                // Converts the first tuple item to Int32 and copies the four text values
                // unchanged.
                result =
                    SourceProvider.GetCitationInfoForSpellCheck().Select(
                        x => new Tuple<Int32, string, string, string, string>((Int32) x.Item1, x.Item2, x.Item3, x.Item4, x.Item5)).ToList();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            
            return result ?? new List<Tuple<Int32, string, string, string, string>>();
        }

        #endregion

        /// <summary>
        /// Gets a list of sources' id where sources are in persons
        /// </summary>
        /// <param name="personId"></param>
        /// <returns></returns>
        public IList<Int32> GetRelatedSourcesIds(Int32 personId)
        {
            // Starts as an empty list, so handled unavailable data returns it instead of the
            // provider's result.
            IList<Int32> result = new List<Int32>();
            try
            {
                result = SourceProvider.GetRelatedSourcesIds(personId);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
            
            return result;
        }
    }
}
