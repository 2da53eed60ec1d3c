using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>
    /// Records of deleted items (the Deleted table; rows are keyed by their row id). A row of a
    /// table the sync reports (people, relationships, media files, master sources, repositories)
    /// leaves a record when it is deleted, stamped with the current sync version and the time of
    /// the delete (or the custom delete date while one is set); inserting the row again with its
    /// id (an undone delete) drops the record.
    /// </summary>
    public class SQLiteDeletedProvider : SQLiteDataObjectProvider, IDeletedProvider
    {
        private static readonly HashSet<string> RecordedTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ((IDbDataObjectMetaData)NextDbUtil.Person).Table.TableName,
            ((IDbDataObjectMetaData)NextDbUtil.Relationship).Table.TableName,
            ((IDbDataObjectMetaData)NextDbUtil.MediaFile).Table.TableName,
            ((IDbDataObjectMetaData)NextDbUtil.MasterSource).Table.TableName,
            ((IDbDataObjectMetaData)NextDbUtil.Repository).Table.TableName
        };

        private DateTime? _customDeleteDate;

        public SQLiteDeletedProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Deleted).Table)
        {
        }

        /// <summary>Records the delete of row rowId of the provider's table when it is one the sync reports.</summary>
        internal static void NoteDeleted(SQLiteDataObjectProvider provider, long rowId)
        {
            if (!RecordedTables.Contains(provider.Table.TableName))
            {
                return;
            }
            IDatabaseProviderManager providers = provider.Storage.IDatabaseManager();
            var deleted = (SQLiteDeletedProvider)providers.GetDeletedProvider();
            deleted.Execute("INSERT INTO Deleted (ItemID, TableID, DeleteDate, SyncVersion) VALUES (?, ?, ?, ?)",
                rowId, provider.Table.LinkTableID, deleted._customDeleteDate ?? DateTime.UtcNow, providers.GetSettingsProvider().GetSyncVersion());
        }

        /// <summary>Drops the delete records of a row inserted again with its old id (an undone delete), so the sync does not report it deleted.</summary>
        internal static void NoteInserted(SQLiteDataObjectProvider provider, long rowId)
        {
            if (RecordedTables.Contains(provider.Table.TableName))
            {
                provider.Storage.ExecuteNonQuery("DELETE FROM Deleted WHERE ItemID = ? AND TableID = ?", rowId, provider.Table.LinkTableID);
            }
        }

        /// <summary>Calls action with the ItemID and TableID of every record matching the filter.</summary>
        public void FilterAndProcessDeletes(Action<long, int> action, string filter, params object[] parameters)
        {
            foreach (object[] row in QueryRows("SELECT ItemID, TableID FROM Deleted" + Where(filter), parameters))
            {
                action(SQLiteValues.ToInt64(row[0]), (int)SQLiteValues.ToInt64(row[1]));
            }
        }

        /// <summary>The name the change log gave the item when it was deleted (its latest entry for the item); null when it has none.</summary>
        public string GetTitleFromDeletedItem(string deletedItemId, int itemType)
        {
            long id;
            if (!long.TryParse(deletedItemId, out id))
            {
                return null;
            }
            return QueryScalar("SELECT Description FROM ChangeCommand WHERE TableID = ? AND ObjectID = ? AND Description <> '' ORDER BY ID DESC LIMIT 1",
                itemType, id) as string;
        }

        public void SetCustomDefaultDateTimeForDeleteDate(DateTime deleteDate)
        {
            _customDeleteDate = deleteDate.Kind == DateTimeKind.Local ? deleteDate.ToUniversalTime() : deleteDate;
        }

        public void ResetCustomDefaultDateTimeForDeleteDate()
        {
            _customDeleteDate = null;
        }
    }
}
