/*
 * Describes the settings table: six columns, no links and no triggers, all held in statics shared
 * by every instance. The column constants index the DbColumn array below, where ColumnValue points
 * at the column named "StringValue"; only ID, position 0, is narrowed from long to int when a
 * record's Data array is read.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbSettingMetaData : IDbRecordMetaData
    {
        public const int ColumnId = 0;
        public const int ColumnName = 1;
        public const int ColumnValue = 2;
        public const int ColumnCreateDate = 3;
        public const int ColumnUpdateDate = 4;
        public const int ColumnUID = 5;
        /// <summary>
        /// Unlike the place table, these columns pass no load type, and Name, StringValue and
        /// CreateDate carry no index; ID and UID reject DB nulls.
        /// </summary>
        private static NextDbTable TableData =
            new NextDbTable(
                "Setting", "Settings",
                new[]
				{
					new DbColumn("ID", ColumnType.Int, 0, IndexType.PrimaryIndex) {AllowDBNull = false}, // 0
					new DbColumn("Name", ColumnType.StringLimited, 1001), // 1
					new DbColumn("StringValue", ColumnType.StringLimited, 1001), // 2
					new DbColumn("CreateDate", ColumnType.DateTime), // 3
					new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.PrimaryIndex), // 4
					new DbColumn("UID", ColumnType.StringLimited) {AllowDBNull = false} // 5
				});

        /// <summary>
        /// An empty array, so the Link property returns no links rather than null.
        /// </summary>
        private static DbLink[] LinkData = new DbLink[0];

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
            get { return LinkData; }
        }

        /// <summary>
        /// Empty, so PerformTriggers on a settings record finds nothing to run.
        /// </summary>
        private static NextDbTrigger[] TriggersData = new NextDbTrigger[0];

        NextDbTrigger[] IDbRecordMetaData.Triggers {
            get { return TriggersData; }
        }

        int[] _rowDataLong2IntComns;

        public int[] Compatibility_GetLongToIntColumns() {
            if (_rowDataLong2IntComns == null) {
                _rowDataLong2IntComns = new[] { ColumnId };  // column 0 is a long returned from SQLite and only works as an int the old way. All others are handled the same.
            }
            return _rowDataLong2IntComns;
        }
    }
}
