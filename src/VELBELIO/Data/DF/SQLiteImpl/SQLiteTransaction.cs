using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// A transaction of SQLiteStorage: the outermost one is BEGIN/COMMIT/ROLLBACK, one started
    /// inside it a savepoint that commits with it. Disposing it without Commit rolls it back.
    /// </summary>
    public sealed class SQLiteTransaction : IDQTransaction
    {
        private readonly SQLiteStorage _storage;
        private bool _ended;

        internal SQLiteTransaction(SQLiteStorage storage, string name, bool checkForeignKeys, int? tableId)
        {
            _storage = storage;
            Name = name;
            CheckForeignKeys = checkForeignKeys;
            TableId = tableId;
        }

        internal string Name { get; }

        internal bool CheckForeignKeys { get; }

        internal int? TableId { get; }

        /// <summary>Row objects inserted or updated inside this transaction (weakly held); a rollback reads those still alive back.</summary>
        internal List<WeakReference<SQLiteDataObject>> Written { get; } = new List<WeakReference<SQLiteDataObject>>();

        public void Commit()
        {
            if (_ended)
            {
                return;
            }
            _storage.Commit(this);
            _ended = true;
        }

        public void Rollback()
        {
            if (_ended)
            {
                return;
            }
            _ended = true;
            _storage.Rollback(this);
        }

        public void Dispose()
        {
            Rollback();
        }
    }
}
