/*
 * Describes the PersonExternal table, stored as ExternalPeople, for the NextDB layer: eight
 * columns addressed by the ColumnXxx index constants, an empty link list and three triggers on
 * NextDbUtil.Person. The column array, the link array and the trigger array are static. Every
 * metadata instance therefore hands out the same objects through its public static members and
 * through its explicit IDbRecordMetaData and IDbDataObjectMetaData members. Triggers are built on
 * the first read and then reused, while the long-to-int column list is built once per instance.
 */
using System;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Objects
{
    public class NextDbPersonExternalMetaData : IDbRecordMetaData
    {
        /// <summary>
        /// Each constant is the position of a column in the TableData array below, so reordering
        /// the DbColumn entries means renumbering these constants to match.
        /// </summary>
        public const int ColumnID = 0;
        public const int ColumnPersonID = 1;
        public const int ColumnProviderID = 2;
        public const int ColumnExternalID = 3;
        public const int ColumnStatus = 4;
        public const int ColumnCreateDate = 5;
        public const int ColumnUpdateDate = 6;
        public const int ColumnUID = 7;

        /// <summary>
        /// ID is the only primary-indexed column and, with UID, one of the two columns that forbid
        /// DB nulls; UpdateDate carries a non-unique index. ExternalID and Status have lengths 100
        /// and 50, while the other columns pass 0 or no length.
        /// </summary>
        private static NextDbTable TableData = new NextDbTable("PersonExternal",
            "ExternalPeople", new[] {
                    new DbColumn("ID", ColumnType.Int64, 0,
                        IndexType.Primary) { AllowDBNull = false },
                    new DbColumn("PersonID", ColumnType.Int64),
                    new DbColumn("ProviderID", ColumnType.Int64),
                    new DbColumn("ExternalID", ColumnType.String, 100),
                    new DbColumn("Status", ColumnType.String, 50),
                    new DbColumn("CreateDate", ColumnType.DateTime),
                    new DbColumn("UpdateDate", ColumnType.DateTime, 0, IndexType.NonUnique),
                    new DbColumn("UID", ColumnType.String) { AllowDBNull = false },
            });

        private static DbLink[] LinkData = new DbLink[] { };
        private static NextDbTrigger[] _triggers;

        /// <summary>
        /// DB Data Table Definition (non-flat).
        /// </summary>
        public static DbLink[] Link => LinkData;

        NextDbTrigger[] IDbRecordMetaData.Triggers { get { return Triggers; } }

        /// <summary>
        /// Builds the trigger array on the first read and keeps it in _triggers, so later reads
        /// return the same array. There are three triggers on NextDbUtil.Person, one each for
        /// Update, Insert and Delete. They differ only in the TriggerDataOption the filter reads
        /// (Current, New, Old). Each has one behavior whose Transform returns the trigger context's
        /// CurrentDateTime for destination column 24.
        /// </summary>
        private static NextDbTrigger[] Triggers
        {
            get
            {
                if(_triggers == null)
                {
                    _triggers = new NextDbTrigger[] {
                         new NextDbTrigger {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Update,
                            Filter = new TriggerFilter {
                                Criteria = new [] { Tuple.Create(ColumnID, ColumnPersonID, TriggerDataOption.Current) } },
                            Behaviors = new TriggerBehavior[] {
                              new TriggerBehavior() {
                                    SourceColumn = ColumnID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) => c.CurrentDateTime
                              }
                            }
                          },
                        new NextDbTrigger {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Insert,
                            Filter = new TriggerFilter {
                                Criteria = new [] { Tuple.Create(ColumnID, ColumnPersonID, TriggerDataOption.New) } },
                            Behaviors = new TriggerBehavior[] {
                              new TriggerBehavior() {
                                    SourceColumn = ColumnID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) => c.CurrentDateTime
                              }
                            }
                          },
                        new NextDbTrigger {
                            DataObject = NextDbUtil.Person,
                            Operation = TriggerOperation.Delete,
                            Filter = new TriggerFilter {
                                Criteria = new [] { Tuple.Create(ColumnID, ColumnPersonID, TriggerDataOption.Old) } },
                            Behaviors = new TriggerBehavior[] {
                              new TriggerBehavior() {
                                    SourceColumn = ColumnID,
                                    DestinationColumn = 24,
                                    Transform = (c, d) => c.CurrentDateTime
                              }
                            }
                          }
                    };
                }
                return _triggers;
            }
        }

        /// <summary>
        /// DB Data Table Definition (flat).
        /// </summary>
        public static DbTable Table => TableData;

        DbTable IDbDataObjectMetaData.Table => TableData;

        DbLink[] IDbDataObjectMetaData.Link => LinkData;

        int[] _rowDataLong2IntComns;

        /// <summary>
        /// Conversion compatibility function for NextDB long type to VELBELIO2014 int type 
        /// </summary>
        /// <returns></returns>
        public int[] Compatibility_GetLongToIntColumns()
        {
            // The array is built on the first call and cached in the instance field, so every
            // later call on the same instance returns the same array. It lists ColumnID and
            // ColumnPersonID, indices 0 and 1, for long-to-int conversion.
            if(_rowDataLong2IntComns == null)
            {
                _rowDataLong2IntComns = new int[] {
                    ColumnID, ColumnPersonID
                };
            }
            return _rowDataLong2IntComns;
        }

    }
}
