// Stand-in for the host CMS kernel (Sitecore.Data): only what this project calls. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Caching;
using Sitecore.Data.Engines;

namespace Sitecore.Data
{
    /// <summary>
    /// An item id: a GUID written as "{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}".
    /// </summary>
    public class ID
    {
        private readonly Guid _guid;

        public ID(Guid guid)
        {
            _guid = guid;
        }

        public static ID Parse(string value)
        {
            return new ID(new Guid(value));
        }

        public static bool IsNullOrEmpty(ID id)
        {
            return ReferenceEquals(id, null) || id._guid == Guid.Empty;
        }

        public override bool Equals(object obj)
        {
            ID other = obj as ID;
            return other != null && other._guid == _guid;
        }

        public override int GetHashCode()
        {
            return _guid.GetHashCode();
        }

        public override string ToString()
        {
            return _guid.ToString("B").ToUpperInvariant();
        }
    }

    /// <summary>
    /// A database by name with its caches and engines; it holds no items.
    /// </summary>
    public class Database
    {
        public Database(string name)
        {
            Name = name;
            Caches = new DatabaseCaches(name);
            Engines = new DatabaseEngines();
        }

        public string Name { get; private set; }

        public DatabaseCaches Caches { get; private set; }

        public DatabaseEngines Engines { get; private set; }
    }

    public class DatabaseCaches
    {
        public DatabaseCaches(string databaseName)
        {
            ItemCache = new ItemCache("ItemCache(" + databaseName + ")");
            DataCache = new DataCache("DataCache(" + databaseName + ")");
            StandardValuesCache = new CustomCache("StandardValuesCache(" + databaseName + ")");
            PathCache = new CustomCache("PathCache(" + databaseName + ")");
            // Reached only through CacheManager.GetAllCaches, by its name.
            new Cache("Prefetch data(" + databaseName + ")");
        }

        public ItemCache ItemCache { get; private set; }

        public DataCache DataCache { get; private set; }

        public Cache StandardValuesCache { get; private set; }

        internal Cache PathCache { get; private set; }
    }

    public class DatabaseEngines
    {
        public DatabaseEngines()
        {
            HistoryEngine = new HistoryEngine();
            TemplateEngine = new TemplateEngine();
        }

        public HistoryEngine HistoryEngine { get; private set; }

        public TemplateEngine TemplateEngine { get; private set; }
    }
}

namespace Sitecore.Data.Engines
{
    /// <summary>
    /// The history of a database; Storage is null for a database that keeps no history.
    /// </summary>
    public class HistoryEngine
    {
        public HistoryEngine()
        {
            Storage = new HistoryStorage();
        }

        public HistoryStorage Storage { get; set; }

        public List<HistoryEntry> GetHistory(DateTime from, DateTime to)
        {
            return Storage.GetHistory(from, to);
        }
    }

    /// <summary>
    /// History entries kept in memory.
    /// </summary>
    public class HistoryStorage
    {
        private readonly List<HistoryEntry> _entries = new List<HistoryEntry>();

        public void AddHistoryEntry(HistoryEntry entry)
        {
            lock (_entries) _entries.Add(entry);
        }

        public List<HistoryEntry> GetHistory(DateTime from, DateTime to)
        {
            lock (_entries) return _entries.Where(entry => entry.Created >= from && entry.Created <= to).ToList();
        }
    }

    public class HistoryEntry
    {
        public HistoryEntry(ID itemId, string additionalInfo, DateTime created)
        {
            ItemId = itemId;
            AdditionalInfo = additionalInfo;
            Created = created;
        }

        public ID ItemId { get; private set; }

        public string AdditionalInfo { get; private set; }

        public DateTime Created { get; private set; }
    }

    public class TemplateEngine
    {
        /// <summary>
        /// Drops the cached templates; the stand-in holds none.
        /// </summary>
        public void Reset()
        {
        }
    }
}

namespace Sitecore.Data.Items
{
    public class Item
    {
        public string Name { get; private set; }
    }
}
