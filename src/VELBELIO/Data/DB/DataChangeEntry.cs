using System;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// One changed item: its ID, its item type and what happened to it.
    /// </summary>
    public class DataChangeEntry
    {
        public int ItemID { get; set; }

        public Type ItemType { get; set; }

        public DataOperation Operation { get; set; }
    }
}
