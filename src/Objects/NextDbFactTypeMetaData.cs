/*
 * Describes the FactType table to the data layer: column positions, column definitions, a single
 * link to the Fact data object, and one update trigger. Link and Triggers are built on first
 * access, cached in static fields and then reused, while TableData is created during type
 * initialization. The explicit interface members forward to these statics, so every instance
 * reports the same schema. Compatibility_GetLongToIntColumns is the one piece of state kept per
 * instance.
 */
using System;

using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbFactTypeMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// These constants are positions in TableData's column array, so they must follow the order
        /// of the DbColumn entries below; for example, ColumnTag = 6 is the seventh entry, "Tag".
        /// </summary>
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnShortName = 2;
        public const int ColumnAbbreviation = 3;
        public const int ColumnFactCategory = 4;
        public const int ColumnFactClass = 5;
        public const int ColumnTag = 6;
        public const int ColumnSentenceFormat = 7;
        public const int ColumnCreateDate = 8;
        public const int ColumnUpdateDate = 9;
        public const int ColumnSyncVersion = 10;
        public const int ColumnUID = 11;

        public static DbLink[] Link
        {
            get 
            {
                // The array is built on the first read and the same array is returned afterwards.
                if (LinkData == null)
                {
                    // The only link ties this table to the Fact data object with
                    // LinkRemove.Restrict.
                    LinkData = new DbLink[1]
                    {
                        new DbLink(NextDbUtil.Fact,               3,      LinkRemove.Restrict),
                    };
                }
                return LinkData;
            }
        }

        static DbLink[] LinkData;

        /// <summary>
        /// Kept private and exposed only through IDbRecordMetaData.Triggers; like Link, it is
        /// created on first access and then cached.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new NextDbTrigger[]
                    {
                        new NextDbTrigger
                        {
                            // The trigger watches updates to the Fact data object. Its condition
                            // holds only when the old row's value at index 6 is the string "EVEN"
                            // and the value at index 1 differs between the old and new rows.
                            DataObject = NextDbUtil.Fact,
                            Operation = TriggerOperation.Update,
                            Condition = c =>
                                (string)c.Old[6] == "EVEN" &&
                                (string)c.New[1] != (string)c.Old[1],
                            Filter = new TriggerFilter() { Criteria = new[] { new Tuple<int, object, TriggerDataOption>(3, 0, TriggerDataOption.Current) } },
                            Behaviors = new[]
                            {
                                new TriggerBehavior
                                {
                                    // The transform ignores the source value and yields the
                                    // trigger context's CurrentDateTime, which is written to
                                    // destination column 12.
                                    SourceColumn = 0,
                                    DestinationColumn = 12,
                                    Transform = (c, d) => c.CurrentDateTime
                                }
                            }
                        }
                    };
                }
                return _triggers;
            }
        }

        static NextDbTrigger[] _triggers;

        #region IDbRecordMetaData Members

        /// <summary>
        /// The static property and the explicit interface property both return the same TableData
        /// instance.
        /// </summary>
        public static DbTable Table
        {
            get { return TableData; }
        }

        DbTable IDbDataObjectMetaData.Table
        {
            get { return TableData; }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            get { return Link; }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get { return Triggers; }
        }

        /// <summary>
        /// The table declares twelve columns in the order of the position constants above. ID and
        /// UID are declared non-nullable, and ID and UpdateDate are the indexed columns.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable
        (
            "FactType",
            "FactTypes",
            new DbColumn[]
			{
                new DbColumn("ID", ColumnType.IntType, 0, IndexType.Index, LoadType.Default) { AllowDBNull = false },

				new DbColumn("Name", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("ShortName", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("Abbreviation", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("FactCategory", ColumnType.IntType, 0, IndexType.None, LoadType.Default),
				new DbColumn("FactClass", ColumnType.IntType, 0, IndexType.None, LoadType.Default),
				new DbColumn("Tag", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),
				new DbColumn("SentenceFormat", ColumnType.TextType, 1001, IndexType.None, LoadType.Default),

                new DbColumn("CreateDate", ColumnType.DateTimeType, 0, IndexType.None, LoadType.Default),
                new DbColumn("UpdateDate", ColumnType.DateTimeType, 0, IndexType.Index, LoadType.Default),
				new DbColumn("SyncVersion", ColumnType.IntType, 0, IndexType.None, LoadType.Default),

				new DbColumn("UID", ColumnType.TextType, 0, IndexType.None, LoadType.Default) { AllowDBNull = false }
			}
        );
        #endregion

        #region IDbRecordMetaData Members


        private int[] _rowDataLong2IntComns;
        /// <summary>
        /// Creates a one-element array on the first call and caches it on this instance. Later
        /// calls return that same array, so any changes a caller makes to it persist.
        /// </summary>
        public int[] Compatibility_GetLongToIntColumns()
        {
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[1];
            }
            return _rowDataLong2IntComns;
        }

        #endregion
    }
}
