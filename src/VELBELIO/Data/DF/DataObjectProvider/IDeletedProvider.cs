using System;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Deleted table (records of removed rows).</summary>
    public interface IDeletedProvider : IDataObjectProvider
    {
        /// <summary>Calls <paramref name="action"/> with (LinkID, LinkTableID) of each matching record.</summary>
        void FilterAndProcessDeletes(Action<long, int> action, string filter, params object[] parameters);
        string GetTitleFromDeletedItem(string deletedItemId, int itemType);
        /// <summary>Makes new records carry <paramref name="deleteDate"/> instead of the current time.</summary>
        void SetCustomDefaultDateTimeForDeleteDate(DateTime deleteDate);
        void ResetCustomDefaultDateTimeForDeleteDate();
    }
}
