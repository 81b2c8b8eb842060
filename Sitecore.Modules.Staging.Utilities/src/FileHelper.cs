/*
 * Static file utilities: finding the oldest file in a folder, turning site-relative paths into
 * physical ones, copying, deleting, and zipping or unzipping through the Sitecore zip classes. A
 * path that contains '/' is treated as virtual and mapped with MainUtil.MapPath, and any other
 * path is used unchanged. UnzipFile extracts entries into the archive's own folder and skips
 * entries that would resolve outside it.
 */
using System;
using System.IO;
using Sitecore;
using Sitecore.Zip;
using Sitecore.IO;

namespace Sitecore.Modules.Staging.Utilities
{
    /// <summary>
    /// Helper methods for files
    /// </summary>
    public class FileHelper
    {
        public static String[] GetAllFiles(string Path)
        {
            // Lists only files directly in the folder, not in subfolders.
            return Directory.GetFiles(Path);
        }

        public static String GetOldestFile(String[] Files)
        {
            // The start value lies ten years ahead, so the first existing file becomes the first
            // candidate. The comparison is strict, so on equal times the file earlier in the array
            // wins. An empty array returns "".
            DateTime MinDate = DateTime.Now.AddYears(10);
            string sFileName = "";

            foreach (String sFile in Files)
            {
                if (File.GetLastWriteTime(sFile) < MinDate)
                {
                    sFileName = sFile;
                    MinDate = File.GetLastWriteTime(sFile);
                }
            }
            return sFileName;
        }
        public static String GetOldestFile(String Path)
        {
            return GetOldestFile(GetAllFiles(Path));
        }
        /// <summary>
        /// Removes one file
        /// </summary>
        /// <param name="Filename">Name of file to remove</param>
        public static void DeleteFile(string Filename)
        {
            // Mapping happens before the existence check, so a virtual path is tested against its
            // physical location. A missing file is ignored.
            Filename = MakePhysicalFileName(Filename);
            if (File.Exists(Filename))
                File.Delete(Filename);
        }

        public static String MakePhysicalPath(String Path)
        {
            try
            {
                // For example, "/data/staging" becomes its mapped folder with a trailing '\', and
                // "C:\temp" becomes "C:\temp\".
                if (Path.IndexOf("/") > -1)
                    Path = MainUtil.MapPath(Path).Replace("/", "\\");
                if (!Path.EndsWith("\\"))
                    Path += "\\";
                return Path;
            }
            catch
            {
                // If mapping throws, the path is returned as given, without the trailing
                // backslash.
                return Path;
            }
        }
        public static String MakePhysicalFileName(String Filename)
        {
            // Unlike MakePhysicalPath, exceptions from mapping propagate and no trailing separator
            // is added.
            if (Filename.IndexOf("/") > -1)
                Filename = MainUtil.MapPath(Filename).Replace("/", "\\");
            return Filename;
        }

        public static string MakeLogicalPath(string Path)
        {
            // For example, "data/x" becomes "/data/x/", and "" becomes "/".
            if (!Path.StartsWith("/"))
                Path = "/" + Path;
            if (!Path.EndsWith("/"))
                Path = Path + "/";
            return Path;
        }

        public static void Copy(String Src, String Dest)
        {
            // Both paths are mapped first; an existing destination is overwritten.
            File.Copy(MakePhysicalFileName(Src), MakePhysicalFileName(Dest), true);
        }

        public static String ZipFile(String zipFileName, String fileToZip)
        {
            // Zips one file and returns FileUtil.ZipFiles' result unchanged.
            return FileUtil.ZipFiles(zipFileName, new String[] { fileToZip });
        }

        public static void UnzipFile(string zipFileName, bool overwrite)
        {
            UnzipFile(zipFileName, overwrite, false);
        }

        public static void UnzipFile(string zipFileName, bool overwrite, bool skipDirectories)
        {
            #region Code
            // The name is always mapped here, whatever separators it holds.
            zipFileName = MainUtil.MapPath(zipFileName);
            string destinationPath = Path.GetDirectoryName(zipFileName);
            using (ZipReader reader = new ZipReader(zipFileName))
            {
                foreach (ZipEntry entry in reader.Entries)
                {
                    string relativePath = entry.Name;
                    if (skipDirectories)
                    {
                        // Flattening keeps only the file name, so entries with the same name in
                        // different folders resolve to the same target.
                        relativePath = Path.GetFileName(relativePath);
                    }
                    string filename = FileUtil.MakePath(destinationPath, relativePath, '\\');
                    // An entry such as "..\..\x.txt" resolves outside destinationPath and is
                    // skipped without error.
                    if (!IsInsideFolder(filename, destinationPath))
                    {
                        continue;
                    }
                    if (entry.IsDirectory)
                    {
                        if (!skipDirectories)
                        {
                            Directory.CreateDirectory(filename);
                        }
                    }
                    else
                    {
                        if (!overwrite)
                        {
                            filename = FileUtil.GetUniqueFilename(filename);
                        }
                        if (!skipDirectories)
                        {
                            // Creates parent folders for entries whose directory entry did not
                            // come first. This is skipped when flattening because every target
                            // sits in the archive's own folder.
                            Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        }
                        // Taking FileUtil's per-file lock serializes writes to the same path
                        // within the process.
                        lock (FileUtil.GetFileLock(filename))
                        {
                            FileUtil.CreateFile(filename, reader.GetEntry(entry.Name).GetStream(), true);
                        }
                    }
                }
            }
            #endregion
        }
        public static bool IsInsideFolder(string path, string folder)
        {
            // Adding the separator after trimming stops a sibling with the same prefix from
            // matching. For example, "C:\site\data\" is not a prefix of "C:\site\database\x\". A
            // path equal to the folder counts as inside. The comparison ignores case.
            string fullFolder = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        public static void UnzipSingleFile(string zipFileName, string destinationPath)
        {
            // zipFileName is not mapped here, so a physical path is expected.
            using (ZipReader reader = new ZipReader(zipFileName))
            {
                foreach (ZipEntry entry in reader.Entries)
                {
                    // Every file entry is written to the same destinationPath, so when an archive
                    // holds several files the last one written remains.
                    if (!entry.IsDirectory)
                    {
                        lock (FileUtil.GetFileLock(destinationPath))
                        {
                            FileUtil.CreateFile(destinationPath, reader.GetEntry(entry.Name).GetStream(), true);
                        }
                    }
                }
            }
        }
    }
}
