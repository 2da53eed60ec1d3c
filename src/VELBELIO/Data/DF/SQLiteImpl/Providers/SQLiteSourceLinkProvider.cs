/*
 * Reads the SourceLink table, which ties citations to records through a table id and a record id.
 * One method fetches the links from one source to a set of facts. The other runs a callback once
 * for each distinct source id, under an optional filter supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Links of citations to records (the SourceLink table).</summary>
    public class SQLiteSourceLinkProvider : SQLiteDataObjectProvider, ISourceLinkProvider
    {
        public SQLiteSourceLinkProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.SourceLink).Table)
        {
        }

        public IEnumerable<IDataObject> GetLinksForFactsAndSource(ISet<long> factIds, int sourceId)
        {
            // A null or empty set returns an empty list at once, so no IN list without
            // placeholders is ever built.
            if (factIds == null || factIds.Count == 0)
            {
                return new List<IDataObject>();
            }
            // The parameters must follow the placeholder order: source id, the Fact table id, then
            // one value per fact id. For example, facts {7, 9} give "LinkID IN (?, ?)" with the
            // parameters (sourceId, Fact, 7, 9).
            var parameters = new List<object> { sourceId, (int)NextDbUtil.TableID.Fact };
            parameters.AddRange(factIds.Cast<object>());
            return QueryObjects("SourceID = ? AND LinkTableID = ? AND LinkID IN (" + string.Join(", ", factIds.Select(f => "?")) + ") ORDER BY ID", parameters.ToArray());
        }

        public void ProcessUniqueSourceIDs(Action<long> action, string filter, params object[] parameters)
        {
            // The filter text and its parameters reach the query unchanged through Where. DISTINCT
            // makes the action run once for each source id.
            foreach (long sourceId in QueryIds("SELECT DISTINCT SourceID FROM SourceLink" + Where(filter), parameters))
            {
                action(sourceId);
            }
        }
    }
}
