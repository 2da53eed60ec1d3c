/*
 * Base class for commands whose changes are kept as change-log entries. Subclasses supply the
 * object ID and the old and new JSON values. Execute takes its Id from any change-log object it
 * already holds, then saves a new entry through the change-log manager, while undo removes that
 * entry. ToValues yields the fields in a fixed order, and ToStubCommand freezes a command's
 * current values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Shared.Commands;

using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Commands
{
	public abstract class VelbelioHistoryCommand : VELBELIOCommand, IOrderNumberHistoryCommand
	{
		protected readonly IDbDataManager DbDataManager;
		private IDataObject _changeLogDataObject;

		public abstract int ObjectId { get; }

		protected abstract string NewValues { get; }

		protected abstract string OldValues { get; }

		protected VelbelioHistoryCommand(IDbDataManager manager, IDataObject changeCommandDataObject = null)
		{
			// A change-log object passed in supplies Title and Description when it has those keys;
			// a value that is not a string becomes null.
			_changeLogDataObject = changeCommandDataObject;

			if (_changeLogDataObject != null)
			{
				{
					object title;
					if (_changeLogDataObject.TryGetValue("Title", out title))
					{
						Title = title as string;
					}
				}

				{
					object description;
					if (_changeLogDataObject.TryGetValue("Description", out description))
					{
						Description = description as string;
					}
				}
			}

			DbDataManager = manager;
			// Subclasses that are not history commands set this back to false after this
			// constructor runs.
			IsHistoryCommand = true;
		}

		public int TableId
		{
			get { return DbDataManager.ObjectMetaData.Table.LinkTableID; }
		}

		private	string TableName
		{
			get { return DbDataManager.ObjectMetaData.Table.TableName; }
		}

		public bool IsHistoryCommand { get; protected set; }

		public int OrderNumber { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public IEnumerable<object> ToValues()
		{
			yield return Id;
			yield return Parent?.RootCommand?.Id;
			yield return this.NewValues;
			yield return this.OldValues;
			yield return this.TableId;
			yield return OrderNumber;
			yield return this.Title;
			yield return this.Description;
		}

		public void GenerateChangeLog()
		{
			var dbMan = DbDataManager.NextDB.DbChangeLogManager;
			_changeLogDataObject = dbMan.SaveCommand(this);
		}

		protected override void DoExecute()
		{
			try
			{
				// If reading ID throws InvalidOperationException, the command's Id is cleared
				// instead.
				if (_changeLogDataObject != null)
				{
					this.Id = _changeLogDataObject.ID;
				}
			}
			catch (InvalidOperationException)
			{
				this.Id = null;
			}

			// Always saves a fresh entry and replaces the held change-log object with the one
			// returned.
			GenerateChangeLog();
		}

		protected override void DoUnexecute()
		{
			_changeLogDataObject?.Remove();
			if (this.OrderNumber == 1)
			{
				// The command with OrderNumber 1 also clears its root command's Id.
				this.Parent.RootCommand.Id = null;
			}
		}

		// dynamic сonverting fields
		protected virtual IDictionary<string, object> ApplyExceptions(IDictionary<string, object> dictionary)
		{
		    // Only table 33 is rewritten: a null Persons value becomes "[]", and a sequence of
		    // long pairs becomes a bracketed list, so (1, 2) and (3, 4) give "[(1, 2),(3, 4)]".
		    // The caller's dictionary is copied, not changed.
		    if (this.TableId == 33)
			{
				if (dictionary.ContainsKey("Persons"))
				{
					var newDict = new Dictionary<string, object>(dictionary);

					var value = newDict["Persons"];
					if (value == null)
					{
						newDict["Persons"] = "[]";
					}
					else if (value is IEnumerable<Tuple<long, long>>)
					{
						newDict["Persons"] = "[" + string.Join(",", value as IEnumerable<Tuple<long, long>>) + "]";
					}

					return newDict;
				}
			}

			return dictionary;
		}

		protected string SerializeDictionary(IDictionary<string, object> dictionary)
		{
			return DataObjectDictionarySerializer.SerializeDictionary(TableName, ApplyExceptions(dictionary));
		}

		public override string ToString()
		{
			return GetType().Name + " " + DbDataManager.GetType().Name;
		}

		internal VelbelioHistoryCommand ToStubCommand()
		{
			return new StubHistoryCommand(DbDataManager, _changeLogDataObject, ObjectId, NewValues, OldValues)
			{
				Id = this.Id,
				OrderNumber = this.OrderNumber,
				IsHistoryCommand = this.IsHistoryCommand
			};
		}
	}
}
