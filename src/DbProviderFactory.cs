/*
 * Turns the "data" configuration section into a set of named DbProviderFactory instances, each of
 * which creates the storage, data, analyzer and export objects for one kind of database file. The
 * static constructor reads the section once and fills the shared collection. Initialize then gives
 * each factory its file version and revision. GetFactoryForFile asks the factories in turn whether
 * they can open a file and falls back to the "SQLite" entry. GetConverter returns a converter
 * between two descriptors only when one is needed and it reports it can do the work.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Collections.Specialized;
using System.Web.Configuration;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Converters;
using System.Linq;

namespace VELBELIO.Data.NextDB
{
    public abstract class DbProviderFactory : ProviderBase
    {
        // Methods
        public abstract bool CanOpen(string filename);
        public abstract IVelbelioDatabaseNext CreateDataProvider(IVelbelioFileDatabase storage, bool open);
        public abstract IVelbelioFileDatabase CreateStorageProvider(string filename);
        public abstract IVelbelioFileDatabase CreateReadonlyFastStorageProvider(string filename, bool singleThreadMode = true);
        public abstract IDbAnalyzer CreateAnalyzer(bool extended);
        public abstract IDataExportProvider CreateDataExportProvider(string filename);
        public abstract FileDescriptor GetFileDescriptor(string filename);

        // Fields
        private static DbProviderFactoryCollection s_factories;
        public static readonly DbConfigurationSection Settings;
        private int _fileVersion;
        private int _fileRevision;

        // Methods
        static DbProviderFactory()
        {
            // GetSection returns null when there is no "data" section; the collection then stays
            // empty and Default returns null.
            Settings = (DbConfigurationSection)ConfigurationManager.GetSection("data");
            s_factories = new DbProviderFactoryCollection();
            if (Settings != null)
            {
                ProvidersHelper.InstantiateProviders(Settings.Factories, s_factories, typeof(DbProviderFactory));
            }
        }

        // Properties
        public static DbProviderFactory Default
        {
            get
            {
                // ProviderCollection's indexer returns null for a name it does not hold, so a
                // wrong DefaultFactory name also gives null.
                return ((Settings != null) ? s_factories[Settings.DefaultFactory] : null);
            }
        }

        // Methods
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            base.Initialize(name, config);

            // int.Parse throws if the attribute is missing or not an integer; each key is removed
            // after reading so the check below sees only leftovers.
            _fileVersion = int.Parse(config["fileVersion"]);
            config.Remove("fileVersion");

            _fileRevision = int.Parse(config["fileRevision"]);
            config.Remove("fileRevision");

            // Any attribute left after the base class and the two version keys are consumed is
            // rejected.
            if (config.Count > 0)
            {
                throw new ProviderException("Unrecognized attribute: " + config.GetKey(0));
            }
        }

        public FileDescriptor FileDescriptor
        {
            // The two-argument constructor sets Platform to 0, so a factory configured with 3 and
            // 1 reports 3.1.0.
            get { return new FileDescriptor(_fileVersion, _fileRevision); }
        }

        public static DbProviderFactory GetFactoryForFile(string filename)
        {
            DbProviderFactory factory = null;

            // The first factory in enumeration order whose CanOpen returns true wins, even if
            // others could open the file too.
            factory = s_factories.Cast<DbProviderFactory>().FirstOrDefault(x => x.CanOpen(filename));

            if (factory == null)
                factory = s_factories["SQLite"];
            return factory;
        }

        public static FileConverter GetConverter(FileDescriptor sourceVersion, FileDescriptor targetVersion)
        {
            // This uses the value equality of FileDescriptor, so 2.1.0 and another 2.1.0 need no
            // converter.
            if (sourceVersion == targetVersion)
                return null;

            FileConverter converter = new ProcessFileConverter(sourceVersion, targetVersion);
            // Callers get null both when the versions match and when this converter refuses the
            // pair.
            if (converter.CanConvert(sourceVersion, targetVersion))
                return converter;
            else
                return null;
        }

        public virtual Guid GetProjectID(string filename)
        {
            return Guid.Empty;
        }
    }
}
