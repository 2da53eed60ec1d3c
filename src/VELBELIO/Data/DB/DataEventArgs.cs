using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Arguments of the save/remove events: the record, its row before and after (null for add or
    /// remove), the same values by column name, and an optional history title and description.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(IDbDataObject data, object[] oldValues, object[] newValues,
                             IDictionary<string, object> oldValuesDictionary, IDictionary<string, object> newValuesDictionary,
                             string title = null, string description = null)
        {
            Data = data;
            OldValues = oldValues;
            NewValues = newValues;
            OldValuesDictionary = oldValuesDictionary;
            NewValuesDictionary = newValuesDictionary;
            Title = title;
            Description = description;
        }

        public IDbDataObject Data { get; }

        public object[] OldValues { get; }

        public object[] NewValues { get; }

        public IDictionary<string, object> OldValuesDictionary { get; }

        public IDictionary<string, object> NewValuesDictionary { get; }

        public string Title { get; }

        public string Description { get; }
    }
}
