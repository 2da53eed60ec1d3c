/*
 * Base for create-sync records whose update date is stored in the ModifyDate column.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using System;

    using DF.DataObjects;
    using DF.Utils;

    public abstract class NextDbModifyCreateSyncRecord : NextDbCreateSyncRecord
    {
        /// <summary>
        /// The new modifier hides the inherited constant, so UpdateDate below reads and writes
        /// ModifyDate. Code in the base class still uses its own value.
        /// </summary>
        public new const string ColumnTitleUpdateDate = "ModifyDate";

        internal NextDbModifyCreateSyncRecord(IDataObject dbObj)
            : base(dbObj)
        {
        }

        public override DateTime UpdateDate
        {
            get => (DateTime)DataObject.Fields[ColumnTitleUpdateDate];
            set => DataObject.Fields[ColumnTitleUpdateDate] = value;
        }
    }
}
