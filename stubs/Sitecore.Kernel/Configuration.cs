// Stand-in for the host CMS kernel (Sitecore.Configuration): only what this project calls. See README.md.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using Sitecore.Data;
using Sitecore.Security.Domains;
using Sitecore.Sites;
using Sitecore.Web;

namespace Sitecore.Configuration
{
    /// <summary>
    /// Section handler of the &lt;sitecore&gt; configuration section: the section is kept as its XML node.
    /// </summary>
    public class ConfigReader : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }

        public static XmlNode GetConfigNode()
        {
            return ConfigurationManager.GetSection("sitecore") as XmlNode;
        }
    }

    /// <summary>
    /// Reads &lt;settings&gt;&lt;setting name=".." value=".."/&gt; of the &lt;sitecore&gt; section.
    /// </summary>
    public static class Settings
    {
        public static string GetSetting(string name, string defaultValue)
        {
            foreach (XmlElement setting in ConfigReader.GetConfigNode().SelectNodes("settings/setting"))
            {
                if (setting.GetAttribute("name") == name)
                    return setting.GetAttribute("value");
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// Databases and sites of the &lt;sitecore&gt; section; each lives as long as the application.
    /// </summary>
    public static class Factory
    {
        private static readonly Dictionary<string, Database> _databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        private static List<SiteInfo> _sites;

        public static Database GetDatabase(string name)
        {
            lock (_databases)
            {
                Database database;
                if (!_databases.TryGetValue(name, out database))
                    _databases[name] = database = new Database(name);
                return database;
            }
        }

        public static Domain GetDomain(string name)
        {
            return new Domain(name);
        }

        /// <summary>
        /// The site of &lt;sites&gt;&lt;site name=".." database=".."/&gt;, or null for an unknown name.
        /// </summary>
        public static SiteContext GetSite(string name)
        {
            foreach (SiteInfo info in GetSiteInfoList())
            {
                if (string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase))
                    return new SiteContext(info);
            }
            return null;
        }

        public static List<SiteInfo> GetSiteInfoList()
        {
            lock (_databases)
            {
                if (_sites == null)
                {
                    _sites = new List<SiteInfo>();
                    foreach (XmlElement site in ConfigReader.GetConfigNode().SelectNodes("sites/site"))
                        _sites.Add(new SiteInfo(site.GetAttribute("name"), site.GetAttribute("database")));
                }
                return _sites;
            }
        }
    }

    public class ConfigChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raises ConfigChanged when the web.config of the application's folder changes.
    /// </summary>
    public static class ConfigWatcher
    {
        private static readonly FileSystemWatcher _watcher;

        public static event EventHandler<ConfigChangedEventArgs> ConfigChanged;

        static ConfigWatcher()
        {
            _watcher = new FileSystemWatcher(AppDomain.CurrentDomain.BaseDirectory, "web.config");
            _watcher.Changed += OnFileChanged;
            _watcher.Created += OnFileChanged;
            _watcher.Renamed += OnFileChanged;
            _watcher.EnableRaisingEvents = true;
        }

        private static void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            EventHandler<ConfigChangedEventArgs> handler = ConfigChanged;
            if (handler != null)
                handler(sender, new ConfigChangedEventArgs());
        }
    }
}
