/*
 * Declares the contract through which callers reach a database's per-table data managers and its
 * shared services for sync, undo, journaling and change logging. Each manager has its own typed
 * getter, while DbManagersList and ManagerByID give access through the common IDbDataManager type,
 * the latter keyed by NextDbUtil.TableID. All properties are get-only. The sync manager and the
 * exception notifyee are replaced through explicit Set methods, each read back through its own
 * getter.
 */
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Shared;
using VELBELIO.Shared.Commands;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB
{
	public interface IDbManagersProvider
	{
		bool IsReadOnly { get; }
		bool IsPrivitized { get; }
		/// <summary>
		/// Read-only here; IVelbelioDatabaseNext redeclares Importing with a setter.
		/// </summary>
		bool Importing { get; }

		/// <summary>
		/// Exposes the managers as IDbDataManager, so code acting on every table can loop over one
		/// list instead of naming each typed property.
		/// </summary>
		List<IDbDataManager> DbManagersList { get; }

		IDbPlaceManager DbPlaceManager { get; }
		IDbFactManager DbFactManager { get; }
		IDbRelationshipManager DbRelationshipManager { get; }
		IDbPersonManager DbPersonManager { get; }
		IDbMediaFileManager DbMediaFileManager { get; }
		IDbMediaLinkManager DbMediaLinkManager { get; }
		IDbTagManager DbTagManager { get; }
		IDbTagLinkManager DbTagLinkManager { get; }
		IDbMasterSourceManager DbMasterSourceManager { get; }
		IDbFactTypeManager DbFactTypeManager { get; }
		IDbTaskManager DbTaskManager { get; }
		IDbWebLinkManager DbWebLinkManager { get; }
		IDbRepositoryManager DbRepositoryManager { get; }
		IDbCitationManager DbCitationManager { get; }
		IDbCitationLinkManager DbCitationLinkManager { get; }
		IDbChildRelationshipManager DbChildRelationshipManager { get; }
		IDbPublicationManager DbPublicationManager { get; }
		IDbNoteManager DbNoteManager { get; }
		IDbSettingsManager DbSettingsManager { get; }
		IDbHistoryListManager DbHistoryListManager { get; }
		IDbDeletedManager DbDeletedManager { get; }		
		IDbPersonExternalManager DbPersonExternalManager { get; }
		IDbPersonGroupManager DbPersonGroupManager { get; }
		IDbDynamicFilterManager DbDynamicFilterManager { get; }
		IDbDynamicFilterItemManager DbDynamicFilterItemManager { get; }
		IDbMediaFileOriginalManager DbMediaFileOriginalManager { get; }
		/// <summary>
		/// This and the next property share the type ISearcheServiceHint and differ only by which
		/// property is read.
		/// </summary>
		ISearcheServiceHint DbFamilySearchHintManager { get; }
		ISearcheServiceHint DbFindMyPastHintManager { get; }
		IDbStickyNoteManager DbStickyNoteManager { get; }

		void SetCustomSyncManager(IDbSyncManager syncMgr); 
		IDbSyncManager DbSyncManager { get; }
		IDbUndoManager DbUndoManager { get; }
		ISyncVersionManager SyncVersionManager { get; }
		IJournalProvider JournalProvider { get; }
		Data.DF.DataObjectProvider.Journal.ITreeVaultJournalProvider TreeVaultJournalJournalProvider { get; }
		IDbChangeLogManager DbChangeLogManager { get; }

		/// <summary>
		/// Untyped lookup by table id; callers that need a typed API cast the result or use the
		/// matching property above.
		/// </summary>
		IDbDataManager ManagerByID(NextDbUtil.TableID managerID);
		/// <summary>
		/// IDbDataManager declares the same Set/Get notifyee pair for each single manager.
		/// </summary>
		void SetExceptionNotifyee(IExceptionNotifyee exceptionNotifyee); 
		IExceptionNotifyee GetExceptionNotifyee(); 
		
		IDbContactManager DbContactManager { get; }
		IDbContactDetailManager DbContactDetailManager { get; }
		
		IDbAWNodeManager DbAwNodeManager { get; }
		IDbAWNodeMediaManager DbAwNodeMediaManager { get; }
	}
}
