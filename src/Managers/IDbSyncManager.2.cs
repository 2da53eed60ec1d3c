/*
 * Declares queries and edits over a map that links numeric Velbelio ids to string artifact ids,
 * plus an availability flag.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbSyncManager
    {
        bool IsSyncDataAvailable { get; }
        bool IsMediaPresentInArtifactMap(int velbelioId);
        string GetArtifactAmtIdByVelbelioId(int velbelioId);
        bool ChangeVelbelioIdInArtifactMap(int currentVelbelioId, int newVelbelioId);
        void RemoveAllReferencesFromArtifactRef(string amtID);
    }
}
