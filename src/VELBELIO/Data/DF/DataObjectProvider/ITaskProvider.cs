/*
 * Extends the table provider with task ids found by tag id and (ID, text) pairs read for spell
 * checking.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Task table.</summary>
    public interface ITaskProvider : IDataObjectProvider
    {
        IEnumerable<long> GetTaskIdsByTagId(int tagId);
        IEnumerable<Tuple<long, string>> GetTaskInfoForSpellCheck();
    }
}
