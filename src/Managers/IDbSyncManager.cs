using System;
using VELBELIO.Data.DB;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Does not extend IDbDataManager, unlike most managers here.
    /// </summary>
    public interface IDbSyncManager
    {
        bool IsSyncDataAvailable { get; }

        bool IsMediaPresentInArtifactMap(int velbelioId);

        /// <summary>
        /// Maps an int velbelio id to a string amt id.
        /// </summary>
        String GetArtifactAmtIdByVelbelioId(int velbelioId);

        /// <summary>
        /// Returns bool, so callers can see whether the change took effect.
        /// </summary>
        bool ChangeVelbelioIdInArtifactMap(int currentVelbelioId, int newVelbelioId);

        void RemoveAllReferencesFromArtifactRef(string amtID);

        void SetExceptionNotifyee(IExceptionNotifyee notifyee);
    }
}
