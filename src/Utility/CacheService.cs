using System.Collections.Generic;

namespace RenteTia.Utility
{
    /// <summary>
    /// Keyed cache that holds at most PreferredCacheCap entries, dropping the least recently
    /// fetched or added ones first. All members share one lock, so worker threads may call them.
    /// </summary>
    public class CacheService<TKey, TValue> where TValue : class
    {
        private readonly object cacheLock = new object();
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Keys ordered from the least to the most recently used.
        /// </summary>
        private readonly List<TKey> recentUse = new List<TKey>();
        private int preferredCacheCap = 100;

        public int PreferredCacheCap
        {
            get { lock (cacheLock) { return preferredCacheCap; } }
            set
            {
                lock (cacheLock)
                {
                    preferredCacheCap = value;
                    DropLeastRecentlyUsed();
                }
            }
        }

        /// <summary>
        /// Returns null when the key is absent.
        /// </summary>
        public TValue FetchFromCache(TKey key)
        {
            lock (cacheLock)
            {
                if (!items.TryGetValue(key, out TValue value))
                {
                    return null;
                }
                MarkUsed(key);
                return value;
            }
        }

        /// <summary>
        /// An existing key is replaced only when replace is true. Returns whether the value was
        /// stored.
        /// </summary>
        public bool AddToCache(TKey key, TValue value, bool replace)
        {
            lock (cacheLock)
            {
                if (items.ContainsKey(key) && !replace)
                {
                    return false;
                }
                items[key] = value;
                MarkUsed(key);
                DropLeastRecentlyUsed();
                return true;
            }
        }

        public bool ItemInCache(TKey key)
        {
            lock (cacheLock) { return items.ContainsKey(key); }
        }

        public void RemoveFromCache(TKey key)
        {
            lock (cacheLock)
            {
                items.Remove(key);
                recentUse.Remove(key);
            }
        }

        /// <summary>
        /// A copy, so callers may remove keys while they walk it.
        /// </summary>
        public List<TKey> GetKeys()
        {
            lock (cacheLock) { return new List<TKey>(items.Keys); }
        }

        private void MarkUsed(TKey key)
        {
            recentUse.Remove(key);
            recentUse.Add(key);
        }

        private void DropLeastRecentlyUsed()
        {
            while (recentUse.Count > 0 && recentUse.Count > preferredCacheCap)
            {
                items.Remove(recentUse[0]);
                recentUse.RemoveAt(0);
            }
        }
    }
}
