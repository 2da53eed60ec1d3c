/*
 * Describes one row change and applies triggers to records linked to it. NextDbTriggerContext
 * stores the old and new column values, infers insert, update or delete from which of them is
 * null, and flags each column ordinal as updated or not. NextDbTrigger.Execute first checks
 * Condition against that context. It then builds (column, int) filters from Filter.Criteria, loads
 * the matching records of the linked table through the database's manager, and copies and
 * transforms values into each record before saving it. Last, it stamps the LatestSyncUpdate
 * setting with the context's current time.
 */
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELBELIO.Data.NextDB
{
    public class NextDbTriggerContext
    {
        private VELBELIO.Data.NextDB.Objects.NextDbRecord _dbObj;

        /// <summary>
        /// stores, per column ordinal, whether the column was updated
        /// </summary>
        private bool[] _updated;
        private object[] _oldData;
        private object[] _newData;

        private TriggerOperation _operation;
        private IDateTimeProvider _dateTimeProvider;

        public NextDbTriggerContext(VELBELIO.Data.NextDB.Objects.NextDbRecord dbObj, object[] oldValues, object[] newValues, IDateTimeProvider dateTimeProvider)
        {
            _dbObj = dbObj;

            _oldData = oldValues;
            _newData = newValues;

            // The flag array takes its length from the old values, or from the new values on
            // insert; if both are null, reading Length throws NullReferenceException.
            _updated = new bool[(_oldData ?? _newData).Length];

            _dateTimeProvider = dateTimeProvider;

            if (_oldData != null && _newData != null) // if true, it's an update
            {
                _operation = TriggerOperation.Update;

                // compute delta between old and new
                object[] delta1, delta2;
                // Only delta2 is read afterwards; it must have at least as many entries as there
                // are columns.
                dbObj.GetDelta(_oldData, _newData, out delta1, out delta2);

                // if element in delta exist, that means it's different between old and new, and therefore it's "updated"
                for (int i = 0; i < _updated.Length; i++)
                {
                    // A column counts as updated unless delta2 holds DBNull.Value at its ordinal,
                    // so unchanged columns are marked by DBNull rather than by null.
                    _updated[i] = !DBNull.Value.Equals(delta2[i]);
                }

                return;
            }

            if (_oldData == null && _newData != null) // insert operation
            {
                _operation = TriggerOperation.Insert;
                // On insert every column is flagged, so triggers that filter on updated columns
                // always see the whole new row.
                for (int i = 0; i < _updated.Length; i++)
                {
                    _updated[i] = true;
                }

                return;
            }


            if (_oldData != null && _newData == null) // delete operation
            {
                _operation = TriggerOperation.Delete;
                // On delete every column is likewise flagged updated, even though there is no new
                // value to compare against.
                for (int i = 0; i < _updated.Length; i++)
                {
                    _updated[i] = true;
                }
            }
        }

        public bool IsUpdatedColumn(int columnOrdinal)
        {
            // There is no range check; an ordinal outside 0 to ColumnCount-1 throws
            // IndexOutOfRangeException.
            return _updated[columnOrdinal];
        }

        public int ColumnCount
        {
            get { return _updated.Length; }
        }

        public TriggerOperation Operation
        {
            get { return _operation; }
        }

        public object[] New
        {
            get { return _newData; }
        }

        public object[] Old
        {
            get { return _oldData; }
        }

        public VELBELIO.Data.NextDB.Objects.NextDbRecord DataObject
        {
            get { return _dbObj; }
        }

        public DateTime CurrentDateTime
        {
            get
            {
                // Falls back to the system UTC clock when no provider was passed in.
                return _dateTimeProvider?.CurrentUTC ?? DateTime.UtcNow;
            }
        }
    }

    public class TriggerFilter
    {
        /// <summary>
        /// Item1 is the linked-table column to filter on. Item2 is a column ordinal to read for
        /// Current, New and Old, or the value itself for Literal. Execute enumerates this array, so
        /// it must be set before a trigger fires.
        /// </summary>
        public Tuple<int/*column ordinal index*/, int/*value*/, TriggerDataOption>[] Criteria = null;
    }

    public class TriggerBehavior
    {
        public int SourceColumn;
        public int DestinationColumn;
        /// <summary>
        /// By default the source value is passed through unchanged.
        /// </summary>
        public Func<NextDbTriggerContext/*context*/,object/*value*/,object> Transform = (c,d) => { return d; };
    }

    public class NextDbTrigger
    {
        public TriggerOperation Operation;
        public TriggerFilter Filter { get; set; }
        public TriggerBehavior[] Behaviors { get; set; }

        public IDbRecordMetaData DataObject;
        /// <summary>
        /// By default every change fires the trigger.
        /// </summary>
        public Func<NextDbTriggerContext, bool> Condition = (c) => { return true; };

        /// <summary>
        /// Execute the trigger
        /// </summary>
        /// <param name="context">context for the operation triggering the event</param>
        public void Execute(NextDbTriggerContext context)
        {
            if (Condition(context))
            {
                var filters = new List<KeyValuePair<int,int>>();
                foreach (var f in Filter.Criteria)
                {
                    switch (f.Item3)
                    {
                        case TriggerDataOption.Current:
                            // Values are converted with ToNInt32, and a null result becomes 0; for
                            // example, a null in New[3] yields the filter (Item1, 0).
                            filters.Add(new KeyValuePair<int, int>(f.Item1, context.DataObject.GetData<object>(f.Item2).ToNInt32() ?? 0));
                            break;
                        case TriggerDataOption.New:
                            filters.Add(new KeyValuePair<int, int>(f.Item1, context.New[f.Item2].ToNInt32() ?? 0));
                            break;
                        case TriggerDataOption.Old:
                            filters.Add(new KeyValuePair<int, int>(f.Item1, context.Old[f.Item2].ToNInt32() ?? 0));
                            break;

                        case TriggerDataOption.Literal:
                            filters.Add(new KeyValuePair<int, int>(f.Item1, f.Item2));
                            break;
                    }
                }

                // The target table is this trigger's Table.LinkTableID cast to TableID. Its
                // manager is found through the database that owns the context's record, and GetAll
                // returns the records matching all the filters.
                foreach (VELBELIO.Data.NextDB.Objects.NextDbRecord g in ((context.DataObject.DbDataManager.NextDB as IDbManagersProvider).ManagerByID((NextDbUtil.TableID)this.DataObject.Table.LinkTableID) as DbDataManager).GetAll(this.DataObject, filters.ToArray()))
                {
                    foreach (var b in Behaviors)
                    {
                        // The source value is read from the context's current record, not from New
                        // or Old. All behaviors are applied before the single Save below.
                        g.SetData(b.DestinationColumn, b.Transform(context, context.DataObject.GetData<object>(b.SourceColumn)));
                    }
                    g.Save();
                }

                // This runs whenever Condition passed, even if no linked record matched.
                OnTriggerFired(context);
            }
        }

        private void OnTriggerFired(NextDbTriggerContext context)
        {
            var now = context.CurrentDateTime;

            // If there is no settings manager or no such setting, nothing is stamped.
            var latestUpdateSetting = (context.DataObject.DbDataManager.NextDB as IDbManagersProvider).DbSettingsManager?.Get("LatestSyncUpdate");
            if (latestUpdateSetting != null)
            {
                // The time is stored as a Windows file-time tick count in string form.
                latestUpdateSetting.Value = now.ToFileTimeUtc().ToString();
                (latestUpdateSetting as VELBELIO.Data.DB.IDbDataObject).Save();
            }
        }
    }
}
