/*
 * Declares the contract for a history list, letting callers add an entry for an ID and entry type,
 * remove entries by ID and type, list all entries and remove the top one.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
	public interface IDbHistoryListManager : IDbDataManager
	{
		IHistoryListProvider HistoryListProvider { get; }
		IDbHistoryList AddHistoryItem(int id, string actionTitle, string description, HistoryEntryType type, DateTime time);
		/// <summary>
		/// Returns an int rather than a bool, unlike RemoveTopHistoryItem.
		/// </summary>
		int RemoveHistoryItem(int id, HistoryEntryType type);
		IList<IDbHistoryList> GetAll();
		bool RemoveTopHistoryItem();
	}
}
