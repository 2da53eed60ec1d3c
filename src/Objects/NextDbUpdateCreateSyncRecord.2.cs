/*
 * Base for create-sync records whose update date is stored in a column titled UpdateDate.
 */
namespace VELBELIO.Data.NextDB.Objects
{
    using System;

    using DF.DataObjects;
    using DF.Utils;

    public abstract class NextDbUpdateCreateSyncRecord : NextDbCreateSyncRecord
    {
        /// <summary>
        /// The new modifier hides the inherited constant, so the UpdateDate property here uses this
        /// title. Code in the base class keeps seeing its own value.
        /// </summary>
        public new const string ColumnTitleUpdateDate = "UpdateDate";

        internal NextDbUpdateCreateSyncRecord(IDataObject dbObj)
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
