/*
 * Tracks deleted items for the database layer by giving the DbDataManager base a deleted-item
 * provider, the deleted-table metadata and a NextDbDeleted factory through its overridable hooks.
 * GetDeletes asks that provider for deletions whose DeleteDate lies in an inclusive time range. It
 * turns each match from the person, media file, master source or repository link tables into a
 * delete change entry. The two remaining public methods pass a custom default delete date to the
 * provider or clear it, so that setting lives in the provider, not in this manager.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    using System;
    using System.Collections.Generic;
    using VELBELIO.Data.DB;
    using VELBELIO.Data.DF.DataObjectProvider;
    using VELBELIO.Data.DF.DataObjects;
    using VELBELIO.Data.NextDB.Objects;
    
    /// <summary>
    /// Defines the <see cref="DbDeletedManager" />
    /// </summary>
    public class DbDeletedManager
        : DbDataManager
        , IDbDeletedManager
    {
        /// <summary>
        /// Defines the _deletedProvider
        /// </summary>
        private IDeletedProvider _deletedProvider = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbDeletedManager"/> class.
        /// </summary>
        /// <param name="nextDB">The nextDB<see cref="IVelbelioDatabaseNext"/></param>
        /// <param name="deletedProvider">The deletedProvider<see cref="IDeletedProvider"/></param>
        public DbDeletedManager(IVelbelioDatabaseNext nextDB, IDeletedProvider deletedProvider)
            : base(nextDB)
        {
            // The provider is stored as given and is not checked for null; with a null provider,
            // every call here that goes through DeletedProvider throws a NullReferenceException.
            _deletedProvider= deletedProvider;
        }

        /// <summary>
        /// Gets the DataProvider
        /// </summary>
        protected override IDataObjectProvider DataProvider
        {
            get
            {
                // The base-class provider hook returns the same object as DeletedProvider, so base
                // operations and the delete-specific calls below share one provider.
                return DeletedProvider;
            }
        }

        /// <summary>
        /// Gets the DeletedProvider
        /// </summary>
        public IDeletedProvider DeletedProvider
        {
            get
            {
                return _deletedProvider;
            }
        }

        /// <summary>
        /// Gets the MetaData
        /// </summary>
        protected override IDbDataObjectMetaData MetaData
        {
            get
            {
                // Metadata for the deleted-items table comes from the shared NextDbUtil.Deleted
                // value rather than being built here.
                return NextDbUtil.Deleted;
            }
        }

        /// <summary>
        /// The CreateDbDataObject
        /// </summary>
        /// <param name="ido">The ido<see cref="IDataObject"/></param>
        /// <returns>The <see cref="IDbDataObject"/></returns>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            // Each IDataObject passed in is wrapped in a NextDbDeleted that keeps a reference back
            // to this manager.
            return new NextDbDeleted(ido, this);
        }

        /// <summary>
        /// The GetDeletes
        /// </summary>
        /// <param name="begin">The begin<see cref="DateTime"/></param>
        /// <param name="end">The end<see cref="DateTime"/></param>
        /// <returns>The <see cref="ICollection{DataChangeEntry}"/></returns>
        public ICollection<DataChangeEntry> GetDeletes(DateTime begin, DateTime end)
        {
            // Only Local bounds are converted, so an Unspecified time is used unchanged, as if it
            // were already UTC. For example, 12:00 Local in a UTC+2 zone becomes 10:00 UTC.
            if (begin.Kind == DateTimeKind.Local)
            {
                begin = begin.ToUniversalTime();
            }

            // The end bound is checked on its own, so begin and end may arrive with different
            // kinds.
            if (end.Kind == DateTimeKind.Local)
            {
                end = end.ToUniversalTime();
            }

            // Entries are added by the callback below; when nothing matches, an empty list is
            // returned rather than null.
            var result = new List<DataChangeEntry>();
            // The provider runs the filter with begin and end bound to the two placeholders in
            // that order, both bounds inclusive. It calls the callback with the link ID and table
            // ID of each match.
            DeletedProvider.FilterAndProcessDeletes(
                                        (linkId, tableId) => 
                                        {
                                            // The table ID picks the item type; a match from any
                                            // other table adds no entry.
                                            if (tableId == NextDbPersonMetaData.Table.LinkTableID )
                                            {
                                                // For example, a match with linkId 42 from the
                                                // person link table becomes ItemID 42, ItemType
                                                // DbPerson and Operation Delete.
                                                result.Add(
                                                   new DataChangeEntry
                                                   {
                                                       ItemID = (int)linkId,
                                                       ItemType = typeof(DbPerson),
                                                       Operation = DataOperation.Delete
                                                   });
                                            }
                                            else if ( tableId == NextDbMediaFileMetaData.Table.LinkTableID )
                                            {
                                                result.Add(
                                                    new DataChangeEntry
                                                    {
                                                        ItemID = (int)linkId,
                                                        ItemType = typeof(DbMediaFile),
                                                        Operation = DataOperation.Delete
                                                    });
                                            }
                                            else if ( tableId == NextDbMasterSourceMetaData.Table.LinkTableID )
                                            {
                                                result.Add(
                                                    new DataChangeEntry
                                                    {
                                                        ItemID = (int)linkId,
                                                        ItemType = typeof(DbMasterSource),
                                                        Operation = DataOperation.Delete
                                                    });
                                            }
                                            else if ( tableId == NextDbRepositoryMetaData.Table.LinkTableID )
                                            {
                                                result.Add(
                                                    new DataChangeEntry
                                                    {
                                                        ItemID = (int)linkId,
                                                        ItemType = typeof(DbRepository),
                                                        Operation = DataOperation.Delete
                                                    });
                                            }
                                        },
                                        "DeleteDate >= ? AND DeleteDate <= ?",
                                        begin,
                                        end);
            // Entries appear in the order in which the provider reported the matches.
            return result;
        }

        /// <summary>
        /// The SetCustomDefaultDateTimeForDeleteDate
        /// </summary>
        /// <param name="defaultDateTime">The defaultDateTime<see cref="DateTime"/></param>
        public void SetCustomDefaultDateTimeForDeleteDate( DateTime defaultDateTime )
        {
            // The default is handed to the provider, which keeps it until
            // ResetCustomDefaultDateTimeForDeleteDate is called.
            DeletedProvider.SetCustomDefaultDateTimeForDeleteDate(defaultDateTime);
        }

        /// <summary>
        /// The ResetCustomDefaultDateTimeForDeleteDate
        /// </summary>
        public void ResetCustomDefaultDateTimeForDeleteDate()
        {
            // Clears the custom default delete date held by the provider.
            DeletedProvider.ResetCustomDefaultDateTimeForDeleteDate();
        }
    }
}
