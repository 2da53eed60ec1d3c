/*
 * Forwards artifact-map queries to an ISyncProvider. Any DataIsNotAvailableException is turned
 * into a default result, so callers get false or null instead of an exception. IsSyncDataAvailable
 * reads straight through without that handling.
 */
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbSyncManager : IDbSyncManager
    {
        private IVelbelioDatabaseNext _nextDB;
        private ISyncProvider _syncProvider;

        public DbSyncManager(IVelbelioDatabaseNext nextDB, ISyncProvider syncProvider)
        {
            _nextDB = nextDB;
            _syncProvider = syncProvider;
        }

        #region ISyncManager Members

        public bool IsSyncDataAvailable
        {
            // Not wrapped in a try block, so any exception from the provider reaches the caller.
            get { return _syncProvider.IsSyncDataAvailable; }
        }

        public bool IsMediaPresentInArtifactMap(int velbelioId)
        {
            // Stays false when the data is unavailable, so false does not tell the caller whether
            // the media is absent or the data could not be read.
            bool success = false;

            try
            {
                success = _syncProvider.IsMediaPresentInArtifactMap(velbelioId);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return success;
        }

        public bool ChangeVelbelioIdInArtifactMap(int currentVelbelioId, int newVelbelioId)
        {
            // Returns false both when the provider reports failure and when the data is
            // unavailable.
            bool success = false;

            try
            {
                success = _syncProvider.ChangeVelbelioIdInArtifactMap(currentVelbelioId, newVelbelioId);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return success;
        }

        public string GetArtifactAmtIdByVelbelioId(int velbelioId)
        {
            // Stays null when the data is unavailable, so the caller sees the same result as when
            // the provider finds no ID.
            string artifactId = null;

            try
            {
                artifactId = _syncProvider.GetArtifactAmtIdByVelbelioId(velbelioId);
            }
            catch (DataIsNotAvailableException)
            {
            }

            return artifactId;
        }

        public void RemoveAllReferencesFromArtifactRef(string amtID)
        {
            // An unavailable-data exception is swallowed, and the method returns normally without
            // telling the caller whether anything was removed.
            try
            {
                _syncProvider.RemoveAllReferencesFromArtifactRef(amtID);
            }
            catch (DataIsNotAvailableException)
            {
            }
        }

        #endregion
    }
}
