using System;
using System.Collections.Generic;
using System.Threading;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the ChangeMacroCommand table (the entries of the change log).</summary>
    public interface IChangeMacroCommandProvider : IDataObjectProvider
    {
        /// <summary>Stores a row and returns its id.</summary>
        long CreateObjectWithData(IDictionary<string, object> data);
        bool SetIsHidden(int id, bool isHidden);
        /// <summary>Marks deleted all but the newest <paramref name="keepCount"/> entries.</summary>
        void SetDeletedMultipleFromFirst(long keepCount);
        /// <summary>Removes up to <paramref name="count"/> deleted entries without commands (all when not positive); true when some were removed.</summary>
        bool DeleteEmpty(int count = -1, IProgress<double> progressCallback = null, CancellationToken ct = default(CancellationToken));
    }
}
