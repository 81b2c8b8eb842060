// Stand-in for the host CMS kernel (Sitecore.Caching): only what this project calls. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data;
using Sitecore.Sites;

namespace Sitecore.Caching
{
    /// <summary>
    /// A named cache of entries keyed by the key's text; every cache made is known to CacheManager.
    /// </summary>
    public class Cache
    {
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        public Cache(string name)
        {
            Name = name;
            CacheManager.Register(this);
        }

        public string Name { get; private set; }

        public int Count
        {
            get { lock (_entries) return _entries.Count; }
        }

        public void Add(object key, object value)
        {
            lock (_entries) _entries[key.ToString()] = value;
        }

        public bool ContainsKey(object key)
        {
            lock (_entries) return _entries.ContainsKey(key.ToString());
        }

        public void Remove(object key)
        {
            lock (_entries) _entries.Remove(key.ToString());
        }

        public void Clear()
        {
            lock (_entries) _entries.Clear();
        }

        protected void RemoveKeys(Func<string, bool> match)
        {
            lock (_entries)
            {
                foreach (string key in _entries.Keys.Where(match).ToList())
                    _entries.Remove(key);
            }
        }
    }

    public class CustomCache : Cache
    {
        public CustomCache(string name) : base(name)
        {
        }

        public void RemovePrefix(string prefix)
        {
            RemoveKeys(key => key.StartsWith(prefix, StringComparison.Ordinal));
        }

        public void RemoveKeysContaining(string text)
        {
            RemoveKeys(key => key.Contains(text));
        }
    }

    public class ItemCache : CustomCache
    {
        public ItemCache(string name) : base(name)
        {
        }

        public void RemoveItem(ID id)
        {
            Remove(id);
        }
    }

    public class DataCache : CustomCache
    {
        public DataCache(string name) : base(name)
        {
        }

        public void RemoveItemInformation(ID id)
        {
            Remove(id);
        }
    }

    public class HtmlCache : CustomCache
    {
        public HtmlCache(string name) : base(name)
        {
        }
    }

    public static class CacheManager
    {
        private static readonly List<Cache> _caches = new List<Cache>();
        // One cache of security access checks for all databases; its keys start with the database name.
        private static readonly CustomCache _accessResultCache = new CustomCache("AccessResultCache");

        internal static void Register(Cache cache)
        {
            lock (_caches) _caches.Add(cache);
        }

        public static Cache[] GetAllCaches()
        {
            lock (_caches) return _caches.ToArray();
        }

        public static void ClearAllCaches()
        {
            foreach (Cache cache in GetAllCaches())
                cache.Clear();
        }

        public static Cache GetAccessResultCache()
        {
            return _accessResultCache;
        }

        public static Cache GetPathCache(Database database)
        {
            return database.Caches.PathCache;
        }

        public static HtmlCache GetHtmlCache(SiteContext site)
        {
            return site.SiteInfo.HtmlCache;
        }
    }
}
