/*
 * An edit command with exactly the behavior of CommandEditObject: the constructor passes every
 * argument through and nothing is overridden, so only the type differs.
 */
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandImmediateEditObject: CommandEditObject
    {
        public CommandImmediateEditObject(IDbDataManager manager, IDictionary<string, object> oldData, IDictionary<string, object> newData, IDataObject changeCommandDataObject = null) : base(manager, oldData, newData, changeCommandDataObject)
        {
        }
    }
}
