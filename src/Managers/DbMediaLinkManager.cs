/*
 * Manages the rows that link a media file to another record by MediaFileID, LinkID and
 * LinkTableID, using the shared DbDataManager base for row access and an IMediaLinkProvider for
 * provider-side queries. Adding or removing a link first writes or deletes the link row, then
 * adjusts media counters on the linked record when it carries them. Read methods gather linked
 * records or media IDs, count links, and return sorted link lists as tasks. Those lists are
 * wrapped so rows resolve through Get and GetCached. The provider is stored before OnProviderSetup
 * runs, because DataProvider reads it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using TaldaTor.Shared;
using TaldaTor.Shared.Data;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;

#endregion Using directives

namespace VELBELIO.Data.NextDB.Managers
{
	public class DbMediaLinkManager : DbDataManager
		, VELBELIO.Data.NextDB.Managers.IDbMediaLinkManager
	{
		#region Instance variables
		/// <summary>
		/// The single provider behind both DataProvider and MediaLinkProvider.
		/// </summary>
		private IMediaLinkProvider _mediaLinkProvider;

		#endregion Instance variables

		#region Public Events

		/// <summary>
		/// Raised from OnSaved after the base handling. Attaching any handler also makes
		/// HaveOnSavedToBeCalled true.
		/// </summary>
		public event EventHandler<DataEventArgs> MediaLinkSaved;

		#endregion Public Events

		#region Constructor

		public DbMediaLinkManager(IVelbelioDatabaseNext nextDB, IMediaLinkProvider mediaLinkProvider) : base(nextDB)
		{
			// Assigned before OnProviderSetup so DataProvider already returns this provider during
			// setup.
			this._mediaLinkProvider = mediaLinkProvider;
			// nextDB must also implement IVelbelioHistoryCommandDescBuilderFactory, or the cast throws
			// InvalidCastException.
			this.HistoryCommandDescriptionBuilder = ((IVelbelioHistoryCommandDescBuilderFactory)nextDB).CreateBuilderForManager<DbMediaLinkManager>();
			OnProviderSetup(this._mediaLinkProvider);
		}

		#endregion Constructor

		#region Instance properties

		protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

		protected override VELBELIO.Data.DF.DataObjectProvider.IDataObjectProvider DataProvider { get { return this.MediaLinkProvider; } }

		public VELBELIO.Data.DF.DataObjectProvider.IMediaLinkProvider MediaLinkProvider { get { return this._mediaLinkProvider; } }

		protected override VELBELIO.Data.DB.IDbDataObjectMetaData MetaData
		{
			get { return NextDbUtil.MediaLink; }
		}

		protected override bool HaveOnSavedToBeCalled
		{
			// Save notification is requested when the base asks for it or when at least one
			// MediaLinkSaved handler is attached.
			get { return (base.HaveOnSavedToBeCalled || (MediaLinkSaved != null)); }
		}

		#endregion Instance properties

		#region Public methods

		/// <summary>
		/// Typed wrappers over the base insert, save and remove of a single link row.
		/// </summary>
		public VELBELIO.Data.DB.IDbMediaLink InsertObject(object[] data)
		{
			return (VELBELIO.Data.DB.IDbMediaLink)base.InsertDataObject(data);
		}

		public bool SaveObject(VELBELIO.Data.DB.IDbMediaLink dbDO)
		{
			return base.SaveDataObject(dbDO);
		}

		public bool RemoveObject(VELBELIO.Data.DB.IDbMediaLink dbDO)
		{
			return base.RemoveDataObject(dbDO);
		}

		/// <summary>
		/// Removes the link between one record and one media file. The link is deleted first and
		/// the counters are lowered only when a link was found, so calling this for a file that is
		/// not linked changes nothing. The result is true only when a link was removed.
		/// </summary>
		public bool RemoveMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile)
		{
			// Only mediaFile is checked; dataObject is read at once for its ID and table.
			if (mediaFile == null)
				return false;

			// The lookup goes through the manager registered on the database and matches the media
			// ID, record ID and the record's link table ID.
			var ml = ((IDbManagersProvider)this.NextDB).DbMediaLinkManager.GetMediaLink(mediaFile.ID, dataObject);
			if (ml != null)
			{
				((IDbManagersProvider)this.NextDB).DbMediaLinkManager.RemoveObject(ml);

				// The record's own count of direct links is lowered and saved before
				// AdjustLinkedMediaCounters gets the same -1.
				if (dataObject is IDbMediaCounter)
				{
					((IDbMediaCounter)dataObject).MediaDirectlyLinkedCount--;
					dataObject.Save();

					AdjustLinkedMediaCounters(dataObject as IDbMediaCounter, -1);
				}
				// Relationships keep their own media counts; the cast is to the concrete
				// NextDbRelationship type. A record matching both checks gets both updates.
				if (dataObject is VELBELIO.Data.DB.IDbRelationship)
				{
					((NextDbRelationship)dataObject).UpdateMediaCounts(-1);
				}
				return true;
			}
			return false;
		}

		public bool AddMediaFile(IDbDataObject dataObject, IDbMediaFile mediaFile, int order)
		{
			bool result = false;
			// A null record or null file returns false with nothing written.
			if ((dataObject == null) || (mediaFile == null))
				return result;

			// Prevents duplicate links: a row with the same media ID, record ID and link table ID
			// makes the method return false.
			if (!ObjectLinkedToMediaFile(dataObject, mediaFile))
			{
				IDictionary<string, object> mediaData = new Dictionary<string, object>();
				DateTime now = DateTimeProvider.Instance.CurrentUTC;

				mediaData["LinkID"] = dataObject.ID;
				mediaData["LinkTableID"] = dataObject.Table.LinkTableID;
				mediaData["MediaFileID"] = mediaFile.ID;
				mediaData["Private"] = false;
				// -1 means no position and is stored as 0. For example, order 3 stores 3 and order
				// -1 stores 0.
				mediaData["FileOrder"] = (order != -1) ? order : 0;
				// Both dates come from one clock reading, so a new link has equal create and
				// update times.
				mediaData["CreateDate"] = now;
				mediaData["UpdateDate"] = now;
				// Stamps the link with the current sync version taken from the version manager.
				mediaData["SyncVersion"] = ((IDbManagersProvider)this.NextDB).SyncVersionManager.Version;
				mediaData["UID"] = string.Empty;


				// The link row is inserted before any counter changes, mirroring RemoveMediaFile,
				// which deletes first.
				this.InsertNewDataObject<IDbMediaLink>(mediaData);

				// Same counter steps as in RemoveMediaFile, with +1 instead of -1.
				if (dataObject is IDbMediaCounter)
				{
					((IDbMediaCounter)dataObject).MediaDirectlyLinkedCount++;
					dataObject.Save();

					AdjustLinkedMediaCounters(dataObject as IDbMediaCounter, 1);
				}
				if (dataObject is VELBELIO.Data.DB.IDbRelationship)
				{
					((NextDbRelationship)dataObject).UpdateMediaCounts(1);
				}
				result = true;
			}
			return result;
		}

		public IDbMediaLink GetMediaLink(int mediaId, IDbDataObject dataObject)
		{
			// Returns the first row matching all three keys, or null when none exists.
			return Enumerable.FirstOrDefault(GetAll<IDbMediaLink>(new KeyValuePair<string, object>("MediaFileID", mediaId)
				, new KeyValuePair<string, object>("LinkID", dataObject.ID)
				, new KeyValuePair<string, object>("LinkTableID", dataObject.Table.LinkTableID)));
		}

		public IList<IDbSource> GetAssociatedSources(IDbMediaFile mediaFile)
		{
			return GetAssociatedObjects<IDbSource>(NextDbUtil.Source, mediaFile);
		}

		public IList<IDbFact> GetAssociatedFacts(IDbMediaFile mediaFile)
		{
			return GetAssociatedObjects<IDbFact>(NextDbUtil.Fact, mediaFile);
		}

		public IList<IDbPerson> GetAssociatedPeople(IDbMediaFile mediaFile)
		{
			return GetAssociatedObjects<IDbPerson>(NextDbUtil.Person, mediaFile);
		}

		public IList<IDbPlace> GetAssociatedPlaces(IDbMediaFile mediaFile)
		{
			return GetAssociatedObjects<IDbPlace>(NextDbUtil.Place, mediaFile);
		}

		private IList<T> GetAssociatedObjects<T>(IDbDataObjectMetaData prototype, IDbMediaFile mediaFile) where T : class, IDbDataObject
		{
			// A null result from the base query becomes an empty list, so callers can always
			// iterate.
			var result = GetObjectsLinkedToMediaFile<T>(mediaFile.ID, prototype.Table.LinkTableID, prototype.Table.TableName);
			return result ?? new List<T>();
		}

		private IList<T> GetAssociatedObjects<T>(IDbDataObjectMetaData prototype, IDbTag tag) where T : class, IDbDataObject
		{
			// Finds the manager for the prototype's table by its link table ID. That manager is
			// then asked for objects linked to the tag.
			var manager = ((IDbManagersProvider)this.NextDB).ManagerByID((NextDbUtil.TableID)prototype.Table.LinkTableID) as DbDataManager;
			var result = manager.GetObjectsLinkedToTag<T>(tag.ID, prototype.Table.LinkTableID);
			if (result == null)
			{
				result = new List<T>();
			}
			return result;
		}

		public IList<IDbPerson> GetAllAssociatedPeople(IDbMediaFile mediaFile, bool checkForOpen = true)
		{
			List<IDbPerson> people = new List<IDbPerson>();
			// Storage being closed yields an empty list unless checkForOpen is false.
			if ((NextDB.Storage.IsOpen) || (!checkForOpen))
			{
				// People come from four paths: directly linked people, people and relationship
				// partners on linked facts, people on linked sources, and partners on linked
				// relationships. Duplicates are not removed, so a person reached two ways appears
				// twice.
				people.AddRange(GetAssociatedPeople(mediaFile));
				// Holds a lock on DbMediaLink.Table while walking facts, sources and
				// relationships, so other code locking that object waits.
				lock (DbMediaLink.Table)
				{
					foreach (var f in GetAssociatedObjects<IDbFact>(NextDbUtil.Fact, mediaFile))
					{
						people.AddRange(f.AssociatedPeople);
						foreach (var r in f.AssociatedRelationships)
						{
							// A person ID of 0 or less means that side of the relationship is
							// empty and is skipped.
							if (r.Person1ID > 0)
								people.Add(((IDbManagersProvider)this.NextDB).DbPersonManager.Get(r.Person1ID));
							if (r.Person2ID > 0)
								people.Add(((IDbManagersProvider)this.NextDB).DbPersonManager.Get(r.Person2ID));
						}
					}
					foreach (var s in GetAssociatedObjects<IDbSource>(NextDbUtil.Source, mediaFile))
					{
						people.AddRange(s.AssociatedPeople);
					}
					foreach (var r in GetAssociatedObjects<IDbRelationship>(NextDbUtil.Relationship, mediaFile))
					{
						if (r.Person1ID > 0)
							people.Add(((IDbManagersProvider)this.NextDB).DbPersonManager.Get(r.Person1ID));
						if (r.Person2ID > 0)
							people.Add(((IDbManagersProvider)this.NextDB).DbPersonManager.Get(r.Person2ID));
					}
				}
			}
			return people;
		}

		public IList<IDbMediaLink> GetMediaLinks(int mediaFileID)
		{
			return GetAll<IDbMediaLink>(new KeyValuePair<string, object>("MediaFileID", mediaFileID));
		}

		#region Media count

		public int GetDirectlyLinkedMediaCount(IDbMasterSource dbObj)
		{
			// Counts link rows whose LinkID and LinkTableID point at the master source itself; the
			// long count is cast to int.
			return (int)GetNumberOfObjectsByFilter("LinkID = ? AND LinkTableID = ?", dbObj.ID, dbObj.Table.LinkTableID);
		}

		public int GetIndirectlyLinkedMediaCount(IDbMasterSource dbObj)
		{
			// Starts at 0, so the count stays 0 when the provider reports the data as unavailable.
			long result = 0;
			try
			{
				// count all media links for all sources of the master source
				result = MediaLinkProvider.GetNumberOfMediaIndirectlyLinkedToMasterSource(dbObj.ID, NextDbSourceMetaData.Table.LinkTableID);
			}
			catch (DataIsNotAvailableException dia)
			{
				// The exception is passed to HandleException, not rethrown, and 0 is returned.
				HandleException(dia);
			}
			return (int)result;
		}

		public bool HasAssociatedMedia(IDbMasterSource dbObj)
		{
			// Stays false when the provider reports the data as unavailable.
			bool result = false;
			try
			{
				// get flag indicating if media links exist
				result = MediaLinkProvider.HasMediaIndirectlyLinkedToMasterSource(dbObj.ID, NextDbSourceMetaData.Table.LinkTableID);
			}
			catch (DataIsNotAvailableException dia)
			{
				HandleException(dia);
			}
			return result;
		}

		#endregion Media count

		#endregion Public methods

		#region Protected methods

		protected bool ObjectLinkedToMediaFile(VELBELIO.Data.DB.IDbDataObject obj, IDbMediaFile mediaFile)
		{
			// True when at least one link row already joins this file to this record.
			return (GetNumberOfObjectsByFilter("MediaFileID = ? AND LinkID = ? AND LinkTableID = ?"
				, mediaFile.ID, obj.ID, obj.Table.LinkTableID) > 0);
		}

		/// <summary>
		/// Hides the base Get with a typed cast. These typed accessors feed
		/// AccessorsDbObjectProvider in the sorted-list methods.
		/// </summary>
		protected new IDbMediaLink Get(IDataObject ido)
		{
			return (IDbMediaLink)base.Get(ido);
		}

		protected new IDbMediaLink GetCached(int objID)
		{
			return (IDbMediaLink)base.GetCached(objID);
		}

		#endregion Protected methods

		#region Private methods

		protected override IDbDataObject CreateDbDataObject(IDataObject ido)
		{
			return CreateDbDataObjectImpl(ido);
		}

		/// <summary>
		/// Each link row is wrapped in a NextDbMediaLink that keeps a reference to this manager.
		/// </summary>
		private NextDbMediaLink CreateDbDataObjectImpl(IDataObject ido)
		{
			return new NextDbMediaLink(ido, this);
		}

		protected override void OnSaved(DataEventArgs e)
		{
			// Base handlers run first, then MediaLinkSaved subscribers.
			base.OnSaved(e);
			MediaLinkSaved?.Invoke(this, e);
		}

		#endregion Private methods

		#region Helper methods

		public IList<IDbMediaLink> GetAll()
		{
			return this.GetAll<IDbMediaLink>();
		}

		#region Media by object type

		public Dictionary<int, int> MediaIDsLinkedToAnyPerson
		{
			get
			{
				// Used as a set: each key is stored as its own value.
				var mediaIds = new Dictionary<int, int>();
				// Groups the first callback value from source-table rows by source ID, to be added
				// later only for qualifying sources.
				var sourceIdsWithMedia = new Dictionary<long, List<long>>();

				var linkTables = new List<int>
				{
					NextDbSourceMetaData.Table.LinkTableID,
					NextDbFactMetaData.Table.LinkTableID,
					VELBELIO.Data.NextDB.Objects.NextDbPersonMetaData.Table.LinkTableID,
					VELBELIO.Data.NextDB.Objects.NextDbRelationshipMetaData.Table.LinkTableID
				};
				// Builds one "?" placeholder per table, giving "LinkTableID IN (?,?,?,?)" for the
				// four tables.
				var where = string.Format("LinkTableID IN ({0})",
						string.Join(",", linkTables.ConvertAll(v => { return "?"; }).ToArray()));
				try
				{
					MediaLinkProvider
						.ProcessMediaLinks((id, sourceId, linkTableId) =>
						{
							if (linkTableId == NextDbSourceMetaData.Table.LinkTableID)
							{
								if (!sourceIdsWithMedia.ContainsKey(sourceId))
								{
									sourceIdsWithMedia.Add(sourceId, new List<long>());
								}
								sourceIdsWithMedia[sourceId].Add(id);
							}
							else
							{
								// Rows on fact, person or relationship tables count at once. The
								// long value is cast to int for the key.
								if (!mediaIds.ContainsKey((int)id))
								{
									mediaIds.Add((int)id, (int)id);
								}
							}
						},
						where,
						linkTables.Cast<object>().ToArray());
				}
				catch (DataIsNotAvailableException dia)
				{
					// After an unavailable-data error, the citation pass still runs on whatever
					// was collected.
					HandleException(dia);
				}

				((IDbManagersProvider)this.NextDB).DbCitationLinkManager
					.ProcessUniqueSourceIDs(sourceId =>
					{
						// A source's values join the result only when the citation manager reports
						// that source under the fact link table.
						if (sourceIdsWithMedia.ContainsKey(sourceId))
						{
							foreach (var i in sourceIdsWithMedia[sourceId])
							{
								if (!mediaIds.ContainsKey((int)i))
								{
									mediaIds.Add((int)i, (int)i);
								}
							}
						}
					},
					"LinkTableID = ?",
					NextDbFactMetaData.Table.LinkTableID);

				return mediaIds;
			}
		}

		#endregion Media by object type

		/// <summary>
		/// Gets the list of media IDs that are linked to any source
		/// </summary>
		public List<long> GetMediaIDSLinkedtoAnySource()
		{
			var result = new List<long>();

			try
			{
				MediaLinkProvider
					.ProcessUniqueMediaFileIDs(mid =>
						{
							// Contains keeps the list unique; IDs are checked against the list one
							// by one.
							if (!result.Contains(mid))
							{
								result.Add(mid);
							}
						},
						"LinkTableID IN (?, ?)",
						NextDbMasterSourceMetaData.Table.LinkTableID,
						NextDbSourceMetaData.Table.LinkTableID);
			}
			catch (DataIsNotAvailableException dia)
			{
				HandleException(dia);
			}
			return result;
		}

		static private IEnumerable<SortDescriptor> GetSortDecriptorsBySortOrder(MediaFileSortOrder sortOrder, bool isAscending = true)
		{
			SortDescriptor sdMain = null;
			// Any sort order other than FileOrder or FileName throws NotImplementedException.
			switch (sortOrder)
			{
				case MediaFileSortOrder.FileOrder:
					// Main sort criteria
					sdMain = new SortDescriptor("FileCaption", isAscending, SortDescriptorSortOrder.Numeric);
					break;
				case MediaFileSortOrder.FileName:
					// Main sort criteria
					sdMain = new SortDescriptor("FileName", isAscending, SortDescriptorSortOrder.Text);
					break;
				default:
					throw new NotImplementedException("Non-implemented getter for the passed sort order is required: " + sortOrder.ToString());
			}

			// Additional sort criterias...
			var sdFileOrder = new SortDescriptor("FileOrder", isAscending, SortDescriptorSortOrder.Numeric);

			// FileOrder is the first key and the chosen field only breaks ties; both keys use the
			// same direction.
			return new SortDescriptor[] { sdFileOrder, sdMain };
		}

		/// <summary>
		/// Allow to iterate all objects of the type in collection
		/// </summary>
		/// <returns>Enumerator</returns>
		public IEnumerator<IDbMediaLink> EnumerateAllObjects()
		{
			// Rows are enumerated lazily from the provider and each is wrapped through
			// CreateDbDataObjectImpl.
			return new DbObjectsEnumerator<IDbMediaLink>(this.DataProvider.EnumerateAllObjects(false).GetEnumerator(), CreateDbDataObjectImpl);
		}

		public Task<IDbUpdatableMediaLinkSortedList> GetSortedAllMediaLinksForObject(MediaFileSortOrder sortOrder, IDbDataObject dbDataObject
				, CancellationToken ct
				, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool deep = true, bool distinct = false)
		{
			IEnumerable<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending);

			Task<IUpdatableSortedDataProvider> t;
			// deep asks for all links reachable from the record and honours distinct. Otherwise
			// only links pointing directly at the record are returned, and distinct is ignored.
			if (deep)
			{
				t = _mediaLinkProvider.GetSortedAllMediaLinksLinkedToObject(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID, distinct, filter, ct);
			}
			else
			{
				t = _mediaLinkProvider.GetSorted(sortDescriptors, dbDataObject.ID, dbDataObject.Table.LinkTableID, filter, ct);
			}
			return t.ContinueWith(t1 =>
			{
				if (t1.Status == TaskStatus.Faulted)
				{
					// Rethrows the first inner exception, so a caller awaiting the task sees the
					// provider's exception, not an AggregateException.
					throw t1.Exception.InnerException;
				}
				else
				{
					IDbUpdatableMediaLinkSortedList result
					= new DbSearchableMediaLinkSortedList(t1.Result
						, new AccessorsDbObjectProvider<IDbMediaLink>(Get, GetCached)
						, GetExceptionNotifyee());

					return result;
				}
			}
			, ct);
		}

		public Task<long> GetCountOfAllMediaLinksForObject(IDbDataObject dbDataObject
				, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool deep = true, bool distinct = false
				, CancellationToken ct = default(CancellationToken))
		{
			Task<long> t = null;
			// Same deep or direct choice as GetSortedAllMediaLinksForObject, returning only the
			// count.
			if (deep)
			{
				t = _mediaLinkProvider.GetCountOfAllMediaLinksLinkedToObject(dbDataObject.ID, dbDataObject.Table.LinkTableID, distinct, filter, ct);
			}
			else
			{
				t = _mediaLinkProvider.GetCount(dbDataObject.ID, dbDataObject.Table.LinkTableID, filter, ct);
			}
			return t;
		}

		public Task<IDbUpdatableMediaLinkSortedList> GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder sortOrder
				, CancellationToken ct
				, IDbDataObject dataObject = null, MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool distinct = false)
		{
			var sortDescriptors = GetSortDecriptorsBySortOrder(sortOrder, isAscending).ToList();

			Task<IUpdatableSortedDataProvider> t;
			// With no record, all links are sorted and filter, distinct and the token are not
			// passed on.
			if (dataObject == null)
			{
				t = this._mediaLinkProvider.GetSorted(sortDescriptors);
			}
			else if (dataObject is IDbMasterSource)
			{
				// Master sources use a dedicated provider query that takes distinct; other records
				// match on their ID and link table.
				t = this._mediaLinkProvider.GetSortedMediaLinksLinkedToMasterSource(sortDescriptors, dataObject.ID, distinct, filter, ct);
			}
			else
			{
				t = this._mediaLinkProvider.GetSorted(sortDescriptors, dataObject.ID, dataObject.Table.LinkTableID, filter, ct);
			}

			return t.ContinueWith(t1 =>
			{
				if (t1.Status == TaskStatus.Faulted)
				{
					throw t1.Exception.InnerException;
				}
				else
				{
					IDbUpdatableMediaLinkSortedList result
					= new DbSearchableMediaLinkSortedList(t1.Result
						, new AccessorsDbObjectProvider<IDbMediaLink>(Get, GetCached)
						, GetExceptionNotifyee());

					return result;
				}
			}
			, ct);
		}

		public Task<long> GetCountForSpecificObject(IDbDataObject dataObject = null
				, VELBELIO.Shared.MediaFileFilter filter = MediaFileFilter.None, bool isAscending = true, bool distinct = false, CancellationToken ct = default(CancellationToken))
		{
			Task<long> t;
			if (dataObject == null)
			{
				// The synchronous provider count runs on the thread pool; the token is not passed.
				t = Task.Run(() => { return _mediaLinkProvider.GetCount(true); });
			}
			else if (dataObject is IDbMasterSource)
			{
				t = _mediaLinkProvider.GetCountOfMediaLinksLinkedToMasterSource(dataObject.ID, distinct, filter, ct);
			}
			else
			{
				t = _mediaLinkProvider.GetCount(dataObject.ID, dataObject.Table.LinkTableID, filter, ct);
			}

			return t;
		}

		public Task<IDbMediaLinkSortedByOwnerList> GetLinksForMediaSortedByOwnerStringRepresentation(int mediaFileID, string personNameFormat, CancellationToken token = default(CancellationToken))
		{
			// Default format settings are used for every owner type; only the person name format
			// comes from the caller.
			PersonFormatInfo personFormatInfo = PersonFormatInfo.Default;
			TemplatizedSourceFormatInfo sourceFormatInfo = TemplatizedSourceFormatInfo.Default;
			RelationshipFormatInfo relationshipFormatInfo = RelationshipFormatInfo.Default;
			TemplatizedCitationFormatInfo citationFormatInfo = TemplatizedCitationFormatInfo.Default;

			return this._mediaLinkProvider.GetSortedByOwnerStringRepresentation(mediaFileID, personFormatInfo, personNameFormat, sourceFormatInfo
					, relationshipFormatInfo, citationFormatInfo, true, token)
				.ContinueWith(t1 =>
				{
					if (t1.Status == TaskStatus.Faulted)
					{
						throw t1.Exception.InnerException;
					}
					else
					{
						IDbMediaLinkSortedByOwnerList result = new DbMediaLinkSortedByOwnerList(t1.Result, mediaFileID);
						return result;
					}
				}, token);
		}

		public IList<long> GetCitationMediaLinksIds(long citationId)
		{
			// Returns IDs of link rows whose LinkID equals the given ID, with the link table ID
			// written as a literal in the filter.
			return this.MediaLinkProvider.GetIdOfObjectsByFilter($"{NextDbMediaLink.ColumnTitleLinkID} = ? AND {NextDbMediaLink.ColumnTitleLinkTableID} = 16", false, citationId);
		}

		public IList<long> GetMastersourceMediaLinksIds(long masterSourceId)
		{
			return this.MediaLinkProvider.GetIdOfObjectsByFilter($"{NextDbMediaLink.ColumnTitleLinkID} = ? AND {NextDbMediaLink.ColumnTitleLinkTableID} = 10", false, masterSourceId);
		}
		#endregion Helper methods
	}
}
