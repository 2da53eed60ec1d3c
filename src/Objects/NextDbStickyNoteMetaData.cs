/*
 * Describes the StickyNote table: seventeen column positions, a static table definition with
 * nullability and index settings, empty link and trigger arrays, and the columns narrowed from
 * long to int. The explicit interface members return the static objects, so all instances share
 * them; only the compatibility array is per instance.
 */
using System;
using VELBELIO.Data.DB;


namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbStickyNoteMetaData : IDbRecordMetaData
    {
        #region Column const's
        /// <summary>
        /// Positions follow the column order in TableData. IsDeleted (8) comes before
        /// ProcessingStatus (9) and IsLiked (10), unlike the property order in NextDbStickyNote.
        /// </summary>
        public const int ColumnID = 0;
        public const int ColumnPersonID = 1;
        public const int ColumnPersonName = 2;

        public const int ColumnNoteID = 3;
        public const int ColumnText = 4;

        public const int ColumnCreatorEmail = 5;
        public const int ColumnCreatorAlias = 6;

        public const int ColumnIsHint = 7;

        public const int ColumnIsDeleted = 8;
        public const int ColumnProcessingStatus = 9;
        public const int ColumnIsLiked = 10;
        public const int ColumnAuthorID = 11;
        public const int ColumnAuthorPersonID = 12;

        public const int ColumnHasPendingChanges = 13;
        public const int ColumnCreateDate = 14;
        public const int ColumnUpdateDate = 15;
        public const int ColumnUID = 16;
        #endregion Column const's

        /// <summary>
        /// Filled on the first call to Compatibility_GetLongToIntColumns and kept for this
        /// instance.
        /// </summary>
        private int[] _rowDataLong2IntComns;

        #region Table

        /// <summary>
        /// PersonID is an Int column, while AuthorPersonID and HasPendingChanges are Long.
        /// PersonName, Text, CreatorEmail, IsHint, IsDeleted, ProcessingStatus, IsLiked,
        /// HasPendingChanges and both dates are non-null, and NoteID explicitly allows null.
        /// Indexes are declared on PersonID, CreatorEmail, IsDeleted, AuthorID, AuthorPersonID,
        /// HasPendingChanges and both dates.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("StickyNote", "StickyNote",
           new[]
            {
                new DbColumn("ID", ColumnType.Int, 0, IndexType.Unique) { AllowDBNull = false },

                new DbColumn("PersonID", ColumnType.Int, 0, IndexType.GreateIndex),
                new DbColumn("PersonName", ColumnType.String) { AllowDBNull = false},

                new DbColumn("NoteID", ColumnType.String) { AllowDBNull = true },

                new DbColumn("Text", ColumnType.String) { AllowDBNull = false },

                new DbColumn("CreatorEmail", ColumnType.String) { AllowDBNull = false, IndexType = IndexType.GreateIndex },
                new DbColumn("CreatorAlias", ColumnType.String),

                new DbColumn("IsHint", ColumnType.Bool) { AllowDBNull = false },

                new DbColumn("IsDeleted", ColumnType.Bool) { AllowDBNull = false, IndexType = IndexType.GreateIndex},
                new DbColumn("ProcessingStatus", ColumnType.Int) { AllowDBNull = false },

                new DbColumn("IsLiked", ColumnType.Bool) { AllowDBNull = false },
                new DbColumn("AuthorID", ColumnType.String) { IndexType = IndexType.GreateIndex },
                new DbColumn("AuthorPersonID", ColumnType.Long) { IndexType = IndexType.GreateIndex },

                new DbColumn("HasPendingChanges", ColumnType.Long) { AllowDBNull = false, IndexType = IndexType.GreateIndex },
                new DbColumn("CreateDate", ColumnType.DateTime) { AllowDBNull = false, IndexType = IndexType.GreateIndex },
                new DbColumn("UpdateDate", ColumnType.DateTime) { AllowDBNull = false, IndexType = IndexType.GreateIndex },
                new DbColumn("UID", ColumnType.String)
            });

        public static DbLink[] Link
        {
            get { return LinkData;}
        }

        public static DbTable Table
        {
            get { return TableData;}
        }

        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            // Goes through the public static Link property, which returns the same LinkData array.
            get { return Link; }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return TriggersData; }
        }
        #endregion Table

        #region Link

        /// <summary>
        /// Empty: this table declares no links.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[]
        {
        };
        #endregion Link
        #region Compatibility

        /// <summary>
        /// Built on the first call and reused afterwards; it lists only ColumnID (0), leaving
        /// PersonID and AuthorPersonID out.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] { 
                    ColumnID
                };
            }
            return _rowDataLong2IntComns;
        }

        #endregion Compatibility

        #region Triggers
        /// <summary>
        /// Empty trigger array shared by every instance.
        /// </summary>
        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];
        #endregion Triggers
    }
}
