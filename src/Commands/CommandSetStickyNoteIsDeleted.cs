/*
 * Edit command for a sticky note whose old and new data are compared without ProcessingStatus.
 */
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Commands
{
    public class CommandSetStickyNoteIsDeleted : CommandEditObject
    {
        public static CommandSetStickyNoteIsDeleted Create(IDbStickyNoteManager manager,
            IDictionary<string, object> oldData, IDictionary<string, object> newData)
        {
            // Both dictionaries are copied before ProcessingStatus is removed, so the caller's
            // data stays intact and the status is neither logged nor written on execute or undo.
            var oldData2 = new Dictionary<string, object>(oldData);
            oldData2.Remove("ProcessingStatus");
            var newData2 = new Dictionary<string, object>(newData);
            newData2.Remove("ProcessingStatus");
            return new CommandSetStickyNoteIsDeleted(manager, oldData2, newData2);
        }

        protected CommandSetStickyNoteIsDeleted(IDbStickyNoteManager manager, IDictionary<string, object> oldData, IDictionary<string, object> newData)
            : base(manager, oldData, newData) { }
    }
}
