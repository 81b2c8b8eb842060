/*
 * Chooses the DatabaseType subclass from the "database" attribute of the module's configuration
 * node. "sqlite", in any letter case, selects the SQLite type and any other value selects SQL
 * Server. The constructor keeps its choice in Current, while the static method returns a new
 * instance on each call.
 */
using System;
using System.Xml;
using Sitecore.Configuration;

namespace Sitecore.Modules.Staging.Utilities
{
    public class DatabaseTypeFactory
    {
        private DatabaseType _DatabaseType;

        public DatabaseTypeFactory(string PublishTarget)
        {
            XmlNode cfgNode = ConfigReader.GetConfigNode();
            // A configuration node without a "database" attribute throws here.
            string dbType = cfgNode.Attributes["database"].Value;
            if (dbType.ToLower() == "sqlite")
                _DatabaseType = new DatabaseTypeSQLite(PublishTarget);
            else
                _DatabaseType = new DatabaseTypeSQLServer(PublishTarget);
        }

        public DatabaseType Current
        {
            get { return _DatabaseType; }
        }

        public static DatabaseType GetDatabaseType(string PublishTarget)
        {
            XmlNode cfgNode = ConfigReader.GetConfigNode();
            string dbType = cfgNode.Attributes["database"].Value;
            if (dbType.ToLower() == "sqlite")
                return new DatabaseTypeSQLite(PublishTarget);
            else
                return new DatabaseTypeSQLServer(PublishTarget);
        }
    }
}
