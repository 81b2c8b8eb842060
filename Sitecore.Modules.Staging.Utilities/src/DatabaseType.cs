/*
 * Base for the database kinds. It records the root publish target, a type label set by subclasses,
 * and the list of connection strings to describe. Attributes builds a new XML document on every
 * read: a "databases" root with roottarget and type attributes, then one connectionstring element
 * per entry holding the raw text and one child element per parsed key. Subclass constructors set
 * _type and may add more targets; they run after this constructor.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace Sitecore.Modules.Staging.Utilities
{ 
    public abstract class DatabaseType
    {
        public DatabaseType(string publishTarget)
        {
            // Adding the target resolves it through configuration at once, so a missing name fails
            // during construction.
            _connstrings.Add(publishTarget);
            _PublishTarget = publishTarget;
        }
        public DatabaseType()
        {
        }
        public virtual XmlNode Attributes
        {
            get
            {
                XmlHelper xmlH = new XmlHelper("databases");
                xmlH.AddAttribute(xmlH.RootNode, "roottarget", _PublishTarget);
                xmlH.AddAttribute(xmlH.RootNode, "type", _type);
                foreach (ConnectionString connstr in _connstrings)
                {
                    XmlNode cNode = xmlH.AddNode(xmlH.RootNode, "connectionstring");
                    xmlH.AddAttribute(cNode, "target", connstr.PublishTarget);
                    xmlH.AddAttribute(cNode, "connstr", connstr.ToString());
                    NameValueCollection parts = connstr.Parts;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        // Parsed keys such as "data source" contain spaces, which element names
                        // cannot contain, so they are passed through SafeName. AddNode skips empty
                        // or whitespace values, so a key with no value produces no child element.
                        xmlH.AddNode(cNode, SafeName(parts.Keys[i]), parts[i]);
                    }
                }
                return xmlH.RootNode;
            }
        }
        public string PublishTarget
        {
            get { return _PublishTarget; }
        }
        #region Local variables

        protected string _type = string.Empty;
        protected ConnectionStringList _connstrings = new ConnectionStringList();

        protected string _PublishTarget = string.Empty;

        #endregion

        #region Sub methods
        protected virtual string SafeName(string s)
        {
            string r = "";
            // For example, "data source" becomes "data_source" and "1st key" becomes "_1st_key". A
            // leading digit gets a '_' prefix, and every character that is not a letter or digit
            // becomes '_'.
            if (Char.IsDigit(s, 0)) s = "_" + s;
            foreach (char c in s)
            {
                if (!Char.IsLetterOrDigit(c))
                    r += "_";
                else
                    r += c;
            }
            return r.Trim();
        }
        #endregion
    }
}
