/*
 * Abstract record base whose UpdateDate property reads and writes the "ModifyDate" column of the
 * data object.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Objects
{
    public abstract class NextDbModifyCreateSyncRecord : NextDbCreateSyncRecord
    {
        public const string ColumnTitleUpdateDate = "ModifyDate";

        internal NextDbModifyCreateSyncRecord(IDataObject dbObj)
            : base(dbObj)
        {
        }

        public override DateTime UpdateDate
        {
            // The value is cast straight to DateTime, so a null in ModifyDate makes this getter
            // throw.
            get { return (DateTime)DataObject[ColumnTitleUpdateDate]; }
            set { DataObject[ColumnTitleUpdateDate] = value; }
        }
    }
}
