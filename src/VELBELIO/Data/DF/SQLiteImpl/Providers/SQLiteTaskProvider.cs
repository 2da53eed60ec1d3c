/*
 * Serves the Task table through the shared SQLite row provider and adds two reads: the tasks
 * carrying a tag, and each task's id with its text.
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
    /// <summary>Research tasks (the Task table).</summary>
    public class SQLiteTaskProvider : SQLiteDataObjectProvider, ITaskProvider
    {
        public SQLiteTaskProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Task).Table)
        {
        }

        public IEnumerable<long> GetTaskIdsByTagId(int tagId)
        {
            // No limit is passed, so TaggedIds sends LIMIT -1 and every distinct tagged id comes
            // back in ascending order.
            return TaggedIds(tagId, (int)NextDbUtil.TableID.Task);
        }

        /// <summary>(ID, TaskText) of every task.</summary>
        public IEnumerable<Tuple<long, string>> GetTaskInfoForSpellCheck()
        {
            // A NULL or non-text TaskText becomes null.
            return QueryRows("SELECT ID, TaskText FROM Task ORDER BY ID")
                .Select(row => Tuple.Create(SQLiteValues.ToInt64(row[0]), row[1] as string)).ToList();
        }
    }
}
