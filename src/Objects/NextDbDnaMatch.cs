/*
 * Gives one row of the DnaMatch table typed properties over the generic data object passed to the
 * base record. Every property except the two dates reads and writes `DataObject.Fields` by column
 * name, and those names match the column names declared in `NextDbDnaMatchMetaData`. Values are
 * read with direct casts, so a field holding null or a differently boxed type makes the numeric
 * getters throw.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbDnaMatch : NextDbRecord, IDbDnaMatch
    {
        /// <summary>
        /// Set once by the constructor and handed back through `DbDataManager`.
        /// </summary>
        private readonly IDbDnaMatchManager _manager;

        public NextDbDnaMatch(IDataObject dbObj, IDbDnaMatchManager manager)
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
            // A new metadata object is built on each call, but its table definition is a static
            // field, so all of them describe the same table.
            return new NextDbDnaMatchMetaData();
        }

        #region Data Fields

        /// <summary>
        /// Both dates are auto-properties kept on this object, not entries in `DataObject.Fields`.
        /// </summary>
        public override DateTime CreateDate { get; set; }

        public override DateTime UpdateDate { get; set; }

        public String MatchKitId
        {
            get { return (String) DataObject.Fields["MatchKitID"]; }
            set { DataObject.Fields["MatchKitID"] = value; }
        }

        public String MatchPersonName
        {
            get { return (String) DataObject.Fields["MatchPersonName"]; }
            set { DataObject.Fields["MatchPersonName"] = value; }
        }

        public Int32 Meiosis
        {
            // A direct unbox, so a null field throws `NullReferenceException`, and a boxed `Int64`
            // or other type throws `InvalidCastException`.
            get { return (Int32) DataObject.Fields["Meiosis"]; }
            set { DataObject.Fields["Meiosis"] = value; }
        }

        public Single Centimorgans
        {
            get { return (Single) DataObject.Fields["Centimorgans"]; }
            set { DataObject.Fields["Centimorgans"] = value; }
        }

        public Int32 SharedSegments
        {
            get { return (Int32) DataObject.Fields["SharedSegments"]; }
            set { DataObject.Fields["SharedSegments"] = value; }
        }

        public Single Confidence
        {
            get { return (Single) DataObject.Fields["Confidence"]; }
            set { DataObject.Fields["Confidence"] = value; }
        }

        public string UserPhoto
        {
            // UserPhoto is the one nullable column; casting a null field to `String` yields null.
            get { return (String)DataObject.Fields["UserPhoto"]; }
            set { DataObject.Fields["UserPhoto"] = value; }
        }

        #endregion
    }
}
