namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the PersonExternal table (ids of people in outside services).</summary>
    public interface IPersonExternalProvider : IDataObjectProvider
    {
        /// <summary>Writes the pending rows of one external provider to the table.</summary>
        void Flush(int providerId);
        string GetExternalId(int providerId, int personId);
    }
}
