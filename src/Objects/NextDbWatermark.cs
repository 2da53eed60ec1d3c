/*
 * Watermark record that exposes Name and Options through IDbWatermark by field title, with the
 * manager given at construction as its data manager.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using System;
    using DF.DataObjects;
    using Managers;

    using DB;

    public class NextDbWatermark : NextDbUpdateCreateSyncRecord, IDbWatermark
    {
        public const string ColumnTitleName    = "Name";
        public const string ColumnTitleOptions = "Options";
        public const string ColumnTitleUID     = "UID";

        private IDbWatermarkManager _manager;
        public NextDbWatermark(IDataObject dbObj, IDbWatermarkManager manager)
            : base(dbObj)
        {
	        _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            // Each call creates a new metadata object, so its per-instance long-to-int cache
            // starts empty every time. The table and link data are static and shared.
            return new NextDbWatermarkMetaData();
        }

        public override IDbDataManager DbDataManager => _manager;

        /// <summary>
        /// These auto-properties replace the field-backed dates of the bases, so the values live
        /// only on this object. The Watermark table declares no CreateDate or UpdateDate column.
        /// </summary>
        public override DateTime CreateDate { get; set; }

        public override DateTime UpdateDate { get; set; }

        string IDbWatermark.Name
        {
	        get => (string)DataObject.Fields[ColumnTitleName];
	        set => DataObject.Fields[ColumnTitleName] = value;
        }

        string IDbWatermark.Options
        {
	        get => (string)DataObject.Fields[ColumnTitleOptions];
	        set => DataObject.Fields[ColumnTitleOptions] = value;
        }
    }
}
