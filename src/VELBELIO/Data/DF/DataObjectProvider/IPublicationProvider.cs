namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Publication table.</summary>
    public interface IPublicationProvider : IDataObjectProvider
    {
        long? FindByName(string name);
    }
}
