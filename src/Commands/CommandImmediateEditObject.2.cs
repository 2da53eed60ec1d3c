/*
 * Edit command that adds no behaviour to CommandEditObject and passes all four arguments on
 * unchanged, giving immediate edits a distinct type.
 */
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Commands
{
	public class CommandImmediateEditObject : CommandEditObject
	{
		public CommandImmediateEditObject(IDbDataManager manager,
			IDictionary<string, object> oldData,
			IDictionary<string, object> newData,
			IDataObject changeCommandDataObject = null)
			: base(manager, oldData, newData, changeCommandDataObject)
		{
		}
	}
}
