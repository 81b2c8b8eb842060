/*
 * Exercises the staging utilities library the way its callers use it: database descriptions built
 * from the site configuration and read back as connection strings, file and zip helpers working on
 * site paths, and the XML builder. Each file test first calls Folder to get its own fresh
 * directory under /temp, then writes into it by appending names to the returned path, so tests
 * never see one another's files or leftovers from earlier runs. Site paths such as
 * "/temp/zip/a.zip" and the disk paths from Folder are used side by side, since the helpers are
 * expected to accept both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using Sitecore.Modules.Staging.Utilities;
using Xunit;

namespace Staging.Tests
{
    /// <summary>
    /// The utilities library called as its callers call it, under the site's web.config.
    /// </summary>
    public class UtilitiesTests
    {
        /// <summary>
        /// SafeName is reached through a subclass so the theory can call it directly; the class
        /// adds nothing else.
        /// </summary>
        private class NamedDatabaseType : DatabaseType
        {
            public string Safe(string name)
            {
                return SafeName(name);
            }
        }

        /// <summary>
        /// A new empty folder at the site path; its name on disk ends in a backslash.
        /// </summary>
        internal static string Folder(string sitePath)
        {
            // Deleting first matters for counts such as the two files expected from GetAllFiles,
            // which leftovers from an earlier run would break.
            string folder = FileHelper.MakePhysicalPath(sitePath);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            return folder;
        }

        #region Database descriptions and connection strings

        [Fact]
        public void DatabaseType_of_the_configuration_describes_its_connection_string()
        {
            // The "web" target is expected to be SQL Server; its description keeps the target and
            // type as attributes and each connection string part as a child element with a safe
            // name, so "Data Source" becomes data_source.
            Assert.IsType<DatabaseTypeSQLServer>(new DatabaseTypeFactory("web").Current);
            XmlNode databases = DatabaseTypeFactory.GetDatabaseType("web").Attributes;

            Assert.Equal("web", databases.Attributes["roottarget"].Value);
            Assert.Equal("SQLServer", databases.Attributes["type"].Value);
            Assert.Single(databases.SelectNodes("connectionstring"));
            Assert.Equal("(local)", databases.SelectSingleNode("connectionstring[@target='web']/data_source").InnerText);
            Assert.Equal("staging", databases.SelectSingleNode("connectionstring/user_id").InnerText);
        }

        [Fact]
        public void ConnectionStringList_reads_back_a_SQLite_description()
        {
            // The description goes under the helper's root node, and that root is what
            // ConnectionStringList reads, as in the example program.
            XmlHelper xml = new XmlHelper();
            xml.AddNode(xml.RootNode, new DatabaseTypeSQLite("web").Attributes);

            ConnectionStringList list = new ConnectionStringList(xml.RootNode);

            List<string> targets = new List<string>();
            foreach (ConnectionString c in list)
                targets.Add(c.PublishTarget);
            // Targets come back in the description's order, and the list is both enumerable and
            // indexable.
            Assert.Equal(new[] { "web", "extranet" }, targets);
            Assert.Equal("extranet", list[1].PublishTarget);
            Assert.Equal("Sitecore_Web", list[0].Parts["database"]);
        }

        [Fact]
        public void ConnectionString_drops_segments_without_one_equals_sign()
        {
            // "trusted" has no equals sign and "a=b=c" has two, so both are dropped; the remaining
            // keys are lowercased and keep their order, while values keep their case.
            ConnectionString c = new ConnectionString("web", "Data Source=db;trusted;a=b=c;User ID=sa");
            Assert.Equal(new[] { "data source", "user id" }, c.Parts.AllKeys);
            Assert.Equal("db", c.Parts["data source"]);
        }

        /// <summary>
        /// A space becomes an underscore, and a name starting with a digit gets a leading
        /// underscore, since an XML element name cannot begin with a digit.
        /// </summary>
        [Theory]
        [InlineData("data source", "data_source")]
        [InlineData("1st key", "_1st_key")]
        public void SafeName_makes_an_element_name(string name, string expected)
        {
            Assert.Equal(expected, new NamedDatabaseType().Safe(name));
        }

        #endregion

        #region Files and zips

        [Fact]
        public void FileHelper_finds_copies_and_deletes_files()
        {
            string folder = Folder("/temp/files");
            File.WriteAllText(folder + "old.txt", "old");
            // Backdating by a day makes old.txt the oldest by last write time, not merely by the
            // order in which the files were written.
            File.SetLastWriteTime(folder + "old.txt", DateTime.Now.AddDays(-1));
            File.WriteAllText(folder + "new.txt", "new");

            Assert.Equal(2, FileHelper.GetAllFiles(folder).Length);
            Assert.Equal("old.txt", Path.GetFileName(FileHelper.GetOldestFile(folder)));
            // An empty list gives an empty string, not null.
            Assert.Equal("", FileHelper.GetOldestFile(new string[0]));
            // Copy takes site paths and overwrites a target that already exists.
            FileHelper.Copy("/temp/files/new.txt", "/temp/files/old.txt");
            Assert.Equal("new", File.ReadAllText(folder + "old.txt"));
            FileHelper.DeleteFile("/temp/files/new.txt");
            Assert.False(File.Exists(folder + "new.txt"));
            // A bare name gets both a leading and a trailing slash.
            Assert.Equal("/temp/", FileHelper.MakeLogicalPath("temp"));
        }

        [Fact]
        public void UnzipFile_unpacks_next_to_the_archive_with_or_without_overwrite()
        {
            string folder = Folder("/temp/zip");
            File.WriteAllText(folder + "a.txt", "zipped");
            // The zip's path on disk is returned and reused below for UnzipSingleFile.
            string zip = FileHelper.ZipFile("/temp/zip/a.zip", "/temp/zip/a.txt");
            // Changing the file after zipping lets the next steps tell whether unzipping overwrote
            // it.
            File.WriteAllText(folder + "a.txt", "changed");

            // Without overwrite, the existing a.txt is kept and the entry is written beside it
            // under another name that still matches a*.txt, hence two such files.
            FileHelper.UnzipFile("/temp/zip/a.zip", false);
            Assert.Equal("changed", File.ReadAllText(folder + "a.txt"));
            Assert.Equal(2, Directory.GetFiles(folder, "a*.txt").Length);

            FileHelper.UnzipFile("/temp/zip/a.zip", true);
            Assert.Equal("zipped", File.ReadAllText(folder + "a.txt"));

            // UnzipSingleFile writes the archive's file to a name the caller chooses.
            FileHelper.UnzipSingleFile(zip, folder + "single.txt");
            Assert.Equal("zipped", File.ReadAllText(folder + "single.txt"));
        }

        [Fact]
        public void UnzipFile_keeps_folders_or_flattens_them_and_skips_entries_outside()
        {
            // The archive sits in a nested folder, so an entry escaping by ".." would still land
            // inside this test's fresh folder, where the check below can find it.
            string folder = Folder("/temp/unzip") + "inside\\";
            Directory.CreateDirectory(folder);
            using (ZipArchive archive = ZipFile.Open(folder + "t.zip", ZipArchiveMode.Create))
            {
                foreach (string name in new[] { "sub/b.txt", "../evil.txt" })
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(name);
            }

            // Entries unpack next to the archive: "sub/b.txt" keeps its folder, and "../evil.txt",
            // which points outside, is expected to be skipped rather than written.
            FileHelper.UnzipFile(folder + "t.zip", true);
            Assert.Equal("sub/b.txt", File.ReadAllText(folder + "sub\\b.txt"));
            Assert.False(File.Exists(folder + "..\\evil.txt"));

            // The third argument flattens entries, so sub/b.txt lands directly beside the archive
            // as b.txt.
            FileHelper.UnzipFile(folder + "t.zip", true, true);
            Assert.Equal("sub/b.txt", File.ReadAllText(folder + "b.txt"));
        }

        #endregion

        [Fact]
        public void XmlHelper_builds_and_saves_indented_utf8()
        {
            XmlHelper xml = new XmlHelper("root");
            XmlNode a = xml.AddNode(xml.RootNode, "a", "text");
            // Whitespace-only text adds no node and returns null, so LastNode still points at "a".
            Assert.Null(xml.AddNode(xml.RootNode, "blank", " "));
            Assert.Same(a, xml.LastNode);
            xml.AddNode(xml.RootNode, "empty");
            XmlDocument other = new XmlDocument();
            other.LoadXml("<imported x=\"1\"><c /></imported>");
            // A node from another document is taken over together with its attribute and child.
            xml.AddNode(xml.RootNode, other.DocumentElement);
            xml.AddAttribute(xml.RootNode, "id", "7");
            Assert.Equal("<root id=\"7\"><a>text</a><empty /><imported x=\"1\"><c /></imported></root>", xml.RootNode.OuterXml);

            string file = Folder("/temp/xml") + "saved.xml";
            xml.Save(file);
            byte[] bytes = File.ReadAllBytes(file);
            // The first three bytes are the UTF-8 byte order mark.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
            // Carriage returns are removed so the two-space indentation check holds with either
            // line ending.
            Assert.Contains("\n  <imported x=\"1\">\n    <c />", Encoding.UTF8.GetString(bytes).Replace("\r", ""));
        }
    }
}
