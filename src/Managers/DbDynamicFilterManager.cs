/*
 * Keeps dynamic-filter rows, which the rest of the code treats as person groups, together with
 * each filter's member list, its colours and its per-person colour lookups. Each row carries one
 * extra virtual "Persons" slot after the table columns. The save hooks move that slot into the
 * separate membership store reached through the filter-id provider. Colours are stored as a JSON
 * array of ARGB integers, and an empty string means the filter has no colour. Per-person colour
 * results are cached and evicted by save hooks, provider content events and background writes.
 * Stale filters are rebuilt one at a time by a cancellable task chain, coordinated through a queue
 * that doubles as the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DB.SQLite;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared.Commands;
using TaldaTor.Shared.Data;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>
	/// Saves to other managers' tables invalidate filters through the provider, and stale filters
	/// are queued for background recomputation. OnSaving and OnSaved keep the membership store in
	/// step with row inserts, updates and deletes.
	/// </summary>
	public class DbDynamicFilterManager : DbDataManager, IDbDynamicFilterManager, IExtendedDbDynamicFilterManager, IDisposable
	{
		IDynamicFilterProvider _dynamicFilterProvider;
		IDynamicFilterItemProvider _dynamicFilterItemProvider;
		SQLGenerator _generator;
		/// <summary>
		/// Index of the virtual Persons slot, equal to the table's column count, so it sits just
		/// past the last real column.
		/// </summary>
		readonly int _columnPersons;
		protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

		/// <summary>
		/// Tables whose changes are reported to InvalidateFilters with the extra flag set; any
		/// overlap of the changed mask with this one sets it.
		/// </summary>
		static readonly TableIDMask CCsTableIdMask = TableIDMask.mid_1 | TableIDMask.mid_5 | TableIDMask.mid_7;

		/// <summary>
		/// Per-person colour info keyed by person id. It is filled lazily by GetColorsForPersonDF
		/// and its async twin, and entries are removed whenever a filter's colours or membership
		/// change.
		/// </summary>
		ConcurrentDictionary<long, List<DynamicFilterPersonColorInfo>> _cachedColorsForPerson;
		/// <summary>
		/// Incremented on every full clear of the colour cache. The async lookup compares it before
		/// and after its await, so that a result fetched across a clear is not cached.
		/// </summary>
		int _cachedColorsClearsCount;

		/// <summary>
		/// While true, OnTableChanged only ORs the changed table bits into _accumulatedChanges.
		/// ResumeFiltersUpdate applies them in one invalidation.
		/// </summary>
		bool _accumulateChanges;
		TableIDMask _accumulatedChanges;
		/// <summary>
		/// The three tasks of the current background chain: prepare, then write, then check. They
		/// are read and replaced under the _filtersToRefresh lock.
		/// </summary>
		Task _prepareTask;
		Task _writeTask;
		Task _checkTask;
		/// <summary>
		/// Set by PauseUpdater and cleared by ResumeUpdater. While it is set, AddFilterToUpdate
		/// queues ids but starts no chain.
		/// </summary>
		bool _paused;
		CancellationTokenSource _cancelSrc;
		/// <summary>
		/// Ids of filters waiting for recomputation. Check only peeks at the head, and Write
		/// dequeues it after saving, so an id stays queued while it is being processed.
		/// </summary>
		Queue<int> _filtersToRefresh = new Queue<int>();

		public DbDynamicFilterManager(IVelbelioDatabaseNext nextDB, IDynamicFilterProvider dynamicFilterProvider, IDynamicFilterItemProvider dynamicFilterItemProvider) : base(nextDB)
		{
			_dynamicFilterProvider = dynamicFilterProvider;
			_dynamicFilterItemProvider = dynamicFilterItemProvider;
			_columnPersons = NextDbDynamicFilterMetaData.Table.Columns.Length;
			_generator = new SQLGenerator(nextDB);
			_cachedColorsForPerson = new ConcurrentDictionary<long, List<DynamicFilterPersonColorInfo>>();

			// Lets membership-store changes evict the matching cache entries; see
			// DynamicFilterIdContentChanged.
			dynamicFilterProvider.RegisterContentWillBeChangedHandler(DynamicFilterIdContentChanged);

			SubscribeToTablesChanges();

			// Starts the updater immediately without the 500 ms delay. With an empty queue, Check
			// asks the provider for an invalid colour filter, so leftover stale work is picked up
			// at construction.
			Check(false);

			HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbDynamicFilterManager>();
			OnProviderSetup(dynamicFilterProvider);
		}

		protected override IDataObjectProvider DataProvider => _dynamicFilterProvider;
		public IDynamicFilterProvider DynamicFilterProvider => _dynamicFilterProvider;

		protected override IDbDataObjectMetaData MetaData => NextDbUtil.DynamicFilter;

		// OnSaving and OnSaved store the member lists, so they run with or without subscribers.
		protected override bool HaveOnSavingToBeCalled => true;
		protected override bool HaveOnSavedToBeCalled => true;

		protected override IDbDataObject CreateDbDataObject(IDataObject ido)
		{
			return CreateDbDataObjectImpl(ido);
		}

		NextDbDynamicFilter CreateDbDataObjectImpl(IDataObject ido)
		{
			return new NextDbDynamicFilter(ido, this);
		}

		public IDbDynamicFilter Get(int id)
		{
			return (IDbDynamicFilter)GetDataObject(id);
		}

		#region Methods

		public IDbDynamicFilter InsertObject(object[] data)
		{
			return (IDbDynamicFilter)InsertDataObject(data);
		}

		public bool SaveObject(IDbDynamicFilter dbDO)
		{
			return SaveDataObject(dbDO);
		}

		/// <summary>
		/// Removes the filter's items and then the row itself; OnSaving then evicts the root person
		/// from the cache and deletes all stored membership for the id.
		/// </summary>
		public bool RemoveObject(IDbDynamicFilter dbDO)
		{
			var dfip = DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
			// Loads the stored membership into Persons so the object carries its current member
			// list when RemoveDataObject runs.
			dbDO.Persons = dfip.PersonsWithColorIndex(dbDO.ID);
			((IDbManagersProvider)NextDB).DbDynamicFilterItemManager.RemoveAllItemsForFilter(dbDO.ID);
			return RemoveDataObject(dbDO);
		}

		protected override void CorrectIDValueBeforeInsert(IDictionary<string, object> initialValues)
		{
			base.CorrectIDValueBeforeInsert(initialValues);
		}

		#endregion

		#region Queries

		public IList<IDbDynamicFilter> GetAll()
		{
			return GetAll<IDbDynamicFilter>();
		}

		public IEnumerable<IDbDynamicFilter> EnumerateAllObjects()
		{
			return new DbObjectsEnumerable<IDbDynamicFilter>(DataProvider.EnumerateAllObjects(), i => Get<IDbDynamicFilter>(i));
		}

		#endregion

		/// <summary>
		/// Tags every person with colour index 0, which is the tag used for filters that are not
		/// grouped by quadrant.
		/// </summary>
		private IDbDynamicFilter AddDynamicFilter(IEnumerable<long> persons, string name, DynamicFilterType type, long rootPersonID, IEnumerable<Color> colors, bool frozen, bool personsValid)
		{
			var mapCustom = persons.Select(p => new Tuple<long, long>(p, 0));

			return AddDynamicFilter(mapCustom, name, type, rootPersonID, colors, frozen, personsValid);
		}

		public IDbDynamicFilter AddDynamicFilter(IEnumerable<long> persons, string name, DynamicFilterType type, long rootPersonID, Color? color, bool frozen, bool personsValid)
		{
			// A null colour becomes a null list, which the core overload stores as an empty Colors
			// string, i.e. an uncoloured filter.
			IEnumerable<Color> colors = color != null ? new[] { (Color)color } : null;
			return AddDynamicFilter(persons, name, type, rootPersonID, colors, frozen, personsValid);
		}


		/// <summary>
		/// The Persons entry travels through ConvertToPOD into the virtual slot, and
		/// GetValuesFromDbDataObject copies it from the initial values. OnSaved can then insert the
		/// members under the new id.
		/// </summary>
		IDbDynamicFilter AddDynamicFilter(IEnumerable<Tuple<long, long>> persons, string name, DynamicFilterType type, long rootPersonID, IEnumerable<Color> colors, bool frozen, bool personsValid)
		{
			// Colours are stored as JSON ARGB integers, e.g. a single Color.Red gives "[-65536]".
			// No colours gives an empty string, which the save hooks read as "not coloured".
			string jsonColors = colors == null ? string.Empty : JsonConvert.SerializeObject(colors.Select(c => c.ToArgb()).ToArray());
			var result = InsertNewDataObject<IDbDynamicFilter>(new Dictionary<string, object>
			{
				{"Name", name},
				{"Type", type},
				{"RootPersonID",rootPersonID},
				{"Colors", jsonColors },
				{"IsFrozen", frozen},
				{"UID", ""},
				{"Persons", persons},
				{"ResultSetIsReady", personsValid }
			});

			// Assigns the list to the returned object as well, so its Persons reflects the
			// membership just inserted without reading it back.
			result.Persons = persons;

			return result;
		}

		public void Froze(int filterID)
		{
		}

		public void Unfroze(int filterID)
		{
		}

		#region IDynamicFilterManager

		/// <summary>
		/// Returns the id of the one Current filter rooted at personId. It is created on first use;
		/// later calls only replace its colours.
		/// </summary>
		public long CreateCurrentPersonGroup(long personId, IEnumerable<Color> colors)
		{
			var loader = GetDbdynamicFilter(personId, DynamicFilterType.Current);
			if (loader == null)
			{
				var persons = new List<long>(); persons.Add(personId);
				// New Current groups are frozen and marked ready, with the root person as the only
				// member.
				loader = AddDynamicFilter(persons, string.Empty, DynamicFilterType.Current, personId, colors, true, true);
				// Also creates one filter item built from an empty expando object, serialized to
				// JSON and passed through the SQL generator.
				dynamic filterData = new ExpandoObject();
				((IDbManagersProvider)NextDB).DbDynamicFilterItemManager.AddDynamicFilterItem(loader.ID, JsonConvert.SerializeObject(filterData), _generator.GenerateSQL(filterData), 0, 0, (int)DynamicFilterType.Current, 0L, 0);
			}
			else
			{
				loader.Colors = colors;
				// Saving changed colours makes OnSaved evict the root and members from the colour
				// cache.
				loader.Save();
			}

			return loader.ID;
		}

		/// <summary>
		/// Null entries are dropped, and a null sequence yields an empty colour list rather than an
		/// exception.
		/// </summary>
		public long CreateCurrentPersonGroup(long personId, IEnumerable<Color?> nullableColors)
		{
			var colors = new List<Color>();
			if (nullableColors != null)
			{
				foreach (var color in nullableColors)
				{
					if (color.HasValue)
					{
						colors.Add((Color)color);
					}
				}
			}
			return CreateCurrentPersonGroup(personId, colors);
		}

		public long CreateCurrentPersonGroup(long personId, params Color?[] nullableColors)
		{
			// The cast selects the IEnumerable<Color?> overload; without it this call would bind
			// back to the params overload itself.
			return CreateCurrentPersonGroup(personId, (IEnumerable<Color?>)nullableColors);
		}

		/// <summary>
		/// Current groups go through CreateCurrentPersonGroup. For other types, an existing filter
		/// with the same root and type is overwritten with the single colour and the given members,
		/// all tagged 0.
		/// </summary>
		public long CreateGroup(IEnumerable<long> persons, Color color, long personId, DynamicFilterType type)
		{
			long groupId = 0L;
			var colors = new[] { color };
			if (type == DynamicFilterType.Current)
			{
				groupId = CreateCurrentPersonGroup(personId, colors);
			}
			else
			{
				var filter = (IDbDynamicFilter)null;

				filter = GetDbdynamicFilter(personId, type);
				if (filter == null)
				{
					filter = AddDynamicFilter(persons, string.Empty, type, personId, color, true, true);
				}
				else
				{
					filter.Colors = colors;
					filter.Persons = persons.Select(p => new Tuple<long, long>(p, 0));
					filter.Save();
				}
				groupId = (long)filter?.ID;
			}
			return groupId;
		}

		IDbDynamicFilter GetDbdynamicFilter(long personId, DynamicFilterType type)
		{
			// Returns the first filter of that type rooted at personId, or null when none exists.
			return GetObjectByFilter<IDbDynamicFilter>("Type = ? AND RootPersonID = ?", (long)type, personId);
		}

		IEnumerable<IDbDynamicFilter> GetDbdynamicFilters(long personId, DynamicFilterType type)
		{
			// Materialized so that callers such as DeleteGroup can remove filters while iterating.
			return GetObjectsByFilter<IDbDynamicFilter>("Type = ? AND RootPersonID = ?", (long)type, personId).ToList();
		}

		bool HasColor(IDbDynamicFilter filter)
		{
			// True only for a non-null filter whose Colors has at least one entry; a null filter
			// or null colours give false.
			return filter?.Colors?.Any() == true;
		}

		/// <summary>
		/// Picks one colour by quadrant: FF takes the first colour, FM the second, MF the third and
		/// MM the fourth. It adds nothing when the filter has too few colours or the index is
		/// anything else.
		/// </summary>
		static void AddColorsListByIndex(List<Color> colors, IEnumerable<Color> filterColors, ColorIndex colorIndex)
		{
			switch (colorIndex)
			{
				case ColorIndex.FF:
					if (filterColors.Count() >= 1) colors.Add(filterColors.ElementAt(0));
					break;
				case ColorIndex.FM:
					if (filterColors.Count() >= 2) colors.Add(filterColors.ElementAt(1));
					break;
				case ColorIndex.MF:
					if (filterColors.Count() >= 3) colors.Add(filterColors.ElementAt(2));
					break;
				case ColorIndex.MM:
					if (filterColors.Count() >= 4) colors.Add(filterColors.ElementAt(3));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Current filters return all their colours. Grouped filters return one colour per quadrant
		/// tag the person holds in this filter, since a person can hold several. Other types return
		/// Color1 or nothing.
		/// </summary>
		IEnumerable<Color> GetColors(IDbDynamicFilter filter, long personId)
		{
			if (filter.Type == DynamicFilterType.Current)
			{
				return filter.Colors;
			}
			var colors = new List<Color>();
			if (filter.Type == DynamicFilterType.AncestorsDescendants || filter.Type == DynamicFilterType.FourColors)
			{
				var colorIndexes = GetFilterColorIndexForPerson(filter, personId);
				foreach (var colorIndex in colorIndexes)
				{
					AddColorsListByIndex(colors, filter.Colors, colorIndex);
				}
			}
			else
			{
				if (filter.Color1 != null)
				{
					colors.Add((Color)filter.Color1);
				}
			}
			return colors;
		}

		/// <summary>
		/// The same choice as the instance overload, but driven by a single cached colour-index
		/// value instead of a membership lookup.
		/// </summary>
		static IEnumerable<Color> GetColors(IEnumerable<Color> filterColors, DynamicFilterType filterType, ColorIndex colorIndex)
		{
			if (filterType == DynamicFilterType.Current)
			{
				return filterColors;
			}
			var colors = new List<Color>();
			if (filterType == DynamicFilterType.AncestorsDescendants || filterType == DynamicFilterType.FourColors)
			{
				AddColorsListByIndex(colors, filterColors, colorIndex);
			}
			else if (filterColors.Count() >= 1)
			{
				colors.Add(filterColors.ElementAt(0));
			}
			return colors;
		}

		/// <summary>
		/// FourColors and AncestorsDescendants store their members with quadrant tags 1 to 4
		/// instead of 0.
		/// </summary>
		private static bool isGroupedType(DynamicFilterType filterType) {
			return filterType == DynamicFilterType.FourColors || filterType == DynamicFilterType.AncestorsDescendants;
		}

		/// <summary>
		/// Merges the colours from every filter holding the person into one ordered list, with each
		/// colour appearing once because a dictionary is used.
		/// </summary>
		static IEnumerable<Color> GetColorsForPersonInternal(List<DynamicFilterPersonColorInfo> colorsInfo)
		{
			// There may me a few DynamicFilterPersonColorInfo with the save color (per example multi-Ancestors).
			// So there may be a few same colors in the colorsInfo list. 
			var colorIndices = new Dictionary<Color, int>();
			// Each time a colour is (re)registered it takes the next number, and the final order
			// sorts by that number.
			int lastColorIndex = 0;

			List<Color> colors;

			// A null or empty info list gives an empty result.
			if (colorsInfo != null && colorsInfo.Count > 0)
			{
				foreach (var colorInfo in colorsInfo)
				{
					// See comment to GetColors method -  there can be more than one colors for one personId
					// So we not calculate ColorForPerson as it was FF or FM etc. but working with all provided colors.

					var filterColors = NextDbDynamicFilter.ParseColors(colorInfo.Colors);
					var dynamicFilterType = (DynamicFilterType)colorInfo.Type;
					foreach (var c in GetColors(filterColors, dynamicFilterType, (ColorIndex)(int)colorInfo.ColorIndex))
					{
						// A colour already seen keeps its place, unless it comes from a grouped
						// filter, which moves it to the end. For example, Current [Red, Blue]
						// gives Red:0, Blue:1; a later FourColors Red makes Red:2, so the result
						// is Blue, Red.
						if (!colorIndices.ContainsKey(c) || isGroupedType(dynamicFilterType))
						{
							colorIndices[c] = lastColorIndex++;
						}
					}
				}
				colors = colorIndices.OrderBy(pair => pair.Value).Select(pair => pair.Key).ToList();
			}
			else
			{
				colors = new List<Color>();
			}

			return colors;
		}

		/// <summary>
		/// Goes through the cache, so repeated calls for the same person reach the provider only
		/// after an eviction.
		/// </summary>
		public IEnumerable<Color> GetColorsForPerson(long personId)
		{
			var colorsInfo = GetColorsForPersonDF(personId);

			return GetColorsForPersonInternal(colorsInfo);

		}

		public async Task<IEnumerable<Color>> GetColorsForPersonAsync(long personId, CancellationToken ct)
		{
			var colorsInfo = await GetColorsForPersonDFAsync(personId, ct);

			return GetColorsForPersonInternal(colorsInfo);

		}

		/// <summary>
		/// Decides whether a cached colour entry yields the given colour, comparing by ARGB value
		/// so named and unnamed colours with the same value match.
		/// </summary>
		static bool ContainsColor(DynamicFilterPersonColorInfo colorInfo, Color color)
		{
			var filterColors = NextDbDynamicFilter.ParseColors(colorInfo.Colors);
			var colorIndex = (int)colorInfo.ColorIndex;
			switch (colorInfo.Type)
			{
				case (int)DynamicFilterType.Current:
					return filterColors.Any(c => c.ToArgb() == color.ToArgb());
				case (int)DynamicFilterType.FourColors:
				case (int)DynamicFilterType.AncestorsDescendants:
					// Grouped filters store quadrant tags 1 to 4, so the tag is shifted to a
					// 0-based list position. Other types use the stored index directly, for
					// example 0 for the first colour.
					colorIndex--;
					break;
			}
			// ElementAtOrDefault gives the default Color when the position is past the end of the
			// list.
			return filterColors.ElementAtOrDefault(colorIndex).ToArgb() == color.ToArgb();
		}

		/// <summary>
		/// Finds the groups that give personId this colour, using the cached colour info and
		/// skipping entries whose filter no longer loads. The result is never null.
		/// </summary>
		public IEnumerable<PersonGroup> GetGroups(long personId, Color color)
		{
			IEnumerable<PersonGroup> personGroups = null;

			var colorsInfo = GetColorsForPersonDF(personId);

			if (colorsInfo != null)
			{
				personGroups = colorsInfo
					.Where(colorInfo => ContainsColor(colorInfo, color))
					.Select(colorInfo => Get((int)colorInfo.ItemID))
					.Where(dbFilter => dbFilter != null)
					.Select(dbFilter => ToPersonGroup(dbFilter, true, personId, color))
					.ToList();
			}

			return personGroups ?? Enumerable.Empty<PersonGroup>();
		}

		/// <summary>
		/// Matches on the stored JSON text with LIKE, i.e. a substring test on the decimal ARGB
		/// value. It then keeps only filters whose stored membership contains the person.
		/// </summary>
		public IEnumerable<PersonGroup> GetGroups2(long personId, Color color)
		{
			var filters = GetObjectsByFilter<IDbDynamicFilter>("Colors LIKE ? ", $"%{color.ToArgb()}%");
			var filteredFilters = filters.Where(personGroup => IsFilterContainsPerson(personGroup, personId));
			var resultGroups = filteredFilters.Select(group => ToPersonGroup(group, true, personId, color));
			return resultGroups.ToList();
		}

		/// <summary>
		/// Yields one PersonGroup per colour the person gets from each filter. A grouped filter in
		/// which the person holds two quadrants therefore appears twice, with different colours.
		/// </summary>
		public async Task<IEnumerable<PersonGroup>> GetGroupsAsync(long personId, CancellationToken ct = default)
		{
			IEnumerable<PersonGroup> personGroups = null;

			var colorsInfo = await GetColorsForPersonDFAsync(personId, ct);

			if (colorsInfo != null)
			{
				var groupsForPersons = new List<PersonGroup>();
				foreach (var colorInfo in colorsInfo)
				{
					var filterColors = NextDbDynamicFilter.ParseColors(colorInfo.Colors);
					var dynamicFilterType = (DynamicFilterType)colorInfo.Type;
					foreach (var color in GetColors(filterColors, dynamicFilterType, (ColorIndex)(int)colorInfo.ColorIndex))
					{
						var group = Get((int)colorInfo.ItemID);

						if (group != null)
						{
							var personGroup = ToPersonGroup(group, true, personId, color);
							groupsForPersons.Add(personGroup);
						}
					}
				}
				personGroups = groupsForPersons;
			}

			return personGroups ?? Enumerable.Empty<PersonGroup>();

		}

		/// <summary>
		/// Async cache fill with a check for lost clears.
		/// </summary>
		async Task<List<DynamicFilterPersonColorInfo>> GetColorsForPersonDFAsync(long personId, CancellationToken ct = default)
		{
			List<DynamicFilterPersonColorInfo> result = null;
			if (!_cachedColorsForPerson.TryGetValue(personId, out result))
			{
				var locked = false;
				do
				{
					// The clear counter is read before the await and compared after it under the
					// same lock used by the clearing code. If a clear happened in between, the
					// fetched list may be stale, so the fetch is repeated instead of being cached.
					var clearsCount = _cachedColorsClearsCount;
					result = await DynamicFilterProvider.GetColorsForPersonAsync(personId, ct);

					lock (_cachedColorsForPerson)
					{
						locked = clearsCount == _cachedColorsClearsCount;
						if (locked)
						{
							_cachedColorsForPerson.AddOrUpdate(personId, result, (key, oldValue) => result);
						}
					}
				} while (!locked);
			}
			return result;
		}

		/// <summary>
		/// Sync cache fill; on a miss it asks the provider and stores the result under the person
		/// id.
		/// </summary>
		List<DynamicFilterPersonColorInfo> GetColorsForPersonDF(long personId)
		{
			List<DynamicFilterPersonColorInfo> result = null;

			if (!_cachedColorsForPerson.TryGetValue(personId, out result))
			{
				result = DynamicFilterProvider.GetColorsForPerson(personId);
				_cachedColorsForPerson.AddOrUpdate(personId, result, (key, oldValue) => result);
			}

			return result;
		}

		/// <summary>
		/// Reads the filter's stored membership from the membership store, not from the object's
		/// Persons property. A null list counts as "not contained".
		/// </summary>
		private bool IsFilterContainsPerson(IDbDynamicFilter filter, long personId)
		{
			var dfip = DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
			var groupPersonIds = dfip.PersonsWithColorIndex(filter.ID);

			if (groupPersonIds == null) return false;
			return groupPersonIds.Any(p => p.Item1 == personId);
		}

		/// <summary>
		/// Returns every quadrant tag personId holds in the filter; the list is empty when the
		/// person is not a member.
		/// </summary>
		private List<ColorIndex> GetFilterColorIndexForPerson(IDbDynamicFilter filter, long personId)
		{
			var result = new List<ColorIndex>();

			var dfip = DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
			result.AddRange(dfip.PersonsWithColorIndex(filter.ID).Where(item => item.Item1 == personId).Select(p => (ColorIndex)p.Item2));

			return result;
		}

		/// <summary>
		/// Turns a filter into a PersonGroup. The colour comes from colorToSet, then Color1, then
		/// Color.Empty. Member counting is skipped when calculateCount is false, except in the
		/// first branch.
		/// </summary>
		PersonGroup ToPersonGroup(IDbDynamicFilter filter, bool calculateCount, long? personId = null, Color? colorToSet = null)
		{
			var color = colorToSet ?? filter.Color1 ?? Color.Empty;
			var result = new PersonGroup
			{
				Name = filter.Name,
				GroupID = filter.ID,
				RootPersonID = filter.RootPersonID,
				groupColor = color,
				Type = filter.Type
			};

			// A FourColors filter viewed from its own root counts all members minus one, never
			// below zero; e.g. 9 stored members gives 8. When personId is null this branch is
			// never taken.
			if (filter.Type == DynamicFilterType.FourColors && filter.RootPersonID == personId)
			{
				var personsCount = GetPersonsCount(filter);
				personsCount = Math.Max(personsCount - 1, 0);
				result.PersonsCount = personsCount;
			}
			else if (filter.Type == DynamicFilterType.AncestorsDescendants || filter.Type == DynamicFilterType.FourColors)
			{
				// Maps the chosen colour back to its quadrant 1 to 4 by comparing it with Color1
				// to Color4; no match gives -1.
				result.ColorIndex = filter.Color1 == color ? 1 : filter.Color2 == color ? 2 : filter.Color3 == color ? 3 : filter.Color4 == color ? 4 : -1;

				var personsCount = calculateCount ? GetPersonsCount(filter, result.ColorIndex) : 0;

				// For a FourColors filter the count of quadrant 1 is lowered by one when it is
				// positive.
				if (personsCount > 0 && filter.Type == DynamicFilterType.FourColors && result.ColorIndex == 1)
				{
					personsCount--;
				}
				result.PersonsCount = personsCount;
			}
			else
			{
				var personsCount = calculateCount ? GetPersonsCount(filter) : 0;
				//Exclude root person
				if (personsCount > 0)
				{
					if (filter.Type == DynamicFilterType.Ancestors || filter.Type == DynamicFilterType.Descendants)
					{
						personsCount--;
					}
				}
				result.PersonsCount = personsCount;
			}

			return result;
		}

		long GetPersonsCount(IDbDynamicFilter filter, int colorIndex)
		{
			return DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider().GetCount(filter.ID, colorIndex);
		}

		long GetPersonsCount(IDbDynamicFilter filter)
		{
			return DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider().GetCount(filter.ID);
		}

		public void RecalculateCustomGroups(IEnumerable<long> deletedPersons)
		{
		}

		/// <summary>
		/// Finds the quadrant tag of personId and returns the last stored member with that tag, in
		/// the store's order. For example, [(10,1),(11,2),(12,1)] with person 10 returns 12. If no
		/// member carries the looked-up tag, the result is -1.
		/// </summary>
		public long GetOldestAncestorIdInPersonGroup(long groupId, long personId)
		{
			var dfip = DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
			var persons = dfip.PersonsWithColorIndex(groupId).ToList();
			var colorIndex = persons.FirstOrDefault(c => c.Item1 == personId)?.Item2 ?? -1;
			return persons.LastOrDefault(c => c.Item2 == colorIndex)?.Item1 ?? -1;
		}

		/// <summary>
		/// Pauses the background chain so it cannot write the same filter concurrently, then
		/// refreshes and resumes it. After that, the cached object's Persons is reset so it is read
		/// again.
		/// </summary>
		public void RefreshFilter(int filterID, bool forceRefresh = false)
		{
			PauseUpdater();
			RefreshFilterInternal(filterID, forceRefresh);
			ResumeUpdater();
			if (GetCached(filterID) is NextDbDynamicFilter dbClass)
			{
				dbClass.ResetPersons();
			}
		}

		void RefreshFilterInternal(int filterID, bool forceRefresh = false)
		{
			var filter = Get(filterID);
			if (filter == null) return;

			// Frozen filters are never refreshed here. Otherwise the filter refreshes when it is
			// not ready or when forced; the non-short-circuit | still gives the usual OR result.
			if (!filter.IsFrozen && (!filter.ResultSetIsReady | forceRefresh))
			{
				DynamicFilterProvider.RefreshFilter(filterID, filter.Colors.Any());
				// The cache is cleared after the provider refresh, so the filter is fetched again
				// before its ready flag is set and saved.
				ClearCache();
				filter = Get(filterID);
				filter.ResultSetIsReady = true;
				filter.Save();
			}
		}
		/// <summary>
		/// When data is not available, the exception is passed to HandleException and an empty list
		/// is returned.
		/// </summary>
		public List<int> GetPersonsFromFilterData(List<Tuple<string, int>> applyData)
		{
			try
			{
				return DynamicFilterProvider.GetPersonsFromFilterData(applyData);
			}
			catch (DataIsNotAvailableException ex)
			{
				HandleException(ex);
				return new List<int>();
			}
		}

		/// <summary>
		/// A stale, unfrozen filter is queued for the background updater. The persons returned here
		/// are whatever the provider currently holds, without waiting for that refresh.
		/// </summary>
		public IEnumerable<long> GetDynamicFilterPersons(int filterID)
		{
			var filter = GetObjectByFilter<IDbDynamicFilter>("ID = ?", filterID);
			if (filter != null && !filter.IsFrozen && !filter.ResultSetIsReady)
			{
				AddFilterToUpdate(filterID);
			}
			return DynamicFilterProvider.GetDynamicFilterPersons(filterID);
		}

		/// <summary>
		/// With removeRoot the whole filter goes through RemoveObject. Otherwise only its items and
		/// stored membership are deleted, and the filter row stays.
		/// </summary>
		public void RemoveAllFiltersItems(int rootFilterID, bool removeRoot = false)
		{
			if (removeRoot)
			{
				var filter = Get(rootFilterID);
				RemoveObject(filter);
				return;
			}
			((IDbManagersProvider)NextDB).DbDynamicFilterItemManager.RemoveAllItemsForFilter(rootFilterID);
			DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider().DeleteAllRecords(rootFilterID, false);
		}

		/// <summary>
		/// Group types other than the four quadrant ones map to ColorIndex.No. The single person is
		/// added to the store with the colour flag false.
		/// </summary>
		public void AddPersonToGroup(PersonAddToGroupInfo personAddToGroup)
		{
			var filterID = personAddToGroup.GroupId;

			// Map GroupType to ColorIndex
			ColorIndex colorIndex = ColorIndex.No;
			switch (personAddToGroup.GroupType)
			{
				case GroupType.FourColors_FF:
					colorIndex = ColorIndex.FF;
					break;
				case GroupType.FourColors_FM:
					colorIndex = ColorIndex.FM;
					break;
				case GroupType.FourColors_MF:
					colorIndex = ColorIndex.MF;
					break;
				case GroupType.FourColors_MM:
					colorIndex = ColorIndex.MM;
					break;
			}

			DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider().InsertPersonGroupListWithColorIndex(filterID, false,
				new List<Tuple<long, long>>() { new Tuple<long, long>(personAddToGroup.PersonIdToAdd, (long)colorIndex) });
		}

		/// <summary>
		/// Lazily yields the colours of the person's Current filter, and nothing when no such
		/// filter exists.
		/// </summary>
		public IEnumerable<Color?> GetColorsForCurrentPerson(long personId)
		{
			var filter = GetDbdynamicFilter(personId, DynamicFilterType.Current);

			if (filter == null)
				yield break;

			foreach (var color in filter.Colors)
				yield return color;
		}

		/// <summary>
		/// Grouped types have no single colour, so they return null. Otherwise it returns the last
		/// non-null Color1 among filters of that type rooted at personId.
		/// </summary>
		public Color? ColorForGroup(long personId, DynamicFilterType type)
		{
			if (type == DynamicFilterType.AncestorsDescendants || type == DynamicFilterType.FourColors)
				return null;

			var filter = GetDbdynamicFilters(personId, type);
			return filter.Select(x => x.Color1 == null ? (Color?)x.Color1 : x.Color1).LastOrDefault(x => x != null);
		}

		/// <summary>
		/// Requires all four colours to be set on the found filter, because each is read through
		/// Nullable.Value.
		/// </summary>
		public IEnumerable<Color> ColorsForFourColorGroup(long personId, bool includeDescendants)
		{
			var type = includeDescendants ? DynamicFilterType.AncestorsDescendants : DynamicFilterType.FourColors;

			var filter = GetDbdynamicFilters(personId, type).FirstOrDefault();
			if (filter != null)
			{
				return new QuadColor(filter.Color1.Value, filter.Color2.Value, filter.Color3.Value, filter.Color4.Value).ToEnumerable();
			}
			return Enumerable.Empty<Color>();
		}

		/// <summary>
		/// Member lists are tagged 1 to 4 in parameter order. They are stored only when the filter
		/// is new; an existing filter just gets the four new colours.
		/// </summary>
		public long Create4ColorGroup
		(
			IEnumerable<long> groupFatherFather,
			Color colorFatherFather,
			IEnumerable<long> groupFatherMother,
			Color colorFatherMother,
			IEnumerable<long> groupMotherFather,
			Color colorMotherFather,
			IEnumerable<long> groupMotherMother,
			Color colorMotherMother,
			long rootPerson,
			bool includeDescendants
		)
		{
			var type = includeDescendants ? DynamicFilterType.AncestorsDescendants : DynamicFilterType.FourColors;
			var filter = GetDbdynamicFilter(rootPerson, type);
			var persons = new List<Tuple<long, long>>();
			persons.AddRange(groupFatherFather.Select(p => new Tuple<long, long>(p, 1)));
			persons.AddRange(groupFatherMother.Select(p => new Tuple<long, long>(p, 2)));
			persons.AddRange(groupMotherFather.Select(p => new Tuple<long, long>(p, 3)));
			persons.AddRange(groupMotherMother.Select(p => new Tuple<long, long>(p, 4)));
			var colors = new[] { colorFatherFather, colorFatherMother, colorMotherFather, colorMotherMother };

			if (filter == null)
			{
				filter = AddDynamicFilter(persons, string.Empty, type, rootPerson, colors, true, true);
			}
			else
			{
				filter.Colors = colors;
				filter.Save();
			}
			return (long)filter?.ID;
		}

		/// <summary>
		/// Creates or recolours a filter without members and marks it not ready, then queues it.
		/// The background chain fills the members through PreparePersons.
		/// </summary>
		public long CreateColorGroupWoPersons(long rootPerson, DynamicFilterType groupType, Color[] colors)
		{
			var filter = GetDbdynamicFilter(rootPerson, groupType);
			if (filter == null)
			{
				filter = AddDynamicFilter(new List<Tuple<long, long>>(), string.Empty, groupType, rootPerson, colors, true, false);
			}
			else
			{
				// Registers an invalidation command for the existing filter before its colours and
				// ready flag change.
				CommandInvalidateDynamicFilter.RegisterCommand(this, filter.ID);
				filter.Colors = colors;
				filter.ResultSetIsReady = false;
				filter.Save();
			}
			AddFilterToUpdate(filter.ID);
			return filter.ID;
		}

		public long CreateCustomGroup(IEnumerable<long> persons, Color? color, string name)
		{
			// Custom groups have no root (0), are not frozen and are stored as ready with the
			// given members.
			var result = AddDynamicFilter(persons, name, DynamicFilterType.Custom, 0, color, false, true);
			return result.ID;
		}

		long CreateGroup(IDbPersonGroup dbPersonGroup, IEnumerable<long> persons, Color? color, string name, DynamicFilterType type, long personId)
		{
			try
			{
				var filter = GetDbdynamicFilter(personId, type);

				if (filter == null)
				{
					filter = AddDynamicFilter(persons, name, type, personId, color, true, true);
				}

				return (long)filter?.ID;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public void DeleteGroup(long personId, DynamicFilterType type)
		{
			var filters = GetDbdynamicFilters(personId, type).ToList();

			foreach (var filter in filters)
			{
				RemoveObject(filter);
			}
		}

		public void DeleteGroup(long groupId)
		{
			var filter = Get((int)groupId);
			RemoveObject(filter);
		}

		/// <summary>
		/// Custom filters survive but lose their colours, which OnSaved then turns into
		/// GroupColorRemoved. Every other filter is removed.
		/// </summary>
		public void DeleteAllGroups()
		{
			foreach (var filter in EnumerateAllObjects())
			{
				if (filter.Type == DynamicFilterType.Custom)
				{
					filter.Colors = null;
					filter.Save();
				}
				else
				{
					RemoveObject(filter);
				}
			}
		}

		/// <summary>
		/// Returns the roots of other grouped filters of the chosen kind that contain personId,
		/// ignoring filters with root 0.
		/// </summary>
		public IEnumerable<long> RootPersonsInFourColorGroup(long personId, bool includeDescendants)
		{
			var dynamicFilterType = includeDescendants ? DynamicFilterType.AncestorsDescendants : DynamicFilterType.FourColors;
			return GetObjectsByFilter<IDbDynamicFilter>("RootPersonID <> ? AND Type = ?", personId, dynamicFilterType).
				Where(x => IsFilterContainsPerson(x, personId) && x.RootPersonID > 0).
				Select(x => (long)x.RootPersonID).
				ToList();
		}

		/// <summary>
		/// Removes every filter rooted at the person, one call for each of the seven filter types.
		/// </summary>
		public void DeletePersonAllGroups(long personId)
		{
			DeleteGroup(personId, DynamicFilterType.Custom);
			DeleteGroup(personId, DynamicFilterType.Current);
			DeleteGroup(personId, DynamicFilterType.Ancestors);
			DeleteGroup(personId, DynamicFilterType.Descendants);
			DeleteGroup(personId, DynamicFilterType.AncestorsAndDescendants);
			DeleteGroup(personId, DynamicFilterType.FourColors);
			DeleteGroup(personId, DynamicFilterType.AncestorsDescendants);
		}

		void DeletePersonFromAllGroups(long personId)
		{
			var filters = GetObjectsByFilter<IDbDynamicFilter>("RootPersonID <> ?", personId).ToList();

			foreach (var filter in filters)
			{
				var dataset = ((IDataObjectProvider)DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider()).GetObjectsByFilter("PersonID = ?", personId).ToList();

				foreach (var data in dataset)
				{
					data.Remove();
				}
			}
		}

		public IEnumerable<PersonGroup> GetAllGroups(bool countPersons = false)
		{
			var groups = EnumerateAllObjects().Select(group => ToPersonGroup(group, countPersons)).ToList();
			return groups;
		}

		public IEnumerable<long> GetPersonsForGroup(long groupId)
		{
			return GetDynamicFilterPersons((int)groupId);
		}

		public IEnumerable<PersonGroupBaseInfo> GetGroupsForPerson(long personId, DynamicFilterType groupType)
		{
			return EnumerateGroupsForPerson(personId, groupType).ToList();
		}

		public IEnumerable<PersonGroupKeyInfo> GetGroupsForPersonFourColors(long personId)
		{
			return EnumerateGroupsForPersonFourColors(personId).ToList();
		}

		public IEnumerable<PersonGroupKeyInfo> GetGroupsForPersonFourColorAncestorsDescendants(long personId)
		{
			return EnumerateGroupsForPersonFourColors(personId, true).ToList();
		}

		/// <summary>
		/// Filters with root 0 are skipped, so custom groups never appear here. The rest must
		/// contain personId in the membership store.
		/// </summary>
		IEnumerable<PersonGroupBaseInfo> EnumerateGroupsForPerson(long personId, DynamicFilterType groupType)
		{
			foreach (var filter in GetObjectsByFilter<IDbDynamicFilter>("Type = ?", (long)groupType).ToList())
			{
				if (filter.RootPersonID == 0) continue;

				if (groupType == DynamicFilterType.FourColors || groupType == DynamicFilterType.AncestorsDescendants)
				{
					if (IsFilterContainsPerson(filter, personId))
					{
						yield return new PersonGroupBaseInfo(filter.ID, filter.RootPersonID);
					}
				}
				else
				{
					if (!IsFilterContainsPerson(filter, personId)) continue;
					yield return new PersonGroupBaseInfo(filter.ID, filter.RootPersonID);
				}
			}
		}

		/// <summary>
		/// Yields one key per quadrant tag the person holds. A tag outside the four known ones
		/// keeps the plain FourColors group type.
		/// </summary>
		IEnumerable<PersonGroupKeyInfo> EnumerateGroupsForPersonFourColors(long personId, bool getOnlyDescendants = false)
		{
			var condition = getOnlyDescendants ? "Type = ?" : "Type = ? OR Type = ?";
			object[] setConditions = getOnlyDescendants ? new object[]{ DynamicFilterType.AncestorsDescendants } : new object[] { DynamicFilterType.FourColors, DynamicFilterType.AncestorsDescendants };
			var filters = GetObjectsByFilter<IDbDynamicFilter>(condition, setConditions).ToList();

			foreach (var filter in filters)
			{
				if (IsFilterContainsPerson(filter, personId))
				{
					var indexes = GetFilterColorIndexForPerson(filter, personId);
					foreach (var colorIndex in indexes)
					{
						var groupType = GroupType.FourColors;
						switch (colorIndex)
						{
							case ColorIndex.FF:
								groupType = GroupType.FourColors_FF;
								break;
							case ColorIndex.FM:
								groupType = GroupType.FourColors_FM;
								break;
							case ColorIndex.MF:
								groupType = GroupType.FourColors_MF;
								break;
							case ColorIndex.MM:
								groupType = GroupType.FourColors_MM;
								break;
						}
						yield return new PersonGroupKeyInfo(filter.ID, filter.RootPersonID, groupType);
					}
				}
			}
		}

		public IEnumerable<long> GetPersons(long groupId)
		{
			return GetDynamicFilterPersons((int)groupId);
		}

		/// <summary>
		/// New members are all tagged 0.
		/// </summary>
		public void SetPersons(long groupId, IEnumerable<long> persons)
		{
			var filter = Get((int)groupId);
			if (filter != null)
			{
				filter.Persons = persons.Select(p => new Tuple<long, long>(p, 0));
				// A change of members only leaves the row unchanged, so Save stores nothing.
				if (!filter.Save()) SetFilterPersons(filter.ID, HasColor(filter), filter.Persons);
			}
		}

		/// <summary>
		/// The name and single colour are set, the filter is refreshed through RefreshFilter, and
		/// the changes are then saved.
		/// </summary>
		public void UpdateCustomGroup(long groupId, Color? color, string name, IEnumerable<long> persons = null)
		{
			var filter = Get((int)groupId);
			if (filter != null)
			{
				filter.Name = name;
				filter.SetSingleColor(color);
				RefreshFilter(filter.ID);
				filter.Save();
			}
		}


		/// <summary>
		/// Looks up the FourColors or AncestorsDescendants filter rooted at personId. If none
		/// exists, nothing happens.
		/// </summary>
		public void UpdateFourColorGroup(long personId, IEnumerable<long> groupFatherFather, IEnumerable<long> groupFatherMother, IEnumerable<long> groupMotherFather, IEnumerable<long> groupMotherMother)
		{
			var filter = GetObjectByFilter<IDbDynamicFilter>("(Type = ? OR Type = ?) AND RootPersonID = ?",
				(long)DynamicFilterType.FourColors,
				(long)DynamicFilterType.AncestorsDescendants,
				personId);

			if (filter == null) return;

			var persons = new List<Tuple<long, long>>();
			persons.AddRange(groupFatherFather.Select(p => new Tuple<long, long>(p, (long)ColorIndex.FF)));
			persons.AddRange(groupFatherMother.Select(p => new Tuple<long, long>(p, (long)ColorIndex.FM)));
			persons.AddRange(groupMotherFather.Select(p => new Tuple<long, long>(p, (long)ColorIndex.MF)));
			persons.AddRange(groupMotherMother.Select(p => new Tuple<long, long>(p, (long)ColorIndex.MM)));
			filter.Persons = persons;
			// Same fallback as SetPersons: when Save stores nothing, the membership is written
			// directly.
			if (!filter.Save()) SetFilterPersons(filter.ID, HasColor(filter), persons);
		}

		/// <summary>
		/// Always evicts the root person. Current filters, or removeOnlyRootPerson, stop there;
		/// otherwise each member in the object's Persons is evicted too.
		/// </summary>
		void RemoveFilterPersonsFromCache(IDbDynamicFilter filter, bool removeOnlyRootPerson = false)
		{
			if (filter == null) return;
			_cachedColorsForPerson.TryRemove(filter.RootPersonID, out var _);
			if ((filter.Type == DynamicFilterType.Current) | removeOnlyRootPerson) return;
			foreach (var personId in filter.Persons?.Select(p => p.Item1) ?? Enumerable.Empty<long>())
			{
				_cachedColorsForPerson.TryRemove(personId, out var _);
			}
		}
		#endregion //IDynamicFilterManager

		#region Base Overrides

		/// <summary>
		/// Handles only deletes, recognised by null new values. It evicts the root person from the
		/// colour cache and removes all stored membership for the filter id.
		/// </summary>
		protected override void OnSaving(DataEventArgs e)
		{
			var data = e.Data;

			// Deleting
			var dfip = DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
			string oldPersons = null;
			if (e.OldValuesDictionary != null && e.OldValuesDictionary.TryGetValue("Colors", out var objColors))
			{
				oldPersons = objColors as string;
			}

			// The colour flag for the store comes from the old Colors text: any non-empty string
			// counts as coloured.
			var isPersonsAvail = !string.IsNullOrEmpty(oldPersons);

			if (e.NewValues == null)
			{
				RemoveFilterPersonsFromCache(e.Data as IDbDynamicFilter, true);
				//removes all persons from Dynamic Filter
				dfip.DeleteAllRecords(e.Data.ID, isPersonsAvail);
				base.OnSaved(e);
			}
		}

		/// <summary>
		/// Syncs the membership store after inserts and updates. The Persons lists come from the
		/// virtual slot in the old and new value dictionaries, and the colour flags come from
		/// whether the old and new Colors text is empty.
		/// </summary>
		protected override void OnSaved(DataEventArgs e)
		{
			var data = e.Data;

			// Inserting
			var persons = (e.NewValuesDictionary != null && e.NewValuesDictionary.TryGetValue("Persons", out var personsList))
				? personsList as IEnumerable<Tuple<long, long>>
				: null;
			// The lists are copied before the update path sets the dictionary entries to null
			// below, so they are still available for the membership writes.
			var personsList2 = persons?.ToList();

			// Updating
			var newPersons = (e.OldValuesDictionary != null && e.OldValuesDictionary.TryGetValue("Persons", out var personsList3))
				? personsList3 as IEnumerable<Tuple<long, long>>
				: null;
			// Despite the variable name newPersons, this holds the member list from the old
			// values.
			var personsList4 = newPersons?.ToList();

			var dfip = DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
			string newColors = null;
			if (e.NewValuesDictionary != null && e.NewValuesDictionary.TryGetValue("Colors", out var objColors))
			{
				newColors = objColors as string;
			}
			string oldColors = null;
			if (e.OldValuesDictionary != null && e.OldValuesDictionary.TryGetValue("Colors", out var objColors2))
			{
				oldColors = objColors2 as string;
			}
			// Example: Colors going from "" to "[-65536]" gives wasPersonsAvail false and
			// isPersonsAvail true.
			var isPersonsAvail = !string.IsNullOrEmpty(newColors);
			var wasPersonsAvail = !string.IsNullOrEmpty(oldColors);

			// Inserting
			if (e.NewValues != null)
			{
				// Iserting
				if (e.OldValues == null)
				{
					// A new row with no Persons entry is inserted without members.
					if (personsList2 != null)
					{
						// Add persons for current filter
						dfip.InsertPersonGroupListWithColorIndex(e.Data.ID, isPersonsAvail, personsList2);
					}
					base.OnSaved(e);
				}
				// Updating
				else if (e.OldValues != null && e.NewValues != null)
				{
					// Only a textual change of the Colors JSON evicts the cached colours of the
					// root and all members.
					if (e.NewValuesDictionary.TryGetValue("Colors", out var newClr) &&
					    e.OldValuesDictionary.TryGetValue("Colors", out var oldClr) &&
					    string.Compare(newClr as string, oldClr as string, StringComparison.Ordinal) != 0)
					{
						RemoveFilterPersonsFromCache(e.Data as IDbDynamicFilter, false);
					}
					// Make null the persons value in new and old values

					int personsIndex = ((IDbDataObjectMetaData)e.Data).Table.Columns.Length;

					// The virtual Persons slot is blanked in both arrays and dictionaries so that
					// the base save event sees only real column changes. A separate event for the
					// member list is raised afterwards.
					e.NewValues[personsIndex] = null;
					e.OldValues[personsIndex] = null;

					if (e.OldValuesDictionary != null)
					{
						e.OldValuesDictionary["Persons"] = null;
					}
					if (e.NewValuesDictionary != null)
					{
						e.NewValuesDictionary["Persons"] = null;
					}

					base.OnSaved(e);

					// Membership is rewritten only when a member list appeared in the old or new
					// values.
					if (personsList4 != null || personsList2 != null)
					{
						// When the colour flag did not change, the list is updated in place.
						// Otherwise, e.g. when going from uncoloured to coloured, everything is
						// deleted under the old flag and reinserted under the new one.
						if (personsList2 != null && isPersonsAvail == wasPersonsAvail)
						{
							dfip.UpdatePersonGroupListWithColorIndex(e.Data.ID, wasPersonsAvail, personsList2);
						}
						else
						{
							dfip.DeleteAllRecords(e.Data.ID, wasPersonsAvail);
							if (personsList2 != null)
							{
								dfip.InsertPersonGroupListWithColorIndex(e.Data.ID, isPersonsAvail, personsList2);
							}
						}

						if (personsList4 != null)
						{
							// A second base save event carrying only the Persons change, old list
							// versus new list.
							base.OnSaved(GenerateEventForVirtualFieldChanges(e, personsList4, personsList2));
						}
					}
					else if (isPersonsAvail != wasPersonsAvail)
					{
						// Without member changes, a flip of the colour flag alone is reported to
						// the store as colour removed or colour set.
						if (wasPersonsAvail)
						{
							dfip.GroupColorRemoved(e.Data.ID);
						}
						else
						{
							dfip.GroupColorSet(e.Data.ID);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the args for the Persons-only change by copying the new values and placing the
		/// two member lists into the dictionaries and into the virtual slot of cloned arrays.
		/// </summary>
		private static DataEventArgs GenerateEventForVirtualFieldChanges(DataEventArgs e, IEnumerable<Tuple<long, long>> oldPersonGroup, IEnumerable<Tuple<long, long>> newPersonGroup)
		{
			var originalOldValuesDict = new Dictionary<string, object>(e.NewValuesDictionary)
			{
				["Persons"] = (object)oldPersonGroup
			};
			var originalNewValuesDict = new Dictionary<string, object>(e.NewValuesDictionary)
			{
				["Persons"] = (object)newPersonGroup
			};

			int virtualFieldIndex = ((IDbDataObjectMetaData)e.Data).Table.Columns.Length;
			var originalOldValues = e.NewValues.Clone() as object[];
			if (originalOldValues != null)
			{
				originalOldValues[virtualFieldIndex] = oldPersonGroup;
			}
			var originalNewValues = e.NewValues.Clone() as object[];
			if (originalNewValues != null)
			{
				originalNewValues[virtualFieldIndex] = newPersonGroup;
			}

			return new DataEventArgs(e.Data, originalOldValues, originalNewValues, originalOldValuesDict, originalNewValuesDict, null, null);
		}

		protected override object[] CreateDefaultPOD()
		{
			// One slot more than the table has columns; the last slot is the virtual Persons slot.
			var result = new object[MetaData.Table.Columns.Length + 1];
			result[0] = 0;

			return result;
		}

		/// <summary>
		/// Maps named values into the row array. Every key except Persons goes to its column index,
		/// and Persons goes into the extra slot.
		/// </summary>
		protected override object[] ConvertToPOD(IDictionary<string, object> values)
		{
			var result = CreateDefaultPOD();
			if (values != null)
			{
				var metaData = MetaData;

				foreach (var pair in values.Where(pair => pair.Key != "Persons"))
				{
					result[metaData.Table.ColumnIndexFast(pair.Key)] = pair.Value;
				}

				if (values.ContainsKey("Persons"))
				{
					result[_columnPersons] = values["Persons"];
				}
			}

			return result;
		}

		/// <summary>
		/// The inverse of ConvertToPOD: values are named by column in order, and the value right
		/// after the last column becomes "Persons" before the loop stops.
		/// </summary>
		protected override IDictionary<string, object> CreateObjectDictionary(IEnumerable<object> data)
		{
			var result = new Dictionary<string, object>();

			if (data == null)
				return result;

			var i = 0;

			foreach (var obj in data)
			{
				if (i == MetaData.Table.Columns.Length)
				{
					result["Persons"] = obj;
					break;
				}

				result[MetaData.Table.ColumnName(i)] = obj;
				i++;
			}

			return result;
		}

		/// <summary>
		/// Adds the Persons value that the save hooks compare as old and new values.
		/// </summary>
		protected override IDictionary<string, object> GetValuesFromDbDataObject(IDbDataObject dataObject, IDictionary<string, object> initialValues = null, bool afterSave = true)
		{
			var result = base.GetValuesFromDbDataObject(dataObject, initialValues, afterSave);

			// On insert, the Persons list comes from the initial values.
			if (initialValues != null)
			{
				result["Persons"] = initialValues["Persons"];
				return result;
			}

			if (!(dataObject is NextDbDynamicFilter df))
				return result;

			// After a save, the object's own list is used, but only when Persons was assigned.
			// Before a save, an assigned list is replaced by the stored membership, so old and new
			// values differ only when Persons was set.
			if (afterSave)
			{
				result["Persons"] = df.PersonsHasBeenSet ? df.Persons : null;
			}
			else if (df.PersonsHasBeenSet)
			{
				var dfip = DynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider();
				result["Persons"] = dfip.PersonsWithColorIndex(df.ID);
			}
			else result["Persons"] = null;

			return result;
		}

		#endregion //Base Overrides

		public int GetPersonsCountInFilterItemList(int filterItemId)
		{
			return DynamicFilterProvider.GetPersonsCountInFilterItemList(filterItemId);
		}

		/// <summary>
		/// When data is not available, the exception is passed to HandleException and an empty list
		/// is returned.
		/// </summary>
		public List<int> GetPersonsFromFilterItemList(int filterItemId)
		{
			List<int> result = null;

			try
			{
				result = DynamicFilterProvider.GetPersonsFromFilterItemList(filterItemId).Cast<int>().ToList();
			}
			catch (DataIsNotAvailableException ex)
			{
				HandleException(ex);
				result = new List<int>();
			}

			return result;
		}

		public string CreateTempFilterItemListWithIDs(List<int> personIDs)
		{
			return DynamicFilterProvider.CreateTempFilterItemListWithIDs(personIDs);
		}

		#region Dinamic Filters Pausable Background Updates

		/// <summary>
		/// Each Saved handler forwards one fixed table bit to OnTableChanged.
		/// </summary>
		void OnFactSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_2);
		void OnPlaceSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_6);
		void OnPersonSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_5);
		void OnNoteSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_4);
		void OnMasterSourceSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_10);
		void OnSourceSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_16);
		void OnSourceLinkSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_17);
		void OnMediaLinkSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_14);
		void OnRelationshipSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_7);
		void OnChildRelationshipSaved(object sender, DataEventArgs args) => OnTableChanged(TableIDMask.mid_1);
		void OnStickyNoteSaved(object sender, DataEventArgs e) => OnTableChanged(TableIDMask.mid_39);

		/// <summary>
		/// Turns accumulation off and applies every change gathered while paused in one
		/// invalidation. For example, a save in OnPersonSaved and one in OnFactSaved give a single
		/// call with mid_5 | mid_2.
		/// </summary>
		public void ResumeFiltersUpdate()
		{
			_accumulateChanges = false;

			if (_accumulatedChanges != TableIDMask.none)
			{
				InvalidateFilters(_accumulatedChanges);
			}
			_accumulatedChanges = TableIDMask.none;
		}

		public void PauseFiltersUpdate()
		{
			_accumulateChanges = true;
		}


		void SubscribeToTablesChanges()
		{
			((IDbManagersProvider)NextDB).DbFactManager.Saved += OnFactSaved;
			((IDbManagersProvider)NextDB).DbPlaceManager.Saved += OnPlaceSaved;
			((IDbManagersProvider)NextDB).DbPersonManager.Saved += OnPersonSaved;
			((IDbManagersProvider)NextDB).DbNoteManager.Saved += OnNoteSaved;
			((IDbManagersProvider)NextDB).DbMasterSourceManager.Saved += OnMasterSourceSaved;
			((IDbManagersProvider)NextDB).DbCitationManager.Saved += OnSourceSaved;
			((IDbManagersProvider)NextDB).DbCitationLinkManager.Saved += OnSourceLinkSaved;
			((IDbManagersProvider)NextDB).DbMediaLinkManager.Saved += OnMediaLinkSaved;
			((IDbManagersProvider)NextDB).DbRelationshipManager.Saved += OnRelationshipSaved;
			((IDbManagersProvider)NextDB).DbChildRelationshipManager.Saved += OnChildRelationshipSaved;
			((IDbManagersProvider)NextDB).DbStickyNoteManager.Saved += OnStickyNoteSaved;
		}

		void UnsubscribeTablesChanges()
		{
			((IDbManagersProvider)NextDB).DbFactManager.Saved -= OnFactSaved;
			((IDbManagersProvider)NextDB).DbPlaceManager.Saved -= OnPlaceSaved;
			((IDbManagersProvider)NextDB).DbPersonManager.Saved -= OnPersonSaved;
			((IDbManagersProvider)NextDB).DbNoteManager.Saved -= OnNoteSaved;
			((IDbManagersProvider)NextDB).DbMasterSourceManager.Saved -= OnMasterSourceSaved;
			((IDbManagersProvider)NextDB).DbCitationManager.Saved -= OnSourceSaved;
			((IDbManagersProvider)NextDB).DbCitationLinkManager.Saved -= OnSourceLinkSaved;
			((IDbManagersProvider)NextDB).DbMediaLinkManager.Saved -= OnMediaLinkSaved;
			((IDbManagersProvider)NextDB).DbRelationshipManager.Saved -= OnRelationshipSaved;
			((IDbManagersProvider)NextDB).DbChildRelationshipManager.Saved -= OnChildRelationshipSaved;
			((IDbManagersProvider)NextDB).DbStickyNoteManager.Saved -= OnStickyNoteSaved;
		}

		public event EventHandler<IDbDynamicFilter> DynamicFilterUpdated;
		public event EventHandler DynamicFiltersInvalidated;

		/// <summary>
		/// While updates are paused the bit is only remembered; otherwise the filters are
		/// invalidated at once.
		/// </summary>
		void OnTableChanged(TableIDMask tableMask)
		{
			if (_accumulateChanges)
			{
				_accumulatedChanges |= tableMask;
			}
			else
			{
				InvalidateFilters(tableMask);
			}
		}

		/// <summary>
		/// The updater is paused around the provider call and the cache clear, then resumed with a
		/// delayed Check. Listeners are notified only when at least one filter was invalidated;
		/// data-unavailable errors go to HandleException.
		/// </summary>
		void InvalidateFilters(TableIDMask tableMask)
		{
			try
			{
				PauseUpdater();
				var invalidatedCount = _dynamicFilterProvider.InvalidateFilters((long)tableMask, (tableMask & CCsTableIdMask) != 0);
				ClearCache();
				ResumeUpdater();

				if (invalidatedCount > 0)
				{
					DynamicFiltersInvalidated?.Invoke(this, null);
				}
			}
			catch (DataIsNotAvailableException ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// Cancels the running chain and waits for its final task. The wait happens outside the
		/// lock because Write and Check take the same lock, so waiting inside it could block them
		/// forever.
		/// </summary>
		public void PauseUpdater()
		{
			if (_paused) return;

			try
			{
				Task task = null;

				lock (_filtersToRefresh)
				{
					task = _checkTask;
					_cancelSrc?.Cancel();
					_paused = true;
				}

				// Waiting on a cancelled task throws, and the empty catch absorbs that.
				task?.Wait();
			}
			catch
			{ }

			ClearTasks();
		}

		void ClearTasks()
		{
			_checkTask = null;
			_prepareTask = null;
			_writeTask = null;
			_cancelSrc?.Dispose();
			_cancelSrc = null;
		}

		/// <summary>
		/// Restarts the chain with the 500 ms delay; it does nothing unless paused.
		/// </summary>
		public void ResumeUpdater()
		{
			if (!_paused) return;

			_paused = false;
			Check(true);
		}

		/// <summary>
		/// Cancels the chain and waits for all three tasks, again outside the lock the tasks need.
		/// Null tasks are replaced with completed ones so WaitAll always has three entries.
		/// </summary>
		public void StopUpdater()
		{
			Task[] waitTasks = null;

			lock (_filtersToRefresh)
			{
				try
				{
					_cancelSrc?.Cancel();
					waitTasks = new[] {
					_checkTask ?? Task.CompletedTask,
					_prepareTask ?? Task.CompletedTask,
					_writeTask ?? Task.CompletedTask 
					};
				}
				catch { }
			}

			try
			{
				if (waitTasks != null)
				{
					Task.WaitAll(waitTasks);
				}
			}
			catch { }
			ClearTasks();
		}

		/// <summary>
		/// Queues the id and starts a chain only when none is running and the updater is not
		/// paused. A running chain reaches the id through its trailing Check. The nested lock in
		/// Check is allowed because the monitor is re-entrant.
		/// </summary>
		public void AddFilterToUpdate(int filter)
		{
			lock (_filtersToRefresh)
			{
				_filtersToRefresh.Enqueue(filter);

				if (!_paused && _checkTask == null)
				{
					Check(true);
				}
			}
		}

		/// <summary>
		/// Commits the provider for each table bit set in the mask, so the filter query reads
		/// committed data.
		/// </summary>
		void CommitUsedProviders(TableIDMask mask)
		{
			if ((mask & TableIDMask.mid_2) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetFactProvider().Commit();

			if ((mask & TableIDMask.mid_6) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetPlaceProvider().Commit();

			if ((mask & TableIDMask.mid_5) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetPersonProvider().Commit();

			if ((mask & TableIDMask.mid_4) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetNoteProvider().Commit();

			if ((mask & TableIDMask.mid_10) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetMasterSourceProvider().Commit();

			if ((mask & TableIDMask.mid_16) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetSourceProvider().Commit();

			if ((mask & TableIDMask.mid_17) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetSourceLinkProvider().Commit();

			if ((mask & TableIDMask.mid_14) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetMediaLinkProvider().Commit();

			if ((mask & TableIDMask.mid_7) != TableIDMask.none)
				NextDB.Storage.IDatabaseManager().GetRelationshipProvider().Commit();

            if ((mask & TableIDMask.mid_1) != TableIDMask.none)
                NextDB.Storage.IDatabaseManager().GetChildProvider().Commit();
        }

		/// <summary>
		/// Drops the third tuple element, which is the table mask, before the data goes to the
		/// provider.
		/// </summary>
		List<Tuple<string, int>> RemoveTableMask(List<Tuple<string, int, long>> applyFilterData)
		{
			return applyFilterData.Select((item) => Tuple.Create(item.Item1, item.Item2)).ToList();
		}

		/// <summary>
		/// Computes the member list for a filter that is not ready, based on its type. It returns
		/// null when the filter is missing or already ready, and Write then only dequeues. Nothing
		/// is saved here.
		/// </summary>
		IDbDynamicFilter PreparePersons(int filterID)
		{
			var filter = GetObjectByFilter<IDbDynamicFilter>("ID = ?", filterID);

			if (filter == null)
				return null;

			if (filter.ResultSetIsReady)
				return null;

			IEnumerable<Tuple<long, long>> persons = null;
			switch (filter.Type)
			{
				case DynamicFilterType.Custom:
					try
					{
						var itemsInfo = _dynamicFilterItemProvider.GetApplyFilterData(filterID);

						// ORs the table masks of all items, e.g. 4 and 16 give 20, and commits
						// those providers first.
						var setTable = itemsInfo.Aggregate(0L, (acc, itemInfo) => acc | itemInfo.Item3);
						CommitUsedProviders((TableIDMask)setTable);

						persons = DynamicFilterProvider.GetPersonsFromFilterData(RemoveTableMask(itemsInfo))
							.ConvertAll(id => Tuple.Create((long)id, 0L));
					}
					catch (DataIsNotAvailableException ex)
					{
						HandleException(ex);
					}

					break;
				case DynamicFilterType.Ancestors:
					persons = ((IDbManagersProvider)NextDB).DbPersonManager.GetAncestorsByRootPersonId(filter.RootPersonID)
						.Select(id => Tuple.Create((long)id, 0L));
					break;
				case DynamicFilterType.Descendants:
					persons = ((IDbManagersProvider)NextDB).DbPersonManager.GetDescendantsByRootPersonId(filter.RootPersonID)
						.Select(id => Tuple.Create((long)id, 0L));
					break;
				case DynamicFilterType.AncestorsAndDescendants:
					persons = ((IDbManagersProvider)NextDB).DbPersonManager.GetAncestorsDescendantsByRootPersonId(filter.RootPersonID)
						.Select(id => Tuple.Create((long)id, 0L));
					break;
				// Quadrant lists are tagged 1 to 4 in the same order as Create4ColorGroup. The
				// false argument here and true in the next case are the only difference between
				// the two grouped types.
				case DynamicFilterType.FourColors:
					{
						var groupFatherFather = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsFFAscendants(filter.RootPersonID, false);
						var groupFatherMother = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsFMAscendants(filter.RootPersonID, false);
						var groupMotherFather = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsMFAscendants(filter.RootPersonID, false);
						var groupMotherMother = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsMMAscendants(filter.RootPersonID, false);

						var grouppedPersons = new List<Tuple<long, long>>();
						grouppedPersons.AddRange(groupFatherFather.Select(p => new Tuple<long, long>(p, 1)));
						grouppedPersons.AddRange(groupFatherMother.Select(p => new Tuple<long, long>(p, 2)));
						grouppedPersons.AddRange(groupMotherFather.Select(p => new Tuple<long, long>(p, 3)));
						grouppedPersons.AddRange(groupMotherMother.Select(p => new Tuple<long, long>(p, 4)));
						persons = grouppedPersons;
					}
					break;
				case DynamicFilterType.AncestorsDescendants:
					{
						var groupFatherFather = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsFFAscendants(filter.RootPersonID, true);
						var groupFatherMother = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsFMAscendants(filter.RootPersonID, true);
						var groupMotherFather = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsMFAscendants(filter.RootPersonID, true);
						var groupMotherMother = ((IDbManagersProvider)NextDB).DbPersonManager.GetFourColorsMMAscendants(filter.RootPersonID, true);

						var grouppedPersons = new List<Tuple<long, long>>();
						grouppedPersons.AddRange(groupFatherFather.Select(p => new Tuple<long, long>(p, 1)));
						grouppedPersons.AddRange(groupFatherMother.Select(p => new Tuple<long, long>(p, 2)));
						grouppedPersons.AddRange(groupMotherFather.Select(p => new Tuple<long, long>(p, 3)));
						grouppedPersons.AddRange(groupMotherMother.Select(p => new Tuple<long, long>(p, 4)));
						persons = grouppedPersons;
					}
					break;
				case DynamicFilterType.Current:
					persons = new List<Tuple<long, long>> { new Tuple<long, long>(filter.RootPersonID, 0) };
					break;
			}

			if (persons != null)
				filter.Persons = persons;

			// The ready flag is set even when no list was produced, for example after a
			// data-unavailable error, so the Save in Write records the filter as processed.
			filter.ResultSetIsReady = true;

			return filter;
		}

		/// <summary>
		/// Saves the prepared filter inside a command boundary. When it has a first colour, the
		/// whole colour cache is cleared and the clear counter is incremented under the cache lock.
		/// </summary>
		void Write(IDbDynamicFilter filter)
		{
			if (filter != null)
			{
				using (new CommandBoundary(null, CommandManager.Current, false, false, false, CommandOwner.VELBELIO_project, null, CommandOperationType.NextDbOperation))
				{
					filter.Save();

					if (filter.Color1 != null)
					{
						//cache dirty so clear it
						lock (_cachedColorsForPerson)
						{
							_cachedColorsForPerson.Clear();
							_cachedColorsClearsCount++;
						}
					}
				}
				//events are maded outside boundary because in protected methods we is going to load objects and potentially change them
				DynamicFilterUpdated?.Invoke(this, filter);
			}

			// Always removes the head id, even when Prepare returned null, so the chain moves on
			// to the next id.
			lock (_filtersToRefresh)
			{
				if (_filtersToRefresh.Count != 0)
					_filtersToRefresh.Dequeue();
			}
		}

		/// <summary>
		/// Builds one prepare, write and check chain for the head of the queue. Its last step calls
		/// Check again, so the chain runs until the queue is empty or the source is cancelled.
		/// </summary>
		void Check(bool waitBefore)
		{
			lock (_filtersToRefresh)
			{
				// A cancelled source means Pause or Stop is in progress, so no new chain is
				// started.
				if (_cancelSrc?.Token.IsCancellationRequested == true)
				{
					ClearTasks();
					return;
				}

				// An empty queue is topped up with at most one invalid colour filter from the
				// provider.
				if (_filtersToRefresh.Count == 0)
				{
					var s = _dynamicFilterProvider.GetInvalidColorFilter();

					if (s != null)
					{
						_filtersToRefresh.Enqueue((int)s);
					}
				}

				if (_filtersToRefresh.Count == 0)
				{
					ClearTasks();
					return;
				}

				// Each chain gets a fresh token source, so cancelling one chain never affects a
				// later one.
				_cancelSrc?.Dispose();
				_cancelSrc = new CancellationTokenSource();
				var filterId = _filtersToRefresh.Peek();

				// With waitBefore the chain starts after 500 ms. The continuations share the
				// token, so cancelling the source prevents steps that have not started yet.
				var prepare = (waitBefore ? Task.Delay(500, _cancelSrc.Token) : Task.CompletedTask).ContinueWith(taskW => taskW.IsCompleted ? PreparePersons(filterId) : null, _cancelSrc.Token);

				var write = prepare.ContinueWith(taskP =>
				{
					if (taskP.IsCompleted)
					{
						Write(taskP.Result);
					}
				}, _cancelSrc.Token);

				// The trailing Check reschedules the chain for the next queued id or ends it by
				// clearing the tasks.
				var proceed = write.ContinueWith(taskW => Check(false), _cancelSrc.Token);

				_checkTask = proceed;
				_prepareTask = prepare;
				_writeTask = write;
			}
		}

		/// <summary>
		/// The order is: stop provider callbacks, stop table subscriptions, then stop and wait for
		/// the background chain.
		/// </summary>
		public void Dispose()
		{
			DynamicFilterProvider.UnregisterContentWillBeChangedHandler(DynamicFilterIdContentChanged);

			UnsubscribeTablesChanges();
			StopUpdater();
		}

		#region Utils

		public IEnumerable<Tuple<long, long>> GetFilterPersons(int filterID)
		{
			return _dynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider().PersonsWithColorIndex(filterID);
		}

		/// <summary>
		/// Writes membership straight to the store without a row save, so no save hooks or cache
		/// evictions run.
		/// </summary>
		public void SetFilterPersons(int filterId, bool filterColored, IEnumerable<Tuple<long, long>> personsWithColorIndex)
		{
			_dynamicFilterProvider.DynamicFilterIdProviderFactory.GetDynamicFilterIdProvider().UpdatePersonGroupListWithColorIndex(filterId, filterColored, personsWithColorIndex);
		}
		#endregion
		/// <summary>
		/// A single person id or a list of ids evicts only those entries. Any other args, including
		/// null, clear the whole cache and increment the clear counter under the cache lock.
		/// </summary>
		void DynamicFilterIdContentChanged(object sender, ContentChangedArgs args)
		{
			if (args?.PersonID != null)
			{
				_cachedColorsForPerson.TryRemove((long)args.PersonID, out var _);
			}
			else if (args?.PersonsID != null)
			{
				foreach (var personID in args.PersonsID)
				{
					_cachedColorsForPerson.TryRemove(personID, out var _);
				}
			}
			else
			{
				lock (_cachedColorsForPerson)
				{
					_cachedColorsForPerson.Clear();
					_cachedColorsClearsCount++;
				}
			}
		}

		#endregion // Dynamic Filters Pausable Background Updates
	}
}
