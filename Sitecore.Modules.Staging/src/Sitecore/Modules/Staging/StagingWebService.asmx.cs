using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using Veldanex;
using Sitecore;
using Sitecore.Caching;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Engines;
using Sitecore.Data.Items;
using Sitecore.Modules.Staging.Utilities;
using Sitecore.Security;
using Sitecore.Security.Authentication;
using Sitecore.Security.Domains;
using Sitecore.Sites;
using File=System.IO.File;
using StringBuilder=System.Text.StringBuilder;
using System.Security.Cryptography;

namespace Sitecore.Modules.Staging {
    [WebService(Namespace = "http://Sitecore/modules/Staging/API/")]
    public class StagingWebService : System.Web.Services.WebService
    {
        #region Properties

        /// <summary>
        /// The domain which users to use for authenticating returns SQL security or Sitecore 
        /// depending on the hidden setting.
        /// </summary>
        private Domain Shell
        {
            get
            {

            string settingValue = Sitecore.Configuration.Settings.GetSetting("stagingClientDomain", "sitecore");
            return Sitecore.Configuration.Factory.GetDomain(settingValue);
            }
        }


        /// <summary>
        /// Web database. Determined as Staging.Web database which either defaults to 'Web' or 
        /// is determined by hidden setting.
        /// </summary>
        private Database WebDatabase
        {
            get
            {
                string settingValue;
                settingValue = Sitecore.Configuration.Settings.GetSetting("stagingWebDatabase", "web");

                return Sitecore.Configuration.Factory.GetDatabase(settingValue);
            }
        }

        /// <summary>
        /// SiteContext that determines which context should be searched in the context of this web service.
        /// 
        /// The value is determined by a hidden setting named <code>stagingSiteContext</code> defaults to <code>website</code>.
        /// </summary>
        private SiteContext WebContext
        {
            get
            {
                string settingValue;
                settingValue = Sitecore.Configuration.Settings.GetSetting("stagingSiteContext", "website");

                return Factory.GetSite(settingValue);
            }
        }

        /// <summary>
        /// SiteContext that determines which context should be searched in the context of this web service.
        /// 
        /// The value is determined by a hidden setting named <code>stagingSiteContext</code> defaults to <code>modules_shell</code>.
        /// </summary>
        private SiteContext ModulesShellContext
        {
            get
            {
                string settingValue;
                settingValue = Sitecore.Configuration.Settings.GetSetting("stagingSiteContext", "modules_shell");

                return Factory.GetSite(settingValue);
            }
        }

        /// <summary>
        /// SiteContext that determines which context should be searched in the context of this web service.
        /// 
        /// The value is determined by a hidden setting named <code>stagingSiteContext</code> defaults to <code>system</code>.
        /// </summary>
        private SiteContext SystemContext
        {
            get
            {
                string settingValue;
                settingValue = Sitecore.Configuration.Settings.GetSetting("stagingSiteContext", "system");

                return Factory.GetSite(settingValue);
            }
        }

        /// <summary>
        /// SiteContext that determines which context should be searched in the context of this web service.
        /// 
        /// The value is determined by a hidden setting named <code>stagingShellContext</code> defaults to <code>shell</code>.
        /// </summary>
        private SiteContext ShellContext
        {
            get
            {
                string settingValue;
                settingValue = Sitecore.Configuration.Settings.GetSetting("stagingShellContext", "shell");

                return Factory.GetSite(settingValue);
            }
        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        public StagingWebService()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Dispose the web service
        /// </summary>
        /// <param name="disposing">Dispose managed ressources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clears Sitecore cache. Clears all cache when the parameter is set.
        /// </summary>
        /// <param name="ClearAll">Removes complete html cache with recompilation of xslt, and xml data cache. </param>
        /// <param name="lastUpdated">Date and time for last published/updated item(s) This data is used to</param>
        /// <param name="User">Username and password for Sitecore</param>
        /// <returns>Success</returns>
        [WebMethod(Description = "Clears web cache", EnableSession = true)]
		public bool ClearCache(bool ClearAll, DateTime lastUpdated, StagingCredentials User)
        {
            this.CheckLogin(User);
            bool result = true;

            if (ClearAll)
            {
                CacheManager.ClearAllCache(WebContext.Database);

                // Clear cache for the agent's web database (and data might duplicate when it's the shell and web DB)
                if (ShellContext != null && ShellContext.Database != null && ShellContext.Database.Name != WebContext.Database.Name)
                {
                    CacheManager.ClearAllCache(ShellContext.Database);
                }
            }
            else
            {
                CacheManager.IssueCacheCleanup(lastUpdated, WebContext.Database);

                // Clear cache for the agent's web database (and data might duplicate when it's the shell and web DB)
                if (ShellContext != null && ShellContext.Database != null && ShellContext.Database.Name != WebContext.Database.Name)
                {
                    CacheManager.IssueCacheCleanup(lastUpdated, ShellContext.Database);
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads File to WEB server
        /// </summary>
        /// <param name="Destination">Destination</param>
        /// <param name="File">File contents</param>
        /// <param name="append">Append binary content if file already exists</param>
        /// <param name="User">Username and password for Sitecore</param>
        [WebMethod(Description = "Upload file", EnableSession = true)]
        public void Upload(string Destination, byte[] File, bool append, StagingCredentials User)
        {
            CheckLogin(User);

            Destination = MainUtil.MapPath(Destination);
            if (!FileHelper.IsInsideFolder(Destination, MainUtil.MapPath("/")))
                throw new ArgumentException("Destination is outside the site.", "Destination");

            bool inError = false;

            FileStream fs = null;
            if (append)
                fs = new FileStream(Destination, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            else
            {
                FileInfo dirCheck = new FileInfo(Destination);
                if (!dirCheck.Directory.Exists)
                    dirCheck.Directory.Create();

                // We cannot just create a new empty file because of a race condition with the package engine
                // where files can be temporarily locked.
                // Every other approach breaks the content management, which is when we get the new package in the zip file on the filesystem
                // so hence we delete the file ourselves just before processing the package.

                // Delete the file manually and create a new one
                DeleteFile(Destination);

                fs = new FileStream(Destination, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            }

            try
            {
                fs.Write(File, 0, File.Length);
            }
            catch (ArgumentNullException)
            {
				inError = true;
                throw new ArgumentNullException("File", "File buffer is null");
            }
            catch (ArgumentOutOfRangeException)
            {
				inError = true;
                throw new ArgumentOutOfRangeException("Internal error. offset or count is negative.");
            }
            catch (ArgumentException e)
            {
				inError = true;
                throw new ArgumentException("Internal error. File.Length describes an invalid range in array", e);
            }
            catch (IOException e)
            {
				inError = true;
                throw new IOException("IO Error: " + e.Message, e);
            }
            catch (ObjectDisposedException)
            {
				inError = true;
                throw new ObjectDisposedException("fs", "File was closed");
            }
			catch (Exception e)
			{
				inError = true;
				throw new Exception(e.Message, e);
			}
			finally
			{
				fs.Flush();
				fs.Close();

				if (inError)
					DeleteFile(Destination);
			}
		}


		/// <summary>
		/// Download file
		/// </summary>
		/// <param name="Filename">Filname</param>
		/// <param name="Position">Position in the file</param>
		/// <param name="Length">Length to read (determines size of byte[])</param>
		/// <returns>File contents</returns>
		[WebMethod(Description = "Download file", EnableSession = true)]
		public byte[] Download(string Filename, int Position, int Length, StagingCredentials User)
		{
			CheckLogin(User);

			Filename = Sitecore.MainUtil.MapPath(Filename);
			if (!FileHelper.IsInsideFolder(Filename, MainUtil.MapPath("/")))
				throw new ArgumentException("Filename is outside the site.", "Filename");

			byte[] File = new byte[Length];
			FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			try
			{
				fs.Position = Position;
				fs.Read(File, 0, Length);
				return File;
			}
			catch (ArgumentNullException)
			{
				throw new ArgumentNullException("File", "File buffer is null");
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new ArgumentOutOfRangeException("Internal error. offset or count is negative.");
			}
			catch (NotSupportedException)
			{
				throw new NotSupportedException("Internal error. Stream does not support reading.");
			}
			catch (IOException e)
			{
				throw new IOException("IO Error: " + e.Message, e);
			}
			catch (ArgumentException e)
			{
				throw new ArgumentException("Internal error. File.Length describes an invalid range in array", e);
			}
			catch (ObjectDisposedException e)
			{
				throw new ArgumentException("Internal error. Methods were called after the stream was closed.", e);
			}
			finally
			{
				fs.Close();
			}
		}

		/// <summary>
		/// List files in a directory.
		/// </summary>
		/// <param name="Path">Path in which to search for files. (directories are not matched with the mask)</param>
		/// <param name="Mask">Filemask in special format (*|?)</param>
		/// <param name="User">Username and password for Sitecore</param>
		/// <returns>The list as an XmlDocument</returns>
		[WebMethod(Description = "Get list of files", EnableSession = true)]
		public System.Xml.XmlNode List(string Path, string Mask, StagingCredentials User)
		{
			CheckLogin(User);

			if (!FileHelper.IsInsideFolder(MainUtil.MapPath(Path), MainUtil.MapPath("/")))
				throw new ArgumentException("Path is outside the site.", "Path");

			XmlHelper XML = new XmlHelper("list");

			if (Directory.Exists(MainUtil.MapPath(Path)))
			{
				DirectoryInfo info = new DirectoryInfo(MainUtil.MapPath(Path));
				DirectoryInfo[] di = info.GetDirectories();

				foreach (DirectoryInfo d in di)
				{
					XmlNode dirNode = XML.AddNode(XML.RootNode, "dir");
					XML.AddAttribute(dirNode, "name", d.Name);
					XML.AddAttribute(dirNode, "fullname", d.FullName);
				}

				// Now add files
				FileInfo[] fi = info.GetFiles(Mask);

				foreach (FileInfo f in fi)
				{
					XmlNode fileNode = XML.AddNode(XML.RootNode, "file");
					XML.AddAttribute(fileNode, "name", f.Name);
					XML.AddAttribute(fileNode, "fullname", f.FullName);
					XML.AddAttribute(fileNode, "creationtime", DateUtil.ToIsoDate(f.CreationTime));
					XML.AddAttribute(fileNode, "lastwritetime", DateUtil.ToIsoDate(f.LastWriteTime));
					XML.AddAttribute(fileNode, "length", f.Length.ToString());
					XML.AddAttribute(fileNode, "attributes", f.Attributes.ToString());
				}
			}

			return XML.RootNode.Clone();
		}

		/// <summary>
		/// Deletes the file if it exists
		/// </summary>
		/// <param name="Filename">Filename</param>
		private void DeleteFile(string Filename)
		{
            if (File.Exists(Filename))
                File.Delete(Filename);
		}

        /// <summary>
        /// Logs in the user, decrypting the credentials first when they are encrypted
        /// </summary>
        /// <param name="User">Username and password for Sitecore</param>
        /// <returns>True when the login succeeded</returns>
        private bool CheckLogin(StagingCredentials User)
        {
            if (User.isEncrypted)
            {
                User.Username = Encryption.Decrypt(User.Username);
                User.Password = Encryption.Decrypt(User.Password);
            }

            bool loggedIn = AuthenticationManager.Login(User.Username, User.Password);
            if (!loggedIn)
                throw new ApplicationException(string.Format("User {0} cannot login.", User.Username));

            return true;
        }

        /// <summary>
        /// Clears Sitecore caches - blindly
        /// </summary>
        private void ClearHtmlCache()
        {
            // Use context from web site
            HtmlCache cache = Sitecore.Caching.CacheManager.GetHtmlCache(WebContext);
            if (cache != null)
                cache.Clear();
        }

        /// <summary>
        /// Performs datacache cleanup.
        /// 
        /// </summary>
        /// <remarks>
        /// Gets stats.
        /// Selects all ids to clear and puts them in a unique dictionary with a field to indicate a full cache cleanup.
        /// 
        /// In case we encounter an history storage entry indicating that all cache should be cleared the cache is cleared 
        /// right away.
        /// </remarks>
        /// <param name="lastUpdated">Date of last successful publish</param>
        private void ClearDataCache(DateTime lastUpdated)
        {
            bool clearAll;
            var ids = CacheManager.ProcessHistoryStorage(WebDatabase, lastUpdated, out clearAll);

            // Clear all items (or just the specified items)
            if (clearAll)
            {
                // Clear data cache
                WebDatabase.Caches.DataCache.Clear();
            }
            else
            {
                foreach (ID id in ids)
                {
                    WebDatabase.Caches.DataCache.RemoveItemInformation(id);
                }
            }            
        }
    }           


    /// <summary>
    /// Encapsulates the login information for Sitecore security
    /// </summary>
    public class StagingCredentials
    {
        /// <summary>
        /// Username
        /// </summary>
        public string Username = string.Empty;
        /// <summary>
        /// Password
        /// </summary>
        public string Password = string.Empty;
        /// <summary>
        /// Indicates that the Username and Password is encrypted by the Encryption class
        /// </summary>
        public bool isEncrypted = true;
    }
}
