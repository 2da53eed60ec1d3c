using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>People (the Person table).</summary>
    public class SQLitePersonProvider : SQLiteDataObjectProvider, IPersonProvider, IPersonProviderExtended, IPersonProviderForReports
    {
        public SQLitePersonProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Person).Table)
        {
        }

        #region Pending

        public IEnumerable<long> GetAllIDs()
        {
            throw new NotImplementedException();
        }

        public long GetFirstPerson(long[] ignoreIds)
        {
            throw new NotImplementedException();
        }

        public IList<long> GetPeopleAssociatedWithSource(int sourceId)
        {
            throw new NotImplementedException();
        }

        public void ProcessObjectID(Action<long> callback, string filter, bool ignorePersonIDsFilter)
        {
            throw new NotImplementedException();
        }

        public void SaveSortedPeople(IEnumerable<long> personIds, Action<int> progress)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, int> GetPersonFamilyNameUsage()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetIsLivingPersonIds()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetIsLivingAdultOrHasEmailPersonIds()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetIsLivingAdultPersonIds()
        {
            throw new NotImplementedException();
        }

        public Tuple<IList<long>, IList<long>> GetIsLivingAdultOrHasEmailAndIsLivingPersonIds()
        {
            throw new NotImplementedException();
        }

        public List<int> GetAllSortedBirthDateYears(bool ascending, bool addAka, List<long> personIdFilter)
        {
            throw new NotImplementedException();
        }

        public List<int> GetAllSortedDeathDateYears(bool ascending, bool addAka, List<long> personIdFilter)
        {
            throw new NotImplementedException();
        }

        public List<int> GetAllSortedMarriageDateYears(bool ascending, bool addAka, List<long> personIdFilter)
        {
            throw new NotImplementedException();
        }

        public Task<ISortedPersonDataProvider> GetSortedPeopleWithAKAEntities(IEnumerable<SortDescriptor> sortDescriptors)
        {
            throw new NotImplementedException();
        }

        public Task QuickFindDuplicates(QuickSearchParameters options, Func<long, long, bool> completion, string fileDatabaseName, string fileDatabasePassword)
        {
            throw new NotImplementedException();
        }

        public List<long> GetAllDescendants(int parentId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPersonIdsByFactId(int factId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPersonIdsByNoteId(int noteId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPersonIdsByWebLinkId(int webLinkId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPersonIdsByTagId(int tagId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPersonIdsByPreferedMediaID(int mediaId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetPersonIdsWithCroppedProfiles()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetAncestorsByRootPersonId(int rootPersonId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetDescendantsByRootPersonId(int rootPersonId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetAncestorsDescendantsByRootPersonId(int rootPersonId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetFourColorAncestorsByRootPersonId(int rootPersonId, bool firstFather, bool secondFather, bool thirdFather, bool fourthFather, bool includeDescendants)
        {
            throw new NotImplementedException();
        }

        public IDictionary<long, IList<string>> GetPersonsEmailFacts(Predicate<string> isEmailValid)
        {
            throw new NotImplementedException();
        }

        public (long personsAtSourcesCount, long referencesAtSourceCitationsCount, long referencesAtSourceCitationsToPersonsFilesCount) GetOrphanedReferencesData(IEnumerable<long> personsIds)
        {
            throw new NotImplementedException();
        }

        public IDictionary<Guid, long> GetPersonIdsByGuids(Guid[] personGuids)
        {
            throw new NotImplementedException();
        }

        public bool ListContainsGuidsWhichAreNotInPersonGUIDs(IList<Guid> personGuids)
        {
            throw new NotImplementedException();
        }

        public Task<IFamilyCircleSortedProvider> GetFamilyCirclePeople(long personId, int familyCircleLevel, SortDescriptor sortDescriptor)
        {
            throw new NotImplementedException();
        }

        public IList<Tuple<long, string>> GetSortedListIDAndFamNamesByCustomSexOrder(IList<string> customSexOrder, SortDescriptor[] additionalSortDescriptors)
        {
            throw new NotImplementedException();
        }

        public IList<(long item1, string item2, string item3, string item4)> GetSortedListIDFamNamesAndSexByCustomSexOrder(IList<string> customSexOrder, SortDescriptor[] additionalSortDescriptors)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDataObject> GetAllPersonsForSurmaneReport()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDataObject> GetAllPersonsForListOfIndividualsReport()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDataObject> GetAllPersonsForDataErrorsReport()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDataObject> GetAllPersonsForLdsSummaryReport()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
