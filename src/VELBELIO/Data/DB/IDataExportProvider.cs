namespace VELBELIO.Data.DB
{
    /// <summary>Exports the data of a tree file; made by DbProviderFactory.CreateDataExportProvider.</summary>
    public interface IDataExportProvider
    {
    }
}
