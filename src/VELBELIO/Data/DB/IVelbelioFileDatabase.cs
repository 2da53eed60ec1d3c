using System;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.DB
{
    /// <summary>One open tree file: its state, its providers and file-level operations.</summary>
    public interface IVelbelioFileDatabase
    {
        string FileName { get; }

        bool IsOpen { get; }

        bool IsReadOnly { get; }

        /// <summary>The factory of the per-table providers; may be null when the file is not open.</summary>
        IDatabaseProviderManager IDatabaseManager();

        void Close();

        /// <summary>Flushes every pending write to the file.</summary>
        void SaveAllChanges();

        void CopySyncDbTo(string filename);

        /// <summary>
        /// Copies the open file to <paramref name="fileName"/>; the callback gets the percentage done
        /// and returns true to cancel.
        /// </summary>
        IVelbelioFileDatabase FullBackupTo(string fileName, Func<int, bool> progressCallBack);

        void CleanDatabase();

        /// <summary>
        /// Starts a transaction over the whole file; checkForeignKeysBeforeCommit checks the links
        /// before the commit, tableId names the table the caller writes to (null for any).
        /// </summary>
        IDQTransaction BeginTransaction(bool checkForeignKeysBeforeCommit, int? tableId);

        /// <summary>Writes the file in write-ahead-log mode until the result is disposed.</summary>
        IDisposable EnableWalMode();

        /// <summary>Writes every statement run on the file to logStream until StopLogging.</summary>
        void StartLogging(ILogStream logStream, string extendedInfo);

        void StopLogging(string extendedInfo);
    }
}
