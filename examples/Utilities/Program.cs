using System;
using System.IO;

namespace Sitecore.Modules.Staging.Utilities.Example
{
    /// <summary>
    /// Usage: Utilities.Example.exe TARGET FILE. Prints the database description of the publish target,
    /// reads it back as connection strings, and zips FILE to the site path /temp/example.zip and unzips it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            DatabaseType databaseType = DatabaseTypeFactory.GetDatabaseType(args[0]);
            Console.WriteLine(databaseType.Attributes.OuterXml);

            XmlHelper xml = new XmlHelper();
            xml.AddNode(xml.RootNode, databaseType.Attributes);
            foreach (ConnectionString connectionString in new ConnectionStringList(xml.RootNode))
            {
                Console.WriteLine(connectionString.PublishTarget);
                foreach (string part in connectionString.Parts)
                    Console.WriteLine("  " + part + " = " + connectionString.Parts[part]);
            }

            // A name with "/" is a site path, so a file on disk is named with backslashes, as on Windows.
            string file = Path.GetFullPath(args[1]).Replace('/', '\\');
            string zip = FileHelper.ZipFile("/temp/example.zip", file);
            FileHelper.UnzipFile("/temp/example.zip", true);
            string unzipped = Path.Combine(Path.GetDirectoryName(zip), Path.GetFileName(file));
            Console.WriteLine("Zipped to " + zip + ", unzipped to " + unzipped + " (" + new FileInfo(unzipped).Length + " bytes)");
        }
    }
}
