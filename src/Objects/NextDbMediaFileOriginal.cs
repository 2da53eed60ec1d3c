/*
 * Gives one media-file-original row typed properties over the record's data object: the media file
 * ID it belongs to and a file hash. The creation and update dates live only on this object.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbMediaFileOriginal : NextDbRecord, IDbMediaFileOriginal
    {
        private readonly IDbMediaFileOriginalManager _manager;

        public NextDbMediaFileOriginal(IDataObject dbObj, IDbMediaFileOriginalManager manager)
            : base(dbObj)
        {
            _manager = manager;
        }

        public override IDbDataManager DbDataManager
        {
            get
            {
                return _manager;
            }
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            // A fresh metadata object is returned on each call.
            return new NextDbMediaFileOriginalMetaData();
        }

        #region Data Fields

        public override DateTime CreateDate { get; set; }

        public override DateTime UpdateDate { get; set; }

        public Int64 MediaFileId
        {
            // Read through `IntegralUnboxing` rather than a direct cast, while the setter stores
            // the `Int64` as given.
            get { return IntegralUnboxing.ToInt64(DataObject.Fields["MediaFileID"]); }
            set { DataObject.Fields["MediaFileID"] = value; }
        }

        public String FileHash
        {
            // A direct cast: a null field reads as null, and a non-string value throws.
            get { return (String)DataObject.Fields["FileHash"]; }
            set { DataObject.Fields["FileHash"] = value; }
        }
        #endregion
    }
}
