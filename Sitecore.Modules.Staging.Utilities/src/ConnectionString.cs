/*
 * Holds a publish target name with its connection string text, and splits that text into key/value
 * pairs once, in the constructor. The text comes from the "target" and "connstr" attributes of an
 * XML node, from the configured connection string with the same name as the target, or directly
 * from the caller. Parts is filled once, so it matches the text given at construction.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Configuration;
using Sitecore.Configuration;

namespace Sitecore.Modules.Staging.Utilities
{ 
    public class ConnectionString
    {
        public ConnectionString(XmlNode node)
        {
            // Attributes[...] returns null for a missing attribute, so a node without "target" or
            // "connstr" throws here.
            _PublishTarget = node.Attributes["target"].Value;
            _ConnectionString = node.Attributes["connstr"].Value;
            _parts = ParseConnectionString(_ConnectionString);
        }
        public ConnectionString(string publishTarget)
        {
            _PublishTarget = publishTarget;
            // The indexer returns null when no connection string has this name, so an unknown
            // target fails here with a NullReferenceException.
            _ConnectionString = ConfigurationManager.ConnectionStrings[publishTarget].ConnectionString;
            _parts = ParseConnectionString(_ConnectionString);
        }
        public ConnectionString(string publishTarget, string connectionString)
        {
            _PublishTarget = publishTarget;
            _ConnectionString = connectionString;
            _parts = ParseConnectionString(_ConnectionString);
        }

        public string PublishTarget
        {
            get { return _PublishTarget; }
        }

        #region Local variables

        private string _PublishTarget = string.Empty;
        private string _ConnectionString = string.Empty;
        private NameValueCollection _parts = new NameValueCollection();

        #endregion

        #region Private methods

        /// <summary>
        /// Splits on ';' and then on '='. A segment is kept only if it has exactly one '=', so
        /// "Data Source=x;User ID=sa;" gives "data source"=x and "user id"=sa, while the empty
        /// segment after a trailing ';' and a value such as "pw=a=b" are dropped. Keys are
        /// lowercased and values are kept as written.
        /// </summary>
        static NameValueCollection ParseConnectionString(string ConnString)
        {
            NameValueCollection X = new NameValueCollection();
            X.Clear();
            string[] ConnBit = ConnString.Split(';');
            foreach (string EachBit in ConnBit)
            {
                string[] Part = EachBit.Split('=');
                if (Part.Length == 2)
                    X.Add(Part[0].ToLower(), Part[1]);
            }

            return X;
        }

        #endregion

        /// <summary>
        /// Declared without override, so this hides object.ToString: only calls made through a
        /// ConnectionString-typed reference return the raw connection text.
        /// </summary>
        public string ToString()
        {
            return _ConnectionString;
        }

        public NameValueCollection Parts
        {
            get { return _parts; }
        }
    }
}
