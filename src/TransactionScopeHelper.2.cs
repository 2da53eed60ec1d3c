/*
 * Raises the process-wide maximum transaction timeout for as long as the helper lives, by writing
 * private static fields of TransactionManager through reflection, and writes the earlier value
 * back on Dispose. Because the fields are static, the change affects every transaction in the
 * process, not only those started inside a using block.
 */
using System;
using System.Reflection;
using System.Transactions;

namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// Overrides the transactions' maximum timeout until disposed.
    /// You may use this to allow long-running operations without exceptions
    /// </summary>
    public class TransactionScopeHelper : IDisposable
    {
        private TimeSpan _cachedMaximumTimeout;

        #region IDispose implementation
        private bool disposedValue;

        public TransactionScopeHelper(TimeSpan maximumTimeout)
        {
            // The public MaximumTimeout is read first so that Dispose can restore it.
            _cachedMaximumTimeout = TransactionManager.MaximumTimeout;
            FieldInfo fCachedMaxTimeout = typeof(TransactionManager)?.GetField("_cachedMaxTimeout", BindingFlags.NonPublic | BindingFlags.Static);
            // If a field is not found under these names, the null-conditional calls skip the write
            // and the timeout stays unchanged.
            fCachedMaxTimeout?.SetValue(null, true);
            FieldInfo finfo = typeof(TransactionManager)?.GetField("_maximumTimeout", BindingFlags.NonPublic | BindingFlags.Static);
            finfo?.SetValue(null, maximumTimeout);

        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    FieldInfo finfo = typeof(TransactionManager)?.GetField("_maximumTimeout", BindingFlags.NonPublic | BindingFlags.Static);
                    finfo?.SetValue(null, _cachedMaximumTimeout);
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion  


    }

}
