using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Couples (the Relationship table).</summary>
    public class SQLiteRelationshipProvider : SQLiteDataObjectProvider, IRelationshipProvider, IRelationshipProviderForReports
    {
        public SQLiteRelationshipProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Relationship).Table)
        {
        }

        #region Pending

        public void FixRelationShips()
        {
            throw new NotImplementedException();
        }

        public IList<long> GetPersonForRelationship(int relationshipId)
        {
            throw new NotImplementedException();
        }

        public void IterateRelationship(Action<long, long, long> callback, bool overrideCache)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDataObject> GetReleatedRelationships(IList<int> personIds, bool isSortedByWife)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, IDataObject> GetPreferredRelationships(IList<int> personIds)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, IEnumerable<IDataObject>> GetPeopleRelationships(IList<int> personIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> GetRelationshipIdsByNoteId(int noteId)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, IEnumerable<int>> GetRelationshipsByPersonID(IList<int> personIds)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
