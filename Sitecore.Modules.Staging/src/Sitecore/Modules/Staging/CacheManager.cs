using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;
using Sitecore.Caching;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Web;

namespace Sitecore.Modules.Staging
{
    /// <summary>
    /// Worker class that uses Sitecore API to process Staging Level 3 caching
    /// </summary>
    public static class CacheManager
	{
        static CacheManager()
        {
            // The static constructor runs once per application domain, so the handler is attached
            // only once.
            ConfigWatcher.ConfigChanged += ConfigWatcher_ConfigChanged;
        }

        /// <summary>
        /// Handles config update event. Force recycling of application when this event is raised
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Event args</param>
	    private static void ConfigWatcher_ConfigChanged(object sender, ConfigChangedEventArgs e)
        {
            // Any config change recycles the application, which rebuilds this static state from
            // the new config.
            HostingEnvironment.InitiateShutdown();
        }

        /// <summary>
        /// Gets the database cache associated with data prefetch functionality
        /// </summary>
        /// <param name="database">Database</param>
        /// <returns>Cache object</returns>
        public static Cache GetPrefetchCache(Database database)
        {
            // There is unfortunately no API to get this cache and so we need to search through all caches to find it.
            Cache[] caches = Sitecore.Caching.CacheManager.GetAllCaches();
            foreach (Cache cache in caches)
            {
                // The prefetch cache is found by name, and the first cache whose name contains the
                // database-specific label is used; null means no such cache exists.
                if (cache.Name.Contains("Prefetch data(" + database.Name + ")"))
                    return cache;
            }
            return null;
        }

        /// <summary>
        /// Clears Path Cache
        /// </summary>
        /// <param name="database">Database</param>
        public static void ClearPathCache(Database database)
        {
            ((CustomCache)Sitecore.Caching.CacheManager.GetPathCache(database)).Clear();
        }

        /// <summary>
        /// Clears Access Result Cache. This is a cache of security access checks.
        /// </summary>
        /// <param name="database">Database</param>
        public static void ClearAccessResultCache(Database database)
        {
            ((CustomCache) Sitecore.Caching.CacheManager.GetAccessResultCache()).RemovePrefix(database.Name);
        }

        /// <summary>
        /// Clears HTML caches
        /// </summary>
        /// <param name="database">Database</param>
        public static void ClearHtmlCaches(Database database)
        {
            // Every configured site's HTML cache is cleared, whatever database that site reads
            // from.
            foreach (SiteInfo siteInfo in Factory.GetSiteInfoList())
            {
                ((CustomCache)siteInfo.HtmlCache).Clear();
            }
            
        }

        /// <summary>
        /// Clears Data and Renderered Item caches
        /// </summary>
        /// <param name="database">Database</param>
        /// <param name="ids">Enumeration of items to clear cache for.</param>
        public static void ClearDataItemCache(Database database, IEnumerable<ID> ids)
        {
            // Get hold of the prefetch data cache
            Cache prefetch = GetPrefetchCache(database);
            foreach (ID id in ids)
            {
                // Null or empty IDs are skipped, so no cache is asked to remove them.
                if (!ID.IsNullOrEmpty(id))
                {
                    // Clean rendered item cache
                    database.Caches.ItemCache.RemoveItem(id);
                    // Clean Workflow-State cache (Calls GetRawWorkflowState) - http://sdn.sitecore.net/Forum/ShowPost.aspx?postid=21896

                    database.Caches.DataCache.RemoveItemInformation(id);
                    // Refresh the standard values cache 
                    ((CustomCache)database.Caches.StandardValuesCache).RemoveKeysContaining(id.ToString());
                    // Refresh the prefetch data cache
                    if (prefetch != null)
                    {
                        // The prefetch cache may not exist for this database, in which case only
                        // the other caches are cleaned.
                        prefetch.Remove(id);
                    }
                    // VersionsCountCache is internal. It might be rebuilt when clearing the item cache though. 
                }
            }
        }

        /// <summary>
        /// Issues cache cleanup based on last publish date and history storage
        /// </summary>
        /// <param name="lastPublishDate">Last publish date</param>
        /// <param name="database">Database</param>
        public static void IssueCacheCleanup(DateTime lastPublishDate, Database database)
        {
            bool clearAll;
            // The set holds each ID once, even when many history entries name the same item.
            var historyIds = new Set<ID>(ProcessHistoryStorage(database, lastPublishDate, out clearAll));

            if (clearAll)
            {
                // The full clear covers everything the per-item branch would clear, so that branch
                // is skipped.
                ClearAllCache(database);
            }
            else
            {
                // Templates caches
                ClearHtmlCaches(database);
                // Entries are removed by the database-name prefix, so access results cached for
                // other databases stay.
                ClearAccessResultCache(database);                                                
                ClearPathCache(database);
                ClearDataItemCache(database, historyIds);
            }
        }

        /// <summary>
        /// Clears all caches
        /// </summary>
        /// <param name="database">Database</param>
        public static void ClearAllCache(Database database)
        {
            // Hack to make API HtmlSweep to work because it uses Sitecore.Context.Database instead 
            // of passed database.
            Context.Database = database;

            // Clear template cache
            database.Engines.TemplateEngine.Reset();

            // Clear cache
            Sitecore.Caching.CacheManager.ClearAllCaches();
        }
        
        /// <summary>
        /// Processes history storage.
        /// </summary>
        /// <remarks>
        /// Selects all ids to clear and puts them in a unique set with a flag to indicate a full cache cleanup.
        /// 
        /// In case we encounter an history storage entry indicating that all cache should be cleared the 
        /// processing stops right away.
        /// </remarks>
        /// <param name="database">Database to process publish history for</param>
        /// <param name="lastPublishDate">Date of last successful publish</param>
        /// <param name="clearAll">[out] Tells if a full cache clear should be issued.</param>
        /// <returns>List of items to clear from cache</returns>
        internal static IEnumerable<ID> ProcessHistoryStorage(Database database, DateTime lastPublishDate, out bool clearAll)
        {
            // Check that history engine is enabled at all at the database level
            if (database.Engines.HistoryEngine.Storage == null)
            {
                // Without history storage there is no record of which items changed, so only a
                // full clear can be relied on.
                clearAll = true;
                return new Set<ID>();
            }

            // Get 1 year in advance
            // Note it's 1 year in advance because the new implementation of GetHistory normally expects
            // the ToDate just to be equal to the current date (possibly time?). The way 
            // the GetHistory'  methods were used earlier was only used as the original API was meant to
            // be used. This will thus work with both the old and the new implementation.
            var entries = database.Engines.HistoryEngine.GetHistory(lastPublishDate, DateTime.UtcNow.AddYears(1).Date);
            // With no entries the result is an empty set and false, and the caller still clears
            // the HTML, access result and path caches.
            clearAll = false;            

            var ids = new Set<ID>();            
          
            foreach (var historyEntry in entries)
            {
               
                // Every entry's item is collected, whether or not it carries a directive.
                ids.Add(historyEntry.ItemId);

                // Check if we got a cleanup directive in the additional info
                if (!historyEntry.AdditionalInfo.StartsWith("#"))
                {
                    continue;
                }

                // Directives are '#'-separated and empty parts are dropped, so "#a#b" and "##a#b#"
                // both yield the parts "a" and "b", and each non-"*" part is parsed as an item ID.
                var addtitionalInfo = historyEntry.AdditionalInfo.Split("#".ToCharArray(),
                                                                        StringSplitOptions.RemoveEmptyEntries);
                foreach (var singleAdditionalInfo in addtitionalInfo)
                {
                    // A "*" part stops the scan at once; the IDs gathered so far are still
                    // returned, but IssueCacheCleanup ignores them once clearAll is set.
                    if (singleAdditionalInfo.Equals("*")) // Cleanup ALL cache
                    {
                        clearAll = true;
                        break;
                    }

                    // Cleanup specific caches
                    ids.Add(ID.Parse(singleAdditionalInfo));
                }

                // The inner break only leaves the part loop, so this second check is what ends the
                // scan of the remaining entries.
                if (clearAll)
                {
                    break;
                }
            }

            // Are we cleaning all or some data caches?
            if (clearAll)
            {
                Log.Debug("STAGING History storage contains 'clear all' entries. Full cleanup issued");
            }
            else
            {
                Log.Debug("STAGING History storage entries grouped: " + ids.Count);
            }

            return ids;
        }

        private static bool IsStandardValue(Item item)
        {
            return string.Compare(item.Name, "__Standard Values", true) == 0;
        }
    }
}
