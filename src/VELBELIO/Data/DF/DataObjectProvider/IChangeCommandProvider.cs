using System.Collections.Generic;
using System.Threading;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the ChangeCommand table (the commands of the change log).</summary>
    public interface IChangeCommandProvider : IDataObjectProvider
    {
        /// <summary>
        /// Stores a command row about object <paramref name="objectId"/> of table <paramref name="tableId"/>;
        /// <paramref name="immediate"/> writes it at once.
        /// </summary>
        IDataObject CreateAndReturnObjectWithData(int tableId, int objectId, Dictionary<string, object> data, bool immediate);
        IList<IDataObject> GetCommandsForMacroCommand(long macroCommandId);
        /// <summary>Removes up to <paramref name="count"/> commands of deleted macro commands (all when not positive); true when some were removed.</summary>
        bool RemoveDeleted(int count = -1, CancellationToken ct = default(CancellationToken));
    }
}
