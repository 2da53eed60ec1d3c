/*
 * Implements the database manager core on top of an IVelbelioFileDatabase storage. It passes open,
 * close, save, copy and clean calls to that storage, creates one typed data manager per table on
 * first use, lists those managers by table id, and switches import and sync modes on all of them
 * together. It also exports every manager's objects to one XML file, reports changed ids and the
 * latest change time for synchronization, and answers person-filter queries. Person filtering
 * shares the private filter fields across calls. PersonFilterMatch runs one of the Run*Filter
 * methods only when the parameters differ from the cached ones, and that run fills a set of
 * matching person ids (plus relationship ids for fact filters) that later calls only look up. The
 * AddPeopleFrom* helpers turn intermediate media, source, fact and relationship ids into person
 * ids, resolving facts before relationships because facts can add relationship ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VELBELIO.Data.DB;

using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.DF.SQLiteImpl;

using VELBELIO.Data.NextDB.Managers;

using VELBELIO.Shared.Logging;

using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;

using VELBELIO.Shared;
using VELBELIO.Services.Contracts;

using System.IO;
using System.Xml;

using VELBELIO.Data.NextDB.Objects;


namespace VELBELIO.Data.NextDB
{
    public abstract partial class VelbelioNextDatabaseManagerBase :
        IVelbelioDatabaseNext,
        IVelbelioDatabaseCore,
        IDbManagersProvider
    {
        /// <summary>
        /// The storage behind every forwarded call and the source of each manager's data provider.
        /// Most members dereference it without a null check, so it must be set before they are
        /// used.
        /// </summary>
        private readonly IVelbelioFileDatabase _dbStorage;

        /// <summary>
        /// Cached result of the last person filter run, keyed by person id. Only the presence of a
        /// key decides a match. The value is matched fact info, a note id, an empty list or null,
        /// depending on which run added the person.
        /// </summary>
        private Dictionary<int, List<object>> _lastFilterFactPerson;
        /// <summary>
        /// Relationship ids matched by the last fact filter. A person also passes when any of their
        /// relationships is a key here.
        /// </summary>
        private Dictionary<int, List<object>> _lastFilterFactRelationship;
        /// <summary>
        /// Cache key for the two sets above. PersonFilterMatch compares incoming parameters with it
        /// to decide whether the query must run again.
        /// </summary>
        private PersonFilterParameters _lastFilterParameters;
        /// <summary>
        /// Intermediate relationship and fact ids gathered by the note, media and source filters
        /// before they are turned into person ids. Each run allocates the lists it uses before
        /// filling them.
        /// </summary>
        private List<int> _filteredRelationship;
        private List<int> _filteredFact;
        /// <summary>
        /// Media file and source ids kept by the media, media-note, source and source-note filters,
        /// whose links are then followed to people, facts and relationships.
        /// </summary>
        private List<int> _filteredMediaFiles;
        private List<int> _filteredSources;

        /// <summary>
        /// Supplied by the concrete database type and reached through the explicit
        /// IVelbelioDatabaseCore member below.
        /// </summary>
        protected abstract bool CompactAndRepairDatabase();


        public IVelbelioFileDatabase Storage
        {
            get { return this._dbStorage; }
        }

        public bool IsOpen
        {
            // Reports false instead of throwing when no storage is attached.
            get { return (this._dbStorage != null) && this._dbStorage.IsOpen; }
        }

        /// <summary>
        /// True only when the settings hold a FilePrivitized entry whose value is exactly "True".
        /// The comparison is case-sensitive, so "true" gives false, and a missing entry or settings
        /// manager also gives false.
        /// </summary>
        protected bool IsPrivitized
        {
            get
            {
                var dbManBase = this as IDbManagersProvider;
                if (dbManBase != null)
                {
                    if (dbManBase.DbSettingsManager != null)
                    {
                        // Reading DbSettingsManager creates the settings manager on first use
                        // through its lazy property.
                        IDbSetting dbSettingsManager = dbManBase.DbSettingsManager.Get("FilePrivitized");
                        if (dbSettingsManager != null)
                        {
                            return dbSettingsManager.Value.Equals("True");
                        }
                    }
                }
                return false;
            }
        }


        public string FileName
        {
            get { return this._dbStorage.FileName; }
        }

        public string MediaDirectory
        {
            // Computed on every read from the storage file name rather than cached.
            get { return StorageProvider.GetMediaDirectory(FileName); }
        }




        #region CreateNew / Open        

        /// <summary>
        /// Virtual so a derived type can add its own shutdown steps. The base only closes the
        /// storage and leaves the cached managers and filter sets in place.
        /// </summary>
        protected virtual void Close()
        {
            this._dbStorage.Close();
        }

        /// <summary>
        /// The explicit IVelbelioDatabaseCore members below only forward to this class's own
        /// members, so both views share the same state.
        /// </summary>
        IVelbelioFileDatabase IVelbelioDatabaseCore.Storage
        {
            get { return this.Storage; }
        }

        bool IVelbelioDatabaseCore.IsOpen
        {
            get { return this.IsOpen; }
        }

        bool IVelbelioDatabaseCore.CompactAndRepairDatabase()
        {
            return CompactAndRepairDatabase();
        }


        void IVelbelioDatabaseCore.Close()
        {
            this.Close();
        }

        string IVelbelioDatabaseCore.FileName
        {
            get { return this.FileName; }
        }

        string IVelbelioDatabaseCore.MediaDirectory
        {
            get { return this.MediaDirectory; }
        }

        #endregion


        #region Save Database

        /// <summary>
        /// Copying, saving and cleaning are handled entirely by the storage object; nothing is kept
        /// in this class for them.
        /// </summary>
        void IVelbelioDatabaseNext.CopySyncDbTo(string filename)
        {
            this._dbStorage.CopySyncDbTo(filename);
        }

        void IVelbelioDatabaseNext.SaveAllChanges()
        {
            this._dbStorage.SaveAllChanges();
        }

        #endregion

        void IVelbelioDatabaseNext.CleanDatabase()
        {
            _dbStorage.CleanDatabase();
        }

        /// <summary>
        /// Thumbnail generation is not offered by this manager and always throws
        /// NotSupportedException.
        /// </summary>
        void IVelbelioDatabaseNext.GenerateAllMediaThumbnailsThreaded()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds one element named nodeName that holds the XML of each item. Every item must
        /// implement IDbDataObject, because the cast through object throws InvalidCastException
        /// otherwise. The ID filtering applies only when nodeName is exactly "facttypes" or
        /// "categories"; ExportXml passes each table's XML group name lowercased, so the match is
        /// against that lowercase form.
        /// </summary>
        public static XmlNode ToXml<I>(XmlDocument doc, string nodeName, IList<I> objectList)
        {
            XmlNode groupNode = doc.CreateElement(nodeName);
            bool isFactTypes = nodeName.Equals("facttypes");
            bool isCategories = nodeName.Equals("categories");
            foreach (I item in objectList)
            {
                IDbDataObject dataObject = (IDbDataObject)(object)item;

                // Only user-defined fact types and categories are exported
                if (isFactTypes && dataObject.ID <= 999)
                    continue;
                // Example: a fact type with ID 999 is skipped and one with ID 1000 is written; a
                // category with ID 99 is skipped and one with ID 100 is written.
                if (isCategories && dataObject.ID <= 99)
                    continue;

                // Each object builds its node from the shared document, so the node can be
                // appended under groupNode without importing.
                groupNode.AppendChild(dataObject.ToXmlNode(doc));
            }
            return groupNode;
        }

        /// <summary>
        /// Writes one group element per non-null manager, in DbManagersList order, under a single
        /// FamilyTreeMaker root. It returns true once the file is written; any XML or IO failure
        /// propagates as an exception rather than a false result. File.CreateText replaces an
        /// existing file of the same name.
        /// </summary>
        bool IVelbelioDatabaseNext.ExportXml(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = doc.CreateElement("FamilyTreeMaker");
            doc.AppendChild(rootNode);
            // Reading DbManagersList creates every listed manager, and the null padding slots are
            // skipped here.
            foreach (IDbDataManager dbDataManager in DbManagersList)
            {
                if (dbDataManager != null)
                {
                    // The whole document is built in memory from each manager's GetAll result
                    // before anything reaches the file.
                    rootNode.AppendChild(ToXml<IDbDataObject>(doc, dbDataManager.ObjectMetaData.Table.XmlGroup.ToLower(), dbDataManager.GetAll()));
                }
            }

            using (StreamWriter writer = File.CreateText(fileName))
            {
                // OuterXml is written as one unindented string with no XML declaration, since none
                // was added to the document.
                writer.Write(doc.OuterXml);
            }
            return true;
        }

        /// <summary>
        /// Transactions and change logging are not offered here; each of these three members throws
        /// NotSupportedException whatever its arguments.
        /// </summary>
        VELBELIO.Data.DF.Utils.IDQTransaction IVelbelioDatabaseNext.BeginTransaction()
        {
            throw new NotSupportedException();
        }

        void IVelbelioDatabaseNext.StartLogging(ILogStream logStream, string extendedInfo = null)
        {
            throw new NotSupportedException();
        }

        void IVelbelioDatabaseNext.StopLogging(string extendedInfo = null)
        {
            throw new NotSupportedException();
        }


        void IVelbelioDatabaseNext.InitializePrivitization()
        {
        }


        #region imports

        /// <summary>
        /// Media consolidation, journaling and HasChanged throw NotSupportedException. GetChanges
        /// and GetLatestChange below do report changes.
        /// </summary>
        IMediaConsolidator IVelbelioDatabaseNext.CreateMediaConsolidator()
        {
            throw new NotSupportedException();
        }

        void IVelbelioDatabaseNext.StartJournaling()
        {
            throw new NotSupportedException();
        }

        void IVelbelioDatabaseNext.FinishJournaling()
        {
            throw new NotSupportedException();
        }

        bool IVelbelioDatabaseNext.HasChanged(DateTime since)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Merge

        /// <summary>
        /// Returns one entry per changed person, relationship, media file, master source and
        /// repository, grouped in that order, followed by the deletion entries. An id is marked Add
        /// when it also appears among the objects created in the range, and Update otherwise.
        /// </summary>
        ICollection<DataChangeEntry> IVelbelioDatabaseNext.GetChanges(DateTime begin, DateTime end)
        {
            // Local bounds are converted to UTC so both bounds are in UTC before the managers
            // query with them. Utc and Unspecified values pass through unchanged.
            if (begin.Kind == DateTimeKind.Local)
            {
                begin = begin.ToUniversalTime();
            }

            if (end.Kind == DateTimeKind.Local)
            {
                end = end.ToUniversalTime();
            }

            List<DataChangeEntry> result = new List<DataChangeEntry>();

            // The managers are explicit interface members, so they are reached through this
            // interface reference; reading them creates any manager not yet built.
            IDbManagersProvider dmp = this;

            // Each of the five blocks queries the range twice. The updated ids drive the entries,
            // and the created ids only serve as a lookup set for choosing Add.
            var changedPeople = dmp.DbPersonManager.GetUpdatedObjectsId(begin, end);
            HashSet<int> createdPeople = new HashSet<int>(dmp.DbPersonManager.GetCreatedObjectsIdBetweenUpdateDates(begin, end));
            // Example: person 7 updated and created in the range gives Add, while person 8 only
            // updated gives Update. A created id missing from the updated list produces no entry,
            // because only updated ids are iterated.
            foreach (int id in changedPeople)
            {
                result.Add(new DataChangeEntry()
                {
                    ItemID = id,
                    ItemType = typeof(IDbPerson),
                    Operation = createdPeople.Contains(id) ? DataOperation.Add : DataOperation.Update
                });
            }

            var updatedRelationships = dmp.DbRelationshipManager.GetUpdatedObjectsId(begin, end);
            HashSet<int> createdRelationships = new HashSet<int>(dmp.DbRelationshipManager.GetCreatedObjectsIdBetweenUpdateDates(begin, end));
            foreach (int id in updatedRelationships)
            {
                result.Add(new DataChangeEntry()
                {
                    ItemID = id,
                    ItemType = typeof(IDbRelationship),
                    Operation = createdRelationships.Contains(id) ? DataOperation.Add : DataOperation.Update
                });
            }

            var updatedMediaFiles = dmp.DbMediaFileManager.GetUpdatedObjectsId(begin, end);
            HashSet<int> createdMediaFiles = new HashSet<int>(dmp.DbMediaFileManager.GetCreatedObjectsIdBetweenUpdateDates(begin, end));
            foreach (int id in updatedMediaFiles)
            {
                result.Add(new DataChangeEntry()
                {
                    ItemID = id,
                    ItemType = typeof(IDbMediaFile),
                    Operation = createdMediaFiles.Contains(id) ? DataOperation.Add : DataOperation.Update
                });
            }

            var updatedMasterSources = dmp.DbMasterSourceManager.GetUpdatedObjectsId(begin, end);
            HashSet<int> createdMasterSources = new HashSet<int>(dmp.DbMasterSourceManager.GetCreatedObjectsIdBetweenUpdateDates(begin, end));
            foreach (int id in updatedMasterSources)
            {
                result.Add(new DataChangeEntry()
                {
                    ItemID = id,
                    ItemType = typeof(IDbMasterSource),
                    Operation = createdMasterSources.Contains(id) ? DataOperation.Add : DataOperation.Update
                });
            }

            // These entries come from the repository manager and carry the type IDbRepository.
            var updatedCitations = dmp.DbRepositoryManager.GetUpdatedObjectsId(begin, end);
            HashSet<int> createdCitations = new HashSet<int>(dmp.DbRepositoryManager.GetCreatedObjectsIdBetweenUpdateDates(begin, end));
            foreach (int id in updatedCitations)
            {
                result.Add(new DataChangeEntry()
                {
                    ItemID = id,
                    ItemType = typeof(IDbRepository),
                    Operation = createdCitations.Contains(id) ? DataOperation.Add : DataOperation.Update
                });
            }

            // Deletion entries are appended exactly as the deleted manager returns them; a null
            // result adds nothing.
            var deletes = dmp.DbDeletedManager.GetDeletes(begin, end);
            if (deletes != null)
            {
                result.AddRange(deletes);
            }

            return result;
        }

        /// <summary>
        /// Returns the newest of the Unix epoch, the update times of persons, citations, facts,
        /// master sources, repositories and media files, the media files' modified time, the latest
        /// delete time, and the last synced update stored in settings.
        /// </summary>
        DateTime IVelbelioDatabaseNext.GetLatestChange()
        {
            try
            {
                IDbManagersProvider dmp = this;


                // Included in the array so the result is never earlier than the epoch, whatever
                // the managers return.
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                // These read the manager fields directly, not the lazy properties, so they do not
                // create managers; any exception they raise lands in the catch below.
                DateTime latest = new[]
                {
                    epoch,
                    _dbPersonManager.GetMaxDateTime("UpdateDate"),
                    _dbCitationManager.GetMaxDateTime("UpdateDate"),
                    _dbFactManager.GetMaxDateTime("UpdateDate"),
                    _dbMasterSourceManager.GetMaxDateTime("UpdateDate"),
                    _dbRepositoryManager.GetMaxDateTime("UpdateDate"),
                    _dbMediaFileManager.GetMaxDateTime("UpdateDate"),
                    _dbMediaFileManager.GetMaxDateTime("ModifiedTime"),
                    _dbDeletedManager.GetMaxDateTime("DeleteDate")
                }.Max();

                // Check the aggregate of the database most recent change
                // against the most recent change from any previous sync
                IDbSetting latestSyncChange = dmp.DbSettingsManager.Get("LatestSyncUpdate");
                if (latestSyncChange != null)
                {
                    long ticks;
                    // The setting holds a decimal Int64 in Windows file-time units, converted with
                    // FromFileTimeUtc. A value that does not parse is ignored and the database
                    // maximum stands. A negative value makes FromFileTimeUtc throw, and the catch
                    // then returns the epoch.
                    if (Int64.TryParse(latestSyncChange.Value, out ticks))
                    {
                        DateTime other = DateTime.FromFileTimeUtc(ticks);
                        // The synced value replaces the database maximum only when it is later.
                        latest = new DateTime[] { latest, other }.Max();
                    }
                }

                return latest;
            }
            catch (Exception)
            {
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Answers whether one person passes the filter by looking them up in the cached sets.
        /// Calling it for every person with equal parameters runs the query only once, on the first
        /// call. A person is in the set when their id is a key in the person set or, after a fact
        /// filter, when one of their relationships is a key in the relationship set. The result is
        /// then inverted for DoesntExist, and for NotEquals outside the relationship parts.
        /// </summary>
        bool IVelbelioDatabaseNext.PersonFilterMatch(IDbPerson person, PersonFilterParameters parameters)
        {
            bool inSet = false;

            // A new PersonFilterParameters built from the argument becomes the cache key, and
            // PersonFilterParameters.Equals decides when the query runs again.
            if (_lastFilterParameters == null || !parameters.Equals(_lastFilterParameters))
            {
                _lastFilterParameters = new PersonFilterParameters(parameters);
                _lastFilterFactRelationship = null;
                // Note, union relationship, child relationship, source and media parts have their
                // own runs. Any, Place, Date, Text and every other part go through the fact
                // filter.
                switch (parameters.FilterPart)
                {
                    case FilterPart.Note:
                    case FilterPart.MediaNote:
                    case FilterPart.SourceNote:
                        RunNoteFilter(parameters);
                        break;

                    case FilterPart.Engagement:
                    case FilterPart.Marriage:
                    case FilterPart.Divorce:
                        RunUnionRelationshipFilter(parameters);
                        break;

                    case FilterPart.ChildRelation:
                        RunChildRelationshipFilter(parameters);
                        break;

                    case FilterPart.Source:
                        RunSourceFilter(parameters);
                        break;

                    case FilterPart.Media:
                    case FilterPart.MediaPath:
                        RunMediaFilter(parameters);
                        break;

                    case FilterPart.Any:
                    case FilterPart.Place:
                    case FilterPart.Date:
                    case FilterPart.Text:
                    default:
                        RunFactFilter(parameters);
                        break;
                }
            }

            // Only the key is checked, so entries holding null or an empty list match as well as
            // entries carrying fact info.
            inSet = _lastFilterFactPerson.ContainsKey(person.ID);
            // Only RunFactFilter fills the relationship set, and ResetFilter and every new filter
            // run clear it to null, so the null check is needed.
            if (!inSet && _lastFilterFactRelationship != null)
            {
                // The person's relationships are checked in turn, and the loop stops at the first
                // one found in the relationship set.
                foreach (IDbRelationship relationship in person.Relationships)
                {
                    inSet = _lastFilterFactRelationship.ContainsKey(relationship.ID);
                    if (inSet)
                        break;
                }
            }

            // The relationship parts handle NotEquals inside their own queries, using an SQL <> or
            // a count comparison, so only the other parts are flipped here. Example: a Date filter
            // with NotEquals and match value D collects people who have a fact dated exactly D.
            // Such a person returns false and everyone else returns true. DoesntExist is flipped
            // for every part.
            if (parameters.FilterExpression == FilterCriteria.DoesntExist ||
                (parameters.FilterExpression == FilterCriteria.NotEquals &&
                 parameters.FilterPart != FilterPart.ChildRelation &&
                 parameters.FilterPart != FilterPart.Marriage &&
                 parameters.FilterPart != FilterPart.Engagement &&
                 parameters.FilterPart != FilterPart.Divorce))
                inSet = !inSet;

            return inSet;
        }

        /// <summary>
        /// Rebuilds both cached sets in one pass over the facts. A WHERE clause narrows the rows
        /// when a fact type is chosen or only preferred facts are wanted, and the delegate decides
        /// for each fact whether it matches. A matching person fact is keyed by its owner id in the
        /// person set; a relationship fact is keyed by its relationship id in the relationship set.
        /// </summary>
        private void RunFactFilter(PersonFilterParameters parameters)
        {
            IDbManagersProvider nextDb = this;

            // Capacity is half the record count plus one, for example 501 for 1000 people. It only
            // pre-sizes the dictionaries and does not limit how many ids they hold.
            _lastFilterFactPerson = new Dictionary<int, List<object>>(nextDb.DbPersonManager.ObjectsCount / 2 + 1);
            _lastFilterFactRelationship = new Dictionary<int, List<object>>(nextDb.DbRelationshipManager.ObjectsCount / 2 + 1);

            List<object> parameterList = new List<object>();
            StringBuilder filterSb = new StringBuilder();

            // Example: FactType 12 with PreferredOnly gives "LinkTableID = ? AND FactTypeID = ?
            // AND Preferred = 1" with parameters {link table id, 12}. The link table id is the
            // relationship table's for union facts and the person table's otherwise. The
            // placeholders are positional, so the parameter list must keep the clause's order.
            if (parameters.FactType > -1)
            {
                filterSb.AppendFormat("{0} = ?", "LinkTableID");
                parameterList.Add(parameters.IsUnionFact ? NextDbRelationshipMetaData.Table.LinkTableID : NextDbPersonMetaData.Table.LinkTableID);
                filterSb.AppendFormat(" AND {0} = ?", "FactTypeID");
                parameterList.Add(parameters.FactType);
                if (parameters.FilterDepth == FilterDepth.PreferredOnly)
                    filterSb.AppendFormat(" AND {0} = 1", "Preferred");
            }
            else
            {
                // With no fact type chosen, the clause is either "Preferred = 1" or empty, and the
                // parameter list stays empty.
                if (parameters.FilterDepth == FilterDepth.PreferredOnly)
                    filterSb.AppendFormat("{0} = 1", "Preferred");
            }

            // Set up our common factinfo
            Action<IDbFact> factRecordProcessor = delegate(IDbFact fact)
            {
                object factinfo = null;

                // Facts whose TableId is not 5 are handled as relationship facts in the add step
                // below.
                bool isPersonFact = fact.TableId == 5;

                FactTypeID factID = (FactTypeID)fact.FactTypeId;
                // Each part leaves factinfo null for a fact that does not match. A non-null
                // factinfo, even a boxed zero, counts as a match in the add step. Facts of type
                // Any or Temp are examined for Date, Text and Place only when a fact type was
                // requested.
                if (parameters.FilterPart == FilterPart.Date)
                {
                    if ((factID != FactTypeID.Any && factID != FactTypeID.Temp) || parameters.FactType >= 0)
                    {
                        // GetDate1 gives the integer used in the comparisons, and DecodeDate gives
                        // the Date whose text decides Known, Unknown and the text matches. A fact
                        // with no date keeps 0 and an empty string.
                        int dateAsInt = 0;
                        TaldaTor.Shared.Date dateAsObj = null;
                        if (fact.Date != null)
                        {
                            dateAsInt = fact.Date.GetDate1();
                            dateAsObj = fact.Date.DecodeDate();
                        }
                        string dateAsString = string.Empty;
                        if (dateAsObj != null)
                            dateAsString = dateAsObj.ToString();

                        // Equals and NotEquals both collect exact matches; PersonFilterMatch
                        // inverts the outcome for NotEquals.
                        if (parameters.FilterExpression == FilterCriteria.Equals ||
                            parameters.FilterExpression == FilterCriteria.NotEquals)
                        {
                            if (parameters.MatchDateOrValue == dateAsInt)
                                factinfo = dateAsInt;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.Before)
                        {
                            // An undated fact has 0, which would come before every date, so it is
                            // excluded from Before.
                            if (parameters.MatchDateOrValue > dateAsInt && dateAsInt != 0)
                                factinfo = dateAsInt;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.After)
                        {
                            if (parameters.MatchDateOrValue < dateAsInt)
                                factinfo = dateAsInt;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.Known)
                        {
                            if (dateAsString.Length != 0)
                                factinfo = dateAsInt;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.Unknown)
                        {
                            if (dateAsString.Length == 0)
                                factinfo = dateAsInt;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.ExactMatch)
                        {
                            // ExactMatch and DoesntMatch compare the date's text with CompareText,
                            // and undated facts match neither.
                            if (dateAsString.Length > 0 && this.CompareText(parameters, dateAsString))
                                factinfo = dateAsInt;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.DoesntMatch)
                        {
                            if (dateAsString.Length > 0 && !this.CompareText(parameters, dateAsString))
                                factinfo = dateAsInt;
                        }
                    }
                }
                else if (parameters.FilterPart == FilterPart.Text)
                {
                    if ((factID != FactTypeID.Any && factID != FactTypeID.Temp) || parameters.FactType >= 0)
                    {
                        bool inSet = false;
                        string factText = fact.Text;

                        // Known needs only non-empty text.
                        if (parameters.FilterExpression == FilterCriteria.Known)
                        {
                            if (!string.IsNullOrEmpty(factText))
                                factinfo = factText;
                            else
                                factinfo = null;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.Unknown)
                        {
                            // Unknown matches text that is null, empty or exactly "//". Null text
                            // is recorded as an empty string so factinfo stays non-null and the
                            // fact counts.
                            if (string.IsNullOrEmpty(factText) || factText.Equals("//"))
                                factinfo = factText != null ? factText : String.Empty;
                            else
                                factinfo = null;
                        }
                        else if (!string.IsNullOrEmpty(factText))
                        {
                            // Other expressions reach here only with non-empty text. DoesntMatch
                            // inverts CompareText and the rest use it directly; null or empty text
                            // leaves the fact unmatched.
                            if (parameters.FilterExpression == FilterCriteria.DoesntMatch)
                            {
                                inSet = !this.CompareText(parameters, factText);
                            }
                            else
                            {
                                inSet = this.CompareText(parameters, factText);
                            }

                            factinfo = inSet ? factText : null;
                        }
                        else
                            factinfo = null;
                    }
                }
                else if (parameters.FilterPart == FilterPart.Place)
                {
                    if ((factID != FactTypeID.Any && factID != FactTypeID.Temp) || parameters.FactType >= 0)
                    {
                        int dbPlaceId = fact.PlaceID;

                        // Unknown matches a PlaceID of 0 and Known matches any positive PlaceID;
                        // every other expression compares the place's name.
                        if (parameters.FilterExpression == FilterCriteria.Unknown)
                        {
                            if (dbPlaceId == 0)
                                factinfo = dbPlaceId;
                        }
                        else if (parameters.FilterExpression == FilterCriteria.Known)
                        {
                            if (dbPlaceId > 0)
                                factinfo = dbPlaceId;
                        }
                        else
                        {
                            bool inSet = false;
                            string placeName = "";
                            // A place id the place manager cannot resolve leaves the fact
                            // unmatched, even for DoesntMatch.
                            IDbPlace dbPlace = nextDb.DbPlaceManager.Get(dbPlaceId);
                            if (dbPlace != null)
                            {
                                placeName = dbPlace.Name;
                                if (parameters.FilterExpression == FilterCriteria.DoesntMatch)
                                {
                                    inSet = !this.CompareText(parameters, placeName);
                                }
                                else
                                {
                                    inSet = this.CompareText(parameters, placeName);
                                }

                                if (inSet)
                                    factinfo = dbPlaceId;
                            }
                        }
                    }
                }
                else if (parameters.FilterPart == FilterPart.Any)
                {
                    // Any gives every fact a placeholder value, so the add step runs for each fact
                    // and decides the match there.
                    factinfo = " ";
                }

                // Three add paths follow. Any with ExactMatch or DoesntMatch tries the date text,
                // then the fact text, then the place name, and stops at the first hit. Any with
                // Known or Unknown tests only facts of type Any. Every other case adds the fact
                // with its factinfo.
                if (factinfo != null || parameters.FilterPart == FilterPart.Any)
                {
                    bool factUnknownExpression = (parameters.FilterExpression == FilterCriteria.Unknown);
                    bool factKnownExpression = (parameters.FilterExpression == FilterCriteria.Known);

                    if (parameters.FilterPart == FilterPart.Any &&
                        (parameters.FilterExpression == FilterCriteria.ExactMatch ||
                         parameters.FilterExpression == FilterCriteria.DoesntMatch))
                    {
                        bool inSet = false;

                        // date conversion
                        TaldaTor.Shared.Date dateObj = null;
                        if (fact.Date != null)
                        {
                            // The date is rebuilt from its first integer value through
                            // Date.CreateInstance instead of DecodeDate, and its text is compared
                            // like any other text.
                            dateObj = TaldaTor.Shared.Date.CreateInstance((uint)fact.Date.GetDate1());
                        }

                        if (dateObj != null)
                        {
                            inSet = this.CompareText(parameters, dateObj.ToString());
                        }

                        if (!inSet)
                        {
                            string txt = fact.Text;
                            if (txt == null)
                                txt = string.Empty;
                            inSet = this.CompareText(parameters, txt);
                            if (parameters.FilterExpression == FilterCriteria.DoesntMatch)
                                inSet = !inSet;
                        }

                        if (!inSet)
                        {
                            int placeId = fact.PlaceID;
                            // Place ids of 0 or below skip the place lookup.
                            if (placeId > 0)
                            {
                                IDbPlace dbPlace = nextDb.DbPlaceManager.Get(placeId);
                                if (dbPlace != null)
                                {
                                    inSet = this.CompareText(parameters, dbPlace.Name);
                                }
                            }
                        }

                        if (inSet)
                        {
                            if (isPersonFact)
                            {
                                this.AddFactInfoToLastFilterFactPerson(fact, factinfo);
                            }
                            else
                            {
                                // Relationship facts are grouped under the relationship id so
                                // PersonFilterMatch can reach them through a person's
                                // relationships.
                                List<object> relInfo = new List<object>();
                                int linkId = fact.LinkId;
                                if (_lastFilterFactRelationship.ContainsKey(linkId))
                                    _lastFilterFactRelationship[linkId].Add(factinfo);
                                else
                                {
                                    _lastFilterFactRelationship[linkId] = new List<object>();
                                    _lastFilterFactRelationship[linkId].Add(factinfo);
                                }
                            }
                        }
                    }
                    // if the "Unknown" or "Known" criteria are selected...  
                    else if (parameters.FilterPart == FilterPart.Any &&
                             (factUnknownExpression || factKnownExpression))
                    {
                        // Only facts of type Any are tested here. Empty text or "//" counts as
                        // unknown, and Known inverts that test. A match is recorded in the person
                        // set, keyed by the fact's LinkId, whatever the fact's table.
                        if (factID == FactTypeID.Any)
                        {
                            string txt = string.Empty;
                            if (fact.Text != null)
                                txt = fact.Text;

                            // check if the string is empty
                            bool regardAsUnknown = string.IsNullOrEmpty(txt) || txt.Equals("//");
                            if (factKnownExpression) // invert the unknown condition
                                regardAsUnknown = !regardAsUnknown;

                            if (regardAsUnknown)
                            {
                                this.AddFactInfoToLastFilterFactPerson(fact, factinfo);
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (isPersonFact)
                        {
                            // Because && binds tighter than ||, a person fact is added when its
                            // type is neither Any nor Temp, or a fact type was requested, or the
                            // expression is neither DoesExist nor DoesntExist. So an Any or Temp
                            // fact counts for an existence test only when its type was requested.
                            if (factID != FactTypeID.Any && factID != FactTypeID.Temp ||
                                (parameters.FactType >= 0 ||
                                 (parameters.FilterExpression != FilterCriteria.DoesExist &&
                                  parameters.FilterExpression != FilterCriteria.DoesntExist)))
                            {
                                this.AddFactInfoToLastFilterFactPerson(fact, factinfo);
                                return;
                            }
                        }
                        else
                        {
                            // Relationship facts skip that type check and are added under their
                            // relationship id.
                            List<object> relInfo = new List<object>();
                            int linkId = fact.LinkId;
                            if (_lastFilterFactRelationship.ContainsKey(linkId))
                                _lastFilterFactRelationship[linkId].Add(factinfo);
                            else
                            {
                                _lastFilterFactRelationship[linkId] = new List<object>();
                                _lastFilterFactRelationship[linkId].Add(factinfo);
                            }
                        }
                    }
                }
            };

            // Filter the database with our parameters and common infunction
            nextDb.DbFactManager.FilterAndProcess(factRecordProcessor, filterSb.ToString(), parameterList.ToArray());
        }

        /// <summary>
        /// Appends the fact's info to the list kept for the fact's owner, creating the list on
        /// first use. A person with three matching facts ends up with three entries. The owner id
        /// is taken from fact.LinkId.
        /// </summary>
        void AddFactInfoToLastFilterFactPerson(IDbFact fact, object factInfo)
        {
            List<object> relInfo = new List<object>();
            int linkId = fact.LinkId;
            if (_lastFilterFactPerson.ContainsKey(linkId))
                _lastFilterFactPerson[linkId].Add(factInfo);
            else
            {
                _lastFilterFactPerson[linkId] = new List<object>();
                _lastFilterFactPerson[linkId].Add(factInfo);
            }
        }

        void RunNoteFilter(PersonFilterParameters parameters)
        {
            _lastFilterParameters = new PersonFilterParameters(parameters);
            this.FilterNotes(parameters);
        }

        /// <summary>
        /// Scans notes attached to relationships, persons and facts, plus media files for MediaNote
        /// or sources and master sources for SourceNote, and collects the owners of matching notes.
        /// The collected ids are then turned into people by the AddPeopleFrom* helper that fits the
        /// part. The fact and relationship lists are reset on each run because the media and source
        /// helpers also feed them.
        /// </summary>
        void FilterNotes(PersonFilterParameters parameters)
        {
            // Shared with the delegate and reset at the start of each note, so one note's result
            // never carries into the next.
            bool addValues = false;

            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            _filteredRelationship = new List<int>();
            _filteredFact = new List<int>();

            // Table data to match
            List<int> expectedTables = new List<int>() { NextDbRelationshipMetaData.Table.LinkTableID, NextDbPersonMetaData.Table.LinkTableID, NextDbFactMetaData.Table.LinkTableID };
            if (parameters.FilterPart == FilterPart.MediaNote)
            {
                expectedTables.Add(NextDbMediaFileMetaData.Table.LinkTableID);
                _filteredMediaFiles = new List<int>();
            }
            else if (parameters.FilterPart == FilterPart.SourceNote)
            {
                expectedTables.Add(NextDbSourceMetaData.Table.LinkTableID);
                expectedTables.Add(NextDbMasterSourceMetaData.Table.LinkTableID);
                _filteredSources = new List<int>();
            }

            StringBuilder whereClauseSb = new StringBuilder();
            // One placeholder per table id, for example " LinkTableID IN (?,?,?,?)" for MediaNote
            // with four tables. The same list supplies the parameters in the same order at the
            // query call.
            whereClauseSb.AppendFormat(" {0} IN ({1})",
                                       "LinkTableID",
                                       string.Join(",", expectedTables.ConvertAll(s => "?").ToArray()));

            IDbManagersProvider dmp = this;

            Action<IDbNote> noteRecordProcessor = delegate(IDbNote dbNote)
            {
                addValues = false;

                string dbNoteText = dbNote.Text;

                // Now test the criteria
                if (parameters.FilterExpression != FilterCriteria.DoesntExist &&
                    parameters.FilterExpression != FilterCriteria.DoesExist)
                {
                    // In this branch only ExactMatch and DoesntMatch can set addValues; any other
                    // criterion leaves the note unmatched.
                    if (parameters.FilterExpression == FilterCriteria.ExactMatch)
                    {
                        if (CompareText(parameters, dbNoteText))
                            addValues = true;
                    }
                    else if (parameters.FilterExpression == FilterCriteria.DoesntMatch)
                    {
                        if (!CompareText(parameters, dbNoteText))
                        {
                            addValues = true;
                        }
                    }
                }
                else // just interested to see if a note exists, the criteria doesn't really matter
                {
                    // For DoesExist and DoesntExist, any note with non-empty text marks its owner;
                    // PersonFilterMatch inverts the set for DoesntExist.
                    if (dbNoteText.Length > 0)
                    {
                        addValues = true;
                    }
                }

                if (addValues)
                {
                    int linkTableId = dbNote.TableId;
                    // For MediaNote only notes on media files are kept, by media file id, even
                    // though the query also returns person, relationship and fact notes.
                    if (parameters.FilterPart == FilterPart.MediaNote)
                    {
                        if (linkTableId == NextDbMediaFileMetaData.Table.LinkTableID)
                        {
                            _filteredMediaFiles.Add(dbNote.LinkId);
                        }
                    }
                    else if (parameters.FilterPart == FilterPart.SourceNote)
                    {
                        int localTableId = dbNote.TableId;
                        int sourceId = dbNote.LinkId;
                        // For SourceNote, only notes on the source table are used. Their link id
                        // is taken as a source id.
                        if (localTableId == NextDbSourceMetaData.Table.LinkTableID)
                            _filteredSources.Add(sourceId);
                    }
                    else // FilterPart.Notes is the default
                    {
                        // A person's own note replaces that person's list with the note id, so
                        // with several matching notes the last one processed is kept.
                        if (linkTableId == NextDbPersonMetaData.Table.LinkTableID)
                        {
                            _lastFilterFactPerson[dbNote.LinkId] = new List<object>();
                            _lastFilterFactPerson[dbNote.LinkId].Add(dbNote.ID);
                        }
                        else if (linkTableId == NextDbRelationshipMetaData.Table.LinkTableID)
                            _filteredRelationship.Add(dbNote.LinkId);
                        else if (linkTableId == NextDbFactMetaData.Table.LinkTableID)
                            _filteredFact.Add(dbNote.LinkId);
                    }
                }
            };

            // Filter the database with our parameters and common infunction
            IDbNoteManager nextDb = dmp.DbNoteManager;
            nextDb.FilterAndProcess(noteRecordProcessor, whereClauseSb.ToString(), expectedTables.Cast<object>().ToArray());


            // Match people
            if (parameters.FilterPart == FilterPart.MediaNote)
                AddPeopleFromFilteredMediaFiles();
            else if (parameters.FilterPart == FilterPart.SourceNote)
                AddPeopleFromFilteredSources();
            else
            {
                // Facts are resolved before relationships because fact resolution can add
                // relationship ids.
                AddPeopleFromFilteredFacts();
                AddPeopleFromFilteredRelationships();
            }
        }

        /// <summary>
        /// Loads each collected fact and either marks its owning person or queues its owning
        /// relationship for AddPeopleFromFilteredRelationships. Owner ids of 0 or below are
        /// skipped. The person is marked with a null value, which still counts because
        /// PersonFilterMatch checks only the key.
        /// </summary>
        void AddPeopleFromFilteredFacts()
        {
            // Match Facts
            foreach (int factID in _filteredFact)
            {
                IDbFact dbFact = ((IDbManagersProvider)this).DbFactManager.Get(factID);
                int linkID = dbFact.TableId;
                if (linkID == NextDbPersonMetaData.Table.LinkTableID)
                {
                    int ownerId = dbFact.LinkId;
                    if (ownerId > 0)
                    {
                        _lastFilterFactPerson[ownerId] = null;
                    }
                }
                else if (linkID == NextDbRelationshipMetaData.Table.LinkTableID)
                {
                    int linkId = dbFact.LinkId;
                    if (linkId > 0)
                        _filteredRelationship.Add(linkId);
                }
            }
        }

        /// <summary>
        /// Marks both partners of each queued relationship, skipping partner ids of 0 or below. A
        /// relationship queued twice just marks the same people again with an empty list.
        /// </summary>
        void AddPeopleFromFilteredRelationships()
        {
            // Match Relationships
            foreach (int relID in _filteredRelationship)
            {
                IDbRelationship dbRelationship = ((IDbManagersProvider)this).DbRelationshipManager.Get(relID);

                if (dbRelationship.Person1ID > 0)
                    _lastFilterFactPerson[dbRelationship.Person1ID] = new List<object>();

                if (dbRelationship.Person2ID > 0)
                    _lastFilterFactPerson[dbRelationship.Person2ID] = new List<object>();
            }
        }

        /// <summary>
        /// For Marriage and Divorce, the query filters relationships on Nature or Status against
        /// the match value and marks both partners of each row. For Engagement it loads every
        /// relationship, counts for each person the relationships that have two known partners, and
        /// then compares each count with the match value. NotEquals is handled here through
        /// "&lt;&gt;" or a count comparison, so PersonFilterMatch does not invert these parts.
        /// </summary>
        void RunUnionRelationshipFilter(PersonFilterParameters parameters)
        {
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            Dictionary<int, int> spouseCount = new Dictionary<int, int>();

            // Every criterion other than Equals becomes "<>". For example, Marriage with NotEquals
            // and value 2 gives " Nature <> ?" with parameter 2.
            string compareString = parameters.FilterExpression == FilterCriteria.Equals ? "=" : "<>";

            IDbManagersProvider dmp = this;

            List<object> parameterList = new List<object>();
            StringBuilder filterSb = new StringBuilder();
            if (parameters.FilterPart != FilterPart.Engagement)
            {
                filterSb.AppendFormat(" {0} {1} ?",
                                      parameters.FilterPart == FilterPart.Divorce ? "Status" : "Nature", compareString);
                parameterList.Add(parameters.MatchDateOrValue);
            }

            // A common fuction to lambda with
            Action<IDbRelationship> dbRelationshipProcessor = delegate(IDbRelationship dbRelationship)
            {
                // either we are looking for person 1 or person 2
                int person1id = dbRelationship.Person1ID;
                int person2id = dbRelationship.Person2ID;

                // Relationships that lack either partner are ignored in every part.
                if (person1id > 0 && person2id > 0)
                {
                    if (parameters.FilterPart != FilterPart.Engagement)
                    {
                        _lastFilterFactPerson[person1id] = null; // just going to mark the filter as true don't really need anything in the list
                        _lastFilterFactPerson[person2id] = null; // just going to mark the filter as true don't really need anything in the list
                    }
                    else
                    {
                        if (spouseCount.ContainsKey(person1id))
                            spouseCount[person1id]++;
                        else
                            spouseCount[person1id] = 1;
                        if (spouseCount.ContainsKey(person2id))
                            spouseCount[person2id]++;
                        else
                            spouseCount[person2id] = 1;
                    }
                }
            };

            // Filter the database with our parameters and common infunction
            dmp.DbRelationshipManager.FilterAndProcess(dbRelationshipProcessor, filterSb.ToString(), parameterList.ToArray());

            // Now we have collected the data we can figure out the matches
            if (parameters.FilterPart == FilterPart.Engagement)
            {
                // Example: a person in three counted relationships matches GreaterThan 2 and
                // NotEquals 1 but not Equals 2. Criteria other than the four listed mark no one. A
                // person with no counted relationship never enters the counts, so no comparison
                // selects them.
                foreach (var spouse in spouseCount)
                {
                    switch (parameters.FilterExpression)
                    {
                        case FilterCriteria.Equals:
                            {
                                if (spouse.Value == parameters.MatchDateOrValue)
                                    _lastFilterFactPerson[spouse.Key] = null; // just going to mark the filter as true don't really need anything in the list
                                break;
                            }
                        case FilterCriteria.NotEquals:
                            {
                                if (spouse.Value != parameters.MatchDateOrValue)
                                    _lastFilterFactPerson[spouse.Key] = null; // just going to mark the filter as true don't really need anything in the list
                                break;
                            }
                        case FilterCriteria.GreaterThan:
                            {
                                if (spouse.Value > parameters.MatchDateOrValue)
                                    _lastFilterFactPerson[spouse.Key] = null; // just going to mark the filter as true don't really need anything in the list
                                break;
                            }
                        case FilterCriteria.LessThan:
                            {
                                if (spouse.Value < parameters.MatchDateOrValue)
                                    _lastFilterFactPerson[spouse.Key] = null; // just going to mark the filter as true don't really need anything in the list
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Marks each child whose child-relationship row compares Nature1 or Nature2 with the match
        /// value. With NotEquals the clause is " Nature1 &lt;&gt; ? OR Nature2 &lt;&gt; ?", so a
        /// row matches when either nature differs. The value is added twice because each
        /// placeholder takes its own parameter.
        /// </summary>
        void RunChildRelationshipFilter(PersonFilterParameters parameters)
        {
            _lastFilterFactPerson = new Dictionary<int, List<object>>();

            string compareString = parameters.FilterExpression == FilterCriteria.Equals ? "=" : "<>";

            IDbManagersProvider dmp = this;

            List<object> parameterList = new List<object>();
            StringBuilder filterSb = new StringBuilder();
            filterSb.AppendFormat(" {0} {1} ? OR {2} {1} ?", "Nature1", compareString, "Nature2");
            parameterList.Add(parameters.MatchDateOrValue);
            parameterList.Add(parameters.MatchDateOrValue);

            // Common function to lambda into
            Action<IDbChildRelationship> dbChildRelationsihpProcessor = delegate(IDbChildRelationship dbChildRelationship)
            {
                // we are dealing with the child in the relationship, so each relationship is unique based around the child, if the
                // child is set as having no relationships under the current filter then that child will not have any relationships added for this parent
                int personId = dbChildRelationship.PersonId;
                // Rows without a positive person id mark no one.
                if (personId > 0)
                    _lastFilterFactPerson[personId] = null; // just going to mark the filter as true don't really need anything in the list
            };


            // Filter the database with our parameters and common infunction
            dmp.DbChildRelationshipManager.FilterAndProcess(dbChildRelationsihpProcessor, filterSb.ToString(), parameterList.ToArray());
        }

        /// <summary>
        /// Walks every media file with no query filter. For Media, DoesntMatch keeps files whose
        /// description and caption both fail to match, ExactMatch keeps files where either matches,
        /// and other criteria keep none. For MediaPath, every file with a positive id is kept. The
        /// kept files are then followed through their media links to people.
        /// </summary>
        void RunMediaFilter(PersonFilterParameters parameters)
        {
            // All four collections are reset because AddPeopleFromFilteredMediaFiles writes to the
            // fact and relationship lists as well as to the person set.
            _filteredMediaFiles = new List<int>();
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            _filteredRelationship = new List<int>();
            _filteredFact = new List<int>();

            IDbManagersProvider dmp = this;
            Action<IDbMediaFile> dbMediaFileProcessor = delegate(IDbMediaFile dbMediaFile)
            {
                // Files with an id of 0 or below are skipped for both parts.
                int recordId = dbMediaFile.ID;
                if (recordId > 0)
                {
                    if (parameters.FilterPart == FilterPart.Media)
                    {
                        string description = dbMediaFile.Description;
                        string caption = dbMediaFile.Caption;

                        if (parameters.FilterExpression == FilterCriteria.DoesntMatch)
                        {
                            // Example: with DoesntMatch on "wedding", a file captioned "Wedding
                            // day" is excluded even when its description is empty.
                            if (!CompareText(parameters, description) && !CompareText(parameters, caption))
                                _filteredMediaFiles.Add(recordId);
                        }
                        else if (parameters.FilterExpression == FilterCriteria.ExactMatch)
                        {
                            if (CompareText(parameters, description))
                                _filteredMediaFiles.Add(recordId);
                            else if (CompareText(parameters, caption))
                                _filteredMediaFiles.Add(recordId);
                        }
                    }
                    else
                        _filteredMediaFiles.Add(recordId);
                }
            };

            // Filter the database with our parameters and common infunction
            dmp.DbMediaFileManager.FilterAndProcess(dbMediaFileProcessor);
            AddPeopleFromFilteredMediaFiles();
        }

        /// <summary>
        /// Follows every media link of each kept file. Person links mark the person directly,
        /// relationship and fact links are queued, and links to other tables are ignored. Facts are
        /// then resolved before relationships. A null link list is skipped.
        /// </summary>
        void AddPeopleFromFilteredMediaFiles()
        {
            // Match Media
            foreach (int mediaID in _filteredMediaFiles)
            {
                IList<IDbMediaLink> dbMediaLinks = ((IDbManagersProvider)this).DbMediaLinkManager.GetMediaLinks(mediaID);
                if (dbMediaLinks != null)
                {
                    foreach (IDbMediaLink dbMediaLink in dbMediaLinks)
                    {
                        // Each media link is read as an IDbLinkObject for its target table and id;
                        // a link that does not implement it throws InvalidCastException.
                        IDbLinkObject dbLinkObject = (IDbLinkObject)dbMediaLink;

                        int linkTableId = dbLinkObject.TableId;
                        int otherID = dbLinkObject.LinkId;
                        if (linkTableId == NextDbPersonMetaData.Table.LinkTableID)
                            _lastFilterFactPerson[otherID] = null;
                        else if (linkTableId == NextDbRelationshipMetaData.Table.LinkTableID)
                            _filteredRelationship.Add(otherID);
                        else if (linkTableId == NextDbFactMetaData.Table.LinkTableID)
                            _filteredFact.Add(otherID);
                    }
                }
            }

            this.AddPeopleFromFilteredFacts();
            this.AddPeopleFromFilteredRelationships();
        }

        /// <summary>
        /// Works in two passes. The first collects master sources whose text matches, or all of
        /// them for DoesExist and DoesntExist. The second walks the citations and keeps those that
        /// match through their own fields or through their master source. For DoesntMatch the first
        /// pass still records the matching master sources, and the second pass uses that set to
        /// exclude their citations.
        /// </summary>
        void RunSourceFilter(PersonFilterParameters parameters)
        {
            _filteredSources = new List<int>();
            _lastFilterFactPerson = new Dictionary<int, List<object>>();
            _filteredRelationship = new List<int>();
            _filteredFact = new List<int>();

            // Used as a set of master source ids; the stored value is never read.
            Dictionary<int, object> _filteredMasterSources = new Dictionary<int, object>();

            // Common function to lambda into
            IDbManagersProvider dmp = this;

            Action<IDbMasterSource> dbMasterSourceProcessor = delegate(IDbMasterSource dbMasterSource)
            {
                if (parameters.FilterExpression != FilterCriteria.DoesntExist &&
                    parameters.FilterExpression != FilterCriteria.DoesExist)
                {
                    // Comments, title, author, publisher name and publisher location are compared
                    // for both ExactMatch and DoesntMatch, and any one matching field records the
                    // master source.
                    if ((parameters.FilterExpression == FilterCriteria.ExactMatch ||
                         parameters.FilterExpression == FilterCriteria.DoesntMatch) && (CompareText(parameters, dbMasterSource.Comments) || CompareText(parameters, dbMasterSource.Title) || CompareText(parameters, dbMasterSource.Author) || CompareText(parameters, dbMasterSource.PublisherName) || CompareText(parameters, dbMasterSource.PublisherLocation)))
                    {
                        int dbMasterSourceId = dbMasterSource.ID;
                        _filteredMasterSources[dbMasterSourceId] = "";
                    }
                }
                else // just interested to see if a source exists, the criteria doesn't really matter
                {
                    int dbMasterSourceId = dbMasterSource.ID;
                    _filteredMasterSources[dbMasterSourceId] = "";
                }
            };

            // Filter the database with our parameters and common infunction
            dmp.DbMasterSourceManager.FilterAndProcess(dbMasterSourceProcessor);

            // Common function to lambda into
            Action<IDbSource> dbSourceProcessor = delegate(IDbSource dbSource)
            {
                int masterSourceId = dbSource.MasterSourceID;

                // Now test the criteria
                if (parameters.FilterExpression != FilterCriteria.DoesntExist &&
                    parameters.FilterExpression != FilterCriteria.DoesExist)
                {
                    string title = dbSource.Comment;
                    string title2 = dbSource.Footnote;
                    string title3 = dbSource.PageNumber;
                    // Example: with ExactMatch on "parish", a citation whose master source title
                    // contains it is kept even when its own comment, footnote, page and
                    // abbreviation do not.
                    if (parameters.FilterExpression == FilterCriteria.ExactMatch)
                    {
                        if (_filteredMasterSources.ContainsKey(masterSourceId))
                        {
                            int recordId = dbSource.ID;
                            _filteredSources.Add(recordId);
                        }
                        else if (CompareText(parameters, title) || CompareText(parameters, title2) || CompareText(parameters, title3) || CompareText(parameters, dbSource.Abbreviated))
                        {
                            int recordId = dbSource.ID;
                            _filteredSources.Add(recordId);
                        }

                    }
                    else if (parameters.FilterExpression == FilterCriteria.DoesntMatch)
                    {
                        // With DoesntMatch, a citation is kept only when none of its four fields
                        // matches and its master source was not recorded.
                        if (!CompareText(parameters, title) && !CompareText(parameters, title2) && !CompareText(parameters, title3) && !CompareText(parameters, dbSource.Abbreviated) && !_filteredMasterSources.ContainsKey(masterSourceId))
                        {
                            int recordId = dbSource.ID;
                            _filteredSources.Add(recordId);
                        }
                    }
                }
                else // just interested to see if a source exists, the criteria doesn't really matter
                {
                    // For DoesExist and DoesntExist every citation is kept, whatever its master
                    // source.
                    int recordId = dbSource.ID;
                    _filteredSources.Add(recordId);
                }
            };

            // Filter the database with our parameters and common infunction
            dmp.DbCitationManager.FilterAndProcess(dbSourceProcessor);


            AddPeopleFromFilteredSources();
        }

        /// <summary>
        /// Follows the citation links of each kept source to people, relationships and facts, in
        /// the same way as the media case, then resolves facts before relationships.
        /// </summary>
        void AddPeopleFromFilteredSources()
        {
            // Match Sources
            foreach (int sourceID in _filteredSources)
            {
                // Links are looked up by citation id, and a null list is skipped.
                IList<IDbSourceLink> dbSourceLinks = ((IDbManagersProvider)this).DbCitationLinkManager.GetSourceLinks(sourceID);
                if (dbSourceLinks != null)
                {
                    foreach (IDbSourceLink dbSourceLink in dbSourceLinks)
                    {
                        IDbLinkObject dbLinkObject = (IDbLinkObject)dbSourceLink;

                        int linkTableId = dbLinkObject.TableId;
                        int linkId = dbLinkObject.LinkId;
                        if (linkTableId == NextDbPersonMetaData.Table.LinkTableID)
                            _lastFilterFactPerson[linkId] = null;
                        else if (linkTableId == NextDbRelationshipMetaData.Table.LinkTableID)
                            _filteredRelationship.Add(linkId);
                        else if (linkTableId == NextDbFactMetaData.Table.LinkTableID)
                            _filteredFact.Add(linkId);
                    }
                }
            }

            this.AddPeopleFromFilteredFacts();
            this.AddPeopleFromFilteredRelationships();
        }

        /// <summary>
        /// Splits MatchString into words on spaces and commas and checks each word as a
        /// case-insensitive substring of the text under the current culture. MatchAny succeeds on
        /// the first word found; MatchAll needs every word found and at least one word. RTF text is
        /// stripped first. Example: "john, smith" becomes the words john and smith. "Johnny
        /// Smithson" matches under both MatchAny and MatchAll, while "John Doe" matches only under
        /// MatchAny.
        /// </summary>
        bool CompareText(PersonFilterParameters parameters, string text)
        {
            if (StringIsRtf(text))
                text = RtfFormatInfo.StripRtf(text);

            // Do null checks common to all FilterCriteria
            if (text == null || parameters.MatchString == null || (text.Equals("") && parameters.MatchString.Length > 0))
                return false;

            // Do specialized jobs
            if (parameters.FilterExpression == FilterCriteria.Unknown)
                return text == null || text.Length == 0;

            // Given the checks above, Unknown returns true only when text and MatchString are both
            // empty, and Known returns true for any non-empty text whatever MatchString holds.
            if (parameters.FilterExpression == FilterCriteria.Known)
                return text != null && text.Length > 0;

            // For every other criterion, empty text with an empty MatchString counts as a match.
            if (text.Equals("") && parameters.MatchString.Equals(""))
                return true;

            // get all the words in all the strings
            string matchWords = parameters.MatchString;
            // Commas count as word separators.
            matchWords = matchWords.Replace(",", " ");
            // Runs of spaces are collapsed so the split gives no empty words between words. A
            // leading or trailing space still gives one empty word, which the loop skips.
            while (matchWords.IndexOf("  ") > -1)
                matchWords = matchWords.Replace("  ", " ");
            string[] words = matchWords.Split(' ');

            int wordCount = 0;
            int matchCount = 0;
            bool match = false;
            foreach (string w in words)
            {
                if (string.IsNullOrEmpty(w))
                    continue;

                ++wordCount;

                // case insensitive seach - but could/should be up to the person filter object to dictate "string comparison type"
                if (text != null && text.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) > -1)
                {
                    ++matchCount;
                }

                // With MatchAny, the loop stops at the first word found.
                if (parameters.FilterMatch == FilterMatch.MatchAny && matchCount > 0)
                {
                    match = true;
                    break;
                }
            }

            // FilterMatch values other than MatchAny and MatchAll give false. A MatchString made
            // only of spaces and commas has no words and gives false under MatchAll.
            if (!match && parameters.FilterMatch == FilterMatch.MatchAll)
                match = wordCount > 0 && (matchCount == wordCount);

            return match;
        }

        /// <summary>
        /// Treats a string as RTF when a line starts with "{\rtf" followed by a digit, in any
        /// letter case. With Multiline, ^ also matches after each newline, so RTF that starts on a
        /// later line counts too. A new Regex is built on each call, and null or empty strings are
        /// never RTF.
        /// </summary>
        static bool StringIsRtf(string s)
        {
            bool isMatch = false;
            if (!String.IsNullOrEmpty(s))
            {
                string pattern = @"^{\\rtf[0-9]";
                RegexOptions options = RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase;
                Regex regex = new Regex(pattern, options);
                if (regex.IsMatch(s))
                    isMatch = true;
            }
            return isMatch;
        }


        /// <summary>
        /// Drops the cached sets and key, so the next PersonFilterMatch runs a query even with
        /// equal parameters. The intermediate id lists stay as they are until the next run that
        /// uses them resets them.
        /// </summary>
        void IVelbelioDatabaseNext.ResetFilter()
        {
            _lastFilterFactPerson = null;
            _lastFilterFactRelationship = null;
            _lastFilterParameters = null;
        }

        /// <summary>
        /// Passes the ids to the person manager in the given order and relays each progress value
        /// as a ProgressChangedEventArgs, with this manager as sender and the caller's userState. A
        /// null callback simply drops the reports. Cast&lt;int&gt; unboxes each PersonID, so the
        /// sequence must hold values that unbox to int.
        /// </summary>
        void IVelbelioDatabaseNext.SaveSortedPeople(IEnumerable<PersonID> people, ProgressChangedEventHandler callback, object userState)
        {
            ((IDbManagersProvider)this).DbPersonManager.SaveSortedPeople(people.Cast<int>(), progress =>
            {
                if (callback != null)
                {
                    callback(this, new ProgressChangedEventArgs(progress, userState));
                }
            });
        }

        #endregion
    }




    public abstract partial class VelbelioNextDatabaseManagerBase : IDbManagersProvider
    {
        #region IDbManagersProvider

        /// <summary>
        /// Read-only state, privatization and import mode are reported to the managers from this
        /// class's own storage and fields.
        /// </summary>
        bool IDbManagersProvider.IsReadOnly
        {
            get { return this._dbStorage.IsReadOnly; }
        }

        bool IDbManagersProvider.IsPrivitized
        {
            get { return this.IsPrivitized; }
        }

        bool IDbManagersProvider.Importing
        {
            get { return this.Importing; }
        }

        /// <summary>
        /// Current sync mode, pushed to every manager in DbManagersList when it changes.
        /// </summary>
        private bool _syncing;
        bool IVelbelioDatabaseNext.Syncing
        {
            get { return _syncing; }
            set
            {
                // Setting the same value again does nothing, so the managers only see real
                // transitions.
                if (value != _syncing)
                {
                    _syncing = value;
                    foreach (IDbDataManager dbDataManager in DbManagersList)
                    {
                        if (dbDataManager != null)
                        {
                            dbDataManager.Syncing = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Import mode flag. The interface setter changes it through ImportingStateChanging, while
        /// CancelImport clears it directly.
        /// </summary>
        private bool Importing;
        bool IVelbelioDatabaseNext.Importing
        {
            get { return this.Importing; }
            set
            {
                if (this.Importing != value)
                {
                    // The argument equals the new value, since the old and new values differ here.
                    // True begins importing on every manager, and false ends importing without
                    // cancelling. The managers are told before the flag changes.
                    this.ImportingStateChanging(!this.Importing);
                    this.Importing = value;
                }
            }
        }

        /// <summary>
        /// Runs BeginImporting, or EndImporting(false), on every non-null manager in DbManagersList
        /// order. It does not check the flag itself, so callers must pass a real transition.
        /// </summary>
        private void ImportingStateChanging(bool currentVal)
        {
            if (currentVal)
            {
                // we are beginning an import
                foreach (IDbDataManager dbDataManager in DbManagersList)
                {
                    if (dbDataManager != null)
                    {
                        dbDataManager.BeginImporting();
                    }
                }
            }
            else
            {
                // we are ending an import
                foreach (IDbDataManager dbDataManager in DbManagersList)
                {
                    if (dbDataManager != null)
                    {
                        dbDataManager.EndImporting(false);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the import with cancellation on every manager, then clears the flag directly rather
        /// than through the setter. That way EndImporting is not called a second time without
        /// cancellation. With no import running it does nothing.
        /// </summary>
        void IVelbelioDatabaseNext.CancelImport()
        {
            if (this.Importing)
            {
                foreach (IDbDataManager dbDataManager in DbManagersList)
                {
                    if (dbDataManager != null)
                    {
                        dbDataManager.EndImporting(true);
                    }
                }

                this.Importing = false;
            }
        }

        /// <summary>
        /// Each manager property below creates its manager on first read from the storage's
        /// matching provider, then returns that same instance. The storage must be set before any
        /// of them is read. DbManagersList reads all of them except the FamilySearch hint manager.
        /// </summary>
        IDbPlaceManager IDbManagersProvider.DbPlaceManager
        {
            get
            {
                if (this._dbPlaceManager == null)
                {
                    this._dbPlaceManager = new DbPlaceManager(this, _dbStorage.IDatabaseManager().GetPlaceProvider());
                }
                return this._dbPlaceManager;
            }
        }

        private DbPlaceManager _dbPlaceManager;

        IDbFactManager IDbManagersProvider.DbFactManager
        {
            get
            {
                if (this._dbFactManager == null)
                {
                    this._dbFactManager = new DbFactManager(this, _dbStorage.IDatabaseManager().GetFactProvider());
                }
                return this._dbFactManager;
            }
        }

        private DbFactManager _dbFactManager;

        IDbRelationshipManager IDbManagersProvider.DbRelationshipManager
        {
            get
            {
                if (this._dbRelationshipManager == null)
                {
                    this._dbRelationshipManager = new DbRelationshipManager(this, _dbStorage.IDatabaseManager().GetRelationshipProvider());
                }
                return this._dbRelationshipManager;
            }
        }

        private DbRelationshipManager _dbRelationshipManager;

        IDbPersonManager IDbManagersProvider.DbPersonManager
        {
            get
            {
                if (this._dbPersonManager == null)
                {
                    this._dbPersonManager = new DbPersonManager(this, _dbStorage.IDatabaseManager().GetPersonProvider());
                }
                return this._dbPersonManager;
            }
        }

        private DbPersonManager _dbPersonManager;

        IDbTagManager IDbManagersProvider.DbTagManager
        {
            get
            {
                if (this._dbTagManager == null)
                {
                    // Tags are built on the storage's category provider, and tag links on its
                    // category link provider.
                    this._dbTagManager = new DbTagManager(this, _dbStorage.IDatabaseManager().GetCategoryProvider());
                }
                return this._dbTagManager;
            }
        }

        private DbTagManager _dbTagManager;

        IDbTagLinkManager IDbManagersProvider.DbTagLinkManager
        {
            get
            {
                if (this._dbTagLinkManager == null)
                {
                    this._dbTagLinkManager = new DbTagLinkManager(this, _dbStorage.IDatabaseManager().GetCategoryLinkProvider());
                }
                return this._dbTagLinkManager;
            }
        }

        private DbTagLinkManager _dbTagLinkManager;

        IDbMasterSourceManager IDbManagersProvider.DbMasterSourceManager
        {
            get
            {
                if (this._dbMasterSourceManager == null)
                {
                    this._dbMasterSourceManager = new DbMasterSourceManager(this, _dbStorage.IDatabaseManager().GetMasterSourceProvider());
                }
                return this._dbMasterSourceManager;
            }
        }

        private DbMasterSourceManager _dbMasterSourceManager;

        IDbCitationManager IDbManagersProvider.DbCitationManager
        {
            get
            {
                if (this._dbCitationManager == null)
                {
                    // The citation managers are built on the storage's source and source link
                    // providers.
                    this._dbCitationManager = new DbCitationManager(this, _dbStorage.IDatabaseManager().GetSourceProvider());
                }
                return this._dbCitationManager;
            }
        }

        private DbCitationManager _dbCitationManager;

        IDbCitationLinkManager IDbManagersProvider.DbCitationLinkManager
        {
            get
            {
                if (this._dbCitationLinkManager == null)
                {
                    this._dbCitationLinkManager = new DbCitationLinkManager(this, _dbStorage.IDatabaseManager().GetSourceLinkProvider());
                }
                return this._dbCitationLinkManager;
            }
        }

        private DbCitationLinkManager _dbCitationLinkManager;

        IDbMediaFileManager IDbManagersProvider.DbMediaFileManager
        {
            get
            {
                if (this._dbMediaFileManager == null)
                {
                    this._dbMediaFileManager = new DbMediaFileManager(this, _dbStorage.IDatabaseManager().GetMediaFileProvider());
                }
                return this._dbMediaFileManager;
            }
        }

        private DbMediaFileManager _dbMediaFileManager;

        IDbMediaLinkManager IDbManagersProvider.DbMediaLinkManager
        {
            get
            {
                if (this._dbMediaLinkManager == null)
                {
                    this._dbMediaLinkManager = new DbMediaLinkManager(this, _dbStorage.IDatabaseManager().GetMediaLinkProvider());
                }
                return this._dbMediaLinkManager;
            }
        }

        private DbMediaLinkManager _dbMediaLinkManager;

        IDbFactTypeManager IDbManagersProvider.DbFactTypeManager
        {
            get
            {
                if (this._dbFactTypeManager == null)
                {
                    this._dbFactTypeManager = new DbFactTypeManager(this, _dbStorage.IDatabaseManager().GetFactTypeProvider());
                }
                return this._dbFactTypeManager;
            }
        }

        private DbFactTypeManager _dbFactTypeManager;

        IDbTaskManager IDbManagersProvider.DbTaskManager
        {
            get
            {
                if (this._dbTaskManager == null)
                {
                    this._dbTaskManager = new DbTaskManager(this, _dbStorage.IDatabaseManager().GetTaskProvider());
                }
                return this._dbTaskManager;
            }
        }

        private DbTaskManager _dbTaskManager;

        IDbRepositoryManager IDbManagersProvider.DbRepositoryManager
        {
            get
            {
                if (this._dbRepositoryManager == null)
                {
                    this._dbRepositoryManager = new DbRepositoryManager(this, _dbStorage.IDatabaseManager().GetRepositoryProvider());
                }
                return this._dbRepositoryManager;
            }
        }

        private DbRepositoryManager _dbRepositoryManager;

        IDbWebLinkManager IDbManagersProvider.DbWebLinkManager
        {
            get
            {
                if (this._dbWebLinkManager == null)
                {
                    this._dbWebLinkManager = new DbWebLinkManager(this, _dbStorage.IDatabaseManager().GetWebLinkProvider());
                }
                return this._dbWebLinkManager;
            }
        }

        private DbWebLinkManager _dbWebLinkManager;

        IDbChildRelationshipManager IDbManagersProvider.DbChildRelationshipManager
        {
            get
            {
                if (this._dbChildRelationshipManager == null)
                {
                    // The child relationship manager is built on the storage's child provider.
                    this._dbChildRelationshipManager = new DbChildRelationshipManager(this, _dbStorage.IDatabaseManager().GetChildProvider());
                }
                return this._dbChildRelationshipManager;
            }
        }

        private DbChildRelationshipManager _dbChildRelationshipManager;

        IDbPublicationManager IDbManagersProvider.DbPublicationManager
        {
            get
            {
                if (this._dbPublicationManager == null)
                {
                    this._dbPublicationManager = new DbPublicationManager(this, _dbStorage.IDatabaseManager().GetPublicationProvider());
                }
                return this._dbPublicationManager;
            }
        }

        private DbPublicationManager _dbPublicationManager;

        IDbNoteManager IDbManagersProvider.DbNoteManager
        {
            get
            {
                if (this._dbNoteManager == null)
                {
                    this._dbNoteManager = new DbNoteManager(this, _dbStorage.IDatabaseManager().GetNoteProvider());
                }
                return this._dbNoteManager;
            }
        }

        private DbNoteManager _dbNoteManager;

        IDbSettingsManager IDbManagersProvider.DbSettingsManager
        {
            get
            {
                if (this._dbSettingsManager == null)
                {
                    this._dbSettingsManager = new DbSettingsManager(this, _dbStorage.IDatabaseManager().GetSettingsProvider());
                }
                return this._dbSettingsManager;
            }
        }

        private DbSettingsManager _dbSettingsManager;

        IDbHistoryListManager IDbManagersProvider.DbHistoryListManager
        {
            get
            {
                if (this._dbHistoryListManager == null)
                {
                    this._dbHistoryListManager = new DbHistoryListManager(this, _dbStorage.IDatabaseManager().GetHistoryListProvider());
                }
                return this._dbHistoryListManager;
            }
        }

        private DbHistoryListManager _dbHistoryListManager;

        IDbDeletedManager IDbManagersProvider.DbDeletedManager
        {
            get
            {
                if (this._dbDeletedManager == null)
                {
                    this._dbDeletedManager = new DbDeletedManager(this, _dbStorage.IDatabaseManager().GetDeletedProvider());
                }
                return this._dbDeletedManager;
            }
        }


        private DbDeletedManager _dbDeletedManager;

        IDbPersonExternalManager IDbManagersProvider.DbPersonExternalManager
        {
            get
            {
                if (this._dbPersonExternalManager == null)
                {
                    this._dbPersonExternalManager = new DbPersonExternalManager(this, _dbStorage.IDatabaseManager().GetPersonExternalProvider());
                }
                return this._dbPersonExternalManager;
            }
        }

        private DbPersonExternalManager _dbPersonExternalManager;

        IDbPersonGroupManager IDbManagersProvider.DbPersonGroupManager
        {
            get
            {
                if (this._dbPersonGroupManager == null)
                {
                    this._dbPersonGroupManager = new DbPersonGroupManager(this, _dbStorage.IDatabaseManager().GetPersonGroupProvider());
                }
                return this._dbPersonGroupManager;
            }
        }

        private DbPersonGroupManager _dbPersonGroupManager;

        IDbFamilySearchHintManager IDbManagersProvider.DbFamilySearchHintManager
        {
            get
            {
                // Lazy initialization code
                if (this._dbFamilySearchHintManager == null)
            {
                    this._dbFamilySearchHintManager = new DbFamilySearchHintManager(this, _dbStorage.IDatabaseManager().GetFamilySearchHintProvider());
                }
                return this._dbFamilySearchHintManager;
            }
        }

        private DbFamilySearchHintManager _dbFamilySearchHintManager;

        /// <summary>
        /// Builds, once, a list of 31 slots in which each manager sits at the position of its table
        /// id, so ManagerByID can index it directly. Ids with no manager here, including slot 0,
        /// hold null. Reading the list creates every manager it names.
        /// </summary>
        public List<IDbDataManager> DbManagersList
        {
            get
            {
                if (this._dbManagersList == null)
                {
                    IDbManagersProvider idbManagersProvider = this;
                    this._dbManagersList = new List<IDbDataManager>(31);          // we enum a zero on dbdive so they start from 1, we want to shunt a null in there to pad the entries

                    this._dbManagersList.Add(null);
                    this._dbManagersList.Add(idbManagersProvider.DbChildRelationshipManager);
                    this._dbManagersList.Add(idbManagersProvider.DbFactManager);
                    this._dbManagersList.Add(idbManagersProvider.DbFactTypeManager);
                    this._dbManagersList.Add(idbManagersProvider.DbNoteManager);
                    this._dbManagersList.Add(idbManagersProvider.DbPersonManager);
                    this._dbManagersList.Add(idbManagersProvider.DbPlaceManager);
                    this._dbManagersList.Add(idbManagersProvider.DbRelationshipManager);
                    this._dbManagersList.Add(idbManagersProvider.DbSettingsManager);
                    this._dbManagersList.Add(idbManagersProvider.DbTaskManager);

                    this._dbManagersList.Add(idbManagersProvider.DbMasterSourceManager);
                    // The nulls at positions 11, 15, 18 to 21 and 25 keep later managers at their
                    // table positions; adding or removing any entry shifts every manager after it.
                    this._dbManagersList.Add(null);
                    this._dbManagersList.Add(idbManagersProvider.DbRepositoryManager);
                    this._dbManagersList.Add(idbManagersProvider.DbMediaFileManager);
                    this._dbManagersList.Add(idbManagersProvider.DbMediaLinkManager);


                    this._dbManagersList.Add(null);
                    this._dbManagersList.Add(idbManagersProvider.DbCitationManager);
                    this._dbManagersList.Add(idbManagersProvider.DbCitationLinkManager);
                    this._dbManagersList.Add(null);


                    this._dbManagersList.Add(null);
                    this._dbManagersList.Add(null);
                    this._dbManagersList.Add(null);

                    // By the same position rule, the person manager sits at index 5 and the person
                    // group manager at index 30, the last slot.
                    this._dbManagersList.Add(idbManagersProvider.DbPublicationManager);
                    this._dbManagersList.Add(idbManagersProvider.DbHistoryListManager);
                    this._dbManagersList.Add(idbManagersProvider.DbDeletedManager);

                    this._dbManagersList.Add(null);
                    this._dbManagersList.Add(idbManagersProvider.DbWebLinkManager);
                    this._dbManagersList.Add(idbManagersProvider.DbTagManager);
                    this._dbManagersList.Add(idbManagersProvider.DbTagLinkManager);
                    this._dbManagersList.Add(idbManagersProvider.DbPersonExternalManager);
                    this._dbManagersList.Add(idbManagersProvider.DbPersonGroupManager);
                }

                return this._dbManagersList;
            }
        }

        private List<IDbDataManager> _dbManagersList;

        /// <summary>
        /// Stores a sync manager supplied by the caller. DbSyncManager returns whatever was stored
        /// here, or null if nothing was.
        /// </summary>
        void IDbManagersProvider.SetCustomSyncManager(IDbSyncManager syncMgr)
        {
            this._dbSyncManager = syncMgr;
        }


        private IDbSyncManager _dbSyncManager;
        IDbSyncManager IDbManagersProvider.DbSyncManager
        {
            get { return this._dbSyncManager; }
        }

        /// <summary>
        /// Returns the manager at the table id's position in DbManagersList. It returns null for a
        /// negative id, for an id above 31, and for ids whose slot is padding. For example, id 7
        /// returns the relationship manager.
        /// </summary>
        IDbDataManager IDbManagersProvider.ManagerByID(NextDbUtil.TableID managerID)
        {
            if (managerID < 0 || (int)managerID > 31)
            {
                return null;
            }

            return DbManagersList[(int)managerID];
        }
        #endregion

    }
}
