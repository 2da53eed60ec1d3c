/*
 * Abstract record base whose UpdateDate property maps to the "UpdateDate" column, unlike the
 * ModifyDate variant.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Objects
{
    public abstract class NextDbUpdateCreateSyncRecord : NextDbCreateSyncRecord
    {
        public const string ColumnTitleUpdateDate = "UpdateDate";

        internal NextDbUpdateCreateSyncRecord(IDataObject dbObj)
            : base(dbObj)
        {
        }

        public override DateTime UpdateDate
        {
            // A direct DateTime cast, so a null value in this column throws.
            get { return (DateTime)DataObject[ColumnTitleUpdateDate]; }
            set { DataObject[ColumnTitleUpdateDate] = value; }
        }
    }
}
