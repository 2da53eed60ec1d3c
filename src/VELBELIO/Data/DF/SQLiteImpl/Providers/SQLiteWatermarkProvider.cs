using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Named watermark options (the Watermark table).</summary>
    public class SQLiteWatermarkProvider : SQLiteDataObjectProvider, IWatermarkProvider
    {
        /// <summary>The name of the watermark used when none is named.</summary>
        public const string DefaultName = "Default";

        public SQLiteWatermarkProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Watermark).Table)
        {
        }

        public string DefaultWatermarkName => DefaultName;
    }
}
