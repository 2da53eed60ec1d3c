using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// Exports a tree file that need not be open: it is opened read-only through its factory and written
    /// as the database's XML export.
    /// </summary>
    public class SQLiteDataExportProvider : IDataExportProvider
    {
        private readonly DbProviderFactory _factory;
        private readonly string _filename;

        public SQLiteDataExportProvider(DbProviderFactory factory, string filename)
        {
            _factory = factory;
            _filename = filename;
        }

        public bool ExportXml(string xmlFileName)
        {
            IVelbelioDatabaseNext db = _factory.CreateDataProvider(_factory.CreateReadonlyFastStorageProvider(_filename), true);
            try
            {
                return db.ExportXml(xmlFileName);
            }
            finally
            {
                db.Close();
            }
        }
    }
}
