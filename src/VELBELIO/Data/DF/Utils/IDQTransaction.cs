using System;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// A database transaction: Commit keeps the writes, Rollback (or Dispose without Commit) drops them.
    /// </summary>
    public interface IDQTransaction : IDisposable
    {
        void Commit();

        void Rollback();
    }
}
