/*
 * History command whose object ID and serialized values are fixed at creation; ToStubCommand
 * builds one from a live command. It adds no execute or undo work beyond the base class's log
 * handling.
 */
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Commands
{
    public class StubHistoryCommand : VelbelioHistoryCommand
    {
        internal StubHistoryCommand(IDbDataManager manager, IDataObject changeCommandDataObject, int objectId,
            string newValues, string oldValues) : base(manager, changeCommandDataObject)
        {
            ObjectId = objectId;
            NewValues = newValues;
            OldValues = oldValues;
        }

        public override int ObjectId { get; }

        protected override string NewValues { get; }

        protected override string OldValues { get; }
    }
}
