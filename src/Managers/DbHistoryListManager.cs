/*
 * Adds and removes history list entries through a history list provider, built on the shared
 * DbDataManager base. An entry is identified by an object ID together with a HistoryEntryType.
 * AddHistoryItem builds a dictionary of named column values and inserts it, and RemoveHistoryItem
 * finds every entry matching an ID and type pair and removes each one. Removing the top entry is
 * passed straight to the provider, and a data-unavailable error is routed to HandleException
 * instead of propagating.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbHistoryListManager : DbDataManager, IDbHistoryListManager
    {
        public DbHistoryListManager(IVelbelioDatabaseNext nextDB, IHistoryListProvider historyListProvider)
            : base(nextDB)
        {
            HistoryListProvider = historyListProvider;
            // Called after the property is assigned, so DataProvider already returns the provider.
            OnProviderSetup(historyListProvider);
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return HistoryListProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.HistoryList; }
        }

        protected override IDbDataObject CreateDbDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return new NextDbHistoryList(ido, this);
        }

        #region Properties

        /// <summary>
        /// Gets the history list provider.
        /// </summary>
        /// <value>The history list provider.</value>
        public IHistoryListProvider HistoryListProvider { get; }

        #endregion

        #region Custom Methods

        public IDbHistoryList AddHistoryItem(int id, string actionTitle, string description, HistoryEntryType type, DateTime time)
        {
            var props = new Dictionary<string, object>();
            props["ObjectID"] = id;
            props["ActionTitle"] = actionTitle;
            props["ActionDescription"] = description;
            props["HistoryDate"] = time;
            props["ObjectType"] = type;
            // HistoryDate is the time supplied by the caller, while UpdateDate always records the
            // current UTC time of the insert.
            props["UpdateDate"] = DateTimeProvider.Instance.CurrentUTC;

            return InsertNewDataObject<IDbHistoryList>(props);
        }

        public int RemoveHistoryItem(int id, HistoryEntryType type)
        {
            // The matches are copied into a list first, so the removals run over a fixed set and
            // the returned value is the number of matched entries, whatever each RemoveDataObject
            // call returns.
            var listEntriesForRemoval = GetObjectsByFilter<IDbHistoryList>("ObjectID = ? AND ObjectType = ?", id, (int)type).ToList();
            listEntriesForRemoval.ForEach(entry => RemoveDataObject(entry));

            return listEntriesForRemoval.Count;
        }

        /// <summary>
        /// Gets the complete list of source DB History List Item objects.
        /// </summary>
        /// <returns>An IList of IDbHistoryList representing the source history list.</returns>
        public IList<IDbHistoryList> GetAll()
        {
            return GetAll<IDbHistoryList>();
        }

        /// <summary>
        /// Removes the top entry from the HistoryList.
        /// </summary>
        /// <returns>True if the top entry was removed; Otherwise, false.</returns>
        public bool RemoveTopHistoryItem()
        {
            // Stays false when the provider throws DataIsNotAvailableException; any other
            // exception propagates to the caller.
            bool value = false;

            try
            {
                value = HistoryListProvider.RemoveTopHistoryItem();
            }
            catch (DataIsNotAvailableException e)
            {
                HandleException(e);
            }

            return value;
        }

        #endregion
    }
}
