/*
 * Adds to the sync record base a CreateDate that is stored in and read from the data object's
 * "CreateDate" field.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using TaldaTor.Shared.Data;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    #region Create SyncRecord

    public abstract class NextDbCreateSyncRecord : NextDbSyncRecord
    {
        #region Constants

        public const string ColumnTitleCreateDate = "CreateDate";

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// The constructor is internal, so derived types can only be defined inside this assembly.
        /// </summary>
        internal NextDbCreateSyncRecord(IDataObject dbObj)
            : base(dbObj)
        {
        }

        #endregion

        #region Record Properties

        public override DateTime CreateDate
        {
            // Unboxes the field: a null field throws NullReferenceException, and a non-DateTime
            // value throws InvalidCastException.
            get { return (DateTime)DataObject.Fields[ColumnTitleCreateDate]; }
            set { DataObject.Fields[ColumnTitleCreateDate] = value; }
        }

        #endregion
    }

    #endregion
}
