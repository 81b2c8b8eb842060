// Stand-in for the host CMS kernel (Sitecore, Sitecore.Collections, Sitecore.Diagnostics, Sitecore.Sites,
// Sitecore.Web, Sitecore.Security): only what this project calls. See README.md.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using Sitecore.Caching;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Web;

namespace Sitecore
{
    public static class Context
    {
        public static Database Database { get; set; }
    }

    public static class MainUtil
    {
        /// <summary>
        /// Maps a site path such as "/temp/a.zip" to the disk: in a web request as the host does, else
        /// below the application's base folder. A path that names the disk already (a drive letter or a
        /// backslash) is returned as it is.
        /// </summary>
        public static string MapPath(string path)
        {
            if (path.IndexOf(':') >= 0 || path.IndexOf('\\') >= 0)
                return path;
            // Not HostingEnvironment.IsHosted: under Mono, asking it outside the host swaps the
            // application's configuration for the web host's.
            if (HttpContext.Current != null)
                return HostingEnvironment.MapPath(path);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/'));
        }
    }

    public static class DateUtil
    {
        public static string ToIsoDate(DateTime date)
        {
            return date.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
        }
    }
}

namespace Sitecore.Collections
{
    public class Set<T> : HashSet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> items) : base(items)
        {
        }
    }
}

namespace Sitecore.Diagnostics
{
    public static class Log
    {
        public static void Debug(string message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace Sitecore.Web
{
    /// <summary>
    /// A configured site; its HTML cache is the one of every SiteContext made from it.
    /// </summary>
    public class SiteInfo
    {
        public SiteInfo(string name, string databaseName)
        {
            Name = name;
            DatabaseName = databaseName;
            HtmlCache = new HtmlCache("HtmlCache(" + name + ")");
        }

        public string Name { get; private set; }

        internal string DatabaseName { get; private set; }

        public HtmlCache HtmlCache { get; private set; }
    }
}

namespace Sitecore.Sites
{
    public class SiteContext
    {
        public SiteContext(SiteInfo siteInfo)
        {
            SiteInfo = siteInfo;
        }

        public SiteInfo SiteInfo { get; private set; }

        /// <summary>
        /// The site's database, or null for a site that names none.
        /// </summary>
        public Database Database
        {
            get { return string.IsNullOrEmpty(SiteInfo.DatabaseName) ? null : Factory.GetDatabase(SiteInfo.DatabaseName); }
        }
    }
}

namespace Sitecore.Security.Domains
{
    public class Domain
    {
        public Domain(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace Sitecore.Security.Authentication
{
    public static class AuthenticationManager
    {
        /// <summary>
        /// Checks the pair against the users of the forms authentication credentials in the configuration
        /// (passwordFormat="Clear").
        /// </summary>
        public static bool Login(string userName, string password)
        {
            AuthenticationSection section = (AuthenticationSection)ConfigurationManager.GetSection("system.web/authentication");
            FormsAuthenticationUser user = section.Forms.Credentials.Users[userName];
            return user != null && user.Password == password;
        }
    }
}
