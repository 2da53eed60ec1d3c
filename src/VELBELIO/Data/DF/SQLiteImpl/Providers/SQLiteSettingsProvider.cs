using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Named settings of the tree (the Setting table) and its sync version.</summary>
    public class SQLiteSettingsProvider : SQLiteDataObjectProvider, ISettingsProvider
    {
        public SQLiteSettingsProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Setting).Table)
        {
            storage.Written += OnWritten;
        }

        /// <summary>Raised after each write to the tree file, with the time of the write (UTC).</summary>
        public event EventHandler<EventArgs<DateTime>> LatestDateTimeLocalChanged;

        /// <summary>A sync version used instead of the stored one while set; it is not stored.</summary>
        public long? CustomSyncVersion { get; set; }

        public long MaxID => SQLiteValues.ToInt64(QueryScalar("SELECT IFNULL(MAX(ID), 0) FROM Setting"));

        /// <summary>The custom sync version when set, else the stored "SyncVersion" setting (0 when there is none).</summary>
        public long GetSyncVersion()
        {
            return CustomSyncVersion ?? StoredNumber("SyncVersion");
        }

        /// <summary>The stored "LatestSyncVersion" setting (0 when there is none).</summary>
        public long GetLatestSyncVersion()
        {
            return StoredNumber("LatestSyncVersion");
        }

        private long StoredNumber(string name)
        {
            string text = QueryScalar("SELECT StringValue FROM Setting WHERE Name = ? ORDER BY ID LIMIT 1", name) as string;
            long value;
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private void OnWritten(object sender, EventArgs e)
        {
            LatestDateTimeLocalChanged?.Invoke(this, new EventArgs<DateTime>(DateTime.UtcNow));
        }
    }
}
