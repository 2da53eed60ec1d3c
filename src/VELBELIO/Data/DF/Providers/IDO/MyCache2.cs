using System.Collections.Generic;

namespace VELBELIO.Data.DF.Providers.IDO
{
    /// <summary>
    /// Keyed object cache; a missing key reads as default(TValue).
    /// </summary>
    public abstract class MyCache2<TKey, TValue>
    {
        public abstract TValue this[TKey key] { get; }

        /// <summary>
        /// Adds the value or replaces the one cached under the key.
        /// </summary>
        public abstract void Add(TKey key, TValue value);

        public abstract bool Remove(TKey key);

        /// <summary>
        /// Empties the cache when all is true; otherwise drops only entries that are no longer alive.
        /// </summary>
        public abstract void Flush(bool all);

        /// <summary>
        /// A snapshot of the cached keys.
        /// </summary>
        public abstract IEnumerable<TKey> GetKeys();
    }
}
