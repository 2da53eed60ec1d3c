/*
 * Base class for commands that record one table row change in the change log. Subclasses supply
 * the object ID and the serialized new and old values. Execute saves a log entry through the
 * change log manager and keeps the returned data object; undo removes it. ApplyExceptions adjusts
 * a field dictionary before it is serialized under the manager's table name. ToStubCommand freezes
 * the current values into a StubHistoryCommand.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB.Commands
{
    public abstract class VelbelioHistoryCommand : VELBELIOCommand, IOrderNumberHistoryCommand
    {
        protected readonly IDbDataManager DbDataManager;
        private IDataObject _changeLogDataObject;

        protected VelbelioHistoryCommand(IDbDataManager manager, IDataObject changeCommandDataObject = null)
        {
            // A given log data object supplies Title and Description; a value that is not a string
            // becomes null.
            _changeLogDataObject = changeCommandDataObject;
            if (_changeLogDataObject != null)
            {
                if (_changeLogDataObject.TryGetValue("Title", out var title)) Title = title as string;
                if (_changeLogDataObject.TryGetValue("Description", out var description)) Description = description as string;
            }

            DbDataManager = manager;
            // Every command starts as a history command, and subclasses turn this off in their own
            // constructors.
            IsHistoryCommand = true;
        }

        public override bool HasTableId => true;

        public override int TableId => DbDataManager.ObjectMetaData.Table.LinkTableID;

        private string TableName => DbDataManager.ObjectMetaData.Table.TableName;

        public bool IsHistoryCommand { get; protected set; }

        public abstract int ObjectId { get; }

        protected abstract string NewValues { get; }

        protected abstract string OldValues { get; }

        public int OrderNumber { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Yields eight values in fixed order: the command ID, the root macro ID (null without a
        /// parent), new values, old values, table ID, order number, title and description.
        /// </summary>
        public IEnumerable<object> ToValues()
        {
            yield return Id;
            yield return Parent?.RootCommand?.Id; 
            yield return NewValues;
            yield return OldValues;
            yield return TableId;
            yield return OrderNumber;
            yield return Title;
            yield return Description;
        }

        public void GenerateChangeLog()
        {
            _changeLogDataObject = DbDataManager.NextDB.DbChangeLogManager.SaveCommand(this);
        }

        internal void OnExecuted()
        {
            try
            {
                // An existing log object lends its ID, so the command carries that ID into the
                // next save; if reading it throws InvalidOperationException, the ID is cleared.
                if (_changeLogDataObject != null)
                {
                    Id = _changeLogDataObject.ID;
                }
            }
            catch (InvalidOperationException)
            {
                Id = null;
            }
            
            GenerateChangeLog();
        }

        protected override void DoExecute()
        {
            OnExecuted();
        }

        /// <summary>
        /// Removes this execution's log row. The first command of a macro (OrderNumber 1), undone
        /// last, also removes the root macro's row and clears its id, so Parent must be set then.
        /// </summary>
        internal void OnUnexcuted()
        {
            _changeLogDataObject?.Remove();
            if (OrderNumber == 1)
            {
                DbDataManager.NextDB.DbChangeLogManager.DeleteCommand(Parent.RootCommand);
            }
        }

        protected override void DoUnexecute()
        {
            OnUnexcuted();
        }

        protected virtual IDictionary<string, object> ApplyExceptions(IDictionary<string, object> dictionary)
        {
            // For dynamic filters, Persons becomes text on a copy: null gives "[]", and the pairs
            // (1,2) and (3,4) give "[(1, 2),(3, 4)]"; any other value is left as it is.
            if (TableId == (int) NextDBTable.DynamicFilter && dictionary.ContainsKey("Persons"))
            {
                var exceptedDictionary = new Dictionary<string, object>(dictionary);
                var v = exceptedDictionary["Persons"];
                if (v == null)
                {
                    exceptedDictionary["Persons"] = "[]";
                }
                else if (v is IEnumerable<System.Tuple<long, long>> p)
                {
                    exceptedDictionary["Persons"] = "[" + string.Join(",", p) + "]";
                }

                return exceptedDictionary;
            }

            return dictionary;
        }

        protected string SerializeDictionary(IDictionary<string, object> dictionary)
        {
            return DataObjectDictionarySerializer.SerializeDictionary(TableName, ApplyExceptions(dictionary));
        }

        public override string ToString()
        {
            return $"{GetType().Name} {DbDataManager.GetType().Name}";
        }

        internal VelbelioHistoryCommand ToStubCommand()
        {
            // NewValues and OldValues are read now, so the stub keeps their text as it is at this
            // moment.
            return new StubHistoryCommand(DbDataManager, _changeLogDataObject, ObjectId, NewValues, OldValues)
            {
                Id = Id,
                OrderNumber = OrderNumber,
                IsHistoryCommand = IsHistoryCommand
            };
        }
    }
}
