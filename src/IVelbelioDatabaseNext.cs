/*
 * Defines the full database contract by merging the core database, the manager provider and the
 * history-description builder factory. On top of these it adds transactions, import and sync
 * control, change queries, logging, backup and maintenance. Changes can be read by time
 * (GetLatestChange, HasChanged) or by sync version (GetLatestVersion, GetChanges,
 * GetChangesInMediaOnly), where the version queries take a begin and end pair. The file also
 * declares the trigger enums and, in the Commands namespace, the builders that turn an object's
 * add, edit or delete into a title and description for history.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared.Logging;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Commands;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using System.Collections;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Shared.Commands;

namespace VELBELIO.Data.NextDB
{
	/// <summary> VELBELIO database interface </summary>
	public interface IVelbelioDatabaseNext : IVelbelioDatabaseCore, IDbManagersProvider, IVelbelioHistoryCommandDescBuilderFactory
	{
		IDQTransaction BeginTransaction();
		IDQTransaction BeginTransaction(bool openCommandBoudary);
		/// <summary>
		/// The fullest overload; tableId is nullable, so a transaction can be opened without naming
		/// a table.
		/// </summary>
		IDQTransaction BeginTransaction(bool openCommandBoudary, bool checkForeignKeysBeforeCommit, int? tableId);
		Func<ICommandBoundary> TransactionCommandCreator { get; set; }

		void CleanDatabase();

		bool PersonFilterMatch(IDbPerson person, PersonFilterParameters parameters);

		void ResetFilter();

		void GenerateAllMediaThumbnailsThreaded();

		void InitializePrivitization();

		/// <summary>
		/// Redeclared with a setter, which hides the get-only Importing of IDbManagersProvider;
		/// code holding only the provider interface can read the flag but not change it.
		/// </summary>
		bool Importing { get; set; }
		bool Syncing { get; set; }
		void CancelImport();
		void CopySyncDbTo(string filename);

		void SaveAllChanges();
		void StartLogging(ILogStream logStream, string extendedInfo = null);
		void StopLogging(string extendedInfo = null);
		DateTime GetLatestChange();
		long GetLatestVersion();
		bool HasChanged(DateTime since);
		ICollection<DataChangeEntry> GetChanges(long syncVersionBegin, long syncVersionEnd);
        bool ExportXml(string fileName);

        /// <summary>
		/// Creates a backup of the currently open database.
		/// The database can remain open during the process.
		/// </summary>
		/// <param name="progreccCallBack">Progress callback with the percentage progess in int. Return true if the operation should be canceled, return false to continue.</param>
		/// <returns>The target database file interface</returns>
		IVelbelioFileDatabase FullBackupTo(string fileName, Func<int, bool> progreccCallBack = null);
		
		IMediaConsolidator CreateMediaConsolidator();

		void SaveSortedPeople(IEnumerable<PersonID> people, ProgressChangedEventHandler callback, object userState);

		ICollection<DataChangeEntry> GetChangesInMediaOnly(long syncVersionBegin, long syncVersionEnd);

		void SuspendUpdateOperations();
		void ResumeUpdateOperations();
		/// <summary>
		/// Returns IDisposable, so callers can scope the WAL period with a using block.
		/// </summary>
		IDisposable EnableWalMode();
		void ForceCleanup();
	}


	public enum TriggerDataOption
	{
		Current,
		Old,
		New,
		LiteralInt,
		LiteralObject
	}

	public enum TriggerOperation
	{
		Update,
		Insert, 
		Delete
	}
}

namespace VELBELIO.Data.NextDB.Commands
{
	public interface IVelbelioHistoryCommandDescBuilderFactory
	{
		IVelbelioHistoryCommandDescBuilder CreateBuilderForManager<T>() where T : DbDataManager; 
	}

	public interface IVelbelioHistoryCommandDescBuilder
	{
		IVelbelioHistoryCommandDesc GetDescriptionForAdd(IDbDataObject obj, object[] newData, IDictionary<string, object> newDataDictionary);
		/// <summary>
		/// Edit receives both old and new data, each as a positional array and as a name-keyed
		/// dictionary; add gets only the new data and delete only the old.
		/// </summary>
		IVelbelioHistoryCommandDesc GetDescriptionForEdit(IDbDataObject obj, object[] oldData, object[] newData, IDictionary<string, object> oldDataDictionary, IDictionary<string, object> newDataDictionary);
		IVelbelioHistoryCommandDesc GetDescriptionForDelete(IDbDataObject obj, object[] oldData, IDictionary<string, object> oldDataDictionary);
	}

	public interface IVelbelioHistoryCommandDesc 
	{
		string Title { get; }
		string Description { get; }
	}
}
