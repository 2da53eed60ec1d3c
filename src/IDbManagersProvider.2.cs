/*
 * Contract for an object that exposes the database's data managers: a typed property per manager,
 * the full manager list, lookup by NextDbUtil.TableID, and IsReadOnly, IsPrivitized and Importing
 * flags.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Data;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using VELBELIO.Shared.Logging;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB
{
	public interface IDbManagersProvider
	{
		bool IsReadOnly { get; }
		bool IsPrivitized { get; }
		/// <summary>
		/// IVelbelioDatabaseNext redeclares Importing with a setter; one public property on an
		/// implementing class satisfies both declarations.
		/// </summary>
		bool Importing { get; }
		List<IDbDataManager> DbManagersList { get; }
		IDbPlaceManager DbPlaceManager { get; }
		/// <summary>
		/// DbPlaceManager.PlaceReferenceCount casts its database to this interface and calls this
		/// manager to count the facts tied to a place.
		/// </summary>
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
		IDbFamilySearchHintManager DbFamilySearchHintManager { get; }

		/// <summary>
		/// DbSyncManager is get-only, and SetCustomSyncManager is the only method here that takes a
		/// manager.
		/// </summary>
		void SetCustomSyncManager(IDbSyncManager syncMgr);
		IDbSyncManager DbSyncManager {get;}

		IDbDataManager ManagerByID(NextDbUtil.TableID managerID);
	}
}
