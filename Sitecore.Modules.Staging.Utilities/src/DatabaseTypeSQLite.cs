/*
 * Database type labelled "SQLite" that also describes the "extranet" connection string next to the
 * root target.
 */
namespace Sitecore.Modules.Staging.Utilities
{
    public class DatabaseTypeSQLite : DatabaseType
    {
        public DatabaseTypeSQLite(string PublishTarget)
            : base(PublishTarget)
        {
            _type = "SQLite";
            _connstrings.Add("extranet");
        }
    }
}
