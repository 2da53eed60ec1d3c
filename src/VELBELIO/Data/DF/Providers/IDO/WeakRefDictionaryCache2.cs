/*
 * Maps keys to values held only through weak references. Every member takes the same lock on the
 * dictionary. A read that finds a collected value drops that entry and answers null, so a dead
 * entry is never reported as a hit. Cleanup sweeps all dead entries at once; Flush(false) runs
 * that sweep and Flush(true) empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELBELIO.Data.DF.Providers.IDO
{
    /// <summary>
    /// Thread-safe cache that holds its values through weak references, so a value stays cached only
    /// while something else keeps it alive.
    /// </summary>
    public class WeakRefDictionaryCache2<TKey, TValue> : MyCache2<TKey, TValue>, ISupportCleanup
        where TValue : class
    {
        private readonly Dictionary<TKey, WeakReference<TValue>> _items = new Dictionary<TKey, WeakReference<TValue>>();

        public override TValue this[TKey key]
        {
            get
            {
                lock (_items)
                {
                    WeakReference<TValue> reference;
                    TValue value;
                    if (_items.TryGetValue(key, out reference))
                    {
                        if (reference.TryGetTarget(out value))
                            return value;
                        _items.Remove(key);
                    }
                    return null;
                }
            }
        }

        public override void Add(TKey key, TValue value)
        {
            lock (_items)
            {
                // A null value removes the key instead of storing an empty reference, so Add(k,
                // null) acts as Remove(k).
                if (value == null)
                    _items.Remove(key);
                else
                    _items[key] = new WeakReference<TValue>(value);
            }
        }

        public override bool Remove(TKey key)
        {
            lock (_items)
                return _items.Remove(key);
        }

        public override void Flush(bool all)
        {
            if (all)
            {
                lock (_items)
                    _items.Clear();
            }
            else
            {
                Cleanup();
            }
        }

        public override IEnumerable<TKey> GetKeys()
        {
            // A copy is returned so callers can enumerate it outside the lock. The copy may still
            // list keys whose values were collected but not yet swept.
            lock (_items)
                return _items.Keys.ToList();
        }

        public void Cleanup()
        {
            lock (_items)
            {
                TValue value;
                // Dead keys are gathered into a list first, because removing from the dictionary
                // while enumerating it would throw.
                foreach (var key in _items.Where(pair => !pair.Value.TryGetTarget(out value)).Select(pair => pair.Key).ToList())
                    _items.Remove(key);
            }
        }
    }
}
