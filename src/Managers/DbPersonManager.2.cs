/*
 * Manages person records on top of a shared data-manager base class. It hands that base the person
 * provider and person metadata, and casts the base's generic get, insert, save and remove results
 * to IDbPerson. After each save, OnSaved raises PersonSaved, raises PersonNameSaved only when name
 * fields differ, and on a deletion asks the family search hint manager to drop matches for the
 * removed id. Query members pass filters, id lists or sort descriptors to the person provider and
 * wrap what comes back as IDbPerson. Several of them turn DataIsNotAvailableException into an
 * empty list or null. The sorted-list tasks first translate PersonSortOrder tuples into
 * SortDescriptor lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using VELBELIO.Shared.Util;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// The base class drives the generic operations through the overridden DataProvider, MetaData
    /// and CreateDbDataObject members. The same instance serves the plain, extended and report
    /// person-manager interfaces.
    /// </summary>
    public class DbPersonManager : DbDataManager, IDbPersonManager, IExtendedDbPersonManager, IDbPersonManagerForReports
    {
		#region events

		/// <summary>
		/// Raised from OnSaved after the base handling, for every save that reaches OnSaved.
		/// </summary>
		public event EventHandler<DataEventArgs> PersonSaved;
        /// <summary>
        /// Raised from OnSaved only when old and new name values differ, so edits to non-name
        /// fields do not reach its subscribers.
        /// </summary>
        public event EventHandler<DataEventArgs> PersonNameSaved;

        #endregion

        #region fields

        /// <summary>
        /// Set once in the constructor. It backs both DataProvider and PersonProvider, so the base
        /// class and this class query the same provider.
        /// </summary>
        private IPersonProvider _personProvider;

        /// <summary>
        /// Holds weak references to the lists built by GetSortedBySortOrder, so registering a list
        /// here does not keep it alive.
        /// </summary>
        private IList<Utils.WeakReference<Sort.SortedList<IDbPerson>>>
            _sortedLists;

        #endregion

        #region constructors

        /// <summary>
        /// The database goes to the base class. The sorted-list registry starts empty and grows
        /// only in GetSortedBySortOrder.
        /// </summary>
        public DbPersonManager(IVelbelioDatabaseNext nextDB, IPersonProvider personProvider)
            : base(nextDB)
        {
            _personProvider = personProvider;
            _sortedLists = new List<Utils.WeakReference<Sort.SortedList<IDbPerson>>>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The base class reads this for its generic reads and writes; it returns the same object
        /// as PersonProvider.
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            get { return PersonProvider; }
        }

        public IPersonProvider PersonProvider
        {
            get { return _personProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Person; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Delegates to the base lookup and casts the result; the overload below does the same for
        /// an IDataObject.
        /// </summary>
        public IDbPerson Get(
            int id)
        {
            return (IDbPerson)GetDataObject(id);
        }

        public IDbPerson InsertObject(
            object[] data)
        {
            return (IDbPerson)InsertDataObject(data);
        }

        public bool SaveObject(
            IDbPerson dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(
            IDbPerson dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        #endregion

        protected override bool HaveOnSavedToBeCalled
        {
            // OnSaved is only worth calling when the base class needs it or PersonSaved has a
            // subscriber. PersonNameSaved is checked here too, so with only that event subscribed
            // and nothing else needing OnSaved, it is still raised.
            get { return base.HaveOnSavedToBeCalled || PersonSaved != null || PersonNameSaved != null; }
        }

        /// <summary>
        /// Runs the base handling first, then the events. Each handler is copied to a local so that
        /// an unsubscribe between the null check and the call cannot leave a null delegate to
        /// invoke.
        /// </summary>
        protected override void OnSaved(
            DataEventArgs e)
        {
            base.OnSaved(e);
            EventHandler<DataEventArgs> personSavedHandler = PersonSaved;
            EventHandler<DataEventArgs> personNameSavedHandler = PersonNameSaved;
            if (personSavedHandler != null)
            {
                personSavedHandler(this, e);
            }

            //raise PersonNameSaved only when the person name fields have changed
            if (personNameSavedHandler != null && !NextDbPerson.ArePersonNamesSame((object[]) e.OldValues,(object[]) e.NewValues))
            {
                personNameSavedHandler(this, e);
            }

            // New values of null with old values present means the row was removed. Element 0 of
            // the old values is the id, which CreateDefaultPOD also puts first.
            if (e.NewValues == null && e.OldValues != null)
            {
                //delete all existing matches
                NextDB.DbFamilySearchHintManager.RemoveMatchesForPerson((int) ((object[]) e.OldValues)[0]);
            }          
        }

        protected override IDbDataObject CreateDbDataObject(
            IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Returns the concrete NextDbPerson bound to this manager. The report methods also use it
        /// as a Select delegate to wrap raw data objects directly.
        /// </summary>
        private NextDbPerson CreateDbDataObjectImpl(
            IDataObject ido)
        {
            return new NextDbPerson(ido, this);
        }

        //id could be 0, an empty person guid is replaced by a new one
        public IDbPerson CreatePerson(int id, Guid pid)
        {
            // In read-only mode the method returns null instead of throwing, so callers must check
            // the result.
            if (NextDB.IsReadOnly)
                return null;

            if (pid == Guid.Empty)
                pid = Guid.NewGuid();

            // The ID key is added only for a nonzero id, so with 0 the insert decides the id. Sex
            // is stored as the enum's numeric text from the "D" format, not its name.
            IDictionary<string, object> createValues = new Dictionary<string, object>();
            if (id != 0)
                createValues["ID"] = id;
            createValues["PersonGUID"] = pid;
            createValues["Private"] = false;
            createValues["Sex"] = Sex.Unknown.ToString("D");
            createValues["MediaLinkedCounts"] = 0;
            createValues["LinkedCounts"] = 0;
            createValues["Sequence"] = 0;
            // The two timestamps read CurrentUTC separately, so CreateDate and UpdateDate can
            // differ by the time between the calls.
            createValues["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
            createValues["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;
            createValues["FullNameReversed"] = String.Empty;

            // Columns not named in createValues are left to InsertNewDataObject.
            return InsertNewDataObject<IDbPerson>(createValues);
        }

        /// <summary>
        /// The ids to skip are widened to long for the provider. For example, GetFirstPerson(3, 7)
        /// passes [3L, 7L]. If the provider reports no data, the method returns null.
        /// </summary>
        public IDbPerson GetFirstPerson(params int[] ignore)
        {
            IDbPerson objPerson = null;

            try
            {
                int iFirstPerson = (int) _personProvider.GetFirstPerson(
                    ignore.Select(iVal => (long) iVal).ToArray()
                    );
                objPerson = Get(iFirstPerson);
            }
            catch (DataIsNotAvailableException dError)
            {
            }

            return objPerson;
        }

        /// <summary>
        /// The filter selects rows with a nonzero media count. Both a null result and
        /// DataIsNotAvailableException give an empty list, so callers never get null.
        /// </summary>
        public IList<IDbPerson> AllPeopleWithMedia
        {
            get
            {
                IList<IDbPerson> res = null;
                try
                {
                    res = GetObjectsByFilter<IDbPerson>("MediaLinkedCounts <> 0");
                }
                catch (DataIsNotAvailableException dError)
                {
                }

                if (res == null)
                {
                    res = new List<IDbPerson>();
                }
                return res;
            }
        }

        /// <summary>
        /// Same pattern as AllPeopleWithMedia, filtered on LinkedCounts instead.
        /// </summary>
        public IList<IDbPerson> AllPeopleWithSources
        {
            get
            {
                IList<IDbPerson> res = null;
                try
                {
                    res = GetObjectsByFilter<IDbPerson>("LinkedCounts <> 0");
                }
                catch (DataIsNotAvailableException dError)
                {
                }
                if (res == null)
                {
                    res = new List<IDbPerson>();
                }
                return res;
            }
        }

        public IList<IDbPerson> GetAssociatedPeople(
            IDbSource source)
        {
            // Closed storage or a null source gives an empty list before the provider is queried.
            // Each returned id is then loaded one by one through Get.
            if (!NextDB.Storage.IsOpen || source == null)
            {
                return new List<IDbPerson>();
            }

            // Get ids asociated with source
            return this._personProvider.GetPeopleAssociatedWithSource(source.ID).Select(
                (id) => this.Get((int)id)).ToList();
        }

        /// <summary>
        /// The HashSet drops repeated ids; for example, provider ids 4, 4, 9 give two people.
        /// Result order follows HashSet enumeration, not provider order. A null id collection gives
        /// an empty list.
        /// </summary>
        public IList<IDbPerson> GetAllAssociatedPeople(
            IDbSource source)
        {
            var ids = new HashSet<int>();

            // Get ids associated with source
            ICollection<long> persons = _personProvider.GetPeopleAssociatedWithSource(source.ID);
            if (persons != null)
            {
                foreach (var item in persons)
                {
                    ids.Add((int)item);
                }
            }

            return ids.Select(persId => Get(persId)).ToList();
        }

        /// <summary>
        /// The provider's count is narrowed to int.
        /// </summary>
        public int PersonCount
        {
            get { return (int)_personProvider.GetCount(); }
        }

        /// <summary>
        /// The ? placeholders bind in order to the arguments that follow. The final ID &lt;&gt; ?
        /// keeps the person from matching itself.
        /// </summary>
        public IDbPerson FindDuplicatePerson(
            IDbPerson person)
        {
            return this.GetObjectByFilter<IDbPerson>(
                "GivenName = ? AND FamilyName = ? AND NameSuffix = ? AND BirthDate = ? AND ID <> ?",
                person.GivenName, person.FamilyName, person.NameSuffix, person.BirthDate, person.ID);
        }

        /// <summary>
        /// LIMIT 1 inside the filter keeps at most one id. The method returns that id, or -1 when
        /// nothing matches.
        /// </summary>
        public int FindPerson(IPersonName personName)
        {
            var ids = this.GetIdOfObjectsByFilter("GivenName = ? AND FamilyName = ? AND NameSuffix = ? LIMIT 1",
                personName.GivenName, personName.FamilyName, personName.NameSuffix);
            if (ids!=null && ids.Count>0)
                return ids[0];
            else
                return -1;
        }

        /// <summary>
        /// Paired with Get(int) as the two accessors given to AccessorsDbObjectProvider by the
        /// sorted-list methods.
        /// </summary>
        protected IDbPerson Get(
            IDataObject ido)
        {
            return (IDbPerson)base.Get(ido);
        }

        /// <summary>
        /// The descriptor list is built synchronously, so an empty or unsupported sort order throws
        /// before any task exists.
        /// </summary>
        public Task<IDbUpdatablePersonSortedList> GetSortedBySortOrder(IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder)
        {
            var sortDecriptors = GetSortDecriptorsBySortOrders(sortOrder, NextDB);

            if (sortDecriptors.Count == 0)
            {
                throw new ArgumentException("sortDescriptors");
            }

            return GetSearchableSortedList<DbSearchablePersonSortedList, IDbPerson>(sortDecriptors,
                sd => new DbSearchablePersonSortedList(sd, new AccessorsDbObjectProvider<IDbPerson>(
                    Get, Get)))
                .ContinueWith(t =>
                {
                    // Rethrowing the first inner exception makes the returned task fault with the
                    // original error instead of an AggregateException nested inside another.
                    if (t.Status == TaskStatus.Faulted)
                    {
                        Exception firstInnerException = t.Exception.InnerException;

                        throw firstInnerException;
                    }


                    DbSearchablePersonSortedList sortedPersonsList = t.Result;
                    // Every successfully built list is registered weakly before it is returned to
                    // the caller.
                    _sortedLists.Add(new Utils.WeakReference<Sort.SortedList<IDbPerson>>(sortedPersonsList));
                    return (IDbUpdatablePersonSortedList)t.Result;
                });
        }

        #region support

        /// <summary>
        /// Item1 picks the column, Item2 is the direction flag, and Item3 is used only by the
        /// formatter cases. Date orders expand to four descriptors. For example, [(FamilyName,
        /// true), (BirthDate, false)] gives FamilyName, then BirthDateSort1, BirthDateModifier1,
        /// BirthDateSort2 and BirthDateModifier2, five descriptors in all.
        /// </summary>
        private static List<SortDescriptor> GetSortDecriptorsBySortOrders(IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder, IDbManagersProvider managersProvider)
        {
            List<SortDescriptor> sortDescriptors = new List<SortDescriptor>();

            foreach (var persSortOrder in sortOrder)
            {
                SortDescriptor sortDescriptor = null;

                switch (persSortOrder.Item1)
                {
                    case PersonSortOrder.GivenName:
                        sortDescriptor = new SortDescriptor("GivenName", persSortOrder.Item2);
                        sortDescriptors.Add(sortDescriptor);
                        break;

                    case PersonSortOrder.FamilyName:
                        sortDescriptor = new SortDescriptor("FamilyName", persSortOrder.Item2);
                        sortDescriptors.Add(sortDescriptor);
                        break;

                    case PersonSortOrder.BirthDate:
                        var birthDateDescriptors = GenerateSortDecriptorsByDateSortOrder("Birth", persSortOrder.Item2);
                        sortDescriptors.AddRange(birthDateDescriptors);
                        break;

                    case PersonSortOrder.MarrDate:
                        var marrDateDescriptors = GenerateSortDecriptorsByDateSortOrder("Marriage", persSortOrder.Item2);
                        sortDescriptors.AddRange(marrDateDescriptors);
                        break;

                    case PersonSortOrder.DeathDate:
                        var deathDateDescriptors = GenerateSortDecriptorsByDateSortOrder("Death", persSortOrder.Item2);
                        sortDescriptors.AddRange(deathDateDescriptors);
                        break;

                    case PersonSortOrder.FullName:
                        sortDescriptor = new SortDescriptor("FullName", persSortOrder.Item2);
                        sortDescriptors.Add(sortDescriptor);
                        break;

                    case PersonSortOrder.FullNameReversed:
                        sortDescriptor = new SortDescriptor("FullNameReversed", persSortOrder.Item2);
                        sortDescriptors.Add(sortDescriptor);
                        break;

                    case PersonSortOrder.PersonNameFormatterFunction:
                        sortDescriptor = GetFormattedNameSortDescriptor(persSortOrder, false, managersProvider);

                        sortDescriptors.Add(sortDescriptor);
                        break;

                    case PersonSortOrder.PersonNameFormatterFunctionReversed:
                        sortDescriptor = GetFormattedNameSortDescriptor(persSortOrder, true, managersProvider);

                        sortDescriptors.Add(sortDescriptor);
                        break;

                    default:
                        // Any enum value without a case stops the whole translation, so a new
                        // PersonSortOrder member needs a case here.
                        throw new NotImplementedException("Non-implemented getter for the passed sort order is required: " + sortOrder.ToString());
                }
            }

            return sortDescriptors;
        }

        /// <summary>
        /// Builds one custom descriptor that sorts through the FORMAT_PERSON_NAME function. Three
        /// per-row subqueries supply extra values, each paired with the provider that runs it: two
        /// read Fact text and one reads a family name through the relationship table.
        /// </summary>
        private static SortDescriptor GetFormattedNameSortDescriptor(
            Tuple<PersonSortOrder, bool, PersonFormatInfo> persSortOrder, bool useReverseName, IDbManagersProvider managersProvider)
        {
            // Each subquery refers to the outer Person row through Person.ID or
            // Person.PreferredRelID. LIMIT 1 keeps it to at most one value per person.
            string extraQueryGF = "SELECT Fact.Text FROM Fact WHERE Fact.LinkID = Person.ID " +
                string.Format("AND {0}.{1} = {2} ", "Fact", "LinkTableID", 5) +
                string.Format("AND {0}.{1} = {2} ", "Fact", "FactTypeID", 46) +
                "LIMIT 1";

            string extraQuerySF = "SELECT Fact.Text FROM Fact WHERE Fact.LinkID = Person.ID " +
                string.Format("AND {0}.{1} = {2} ", "Fact", "LinkTableID", 5) +
                string.Format("AND {0}.{1} = {2} ", "Fact", "FactTypeID", 47) +
                "LIMIT 1";

            string extraQueryPPFamName = "SELECT p.FamilyName FROM Relationship r JOIN Person p ON r.Person1ID == p.ID " +
                                    "WHERE r.ID = Person.PreferredRelID LIMIT 1";


            // "R" or "G" travels with the format info in the tuple below, telling the function
            // which name form the descriptor uses.
            string sortColName = useReverseName ? "R" : "G";

            var extraInfo = new[] {
                new SortDescriptor.ExtraQueryInfo(extraQueryGF, managersProvider.DbFactManager.FactProvider),
                new SortDescriptor.ExtraQueryInfo(extraQuerySF, managersProvider.DbFactManager.FactProvider),
                new SortDescriptor.ExtraQueryInfo(extraQueryPPFamName, managersProvider.DbRelationshipManager.RelationshipProvider)
            };

            // The column follows useReverseName. Ordering is Custom and uses the named
            // case-insensitive collation rather than plain column comparison.
            return new SortDescriptor(
                useReverseName ? "FullNameReversed" : "FullName",
                persSortOrder.Item2,
                "FORMAT_PERSON_NAME",
                new Tuple<PersonFormatInfo, string>(persSortOrder.Item3, sortColName),
                extraInfo, SortDescriptorSortOrder.Custom, collationName: "localized_caseinsensitive");
        }

        /// <summary>
        /// The four descriptors share one direction and apply in order, so later ones only break
        /// ties in earlier ones. For example, "Death" gives DeathDateSort1, DeathDateModifier1,
        /// DeathDateSort2, DeathDateModifier2.
        /// </summary>
        private static IList<SortDescriptor> GenerateSortDecriptorsByDateSortOrder(string datePrefix, bool ascending)
        {
            IList<SortDescriptor> result = new List<SortDescriptor>(4)
            {
                new SortDescriptor(datePrefix + "DateSort1", ascending),
                new SortDescriptor(datePrefix + "DateModifier1", ascending),
                new SortDescriptor(datePrefix + "DateSort2", ascending),
                new SortDescriptor(datePrefix + "DateModifier2", ascending)
            };

            return result;
        }

        #endregion


		/// <summary>
		/// Lazy: each provider object is mapped through Get&lt;IDbPerson&gt; as the sequence is
		/// enumerated.
		/// </summary>
		public IEnumerable<IDbPerson> EnumerateAllObjects()
		{
			return new DbObjectsEnumerable<IDbPerson>(DataProvider.EnumerateAllObjects(), Get<IDbPerson>);
		}

        public void IteratePersonID(Action<int> callback)
        {
            // During import or sync the provider is asked to walk ids without taking its lock. Ids
            // are narrowed from long to int before the callback.
            bool noLock = NextDB.Importing || NextDB.Syncing;
            PersonProvider.ProcessObjectID(objId =>
            {
                callback((int) objId);
            }, noLock: noLock);
        }

		/// <summary>
		/// Ids are widened to long; progress is passed through to the provider unchanged.
		/// </summary>
		public void SaveSortedPeople(IEnumerable<int> people, Action<int> progress)
		{
		    PersonProvider.SaveSortedPeople(people.Select(p => (long) p), progress);
		}

        public IDictionary<string, int> GetSurnames()
        {
            return PersonProvider.GetPersonFamilyNameUsage();
        }

        public IList<IDbPerson> GetAll()
        {
            return GetAll<IDbPerson>();
        }

        /// <summary>
        /// Ids are narrowed to int. Missing data gives an empty list, not null.
        /// </summary>
        public IList<int> GetAllIDs()
        {
            try
            {
                return PersonProvider.GetAllIDs().Select(c => (int)c).ToList();
            }
            catch (DataIsNotAvailableException)
            {
                return new List<int>();
            }
        }

        /// <summary>
        /// The default row is positional: id 0 first, then a fresh GUID, false, and the Sex text.
        /// Zero counts, two current UTC timestamps and a final empty string match the values
        /// CreatePerson sets by name. The order must follow the person column layout.
        /// </summary>
        protected override object[] CreateDefaultPOD()
        {
            return new object[]
            {
                0,Guid.NewGuid(),false,null,Sex.Unknown.ToString("D"),null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,0
                ,0,0,DateTimeProvider.Instance.CurrentUTC,DateTimeProvider.Instance.CurrentUTC,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,string.Empty
            };
        }

        /// <summary>
        /// A null filter and an empty filter both reach the provider as null. For example, idFilter
        /// [] and idFilter null behave the same, while [5, 8] becomes [5L, 8L]. A null result or
        /// missing data gives an empty list.
        /// </summary>
        public List<int> GetAllSortedBirthDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null)
        {
            List<int> result = null;
            try
            {
                var idLongFilter = (idFilter != null && idFilter.Count > 0) ? idFilter.Select(iVal=> (long) iVal).ToList() : null;
                result = PersonProvider.GetAllSortedBirthDateYears(ascending, addAka, idLongFilter);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return result ?? new List<int>();
        }

        /// <summary>
        /// Same filter handling and empty-list fallback as the birth-year method, using death
        /// dates.
        /// </summary>
        public List<int> GetAllSortedDeathDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null)
        {
            List<int> result = null;
            try
            {
                var idLongFilter = (idFilter != null && idFilter.Count > 0) ? idFilter.Select(iVal => (long)iVal).ToList() : null;
                result = PersonProvider.GetAllSortedDeathDateYears(ascending, addAka, idLongFilter);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return result ?? new List<int>(); ;
        }

        /// <summary>
        /// Same filter handling and empty-list fallback as the birth-year method, using marriage
        /// dates.
        /// </summary>
        public List<int> GetAllSortedMarriageDateYears(bool ascending = true, bool addAka = false, IList<int> idFilter = null)
        {
            List<int> result = null;
            try
            {
                var idLongFilter = (idFilter != null && idFilter.Count > 0) ? idFilter.Select(iVal => (long)iVal).ToList() : null;
                result = PersonProvider.GetAllSortedMarriageDateYears(ascending, addAka, idLongFilter);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return result ?? new List<int>(); ;
        }


        /// <summary>
        /// Uses the same descriptor translation and fault unwrapping as GetSortedBySortOrder. The
        /// resulting list is wrapped with the Get accessors but not added to the weak-reference
        /// registry.
        /// </summary>
        public Task<IPersonWithAKAEntitiesSortedList> GetSortedPeopleWithAKAEntities(
            IEnumerable<Tuple<PersonSortOrder, bool, PersonFormatInfo>> sortOrder)
        {
            var sortDecriptors = GetSortDecriptorsBySortOrders(sortOrder, NextDB);

            if (sortDecriptors.Count == 0)
            {
                throw new ArgumentException("sortDescriptors");
            }

            return PersonProvider.GetSortedPeopleWithAKAEntities(sortDecriptors).ContinueWith(
                t =>
                {
                    if (t.Status == TaskStatus.Faulted)
                    {
                        Exception firstInnerException = t.Exception.InnerException;

                        throw firstInnerException;
                    }

                    IPersonWithAKAEntitiesSortedList result = new DbSearchablePersonWithAKAEntitiesSortedList(t.Result,
                                                                                                               new AccessorsDbObjectProvider
                                                                                                                   <IDbPerson>(
                                                                                                                   Get,
                                                                                                                   Get));
                    return result;
                }
                );
        }

        /// <summary>
        /// Passes every argument straight to the provider and returns its task unchanged.
        /// </summary>
        public Task QuickFindDuplicates(
            QuickSearchParameters options, Func<long, long, bool> completion, string fileDatabasename = null, string fileDatabasenamePassword = null)
        {
            return PersonProvider.QuickFindDuplicates(options, completion, fileDatabasename, fileDatabasenamePassword);
        }

        /// <summary>
        /// A provider without the report interface gives an empty list. Otherwise each raw object
        /// is wrapped as NextDbPerson directly rather than looked up through Get.
        /// </summary>
        public IList<IDbPerson> GetAllPersonsForSurmaneReport()
        {
            var  reportsProv = PersonProvider as IPersonProviderForReports;
            if (reportsProv == null)
                return new List<IDbPerson>();
            return reportsProv.GetAllPersonsForSurmaneReport().Select(CreateDbDataObjectImpl).OfType<IDbPerson>().ToList();
        }

        public IList<IDbPerson> GetAllPersonsForListOfIndividualsReport()
        {
            var reportsProv = PersonProvider as IPersonProviderForReports;
            if (reportsProv == null)
                return new List<IDbPerson>();
            return reportsProv.GetAllPersonsForListOfIndividualsReport().Select(CreateDbDataObjectImpl).OfType<IDbPerson>().ToList();
        }

        public IList<IDbPerson> GetAllPersonsForDataErrorsReport()
        {
            var reportsProv = PersonProvider as IPersonProviderForReports;
            if (reportsProv == null)
                return new List<IDbPerson>();
            return reportsProv.GetAllPersonsForDataErrorsReport().Select(CreateDbDataObjectImpl).OfType<IDbPerson>().ToList();
        }

        /// <summary>
        /// A null sex order throws ArgumentNullException and an empty one throws ArgumentException.
        /// The additional sort orders may be empty, unlike GetSortedBySortOrder. The provider must
        /// implement the extended interface, and returned ids are narrowed to int.
        /// </summary>
        public IList<Tuple<int, string>> GetSortedListIDAndFamNamesByCustomSexOrder(
            IList<string> customSexOrder, params Tuple<PersonSortOrder, bool, PersonFormatInfo>[] additinalSortOrder)
        {
            if (customSexOrder == null)
            {
                throw new ArgumentNullException("customSexOrder");
            }

            if (customSexOrder.Count == 0)
            {
                throw new ArgumentException("customSexOrder");
            }

            List<SortDescriptor> sortDescriptors = GetSortDecriptorsBySortOrders(additinalSortOrder, NextDB);

            IPersonProviderExtended extendedProvider = PersonProvider as IPersonProviderExtended;

            if (extendedProvider == null)
            {
                throw new ApplicationException("IPersonProviderExtended is not implemented");
            }

            var result = extendedProvider.GetSortedListIDAndFamNamesByCustomSexOrder(customSexOrder, sortDescriptors.ToArray()).Select(lTuple => new Tuple<int, string>((int) lTuple.Item1, lTuple.Item2)).ToList();

            return result;
        }

        /// <summary>
        /// Unlike the list methods here, missing data returns null rather than an empty list, and
        /// ids stay long.
        /// </summary>
        public List<long> GetAllDescendants(int parentId)
        {
            try
            {
                return PersonProvider.GetAllDescendants(parentId);
            }
            catch (DataIsNotAvailableException)
            {
                return null;
            }
        }
    }
}
