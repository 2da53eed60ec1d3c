/*
 * Defines the StickyNotes table schema used by sticky-note records: seventeen columns with index
 * constants, no links and no triggers, plus the list of columns narrowed from long to int. Table,
 * link and trigger data are static and shared, while the narrowing list is built lazily per
 * instance. Table and Link are exposed both as static members and through the interface, so
 * callers can reach the schema without an instance.
 */
#region Using Directives

using System;

using VELBELIO.Data.DB;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbStickyNoteMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is the zero-based position of its DbColumn in TableData. For example,
        /// ColumnUID is 13 because UID is the fourteenth entry. NextDbStickyNote reads and writes
        /// by these positions, so reordering the columns without renumbering would shift every
        /// property.
        /// </summary>
        public const int ColumnID              = 0;
        public const int ColumnPersonID        = 1;
        public const int ColumnNoteID          = 2;
        public const int ColumnText            = 3;
        public const int ColumnCreatorEmail    = 4;
        public const int ColumnCreatorAlias    = 5;
        public const int ColumnIsHint          = 6;
        public const int ColumnIsRead          = 7;
        public const int ColumnIsProcessed     = 8;
        public const int ColumnIsDetached      = 9;
        public const int ColumnIsUpdated       = 10;
        public const int ColumnCreateDate      = 11;
        public const int ColumnUpdateDate      = 12;
        public const int ColumnUID             = 13;
        public const int ColumnAuthorID        = 14;
        public const int ColumnAuthorPersonID  = 15;
        public const int ColumnIsDeleted       = 16;

        /// <summary>
        /// The two names differ here (singular and plural), unlike the other tables in these
        /// objects. ID, PersonID, CreateDate and UpdateDate are all marked IndexType.Primary. Only
        /// ID and UID set AllowDBNull to false; the other columns leave it unset.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("StickyNote", "StickyNotes",
                                               new DbColumn( "ID"              , ColumnType.Int64   , 0, IndexType.Primary ) { AllowDBNull = false },
                                               new DbColumn( "PersonID"        , ColumnType.Int64   , 0, IndexType.Primary ),
                                               new DbColumn( "NoteID"          , ColumnType.String  , 0, IndexType.None  ),
                                               new DbColumn( "Text"            , ColumnType.String  , 0, IndexType.None  ),
                                               new DbColumn( "CreatorEmail"    , ColumnType.String  , 0, IndexType.None  ),
                                               new DbColumn( "CreatorAlias"    , ColumnType.String  , 0, IndexType.None  ),
                                               new DbColumn( "IsHint"          , ColumnType.Bool    , 0, IndexType.None  ),
                                               new DbColumn( "IsRead"          , ColumnType.Bool    , 0, IndexType.None  ),
                                               new DbColumn( "IsProcessed"     , ColumnType.Bool    , 0, IndexType.None  ),
                                               new DbColumn( "IsDetached"      , ColumnType.Bool    , 0, IndexType.None  ),
                                               new DbColumn( "IsUpdated"       , ColumnType.Bool    , 0, IndexType.None  ),
                                               new DbColumn( "CreateDate"      , ColumnType.DateTime, 0, IndexType.Primary ),
                                               new DbColumn( "UpdateDate"      , ColumnType.DateTime, 0, IndexType.Primary ),
                                               new DbColumn( "UID"             , ColumnType.String  , 0, IndexType.None  ) { AllowDBNull = false },
                                               new DbColumn( "AuthorID"        , ColumnType.String  , 0, IndexType.None  ),
                                               new DbColumn( "AuthorPersonID"  , ColumnType.Int64   , 0, IndexType.None  ),
                                               new DbColumn( "IsDeleted"       , ColumnType.Bool    , 0, IndexType.None  )
	);
        /// <summary>
        /// Empty arrays stand for no links and no triggers, and they are shared by all instances.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[0];
        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        private int[] _rowDataLong2IntComns;

        /// <summary>
        /// These static accessors let callers read the schema without creating a metadata object.
        /// The explicit interface members below return the same objects.
        /// </summary>
        public static DbLink[] Link => LinkData;

        public static DbTable Table => TableData;

        DbTable IDbDataObjectMetaData.Table => TableData;

        DbLink[] IDbDataObjectMetaData.Link => Link;

        NextDbTrigger[] IDbRecordMetaData.Triggers => TriggersData;

        /// <summary>
        /// Built on the first call and reused by this instance afterwards. It lists only the ID
        /// column, index 0.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
                _rowDataLong2IntComns = new int[1] { NextDbStickyNoteMetaData.ColumnID };

            return _rowDataLong2IntComns;
        }
    }
}
