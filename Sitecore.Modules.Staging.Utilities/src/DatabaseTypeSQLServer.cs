/*
 * Database type labelled "SQLServer" that describes only the root publish target's connection
 * string.
 */
namespace Sitecore.Modules.Staging.Utilities
{
    public class DatabaseTypeSQLServer : DatabaseType
    {
        public DatabaseTypeSQLServer(string PublishTarget)
            : base(PublishTarget)
        {
            _type = "SQLServer";
        }
    }
}
