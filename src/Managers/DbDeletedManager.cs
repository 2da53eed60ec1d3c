namespace VELBELIO.Data.NextDB.Managers
{
    using System;
    using DF.DataObjectProvider;
    using DB;
    using DF.DataObjects;
    using Objects;
    using System.Collections.Generic;

    /// <summary>
    /// Database manager for Deleted linker.
    /// Provides interface for manipulation with deleted objects.
    /// </summary>
    public class DbDeletedManager : DbDataManager, IDbDeletedManager
    {
        /// <summary>
        /// Deleted provider.
        /// </summary>
        private IDeletedProvider _deletedProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbDeletedManager"/> class.
        /// </summary>
        /// <param name="nextDB">NextDB</param>
        /// <param name="deletedProvider">Deleted Provider.</param>
        public DbDeletedManager(IVelbelioDatabaseNext nextDB, IDeletedProvider deletedProvider)
            : base(nextDB)
        {
            this._deletedProvider = deletedProvider;

            // Exceptions notificator
            OnProviderSetup(_deletedProvider);
        }

        /// <summary>
        /// Gets base provider.
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            get { return this.DeletedProvider; }
        }

        /// <summary>
        /// Gets Deleted provider.
        /// </summary>
        /// <value>
        /// Deleted provider.
        /// </value>
        public IDeletedProvider DeletedProvider
        {
            get { return _deletedProvider; }
        }

        /// <summary>
        /// Gets database metadata for current object.
        /// </summary>
        /// <value>
        /// Metadata for database
        /// </value>
        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Deleted; }
        }
        /// <summary>
        /// Implements method from AutoTryDataObject
        /// </summary>
        /// <param name="ido">Deleted DataObject that has containing data</param>
        /// <returns>New Deleted DB data object</returns>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return new NextDbDeleted(ido, this);
        }

        /// <summary>
        /// Gets all deletes that had been made between two dates.
        /// </summary>
        /// <param name="begin">Beginning of the range.</param>
        /// <param name="end">End of the range.</param>
        /// <returns>
        /// List of <c>DataChangeEntry</c> objects.</returns>
        public ICollection<DataChangeEntry> GetDeletesBetweenDate(DateTime begin, DateTime end)
        {
            // Local values are converted to UTC. Utc and Unspecified kinds pass through unchanged,
            // so an Unspecified value is treated as already UTC.
            if (begin.Kind == DateTimeKind.Local)
            {
                begin = begin.ToUniversalTime();
            }

            if (end.Kind == DateTimeKind.Local)
            {
                end = end.ToUniversalTime();
            }

            // A failed query returns whatever was collected before the failure, possibly an empty
            // list.
            var deletes = new List<DataChangeEntry>();
            try
            {
                // Both dates are inclusive. Example: begin and end on the same instant return
                // deletes stamped exactly at that instant.
                DeletedProvider.FilterAndProcessDeletes(
                    GetDeleted(deletes), "DeleteDate >= ? AND DeleteDate <= ?", begin, end);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return deletes;
        }

        public ICollection<DataChangeEntry> GetDeletesBetweenSyncVersion(long begin, long end)
        {
            var deletes = new List<DataChangeEntry>();
            try
            {
                // The window (begin, end] of GetUpdatedObjectsIdBetweenSyncVersions, so a delete
                // stamped with the latest version is reported. Example: begin 5 and end 10 return
                // versions 6 through 10.
                DeletedProvider.FilterAndProcessDeletes(
                    GetDeleted(deletes), "SyncVersion > ? AND SyncVersion <= ?", begin, end);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return deletes;
        }

        private static Action<long, int> GetDeleted(List<DataChangeEntry> result)
        {
            // Maps each deleted row's table to an item type. Rows from any other table are
            // skipped, and linkId is narrowed to int.
            return (linkId, tableId) =>
            {
                if (tableId == NextDbPersonMetaData.Table.LinkTableID)
                {
                    result.Add(new DataChangeEntry
                    {
                        ItemID = (int)linkId,
                        ItemType = typeof(DbPerson),
                        Operation = DataOperation.Delete
                    });
                }
                else if (tableId == NextDbMediaFileMetaData.Table.LinkTableID)
                {
                    result.Add(new DataChangeEntry
                    {
                        ItemID = (int)linkId,
                        ItemType = typeof(DbMediaFile),
                        Operation = DataOperation.Delete
                    });
                }
                else if (tableId == NextDbMasterSourceMetaData.Table.LinkTableID)
                {
                    result.Add(new DataChangeEntry
                    {
                        ItemID = (int)linkId,
                        ItemType = typeof(DbMasterSource),
                        Operation = DataOperation.Delete
                    });
                }
                else if (tableId == NextDbRepositoryMetaData.Table.LinkTableID)
                {
                    result.Add(new DataChangeEntry
                    {
                        ItemID = (int)linkId,
                        ItemType = typeof(DbRepository),
                        Operation = DataOperation.Delete
                    });
                }
            };
        }

        public void SetCustomDefaultDateTimeForDeleteDate(DateTime defaultDateTime)
        {
            try
            {
                DeletedProvider.SetCustomDefaultDateTimeForDeleteDate(defaultDateTime);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
        }

        public void ResetCustomDefaultDateTimeForDeleteDate()
        {
            try
            {
                DeletedProvider.ResetCustomDefaultDateTimeForDeleteDate();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
        }

        public string GetTitleFromDeletedItem(string deletedItemId, NextDbUtil.TableID itemType)
        {
            // Not wrapped like the other calls, so DataIsNotAvailableException reaches the caller.
            // The enum is passed as its integer value.
            return DeletedProvider.GetTitleFromDeletedItem(deletedItemId, (Int32) itemType);
        }
    }
}
