using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.SQLiteImpl.DataObjectProvider;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Facts (the Fact table) of people and relationships.</summary>
    public class SQLiteFactProvider : SQLiteDataObjectProvider, IFactProvider, IFactProviderForReports
    {
        public SQLiteFactProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Fact).Table)
        {
        }

        /// <summary>
        /// Clears Preferred on the facts of one type linked to one object, except
        /// <paramref name="ignoredFactId"/>; returns the ids of the facts changed.
        /// </summary>
        public IList<long> ResetPreferredFlag(long linkId, long linkTableId, long factTypeId, long? ignoredFactId = null)
        {
            const string filter = "LinkID = ? AND LinkTableID = ? AND FactTypeID = ? AND Preferred <> 0 AND ID <> ?";
            object[] parameters = { linkId, linkTableId, factTypeId, ignoredFactId ?? 0 };
            IList<long> ids = QueryIds("SELECT ID FROM Fact WHERE " + filter, parameters);
            if (ids.Count > 0)
            {
                Execute("UPDATE Fact SET Preferred = 0 WHERE " + filter, parameters);
            }
            return ids;
        }

        #region Pending

        public void SetPreferredFlag(int factId)
        {
            throw new NotImplementedException();
        }

        public IList<long> GetAkaFactIDList()
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, IList<IDataObject>> GetFactsForPeople(IList<int> peopleIds, IList<int> factTypeIds, bool onlyPreferred)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, IList<IDataObject>> GetFactsForRelationships(IList<int> relationshipIds, IList<int> factTypeIds, bool onlyPreferred)
        {
            throw new NotImplementedException();
        }

        public IList<long> GetFactsAssociatedWithSource(int sourceId)
        {
            throw new NotImplementedException();
        }

        public long? GetAssociatedRelationship(int factId)
        {
            throw new NotImplementedException();
        }

        public long GetFactCountAssociatedWithPersons(List<long> personIds)
        {
            throw new NotImplementedException();
        }

        public bool HasFactsWithPlacesLinkedToObject(int linkId, int linkTableId)
        {
            throw new NotImplementedException();
        }

        public void ProcessFactDescription(Action<string, int> action, string filter, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, long>> GetPeopleAndFactsForPlace(IEnumerable<long> placeIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetFactIdsByPlaceId(int placeId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<long> GetFactIdsByNoteId(int noteId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, string>> GetFactInfoForSpellCheck()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, long, long>> FindFactAndCitationsForPeople(List<long> peopleIds, bool amongPreferredFactsOnly, bool useMainDb)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<long, long, long>> FindFactAndCitationsForRelationships(List<long> relationshipIds, bool amongPreferredFactsOnly, bool useMainDb)
        {
            throw new NotImplementedException();
        }

        public Tuple<long, long> FindFactsByRegexp(string regexp, int rowId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Tuple<int, IDataObject>> GetPersonFactsForUnDocumentedFactsReport(IEnumerable<int> personIds, bool preferredOnly)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
