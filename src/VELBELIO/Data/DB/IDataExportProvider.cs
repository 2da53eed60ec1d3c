namespace VELBELIO.Data.DB
{
    /// <summary>Exports the data of a tree file; made by DbProviderFactory.CreateDataExportProvider.</summary>
    public interface IDataExportProvider
    {
        /// <summary>Writes the tree as XML to xmlFileName.</summary>
        bool ExportXml(string xmlFileName);
    }
}
