/*
 * Calls the web methods of StagingWebService directly, each with credentials, and checks login,
 * file transfer kept below the site root, folder listings and cache clearing. Credentials come
 * from User, either as plain text or encrypted with Encryption. The cache tests share state for
 * the whole process: Factory returns the same "web" database every time, and the access result
 * cache is one static cache for all databases. So FillCaches replaces the history storage and
 * refills every cache before each such test, and ClearCache is then judged by which ids Cached
 * still finds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Engines;
using Sitecore.Modules.Staging;
using Veldanex;
using Xunit;

namespace Staging.Tests
{
    /// <summary>
    /// The web methods of a StagingWebService under the site's web.config.
    /// </summary>
    public class WebServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance of this class for each test, so every test gets its own
        /// service.
        /// </summary>
        private readonly StagingWebService _service = new StagingWebService();

        /// <summary>
        /// The encrypted form encrypts both name and password and leaves isEncrypted at its
        /// default; the plain form sets it to false.
        /// </summary>
        private static StagingCredentials User(string password = "staging-secret", bool encrypted = false)
        {
            if (encrypted)
                return new StagingCredentials { Username = Encryption.Encrypt("staging"), Password = Encryption.Encrypt(password) };
            return new StagingCredentials { Username = "staging", Password = password, isEncrypted = false };
        }

        #region Login

        [Theory]
        [InlineData("staging-secret", true, true)]
        [InlineData("staging-secret", false, true)]
        [InlineData("wrong", true, false)]
        public void Login_lets_a_known_user_with_the_right_password_on(string password, bool encrypted, bool allowed)
        {
            // Listing a missing folder still needs the login to succeed, and once logged in it
            // returns an empty "list" element.
            Func<XmlNode> list = () => _service.List("/temp/missing", "*", User(password, encrypted));
            // A wrong password is expected to raise an ApplicationException whose message names
            // the user.
            if (allowed)
                Assert.Equal("list", list().Name);
            else
                Assert.Equal("User staging cannot login.", Assert.Throws<ApplicationException>(list).Message);
        }

        [Fact]
        public void Decrypt_gives_back_non_ascii_text()
        {
            // Round trip of text containing a character outside ASCII.
            Assert.Equal("Jörg", Encryption.Decrypt(Encryption.Encrypt("Jörg")));
        }

        #endregion

        #region Files

        [Fact]
        public void Upload_creates_folders_and_appends()
        {
            string folder = UtilitiesTests.Folder("/temp/upload");
            // The first upload creates the missing folder "new"; the second, with append true,
            // adds to the end of the file, giving "hello world".
            _service.Upload("/temp/upload/new/a.bin", Encoding.ASCII.GetBytes("hello "), false, User());
            _service.Upload("/temp/upload/new/a.bin", Encoding.ASCII.GetBytes("world"), true, User());
            Assert.Equal("hello world", File.ReadAllText(Path.Combine(folder, "new", "a.bin")));
            // A site path that climbs above the root with "/../" is refused with an
            // ArgumentException, and nothing is written outside the base folder.
            Assert.Throws<ArgumentException>(() => _service.Upload("/../outside.bin", Encoding.ASCII.GetBytes("x"), false, User()));
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "outside.bin")));
        }

        [Fact]
        public void Upload_of_a_missing_buffer_removes_the_file()
        {
            string file = Path.Combine(UtilitiesTests.Folder("/temp/upload-null"), "a.bin");
            File.WriteAllText(file, "old");
            // Any exception is accepted; what matters is that the old file is gone afterwards
            // rather than left with stale content.
            Assert.ThrowsAny<Exception>(() => _service.Upload("/temp/upload-null/a.bin", null, false, User()));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void Download_returns_the_bytes_from_the_position()
        {
            File.WriteAllText(Path.Combine(UtilitiesTests.Folder("/temp/download"), "a.txt"), "hello world");
            // Position 6 and count 5 of "hello world" give "world".
            Assert.Equal("world", Encoding.ASCII.GetString(_service.Download("/temp/download/a.txt", 6, 5, User())));
            // A real file is created one folder above the base folder, so the refusal below comes
            // from the path check, not from a missing file.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "outside.txt"), "outside");
            Assert.Throws<ArgumentException>(() => _service.Download("/../outside.txt", 0, 7, User()));
        }

        [Fact]
        public void List_gives_the_folders_and_the_files_that_match_the_mask()
        {
            string folder = UtilitiesTests.Folder("/temp/list");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "abc");
            File.WriteAllText(Path.Combine(folder, "b.bin"), "b");

            XmlNode list = _service.List("/temp/list", "*.txt", User());

            // Subfolders are listed as dir elements whatever the mask, while only files matching
            // "*.txt" get file elements.
            Assert.Equal("sub", list.SelectSingleNode("dir/@name").Value);
            XmlElement file = (XmlElement)list.SelectSingleNode("file");
            Assert.Single(list.SelectNodes("file"));
            Assert.Equal("a.txt", file.GetAttribute("name"));
            // length is the size in bytes, and lastwritetime uses the compact yyyyMMddTHHmmss form
            // of DateUtil.ToIsoDate.
            Assert.Equal("3", file.GetAttribute("length"));
            Assert.Matches(@"^\d{8}T\d{6}$", file.GetAttribute("lastwritetime"));
            // A missing folder gives an empty list rather than an error, and "/.." is refused.
            Assert.Empty(_service.List("/temp/list/missing", "*", User()).ChildNodes);
            Assert.Throws<ArgumentException>(() => _service.List("/..", "*", User()));
        }

        #endregion

        #region ClearCache

        /// <summary>
        /// Published gets a history entry of its own, Named appears only in another entry's
        /// AdditionalInfo after "#", and Other's entry is older than the last publish.
        /// </summary>
        private static readonly ID Published = ID.Parse("{11111111-1111-1111-1111-111111111111}");
        private static readonly ID Named = ID.Parse("{22222222-2222-2222-2222-222222222222}");
        private static readonly ID Other = ID.Parse("{33333333-3333-3333-3333-333333333333}");
        private static readonly ID[] Ids = { Published, Named, Other };

        /// <summary>
        /// Fills every cache of the web database for each id, with a new history storage.
        /// </summary>
        private static Database FillCaches()
        {
            Database web = Factory.GetDatabase("web");
            // A fresh storage drops the entries that earlier tests added to the shared database.
            web.Engines.HistoryEngine.Storage = new HistoryStorage();
            foreach (ID id in Ids)
            {
                web.Caches.ItemCache.Add(id, "item");
                web.Caches.DataCache.Add(id, "data");
                // Standard values are keyed by the id's text followed by a language name.
                web.Caches.StandardValuesCache.Add(id + "en", "standard values");
                Sitecore.Modules.Staging.CacheManager.GetPrefetchCache(web).Add(id, "prefetch");
            }
            Factory.GetSiteInfoList().First().HtmlCache.Add("html", "<p/>");
            // One key per database shows that only the keys of "web" are to be dropped.
            Sitecore.Caching.CacheManager.GetAccessResultCache().Add("web:item", true);
            Sitecore.Caching.CacheManager.GetAccessResultCache().Add("master:item", true);
            Sitecore.Caching.CacheManager.GetPathCache(web).Add("/sitecore/content", Other);
            return web;
        }

        private static bool Cached(Database web, ID id)
        {
            // True while any of the four caches kept per id still holds the id.
            return web.Caches.ItemCache.ContainsKey(id) || web.Caches.DataCache.ContainsKey(id)
                || web.Caches.StandardValuesCache.ContainsKey(id + "en")
                || Sitecore.Modules.Staging.CacheManager.GetPrefetchCache(web).ContainsKey(id);
        }

        [Fact]
        public void ClearCache_removes_the_items_named_by_the_history_since_the_last_publish()
        {
            Database web = FillCaches();
            // A last publish one minute ago puts the two new entries inside the range and Other's
            // entry, a day earlier, outside it.
            DateTime lastPublish = DateTime.UtcNow.AddMinutes(-1);
            web.Engines.HistoryEngine.Storage.AddHistoryEntry(new HistoryEntry(Published, "", DateTime.UtcNow));
            // This entry's own id is not cached; its AdditionalInfo, "#" followed by Named's id,
            // is what gets Named cleared.
            web.Engines.HistoryEngine.Storage.AddHistoryEntry(new HistoryEntry(ID.Parse("{44444444-4444-4444-4444-444444444444}"), "#" + Named, DateTime.UtcNow));
            web.Engines.HistoryEngine.Storage.AddHistoryEntry(new HistoryEntry(Other, "", lastPublish.AddDays(-1)));

            Assert.True(_service.ClearCache(false, lastPublish, User()));

            Assert.False(Cached(web, Published));
            Assert.False(Cached(web, Named));
            Assert.True(web.Caches.ItemCache.ContainsKey(Other) && web.Caches.DataCache.ContainsKey(Other));
            Assert.True(web.Caches.StandardValuesCache.ContainsKey(Other + "en"));
            Assert.True(Sitecore.Modules.Staging.CacheManager.GetPrefetchCache(web).ContainsKey(Other));
            // The HTML cache and the path cache are expected to be emptied whole, while the per-id
            // caches keep Other.
            Assert.Equal(0, Factory.GetSiteInfoList().First().HtmlCache.Count);
            Assert.False(Sitecore.Caching.CacheManager.GetAccessResultCache().ContainsKey("web:item"));
            Assert.True(Sitecore.Caching.CacheManager.GetAccessResultCache().ContainsKey("master:item"));
            Assert.Equal(0, Sitecore.Caching.CacheManager.GetPathCache(web).Count);
        }

        [Theory]
        [InlineData("ClearAll")]
        [InlineData("#*")]
        [InlineData("no history storage")]
        public void ClearCache_clears_everything(string how)
        {
            Database web = FillCaches();
            // An entry whose AdditionalInfo is "#*" stands for clearing everything.
            if (how == "#*")
                web.Engines.HistoryEngine.Storage.AddHistoryEntry(new HistoryEntry(Published, how, DateTime.UtcNow));
            // Without a history storage the changed items cannot be found, so the service is
            // expected to clear everything.
            if (how == "no history storage")
                web.Engines.HistoryEngine.Storage = null;

            Assert.True(_service.ClearCache(how == "ClearAll", DateTime.UtcNow.AddMinutes(-1), User()));

            Assert.False(Ids.Any(id => Cached(web, id)));
            // The access result cache is emptied entirely, including the "master:" key.
            Assert.Equal(0, Sitecore.Caching.CacheManager.GetAccessResultCache().Count);
        }

        #endregion
    }
}
