/*
 * File-system implementation of IPlatformService, with plain text helpers plus a disk cache for
 * web UI resources. Each cached resource is one file, named by the SHA-256 hex of the format tag,
 * build version and URL. A new build version therefore yields new names, and older entries are no
 * longer found. Writing uses a fixed binary layout: format tag, four nullable strings, then
 * length-prefixed content. Reading follows the same order. Lookups hash the URL while writes hash
 * ResourcePath, so the two must be the same string for a cache hit.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MobiHybrid.Shared
{
    public class PlatformServiceShared : IPlatformService
    {
        /// <summary>
        /// Written first in every cache file and part of each hashed name. A file whose first
        /// string differs is treated as a miss.
        /// </summary>
        private const string VERSION_HEADER = "CACHE-1";

        public bool CheckFileExists(string path)
        {
            return File.Exists(path);
        }

        public void CreateFile(string path)
        {
            // File.Create returns an open stream; disposing it at once leaves an empty file and
            // releases the handle.
            File.Create(path).Dispose();
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public string RetrieveTextFromFile(string path)
        {
            return File.ReadAllText(path);
        }

        public void SaveTextFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// Shared Caching
        /// </summary>

        public static void TryCleanupAnyOldSqliteDb()
        {
            try
            {
                var filepathtominidbdeleted = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var litedbdatabasename = "mobi.db3";
                string cachedatabasepath = Path.Combine(filepathtominidbdeleted, litedbdatabasename);
                if (File.Exists(cachedatabasepath))
                    File.Delete(cachedatabasepath);
            }
            catch { }
        }

        string ComputeHashedFilename(string filename)
        {
            // to name the file on disk we use the HASH of the combination of the version and the url so that
            // each file(url request) is set to that build so if we get a new build the url gets a new hash
            var sha256 = SHA256.Create();
            // Encoding.Unicode is UTF-16 little-endian, so the hash covers two bytes per
            // character. The same text hashed as UTF-8 would give a different name.
            var unicodebytes = Encoding.Unicode.GetBytes(filename);
            var hash = sha256.ComputeHash(unicodebytes);
            var hexstringbuilder = new StringBuilder();
            foreach (byte bydata in hash)
                hexstringbuilder.Append(bydata.ToString("x2"));
            return hexstringbuilder.ToString();
        }

        public WebUIBinaryResource GetLatestWebUIBinaryResource(string url, string cacheDirectory, string buildVersion)
        {
            // This must match the name ComputeHashedFilenameFromResource produced at write time,
            // where ResourcePath takes the place of url.
            string hashedfilename = ComputeHashedFilenameFromUrlAndVersion(buildVersion, url);
            string cachedfilepath = Path.Combine(cacheDirectory, hashedfilename);

            if (!File.Exists(cachedfilepath))
            {
                return null;
            }

            WebUIBinaryResource data = null;

            using (FileStream fileStream = File.OpenRead(cachedfilepath))
            using (BinaryReader reader = new BinaryReader(fileStream))
            {
                // A file with another tag counts as a miss. Returning inside the using blocks
                // still disposes both reader and stream.
                if (reader.ReadString() != VERSION_HEADER) return null;

                string buildVersionRead = reader.ReadNullableString();
                string charSetRead = reader.ReadNullableString();
                string contentTypeRead = reader.ReadNullableString();
                string resourcePathRead = reader.ReadNullableString();
                int contentByteLengthRead = reader.ReadInt32();
                // If the file is truncated within the content, ReadBytes returns a shorter array
                // rather than throwing. Truncation earlier, inside the strings, throws
                // EndOfStreamException to the caller.
                byte[] contentRead = reader.ReadBytes(contentByteLengthRead);

                data = new WebUIBinaryResource
                {
                    BuildVersion = buildVersionRead,
                    CharSet = charSetRead,
                    ContentType = contentTypeRead,
                    ResourcePath = resourcePathRead,
                    Content = contentRead
                };
            }

            return data;
        }

        string ComputeHashedFilenameFromUrlAndVersion(string buildVersion, string url)
        {
            string filename = VERSION_HEADER + "_" + buildVersion + "_" + url;
            return ComputeHashedFilename(filename);
        }

        string ComputeHashedFilenameFromResource(WebUIBinaryResource resource)
        {
            string filename = VERSION_HEADER + "_" + resource.BuildVersion + "_" + resource.ResourcePath;
            return ComputeHashedFilename(filename);
        }

        public void AddResourceToCache(WebUIBinaryResource lastResource, string cacheDirectory)
        {
            //make sure the cache dir exists first
            if (!Directory.Exists(cacheDirectory))
            {
                // janky save the latest version to disk
                var versionnumberfile = Path.Combine(cacheDirectory, "versionator.txt");
                // versionator.txt is written only when the directory is newly created, so it holds
                // the build version of the first resource cached into that directory.
                CreateDir(cacheDirectory);
                SaveTextFile(versionnumberfile, lastResource.BuildVersion);
            }

            //get the hashed filename
            string hashedfilename = ComputeHashedFilenameFromResource(lastResource);
            var fullpathtowrite = Path.Combine(cacheDirectory, hashedfilename);

            // OpenWrite overwrites from the start without truncating. Any longer old tail stays
            // after the new data, and the reader ignores it because it stops at the end of the
            // length-prefixed content.
            using (FileStream fileStream = File.OpenWrite(fullpathtowrite))
            using (BinaryWriter writer = new BinaryWriter(fileStream))
            {
                writer.Write(VERSION_HEADER);
                writer.WriteNullableString(lastResource.BuildVersion);
                writer.WriteNullableString(lastResource.CharSet);
                writer.WriteNullableString(lastResource.ContentType);
                writer.WriteNullableString(lastResource.ResourcePath);
                // The length prefix tells the reader how many content bytes follow; Content must
                // not be null.
                writer.Write(lastResource.Content.Length);
                writer.Write(lastResource.Content);
            }
        }

        public void RemoveDir(string cacheDirectory)
        {
            // Recursive delete removes every cached file along with versionator.txt.
            Directory.Delete(cacheDirectory, true);
        }

        public void CreateDir(string cacheDirectory)
        {
            Directory.CreateDirectory(cacheDirectory);
        }
    }

    /// <summary>
    /// Writing nullable strings to binary writer
    /// </summary>
    public static class BinaryReaderWriterExtensions
    {
        public static void WriteNullableString(this BinaryWriter writer, string s)
        {
            // A flag before each string keeps null and empty apart. Null writes a single false
            // byte, while "" writes true followed by a zero length prefix.
            bool b = (s != null);
            writer.Write(b);
            if (b)
                writer.Write(s);
        }
        public static string ReadNullableString(this BinaryReader reader)
        {
            // Must be paired with WriteNullableString. Applied to a plain Write(string), it would
            // read the first length byte as the flag.
            bool b = reader.ReadBoolean();
            string s = null;
            if (b)
                s = reader.ReadString();
            return s;
        }
    }
}
