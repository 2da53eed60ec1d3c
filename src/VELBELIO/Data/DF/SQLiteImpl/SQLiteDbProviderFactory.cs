using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// The storage back end for SQLite tree files, configured in the "data" section with the file
    /// format version and revision it writes into new files.
    /// </summary>
    public class SQLiteDbProviderFactory : DbProviderFactory
    {
        /// <summary>True when the file exists and starts with the SQLite header.</summary>
        public override bool CanOpen(string filename)
        {
            return SQLiteStorage.HasSqliteHeader(filename);
        }

        /// <summary>The database over the storage; with open, the storage is opened first (a missing file is created).</summary>
        public override IVelbelioDatabaseNext CreateDataProvider(IVelbelioFileDatabase storage, bool open)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }
            if (open && !storage.IsOpen)
            {
                var sqliteStorage = storage as SQLiteStorage;
                if (sqliteStorage == null)
                {
                    throw new ArgumentException("The storage is not a SQLite tree file.", nameof(storage));
                }
                sqliteStorage.Open();
            }
            return new VelbelioNextDatabaseManager(storage);
        }

        /// <summary>The storage of the file, not yet open.</summary>
        public override IVelbelioFileDatabase CreateStorageProvider(string filename)
        {
            return new SQLiteStorage(filename, FileDescriptor);
        }

        /// <summary>A read-only storage of an existing file, not yet open.</summary>
        public override IVelbelioFileDatabase CreateReadonlyFastStorageProvider(string filename, bool singleThreadMode = true)
        {
            return new SQLiteStorage(filename, FileDescriptor, true);
        }

        public override IDbAnalyzer CreateAnalyzer(bool extended)
        {
            return new SQLiteAnalyzer(extended);
        }

        public override IDataExportProvider CreateDataExportProvider(string filename)
        {
            return new SQLiteDataExportProvider(this, filename);
        }

        /// <summary>The file format version stored in the file; null when it is not a SQLite file.</summary>
        public override FileDescriptor GetFileDescriptor(string filename)
        {
            if (!CanOpen(filename))
            {
                return null;
            }
            var storage = new SQLiteStorage(filename, FileDescriptor, true);
            try
            {
                storage.Open();
                return storage.FileVersion;
            }
            finally
            {
                storage.Close();
            }
        }
    }
}
