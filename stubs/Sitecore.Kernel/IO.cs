// Stand-in for the host CMS kernel (Sitecore.IO, Sitecore.Zip): only what this project calls, handed on to
// System.IO.Compression. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Sitecore.IO
{
    public static class FileUtil
    {
        private static readonly Dictionary<string, object> _locks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Writes the files, each under its own name, into a new zip file; returns the zip's path on disk.
        /// </summary>
        public static string ZipFiles(string zipFileName, string[] files)
        {
            zipFileName = MainUtil.MapPath(zipFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(zipFileName));
            using (ZipArchive archive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    string fileName = MainUtil.MapPath(file);
                    archive.CreateEntryFromFile(fileName, Path.GetFileName(fileName));
                }
            }
            return zipFileName;
        }

        public static string MakePath(string path1, string path2, char separator)
        {
            return path1.TrimEnd('/', '\\') + separator + path2.TrimStart('/', '\\');
        }

        /// <summary>
        /// The file name itself when no such file exists, else "name_N.ext" with the first free N.
        /// </summary>
        public static string GetUniqueFilename(string filename)
        {
            string unique = filename;
            for (int n = 1; File.Exists(unique); n++)
                unique = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + "_" + n + Path.GetExtension(filename));
            return unique;
        }

        public static object GetFileLock(string filename)
        {
            lock (_locks)
            {
                object fileLock;
                if (!_locks.TryGetValue(filename, out fileLock))
                    _locks[filename] = fileLock = new object();
                return fileLock;
            }
        }

        public static void CreateFile(string filename, Stream stream, bool overwrite)
        {
            using (stream)
            using (FileStream file = new FileStream(filename, overwrite ? FileMode.Create : FileMode.CreateNew))
            {
                stream.CopyTo(file);
            }
        }
    }
}

namespace Sitecore.Zip
{
    public class ZipReader : IDisposable
    {
        private readonly ZipArchive _archive;

        public ZipReader(string fileName)
        {
            _archive = ZipFile.OpenRead(fileName);
        }

        public IEnumerable<ZipEntry> Entries
        {
            get { return _archive.Entries.Select(entry => new ZipEntry(entry)).ToList(); }
        }

        public ZipEntry GetEntry(string name)
        {
            ZipArchiveEntry entry = _archive.GetEntry(name);
            return entry == null ? null : new ZipEntry(entry);
        }

        public void Dispose()
        {
            _archive.Dispose();
        }
    }

    public class ZipEntry
    {
        private readonly ZipArchiveEntry _entry;

        internal ZipEntry(ZipArchiveEntry entry)
        {
            _entry = entry;
        }

        public string Name
        {
            get { return _entry.FullName; }
        }

        public bool IsDirectory
        {
            get { return _entry.FullName.EndsWith("/"); }
        }

        public Stream GetStream()
        {
            return _entry.Open();
        }
    }
}
