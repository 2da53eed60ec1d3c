using System.Configuration;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// The host's "data" configuration section: the storage factories and the name of the default one.
    /// </summary>
    public class DbConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("factories")]
        public ProviderSettingsCollection Factories
        {
            get { return (ProviderSettingsCollection)base["factories"]; }
        }

        [ConfigurationProperty("defaultFactory", DefaultValue = "SQLite")]
        public string DefaultFactory
        {
            get { return (string)base["defaultFactory"]; }
            set { base["defaultFactory"] = value; }
        }
    }
}
