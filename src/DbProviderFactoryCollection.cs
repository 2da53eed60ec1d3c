/*
 * Holds the configured factories and rejects any provider that is not a DbProviderFactory, so the
 * typed indexer can cast without failing.
 */
using System;
using System.Configuration.Provider;

namespace VELBELIO.Data.NextDB
{
    public class DbProviderFactoryCollection : ProviderCollection
    {
        public new DbProviderFactory this[string name]
        {
            // A name that is not present gives null.
            get { return (DbProviderFactory)base[name]; }
        }

        public override void Add(ProviderBase provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (!(provider is DbProviderFactory))
            {
                throw new ArgumentException("Invalid provider type", "provider");
            }

            base.Add(provider);
        }
    }
}
