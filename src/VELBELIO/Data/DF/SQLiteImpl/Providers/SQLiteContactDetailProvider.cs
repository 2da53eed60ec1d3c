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
    /// <summary>Details of contacts (the ContactDetail table).</summary>
    public class SQLiteContactDetailProvider : SQLiteDataObjectProvider, IContactDetailProvider
    {
        public SQLiteContactDetailProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.ContactDetail).Table)
        {
        }

        /// <summary>Ids of the details that no contact refers to.</summary>
        public IEnumerable<long> GetIDsWithoutSources()
        {
            return QueryIds("SELECT ID FROM ContactDetail WHERE ID NOT IN (SELECT ContactDetailID FROM Contact WHERE ContactDetailID IS NOT NULL) ORDER BY ID");
        }

        /// <summary>The id of the first matching detail; 0 when none (the manager tests for a positive id).</summary>
        public new long GetObjectIDByFilter(string filter, params object[] parameters)
        {
            IList<long> ids = QueryIds("SELECT ID FROM ContactDetail" + Where(filter), parameters);
            return ids.Count == 0 ? 0 : ids[0];
        }
    }
}
