/*
 * Describes the Publication table for the data layer: its eleven columns, an empty set of links
 * and triggers, and the integer position of each column. The public static Table and the explicit
 * IDbDataObjectMetaData.Table both return the same static NextDbTable, so all instances share one
 * table definition. Compatibility_GetLongToIntColumns builds its position list on the first call
 * per instance and returns that same array afterwards.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Query;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    #region NextDbPublicationMetaData

    public class NextDbPublicationMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Column order here sets the positions named by the Column constants below, ID at 0
        /// through UID at 10. Xml is the only column loaded with LoadType.Detail. ID and UID are
        /// the only ones marked AllowDBNull = false.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("Publication", "Publications", new[]
            {
             new DbColumn("ID", ColumnType.Int32, 0, IndexType.Indexed, LoadType.Normal) { AllowDBNull = false },
              new DbColumn("Category", ColumnType.Int32, 0, IndexType.None, LoadType.Normal),
              new DbColumn("Type", ColumnType.String, 100, IndexType.Indexed, LoadType.Normal),
              new DbColumn("Name", ColumnType.String, 1001, IndexType.None, LoadType.Normal),
              new DbColumn("Attributes", ColumnType.Int32, 0, IndexType.None, LoadType.Normal),
              new DbColumn("Context", ColumnType.Int32, 0, IndexType.None, LoadType.Normal),
              new DbColumn("Size", ColumnType.Int32, 0, IndexType.None, LoadType.Normal),
              new DbColumn("Xml", ColumnType.Image, 0, IndexType.None, LoadType.Detail),
              new DbColumn("CreateDate", ColumnType.Timestamp, 0, IndexType.None, LoadType.Normal),
              new DbColumn("ModifyDate", ColumnType.Timestamp, 0,
               IndexType.Indexed, LoadType.Normal),
                new DbColumn("UID", ColumnType.String, 0,
                 IndexType.None, LoadType.Normal) { AllowDBNull = false }
         }
            );

        private static DbLink[] LinkData =
         {
       };

        private static NextDbTrigger[] TriggersData = {};

        public static DbTable Table { get { return TableData; } }

        DbTable IDbDataObjectMetaData.Table
        {
            get
            {
                return TableData;
            }
        }

        DbLink[] IDbDataObjectMetaData.Link
        {
            get
            {
                return LinkData;
            }
        }

        NextDbTrigger[] IDbRecordMetaData.Triggers
        {
            get
            {
                return TriggersData;
            }
        }

        /// <summary>
        /// Positions into TableData's columns, and the names do not always match: ColumnPubType = 2
        /// is the "Type" column and ColumnUpdateDate = 9 is "ModifyDate".
        /// </summary>
        public const int ColumnId = 0,
              ColumnCategory = 1,
              ColumnPubType = 2,
              ColumnName = 3,
              ColumnAttributes = 4,
              ColumnContext = 5,
              ColumnSize = 6,
              ColumnXml = 7,
              ColumnCreateDate = 8,
              ColumnUpdateDate = 9,
              ColumnUID = 10;

        /// <summary>
        /// Null until the first Compatibility_GetLongToIntColumns call on this instance.
        /// </summary>
        private int[] _rowDataLong2IntComns;

        public int[] Compatibility_GetLongToIntColumns()
        {
            // Built once and then reused, so every call returns the same array, holding only
            // ColumnId (0). A caller that changes its contents changes later results.
            if (_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new[] { ColumnId
                };
            }
            return _rowDataLong2IntComns;
        }
    }

    #endregion

}
