namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>The map between media ids of the tree and artifact ids of the online tree copy.</summary>
    public interface ISyncProvider
    {
        bool IsSyncDataAvailable { get; }

        bool IsMediaPresentInArtifactMap(int velbelioId);
        bool ChangeVelbelioIdInArtifactMap(int currentVelbelioId, int newVelbelioId);
        string GetArtifactAmtIdByVelbelioId(int velbelioId);
        void RemoveAllReferencesFromArtifactRef(string amtId);
    }
}
