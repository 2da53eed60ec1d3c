using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>
    /// A sorted, indexable view over rows. Find* methods take a column and a LIKE pattern (or a
    /// regular expression) and return a row index, -1 when nothing matches.
    /// </summary>
    public interface ISortedDataProvider : IDisposable
    {
        long Count { get; }

        IDataObject GetObjectByIndex(int index);
        IList<IDataObject> FetchRange(int startIndex, int count);
        long GetIndexByObjectId(int objectId);
        long GetObjectIdByIndex(int index);
        IList<long> GetOrderedIDs();

        long FindFirstIndex(string fieldName, string pattern);
        long FindNextIndex(string fieldName, string pattern, int index);
        long FindPrevIndex(string fieldName, string pattern, int index);
        long FindFirstIndexRegexp(string fieldName, string regexp);
        long FindNextIndexRegexp(string fieldName, string regexp, int index);
        long FindPrevIndexRegexp(string fieldName, string regexp, int index);

        /// <summary>Ids of all rows whose field matches the pattern.</summary>
        Task<List<long>> FindAllIdx(string fieldName, string pattern);
        /// <summary>Ids of all rows that match every (field, pattern) pair.</summary>
        Task<List<long>> FindAllIdx((string, string)[] fieldPatterns);
    }
}
