/*
 * Manages person records on top of an IPersonProvider. It turns the provider's long IDs and raw
 * data objects into IDbPerson instances backed by NextDbPerson. Many queries catch
 * DataIsNotAvailableException, pass it to HandleException and return an empty result or null. Sort
 * requests given as PersonSortOrder tuples become SortDescriptor lists, and the provider uses them
 * to build sorted lists asynchronously. Saves are reported through OnSaved, which raises the two
 * person events and clears family search hint matches when a row is removed. Some methods work
 * only when the provider also implements IPersonProviderExtended or IPersonProviderForReports.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELBELIO.Shared;
using VELBELIO.Shared.Debug;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Managers.Descendants;
using VELBELIO.Data.NextDB.Commands;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// The manager interfaces are all served by this one object. Report methods return empty lists
    /// when the provider lacks report support, while the extended methods throw.
    /// </summary>
    public class DbPersonManager : DbDataManager, IDbPersonManager, IDbDataManager, IExtendedDbPersonManager, IDbPersonManagerForReports
    {
        /// <summary>
        /// This is the only source for every query in this class. It is set once in the constructor
        /// and exposed both as PersonProvider and as DataProvider, so base-class operations and the
        /// person queries below read the same data.
        /// </summary>
        IPersonProvider _personProvider;

        /// <summary>
        /// Raised from OnSaved for every save the base class reports, after base handling has run.
        /// </summary>
        public event EventHandler<DataEventArgs> PersonSaved;

        /// <summary>
        /// Raised from OnSaved only when the name fields differ between the old and new value
        /// arrays.
        /// </summary>
        public event EventHandler<DataEventArgs> PersonNameSaved;

        public DbPersonManager(IVelbelioDatabaseNext nextDB, IPersonProvider personProvider) : base(nextDB)
        {
            // The field must be assigned before OnProviderSetup runs, because DataProvider reads
            // it.
            _personProvider = personProvider;
            // HistoryCommandDescriptionBuilder is a get-only auto-property, so the constructor is
            // the only place it can be set.
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbPersonManager>();
            OnProviderSetup(_personProvider);
        }

        protected override IDataObjectProvider DataProvider
        {
            // Routes every base-class data operation to the person provider.
            get { return PersonProvider; }
        }

        protected IPersonProvider PersonProvider
        {
            get { return _personProvider; }
        }

        public int PersonCount
        {
            // The provider's count is narrowed to int.
            get { return (int)_personProvider.GetCount(); }
        }

        #region Database dependent metadata
        protected override IDbDataObjectMetaData MetaData
        {
            // Gives the base class the person table's metadata for its generic operations.
            get { return NextDbUtil.Person; }
        }
        #endregion

        #region Interface IDbPersonManager methods
        public IDbPerson Get(int id)
        {
            // The `as` cast yields null when the lookup returns nothing or an object that is not
            // an IDbPerson.
            return GetDataObject(id) as IDbPerson;
        }

        public IDbPerson InsertObject(object[] data)
        {
            // The same null-on-mismatch behaviour as Get applies to the inserted object.
            return InsertDataObject(data) as IDbPerson;
        }

        public bool SaveObject(IDbPerson dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbPerson dbDO)
        {
            return RemoveDataObject(dbDO);
        }
        #endregion

        #region DbDataManager methods

        protected override bool HaveOnSavedToBeCalled
        {
            // A subscriber on either person event forces OnSaved to run, even when the base class
            // alone would skip it.
            get { return base.HaveOnSavedToBeCalled || PersonSaved != null || PersonNameSaved != null; }
        }

        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        protected override void OnSaved(DataEventArgs e)
        {
            // The base notification runs first, so the base class has handled the save before
            // person-specific listeners see it.
            base.OnSaved(e);

            // The handlers are copied to locals so that an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            var personSavedHandler = PersonSaved;
            var personNameSavedHandler = PersonNameSaved;

            if (personSavedHandler != null)
            {
                personSavedHandler(this, e);
            }

            if (personNameSavedHandler != null)
            {
                // A save that changes only non-name fields raises PersonSaved but not
                // PersonNameSaved, because this check gates the second event on ArePersonNamesSame
                // reporting a difference.
                if (!NextDbPerson.ArePersonNamesSame((object[])e.OldValues, (object[])e.NewValues))
                {
                    personNameSavedHandler(this, e);
                }
            }

            // New values null with old values present marks a removal. Element 0 of the old array
            // is taken as the person ID; for example, old values starting with 42 clear the hint
            // matches for person 42.
            if (e.NewValues == null && e.OldValues != null)
            {
                NextDB.DbFamilySearchHintManager.RemoveMatchesForPerson((int)((object[])e.OldValues)[0]);
            }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            // This is the base-class factory hook. It delegates so that the report methods can use
            // the concretely typed helper as a method group.
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbPerson CreateDbDataObjectImpl(IDataObject ido)
        {
            // Each wrapper gets this manager as its owner.
            return new NextDbPerson(ido, this);
        }
        #endregion

        #region Interface IDbTable methods
        public IDbPerson CreatePerson(int id, Guid pid)
        {
            // On a read-only database nothing is inserted and null is returned, so callers must
            // check the result.
            if (NextDB.IsReadOnly)
                return null;
            // Guid.Empty is a request to generate a new identifier.
            if (pid == Guid.Empty)
            {
                pid = Guid.NewGuid();
            }

            IDictionary<string, object> dict = new Dictionary<string, object>();

            // The timestamp is read once, so CreateDate and UpdateDate hold the same value.
            var currentDateTime = DateTimeProvider.Instance.CurrentUTC;
            // With an id of 0 the ID key is left out of the dictionary entirely, so the insert
            // does not set that column.
            if (id != 0)
            {
                dict["ID"] = id;
            }
            dict["PersonGUID"] = pid;
            dict["Private"] = false;
            // The "D" format writes the enum's integer value as a string, not its name.
            dict["Sex"] = Sex.U.ToString("D");
            dict["MediaLinkedCounts"] = 0;
            dict["LinkedCounts"] = 0;
            dict["Sequence"] = 0;
            dict["CreateDate"] = currentDateTime;
            dict["UpdateDate"] = currentDateTime;
            // New rows are stamped with the sync version current at creation time.
            dict["SyncVersion"] = NextDB.SyncVersionManager.Version;
            dict["FullNameReversed"] = string.Empty;

            // Dictionary keys are column names; columns not listed here get whatever the insert
            // path supplies.
            return InsertNewDataObject<IDbPerson>(dict);
        }
        #endregion

        public IDbPerson GetFirstPerson(params int[] ignore)
        {
            IDbPerson person = null;
            try
            {
                // The IDs to skip are widened to long for the provider, and the long it returns is
                // narrowed back to int before the lookup.
                var res = _personProvider.GetFirstPerson(ignore.Select(id => (long)id).ToArray());
                var id = (int)res;
                person = Get(id);
            }
            catch (DataIsNotAvailableException ex)
            {
                // When data is unavailable, the exception is handed to HandleException and null is
                // returned.
                HandleException(ex);
            }
            return person;
        }

        public IList<IDbPerson> AllPeopleWithMedia
        {
            get
            {
                IList<IDbPerson> persons = null;

                try
                {
                    // The filter keeps people whose media link counter is non-zero. A failed query
                    // leaves persons null, and the null check below turns that into an empty list,
                    // so callers never get null.
                    persons = GetObjectsByFilter<IDbPerson>("MediaLinkedCounts <> 0");
                }
                catch (DataIsNotAvailableException ex)
                {
                    HandleException(ex);
                }
                if (persons == null)
                {
                    persons = new List<IDbPerson>();
                }
                return persons;
            }
        }

        public IList<IDbPerson> AllPeopleWithSources
        {
            get
            {
                IList<IDbPerson> persons = null;

                try
                {
                    // This matches AllPeopleWithMedia but filters on the LinkedCounts counter.
                    persons = GetObjectsByFilter<IDbPerson>("LinkedCounts <> 0");
                }
                catch (DataIsNotAvailableException ex)
                {
                    HandleException(ex);
                }
                if (persons == null)
                {
                    persons = new List<IDbPerson>();
                }
                return persons;
            }
        }

        public IList<IDbPerson> GetAssociatedPeople(IDbSource source)
        {
            // A closed storage or a null source returns an empty list before the provider is
            // touched.
            if (!NextDB.Storage.IsOpen || source == null)
            {
                return new List<IDbPerson>();
            }

            List<IDbPerson> associatedPeople = null;
            try
            {
                // Each long ID is narrowed and looked up one by one. Duplicates and null lookups
                // are kept as returned, unlike in GetAllAssociatedPeople.
                associatedPeople = _personProvider.GetPeopleAssociatedWithSource(source.ID)
                    .Select(id => Get((int)id))
                    .ToList();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                // On failure the caller gets an empty list rather than null.
                return new List<IDbPerson>();
            }
            return associatedPeople;
        }

        public IList<IDbPerson> GetAllAssociatedPeople(IDbSource source)
        {
            // The HashSet removes repeated IDs, so each person appears once. For example, provider
            // IDs {5, 5, 9} yield two lookups.
            var idHashSet = new HashSet<int>();
            // Unlike GetAssociatedPeople, there is no open-storage or null-source check here, and
            // source.ID is read directly.
            var ids = _personProvider.GetPeopleAssociatedWithSource(source.ID);
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    idHashSet.Add((int)id);
                }
            }

            // IDs whose lookup returns null are dropped.
            return idHashSet
                .Select(Get)
                .Where(p => p != null)
                .ToList();
        }

        #region IDbPersonManager members

        public IDbPerson FindDuplicatePerson(IDbPerson person)
        {
            // The placeholders bind in order. The ID <> clause keeps a person from matching
            // itself, so only another record with identical given name, family name, suffix and
            // birth date is returned.
            return GetObjectByFilter<IDbPerson>("GivenName = ? AND FamilyName = ? AND NameSuffix = ? AND BirthDate = ? AND ID <> ?",
                person.GivenName, person.FamilyName, person.NameSuffix, person.BirthDate, person.ID);
        }

        public int FindPerson(IPersonName personName)
        {
            // LIMIT 1 is part of the filter text, so at most one ID comes back.
            IList<int> persons = GetIdOfObjectsByFilter
            (
                "GivenName = ? AND FamilyName = ? AND NameSuffix = ? LIMIT 1",
                personName.GivenName, personName.FamilyName, personName.NameSuffix
            );

            // A null or empty result gives -1; for example, no match for the name returns -1
            // rather than 0.
            if (persons?.Count > 0)
            {
                return persons[0];
            }

            return -1;
        }

        protected IDbPerson Get(IDataObject ido)
        {
            // This lookup by data object is used by the sorted-list accessors below.
            return base.Get(ido) as IDbPerson;
        }

        /// <summary>
        /// The sort is performed on a separate thread so it is enough to await the returned task.
        /// </summary>
        public Task<IDbUpdatablePersonSortedList> GetSortedBySortOrder(IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder)
        {
            // The format info is widened to object so that the shared sort-order mapping can serve
            // both the name-format and predicate cases.
            return GetSortedBySortOrder(sortOrder.Select(c => new Tuple<PersonSortOrder, bool, object>(c.Item1, c.Item2, c.Item3)));
        }

        public Task<IDbUpdatablePersonSortedList> GetSortedBySortOrder(IEnumerable<Tuple<PersonSortOrder, bool, object>> sortOrder)
        {
            // Every recognised sort order adds at least one descriptor, and unknown ones throw, so
            // the count is zero only when the input sequence is empty.
            var sortDescriptors = GetSortDecriptorsBySortOrders(sortOrder, NextDB);
            if (sortDescriptors.Count == 0)
            {
                throw new ArgumentException("sortDescriptors");
            }

            // The factory wraps the sorted data in a searchable list whose accessor resolves rows
            // either by data object or by ID, both via this manager.
            return GetSearchableSortedList<DbSearchablePersonSortedList, IDbPerson>(sortDescriptors, sdp =>

                new DbSearchablePersonSortedList(
                    sdp,
                    new AccessorsDbObjectProvider<IDbPerson>(
                        idd => Get(idd), // get by data object
                        id => Get(id)), // get by id
                    GetExceptionNotifyee())).ContinueWith<IDbUpdatablePersonSortedList>(t =>
                    {
                        // Throwing the first inner exception makes the continuation fail with the
                        // original exception type instead of a nested AggregateException.
                        if (t.Status == TaskStatus.Faulted)
                        {
                            throw t.Exception.InnerException;
                        }
                        var sortedList = t.Result;

                        return sortedList;
                    }
                );
        }

        private static List<SortDescriptor> GetSortDecriptorsBySortOrders(IEnumerable<Tuple<PersonSortOrder, bool, object>> sortOrder, IDbManagersProvider managersProvider)
        {
            // Input order sets sort priority: each tuple's descriptors are appended after those of
            // the tuples before it.
            List<SortDescriptor> sortDescriptors = new List<SortDescriptor>();
            foreach (var persSortOrder in sortOrder)
            {
                SortDescriptor sortDesc = null;
                switch (persSortOrder.Item1)
                {
                    case PersonSortOrder.GivenName:
                        sortDesc = new SortDescriptor("GivenName", persSortOrder.Item2);
                        sortDescriptors.Add(sortDesc);
                        break;
                    case PersonSortOrder.FamilyName:
                        sortDesc = new SortDescriptor("FamilyName", persSortOrder.Item2);
                        sortDescriptors.Add(sortDesc);
                        break;
                    // A date order expands to four descriptors, so BirthDate produces
                    // BirthDateSort1, BirthDateModifier1, BirthDateSort2 and BirthDateModifier2,
                    // all with the same direction flag.
                    case PersonSortOrder.BirthDate:
                        IList<SortDescriptor> birthDateSortDescriptors = GenerateSortDecriptorsByDateSortOrder("Birth", persSortOrder.Item2);
                        sortDescriptors.AddRange(birthDateSortDescriptors);
                        break;
                    case PersonSortOrder.MarrDate:
                        IList<SortDescriptor> marrDateSortDescriptors = GenerateSortDecriptorsByDateSortOrder("Marriage", persSortOrder.Item2);
                        sortDescriptors.AddRange(marrDateSortDescriptors);
                        break;
                    case PersonSortOrder.DeathDate:
                        IList<SortDescriptor> deathDateSortDescriptors = GenerateSortDecriptorsByDateSortOrder("Death", persSortOrder.Item2);
                        sortDescriptors.AddRange(deathDateSortDescriptors);
                        break;
                    case PersonSortOrder.FullName:
                        sortDesc = new SortDescriptor("FullName", persSortOrder.Item2);
                        sortDescriptors.Add(sortDesc);
                        break;
                    case PersonSortOrder.FullNameReversed:
                        sortDesc = new SortDescriptor("FullNameReversed", persSortOrder.Item2);
                        sortDescriptors.Add(sortDesc);
                        break;
                    // The formatted-name cases read Item3 as PersonFormatInfo; the Reversed
                    // variant switches the column and format code.
                    case PersonSortOrder.PersonNameFormatterFunction:
                        sortDesc = GetFormattedNameSortDescriptor(persSortOrder, false, managersProvider);
                        sortDescriptors.Add(sortDesc);
                        break;
                    case PersonSortOrder.PersonNameFormatterFunctionReversed:
                        sortDesc = GetFormattedNameSortDescriptor(persSortOrder, true, managersProvider);
                        sortDescriptors.Add(sortDesc);
                        break;
                    // Sticky notes ignore the tuple's direction flag.
                    case PersonSortOrder.StickyNode:
                        sortDescriptors.Add(GetStickyNotesSortDescriptor());
                        break;
                    case PersonSortOrder.Age:
                        sortDescriptors.Add(GetAgeSortDescriptor(persSortOrder.Item2));
                        break;
                    // Item3 is cast with `as`, so a non-predicate value reaches the descriptor as
                    // null.
                    case PersonSortOrder.Predicate:
                        sortDescriptors.Add(GetPredicateIntSortDescriptor(persSortOrder.Item3 as Predicate<int>, persSortOrder.Item2));
                        break;
                    // Any order value without a case aborts the whole mapping, including
                    // descriptors already built for earlier tuples.
                    default:
                        throw new NotImplementedException("Non-implemented getter for the passed sort order is required: " + sortOrder.ToString());
                }
            }
            return sortDescriptors;
        }

        private static SortDescriptor GetFormattedNameSortDescriptor(
            Tuple<PersonSortOrder, bool, object> persSortOrder, 
            bool useReverseName, 
            IDbManagersProvider managersProvider)
        {
            // This subquery is correlated to the outer Person row through Person.ID. It returns
            // the Text of the first Fact row matching the given link table and fact type values,
            // and LIMIT 1 keeps it scalar.
            var birthFactText =
                    #region sql
                    "SELECT Fact.Text FROM Fact WHERE Fact.LinkID = Person.ID " +
                    "AND Fact.LinkTableID = 5 " +
                    "AND Fact.FactTypeID = 46 " +
                    "LIMIT 1";
            #endregion
            // This has the same shape as the subquery above, with only the fact type value
            // changed.
            var deathFactText =
                #region sql
                "SELECT Fact.Text FROM Fact WHERE Fact.LinkID = Person.ID " +
                "AND Fact.LinkTableID = 5 " +
                "AND Fact.FactTypeID = 47 " +
                "LIMIT 1";
    #endregion
            // This returns the family name of Person1 in the relationship whose ID equals the
            // outer row's PreferredRelID.
            var prefRelFamNameText =
                #region sql
                $"SELECT p.FamilyName FROM Relationship r JOIN Person p ON r.Person1ID == p.ID " +
                $"WHERE r.ID = Person.PreferredRelID LIMIT 1";
            #endregion

            // "R" is sent with the reversed-name column and "G" with the normal one, so the format
            // function and the column stay paired.
            var formatCode = useReverseName ? "R" : "G";

            // The sort runs the FORMAT_PERSON_NAME function with the format info and code. The
            // three extra queries are in birth, death, preferred-relationship order, each bound to
            // the provider that owns its table. Null results sort last, using the localized
            // case-insensitive collation.
            return new SortDescriptor(useReverseName ? "FullNameReversed" : "FullName", persSortOrder.Item2,
                "FORMAT_PERSON_NAME",
                new Tuple<PersonFormatInfo, string>(
                    persSortOrder.Item3 as PersonFormatInfo, formatCode),
                new SortDescriptor.ExtraQueryInfo[]
                {
                    new SortDescriptor.ExtraQueryInfo(
                        birthFactText, managersProvider.DbFactManager.FactProvider),
                    new SortDescriptor.ExtraQueryInfo(
                        deathFactText, managersProvider.DbFactManager.FactProvider),
                    new SortDescriptor.ExtraQueryInfo(
                        prefRelFamNameText, managersProvider.DbRelationshipManager.RelationshipProvider)
                },
                SortDescriptorSortOrder.NullsLast,
                "localized_caseinsensitive");
        }

        private static SortDescriptor GetStickyNotesSortDescriptor()
        {
            // The closing parenthesis at the end of this string closes the EXISTS( opened below,
            // so the two strings must be edited together.
            var existsNodesSql =
                #region nodes sql
                "SELECT * FROM StickyNote sn WHERE sn.PersonID = Person.ID " +
                    "AND sn.ProcessingStatus <> 2 LIMIT 1)";
            #endregion

            // The first argument is always false, whatever the caller asked for; rows sort by
            // whether at least one matching sticky note row exists.
            return new SortDescriptor(
                false,
                $"EXISTS({existsNodesSql}", SortDescriptorSortOrder.Default);
        }

        private static SortDescriptor GetPredicateIntSortDescriptor(Predicate<int> predicate, bool ascending)
        {
            // The provider applies the predicate to each integer value under the PREDICATE_INT
            // name; the direction comes straight from the caller.
            return new SortDescriptor(ascending, "PREDICATE_INT", predicate);
        }

        private static SortDescriptor GetAgeSortDescriptor(bool ascending)
        {
            // This SQL reads BirthDate as one value or as two parts split at ':', taking each part
            // with INSTR and SUBSTR, and normalizes each part with << 32 >> 32. Three branches
            // choose which part gives the date, passing it shifted right by 9 to strftime. Any
            // other row sorts as 0.
            var selectString =
#region age sql
                @"(CASE
WHEN(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate << 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1) << 32 >> 32 END END) > 0
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(IFNULL(BirthDate, ''), ':') WHEN 0 THEN 0 ELSE SUBSTR(BirthDate, INSTR(BirthDate, ':') + 1, LENGTH(BirthDate) - INSTR(BirthDate, ':')) << 32 >> 32 END END) > 0
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(IFNULL(BirthDate, ''), ':') WHEN 0 THEN 0 ELSE SUBSTR(BirthDate, INSTR(BirthDate, ':') + 1, LENGTH(BirthDate) - INSTR(BirthDate, ':')) << 32 >> 32 END END) >= (CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate<< 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1)<< 32 >> 32 END END)
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate << 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1) << 32 >> 32 END END) & 32 = 0
THEN CAST(strftime('%Y.%m%d', 'now') -strftime('%Y.%m%d', (CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate << 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1) << 32 >> 32 END END) >> 9) as INT)
WHEN(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate << 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1) << 32 >> 32 END END) > 0
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(IFNULL(BirthDate, ''), ':') WHEN 0 THEN 0 ELSE SUBSTR(BirthDate, INSTR(BirthDate, ':') + 1, LENGTH(BirthDate) - INSTR(BirthDate, ':')) << 32 >> 32 END END) > 0
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(IFNULL(BirthDate, ''), ':') WHEN 0 THEN 0 ELSE SUBSTR(BirthDate, INSTR(BirthDate, ':') + 1, LENGTH(BirthDate) - INSTR(BirthDate, ':')) << 32 >> 32 END END) < (CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate<< 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1)<< 32 >> 32 END END)
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(IFNULL(BirthDate, ''), ':') WHEN 0 THEN 0 ELSE SUBSTR(BirthDate, INSTR(BirthDate, ':') + 1, LENGTH(BirthDate) - INSTR(BirthDate, ':')) << 32 >> 32 END END) & 32 = 0
THEN CAST(strftime('%Y.%m%d', 'now') -strftime('%Y.%m%d', (CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(IFNULL(BirthDate, ''), ':') WHEN 0 THEN 0 ELSE SUBSTR(BirthDate, INSTR(BirthDate, ':') + 1, LENGTH(BirthDate) - INSTR(BirthDate, ':')) << 32 >> 32 END END) >> 9) as INT)
WHEN(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate << 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1) << 32 >> 32 END END) > 0
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(IFNULL(BirthDate, ''), ':') WHEN 0 THEN 0 ELSE SUBSTR(BirthDate, INSTR(BirthDate, ':') + 1, LENGTH(BirthDate) - INSTR(BirthDate, ':')) << 32 >> 32 END END) = 0
AND(CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate << 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1) << 32 >> 32 END END) & 32 = 0
THEN CAST(strftime('%Y.%m%d', 'now') -strftime('%Y.%m%d', (CASE WHEN(BirthDate) IS NULL THEN 0 ELSE CASE INSTR(BirthDate, ':') WHEN 0 THEN BirthDate << 32 >> 32 ELSE SUBSTR(BirthDate, 1, INSTR(BirthDate, ':') - 1) << 32 >> 32 END END) >> 9) as INT)
ELSE 0
END)"
#endregion
;

            // The whole CASE expression is the sort key. Subtracting two '%Y.%m%d' texts and
            // casting to INT truncates, so a difference of 33.97 becomes 33 whole years.
            return new SortDescriptor(ascending, selectString, SortDescriptorSortOrder.Default);
        }

        private static IList<SortDescriptor> GenerateSortDecriptorsByDateSortOrder(string datePrefix, bool ascending)
        {
            // Each pair of date columns sorts by its value before its modifier. The first pair
            // takes precedence over the second.
            return new List<SortDescriptor>(4)
            {
                new SortDescriptor(datePrefix + "DateSort1", ascending),
                new SortDescriptor(datePrefix + "DateModifier1", ascending),
                new SortDescriptor(datePrefix + "DateSort2", ascending),
                new SortDescriptor(datePrefix + "DateModifier2", ascending)
            };
        }
        #endregion

        public IEnumerable<IDbPerson> EnumerateAllObjects()
        {
            // Conversion is lazy: each provider object becomes an IDbPerson only when the caller
            // reaches it.
            return new DbObjectsEnumerable<IDbPerson>(DataProvider.EnumerateAllObjects(), Get<IDbPerson>);
        }

        /// <summary>
        /// Iterates through the list of persons, invoking the <paramref name="callback"/> callback method for every person ID.
        /// The list is not affected by this method.
        /// </summary>
        /// <param name="callback"></param>
        public void IteratePersonID(Action<int> callback)
        {
            // when NextDB.Importing == true or NextDB.Syncing == true it is impossible
            // to update the master list, so it would invalidate without the long process
            // of the entire list update, so we have to load the filtered list again after
            // the importing was over
            var ignorePersonIDsFilter = NextDB.Importing || NextDB.Syncing;

            // The provider reports long IDs, which are narrowed to int before reaching the
            // callback. The second argument is passed as null.
            PersonProvider.ProcessObjectID(objId => callback((int)objId), null, ignorePersonIDsFilter);
        }

        public void SaveSortedPeople(IEnumerable<int> people, Action<int> progress)
        {
            // IDs are widened to long, and the progress callback is forwarded unchanged.
            PersonProvider.SaveSortedPeople(people.Select(p => (long)p), progress);
        }

        public IDictionary<string, int> GetSurnames()
        {
            // Keys and counts come straight from the provider.
            return PersonProvider.GetPersonFamilyNameUsage();
        }

        /// <summary>
        /// This uses the generic base retrieval for every person row.
        /// </summary>
        public IList<IDbPerson> GetAll() 
            => GetAll<IDbPerson>();

        /// <summary>
        /// Get all living persons.
        /// </summary>
        /// <returns></returns>
        public IList<int> GetLivingIDs()
        {
            // Each long ID is narrowed to int, and the result is materialized into a list.
            return PersonProvider.GetIsLivingPersonIds().Select(id => (int)id).ToList();
        }

        /// <summary>
        /// Get all living adult persons or persons having an email.
        /// </summary>
        /// <returns></returns>
        public IList<int> GetAdultLivingOrHasEmailIDs()
        {
            // The same narrowing and materializing applies here as in GetLivingIDs.
            return PersonProvider.GetIsLivingAdultOrHasEmailPersonIds().Select(id => (int)id).ToList();
        }

        public IEnumerable<long> GetIsLivingAdultPersonIds()
        {
            // The provider's long IDs are passed through without conversion.
            return PersonProvider.GetIsLivingAdultPersonIds();
        }

        public Tuple<IList<int>, IList<int>> GetAdultLivingOrHasEmailAndIsLivingIDs()
        {
            // Both lists come from a single provider call. Item1 holds the adult-or-email IDs and
            // Item2 the living IDs, narrowed to int.
            var result = PersonProvider.GetIsLivingAdultOrHasEmailAndIsLivingPersonIds();
            return new Tuple<IList<int>, IList<int>>(result.Item1.Select(id => (int) id).ToList(),
                result.Item2.Select(id => (int) id).ToList());
        }

        public IEnumerable<int> FilterChangedAdultLivingOrHasEmail(IEnumerable<int> allPersonsToFilter)
        {
            // This is the stored list from the last connect-workspace snapshot.
            var allIds = NextDB.DbSettingsManager.ConnectWorkspaceLastLivingPersonsList;
            // With no stored list, nothing is reported as changed, even if the input is non-empty.
            if (allIds == null || allIds.Length == 0)
            {
                return Enumerable.Empty<int>();
            }
            // The set difference is lazy and removes duplicates; for example, input {1, 2, 2, 3}
            // against a stored {2} yields {1, 3}.
            return allPersonsToFilter.Except(allIds);
        }

        /// <summary>
        /// Implements IDbQueryManager.GetAllIDs method by providing all IDs from the
        /// current table.
        /// </summary>
        /// <returns></returns>
        public IList<int> GetAllIDs()
        {
            try
            {
                // The list is materialized inside the try, so a conversion or provider failure is
                // raised here rather than in the caller.
                return PersonProvider.GetAllIDs()
                    .Select(c => (int) c)
                    .ToList();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                return new List<int>();
            }
        }

        /// <summary>
        /// Values are positional. Any edit must keep each default at its index, matching the
        /// defaults CreatePerson sets by name.
        /// </summary>
        protected override object[] CreateDefaultPOD()
        {
            // Creation and update dates share one timestamp, as in CreatePerson.
            var currentDateTime = DateTimeProvider.Instance.CurrentUTC;
            return new object[]
            {
                0, Guid.NewGuid(), false, null, Sex.U.ToString("D"), null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, 0, 0,
                0, currentDateTime, currentDateTime, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null,
                NextDB.SyncVersionManager.Version, string.Empty, null
            };
        }

        /// <summary>
        /// Get all distinct years, from all birth dates and all aka birth dates, sorted.
        /// </summary>
        /// <param name="ascending"></param>
        /// <param name="addAka"></param>
        /// <param name="idFilter">Specify it if only part of persons has to be checked</param>
        /// <returns></returns>
        public List<Int32> GetAllSortedBirthDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null)
        {
            List<Int32> years = null;
            try
            {
                // A null or empty filter becomes null, so the provider checks all persons. For
                // example, an empty idFilter means no filtering, not "no persons".
                var filter = idFilter?.Count > 0 ? idFilter.Select(iVal => (long) iVal).ToList() : null;
                years = PersonProvider.GetAllSortedBirthDateYears(ascending, addAka, filter);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            // Callers never get null; a failure yields an empty list.
            return years ?? new List<Int32>();
        }

        /// <summary>
        /// Get all distinct years, from all death dates and all aka death dates, sorted.
        /// </summary>
        /// <param name="ascending"></param>
        /// <param name="addAka"></param>
        /// <param name="idFilter">Specify it if only part of persons has to be checked</param>
        /// <returns></returns>
        public List<Int32> GetAllSortedDeathDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null)
        {
            List<Int32> years = null;
            try
            {
                var filter = idFilter?.Count > 0 ? idFilter.Select(iVal => (long) iVal).ToList() : null;
                // The filter and fallback behave as in GetAllSortedBirthDateYears.
                years = PersonProvider.GetAllSortedDeathDateYears(ascending, addAka, filter);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return years ?? new List<Int32>();
        }

        /// <summary>
        /// Get all distinct years, from all marriage dates and all aka marriage dates, sorted.
        /// </summary>
        /// <param name="ascending"></param>
        /// <param name="addAka"></param>
        /// <param name="idFilter">Specify it if only part of persons has to be checked</param>
        /// <returns></returns>
        public List<Int32> GetAllSortedMarriageDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null)
        {
            List<Int32> years = null;
            try
            {
                var filter = idFilter?.Count > 0 ? idFilter.Select(iVal => (long) iVal).ToList() : null;
                // The filter and fallback behave as in GetAllSortedBirthDateYears.
                years = PersonProvider.GetAllSortedMarriageDateYears(ascending, addAka, filter);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return years ?? new List<Int32>();
        }

        public Task<IPersonWithAKAEntitiesSortedList> GetSortedPeopleWithAKAEntities(IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder)
        {
            // Descriptors are built as for GetSortedBySortOrder, and an empty input sequence
            // throws in the same way.
            var sortDescriptors = GetSortDecriptorsBySortOrders(sortOrder, NextDB);
            if (sortDescriptors.Count == 0)
            {
                throw new ArgumentException("sortDescriptors");
            }

            // The provider sorts directly here, without the searchable-list helper. The
            // continuation wraps the result with the same accessor pair.
            return PersonProvider.GetSortedPeopleWithAKAEntities(sortDescriptors).ContinueWith<IPersonWithAKAEntitiesSortedList>(t =>
                {
                    if (t.Status == TaskStatus.Faulted)
                    {
                        // A fault rethrows the first inner exception, as in GetSortedBySortOrder.
                        throw t.Exception.InnerException;
                    }

                    return new DbSearchablePersonWithAKAEntitiesSortedList(
                        t.Result,
                        new AccessorsDbObjectProvider<IDbPerson>(
                            idd => Get(idd), // get by data object
                            id => Get(id)), // get by id
                        GetExceptionNotifyee());
                });
            
        }

        /// <summary>
        /// The adapter lets PersonFormatInfo tuples reach the shared mapping, with NextDB serving
        /// as the managers provider for the name subqueries.
        /// </summary>
        private List<SortDescriptor> GetSortDecriptorsBySortOrders(IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder, IVelbelioDatabaseNext managersProvider)
            => GetSortDecriptorsBySortOrders(
                sortOrder.Select(c => new Tuple<PersonSortOrder, bool, object>(c.Item1, c.Item2, c.Item3)), managersProvider);

        public Task QuickFindDuplicates(QuickSearchParameters options, Func<long, long, bool> completion, string fileDatabasename = null, string fileDatabasenamePassword = null)
        {
            // This is a pass-through; the optional file database name and password go to the
            // provider unchanged.
            return PersonProvider.QuickFindDuplicates(options, completion, fileDatabasename, fileDatabasenamePassword);
        }

        public IList<IDbPerson> GetAllPersonsForSurmaneReport()
        {
            // check the _personProvider type
            if (!(_personProvider is IPersonProviderForReports personProviderForReports))
            {
                return new List<IDbPerson>();
            }

            var dataObjects = personProviderForReports.GetAllPersonsForSurmaneReport();
            // Wrappers are built straight from the returned data objects, not looked up by ID.
            var resultCollection = dataObjects
                .Select(CreateDbDataObjectImpl)
                .OfType<IDbPerson>()
                .ToList();
            return resultCollection;
        }

        public IList<IDbPerson> GetAllPersonsForListOfIndividualsReport()
        {
            // check the _personProvider type
            if (!(_personProvider is IPersonProviderForReports personProviderForReports))
            {
                return new List<IDbPerson>();
            }

            // This follows the same provider check and wrapping as GetAllPersonsForSurmaneReport.
            var dataObjects = personProviderForReports.GetAllPersonsForListOfIndividualsReport();
            var resultCollection = dataObjects
                .Select(CreateDbDataObjectImpl)
                .OfType<IDbPerson>()
                .ToList();
            return resultCollection;
        }

        public IList<IDbPerson> GetAllPersonsForDataErrorsReport()
        {
            // check the _personProvider type
            if (!(_personProvider is IPersonProviderForReports personProviderForReports))
            {
                return new List<IDbPerson>();
            }

            // This follows the same provider check and wrapping as GetAllPersonsForSurmaneReport.
            var dataObjects = personProviderForReports.GetAllPersonsForDataErrorsReport();
            var resultCollection = dataObjects
                .Select(CreateDbDataObjectImpl)
                .OfType<IDbPerson>()
                .ToList();
            return resultCollection;
        }

        public IList<IDbPerson> GetAllPersonsForLdsSummaryReport()
        {
            // check the _personProvider type
            if (!(_personProvider is IPersonProviderForReports personProviderForReports))
            {
                return new List<IDbPerson>();
            }

            // This follows the same provider check and wrapping as GetAllPersonsForSurmaneReport.
            var dataObjects = personProviderForReports.GetAllPersonsForLdsSummaryReport();
            var resultCollection = dataObjects
                .Select(CreateDbDataObjectImpl)
                .OfType<IDbPerson>()
                .ToList();
            return resultCollection;
        }

        public IList<Tuple<int, string>> GetSortedListIDAndFamNamesByCustomSexOrder(IList<string> customSexOrder, params Tuple<PersonSortOrder, bool, TaldaTor.Shared.PersonFormatInfo>[] additinalSortOrder)
        {
            // The checks run in order: a null list throws ArgumentNullException and an empty one
            // ArgumentException.
            if (customSexOrder == null)
            {
                throw new ArgumentNullException(nameof(customSexOrder));
            }
            if (customSexOrder.Count == 0)
            {
                throw new ArgumentException(nameof(customSexOrder));
            }

            // Descriptors are built before the provider check, so an unknown sort order throws
            // NotImplementedException even when the provider lacks extended support.
            var additionalSortDescriptors = GetSortDecriptorsBySortOrders(additinalSortOrder, this.NextDB);
            //calls to DataProvider
            if (!(PersonProvider is IPersonProviderExtended personProviderExtended))
            {
                throw new ApplicationException("IPersonProviderExtended is not implemented");
            }

            // Only the long ID is narrowed to int; the family name passes through unchanged.
            return personProviderExtended.GetSortedListIDAndFamNamesByCustomSexOrder(customSexOrder, additionalSortDescriptors.ToArray())
                .Select(lTuple => new Tuple<int, string>((int)lTuple.Item1, lTuple.Item2))
                .ToList();
        }

        public IList<(long ID, string FamName, string Sex, string ZeroIndexWindowsNameWithDate)> GetSortedListIDFamNamesAndSexByCustomSexOrder(IList<string> customSexOrder, params Tuple<PersonSortOrder, bool, TaldaTor.Shared.PersonFormatInfo>[] additionalSortOrder)
        {
            if (customSexOrder == null)
            {
                throw new ArgumentNullException(nameof(customSexOrder));
            }
            if (customSexOrder.Count == 0)
            {
                throw new ArgumentException(nameof(customSexOrder));
            }

            // This uses the same validation and descriptor building as the previous method.
            var additionalSortDescriptors = GetSortDecriptorsBySortOrders(additionalSortOrder, this.NextDB);
            //calls to DataProvider
            if (!(PersonProvider is IPersonProviderExtended personProviderExtended))
            {
                throw new ApplicationException("IPersonProviderExtended is not implemented");
            }

            // The provider's tuples are returned unchanged, with IDs still long.
            return personProviderExtended.GetSortedListIDFamNamesAndSexByCustomSexOrder(customSexOrder, additionalSortDescriptors.ToArray());
        }

        public List<long> GetAllDescendants(int parentId)
        {
            try
            {
                // Unlike most methods here, a failure returns null without calling
                // HandleException, so callers must check for null.
                return PersonProvider.GetAllDescendants(parentId);
            }
            catch (DataIsNotAvailableException)
            {
                return null;
            }
        }

        public IEnumerable<int> GetPersonIdsByFactId(int factId)
        {
            IEnumerable<int> ids = null;
            try
            {
                // Convert.ToInt32 runs lazily, so an OverflowException for an ID outside the int
                // range surfaces when the caller enumerates, outside this try.
                ids = _personProvider.GetPersonIdsByFactId(factId).Select(Convert.ToInt32);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                ids = Enumerable.Empty<int>();
            }
            return ids;
        }

        public int? GetPersonByPersonExternalId(int personExternalRecordId)
        {
            // If the lookup yields null, the null-conditional access returns null rather than
            // throwing.
            var personExternal = NextDB.DbPersonExternalManager.Get(personExternalRecordId);
            return personExternal?.PersonId;
        }

        public IEnumerable<int> GetPersonIdsByNoteId(int noteId)
        {
            IEnumerable<int> ids = null;
            try
            {
                // The pattern matches GetPersonIdsByFactId: lazy conversion, with an empty
                // sequence on unavailable data.
                ids = _personProvider.GetPersonIdsByNoteId(noteId).Select(Convert.ToInt32);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                ids = Enumerable.Empty<int>();
            }
            return ids;
        }

        public IEnumerable<int> GetPersonIdsByWebLinkId(int webLinkId)
        {
            IEnumerable<int> ids = null;
            try
            {
                // The pattern matches GetPersonIdsByFactId.
                ids = _personProvider.GetPersonIdsByWebLinkId(webLinkId).Select(Convert.ToInt32);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                ids = Enumerable.Empty<int>();
            }
            return ids;
        }

        public IEnumerable<int> GetPersonIdsByTagId(int tagId)
        {
            IEnumerable<int> ids = null;
            try
            {
                // The pattern matches GetPersonIdsByFactId.
                ids = _personProvider.GetPersonIdsByTagId(tagId).Select(Convert.ToInt32);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                ids = Enumerable.Empty<int>();
            }
            return ids;
        }

        public IEnumerable<int> GetPersonIdsByPreferedMediaId(int mediaID)
        {
            IEnumerable<int> ids = null;
            try
            {
                // The pattern matches GetPersonIdsByFactId.
                ids = _personProvider.GetPersonIdsByPreferedMediaID(mediaID).Select(Convert.ToInt32);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                ids = Enumerable.Empty<int>();
            }
            return ids;
        }

        public IEnumerable<int> GetPersonIdsWithCroppedProfiles()
        {
            IEnumerable<int> ids = null;
            try
            {
                ids = _personProvider.GetPersonIdsWithCroppedProfiles().Select(Convert.ToInt32);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                ids = Enumerable.Empty<int>();
            }

            // The final coalescing also covers a null result from the Select call's path.
            return ids ?? Enumerable.Empty<int>();
        }

        /// <summary>
        /// WrapProviderCall gives this the same unavailable-data fallback as the ID lookups above.
        /// </summary>
        public IEnumerable<int> GetAncestorsByRootPersonId(int rootPersonId)
            => WrapProviderCall(() => _personProvider.GetAncestorsByRootPersonId(rootPersonId));

        public IEnumerable<int> GetDescendantsByRootPersonId(int rootPersonId)
            => WrapProviderCall(() => _personProvider.GetDescendantsByRootPersonId(rootPersonId));

        public IEnumerable<int> GetAncestorsDescendantsByRootPersonId(int rootPersonId)
            => WrapProviderCall(() => _personProvider.GetAncestorsDescendantsByRootPersonId(rootPersonId));

        /// <summary>
        /// Each four-color variant passes a fixed combination of four flags followed by
        /// includeDescendants. FF passes all four as true and MM all four as false.
        /// </summary>
        public IEnumerable<int> GetFourColorsFFAscendants(int rootPersonId, bool includeDescendants)
            => WrapProviderCall(() => _personProvider.GetFourColorAncestorsByRootPersonId(rootPersonId, true, true, true, true, includeDescendants));
        
        public IEnumerable<int> GetFourColorsFMAscendants(int rootPersonId, bool includeDescendants)
            => WrapProviderCall(() => _personProvider.GetFourColorAncestorsByRootPersonId(rootPersonId, true, false, false, false, includeDescendants));

        public IEnumerable<int> GetFourColorsMFAscendants(int rootPersonId, bool includeDescendants)
            => WrapProviderCall(() => _personProvider.GetFourColorAncestorsByRootPersonId(rootPersonId, false, true, false, true, includeDescendants));

        public IEnumerable<int> GetFourColorsMMAscendants(int rootPersonId, bool includeDescendants)
            => WrapProviderCall(() => _personProvider.GetFourColorAncestorsByRootPersonId(rootPersonId, false, false, false, false, includeDescendants));

        public IList<IDbPerson> Search(string query, int startIndex, int count, PersonID[] idsToExclude)
        {
            // The excluded IDs are turned into a JSON array string, such as "[3,7]", which
            // json_each expands inside the query. An empty array gives "[]" and excludes nothing.
            var idsToExcludeParam = "[" + string.Join(",", idsToExclude.Select(id => id.ToString())) + "]";
            // The query is wrapped in % on both sides for the ulike match against FullName.
            // startIndex and count select the page of results.
            return GetObjectsRangeByFilter<IDbPerson>(false, startIndex, count, "ulike(?, FullName) AND ID NOT IN (SELECT value FROM json_each(?))", $"%{query}%", idsToExcludeParam);
        }

        private IEnumerable<int> WrapProviderCall(Func<IEnumerable<long>> call)
        {
            IEnumerable<int> ids = null;
            try
            {
                // The conversion is lazy, so overflow errors surface during enumeration, outside
                // this catch.
                ids = call().Select(Convert.ToInt32);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                ids = Enumerable.Empty<int>();
            }
            return ids;
        }

        public IDictionary<long, IList<string>> GetPersonsEmailFacts(Predicate<string> isEmailValid = null)
        {
            try
            {
                // The optional validator is forwarded as given; a failure yields an empty
                // dictionary.
                return PersonProvider.GetPersonsEmailFacts(isEmailValid);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                return new Dictionary<long, IList<string>>();
            }
        }

        public async Task<IDbFamilyCirclePeople> GetFamilyCirclePeople(
            long personId, int familyCircleLevel, FamilyCircleSortOrder sortOrder, bool ascending)
        {
            // This throws before any work when the provider lacks extended support.
            if (!(_personProvider is IPersonProviderExtended personProviderExtended))
            {
                throw new ApplicationException("IPersonProviderExtended is not implemented");
            }
            // The enum and direction are mapped to a descriptor before the provider is called.
            var sort = DbFamilyCirclePeople.ToSortDescriptor(sortOrder, ascending);

            var fcPeople =
                await personProviderExtended.GetFamilyCirclePeople(personId, familyCircleLevel, sort);

            return new DbFamilyCirclePeople(fcPeople);
        }


        public (long personsAtSourcesCount, long referencesAtSourceCitationsCount, long
            referencesAtSourceCitationsToPersonsFilesCount) GetOrphanedReferencesData(
                IEnumerable<long> personsIds)
        {
            try
            {
                return PersonProvider.GetOrphanedReferencesData(personsIds);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                // A failure reports zero for all three counts, which callers cannot tell apart
                // from a real empty result.
                return (personsAtSourcesCount: 0, referencesAtSourceCitationsCount: 0, referencesAtSourceCitationsToPersonsFilesCount: 0);
            }
        }

        /// <summary>
        /// Gets PersonGUIDs and their corresponding PersonIDs from db and returns a map.
        /// Should only be used when we DO KNOW there are personId==0 guids in db
        /// OTHERWISE it will throw up an unnecessary exception
        /// </summary>
        /// <param name="personGuidList"></param>
        /// <returns></returns>
        public IDictionary<Guid, long> GetPersonIdsByGuids(params Guid[] personGuidList)
        {
            try
            {
                // A failure yields an empty map rather than null.
                return PersonProvider.GetPersonIdsByGuids(personGuidList);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                return new Dictionary<Guid, long>();
            }
        }

        public bool HasFloatingGuids(IList<Guid> personGuidList)
        {
            // The method starts true, so only a successful provider call can report false.
            bool retVal = true;
            try
            {
                retVal = PersonProvider.ListContainsGuidsWhichAreNotInPersonGUIDs(personGuidList);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                retVal = true; //Will be easy for the caller to just check for true/false instead of having to check for null/false
            }
            return retVal;
        }

    }
}
