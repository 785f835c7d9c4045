/*
 * One cached web UI response: its raw bytes plus the content type, charset, build version and URL
 * needed to serve it again for that build.
 */
using MobiHybrid.Shared;

namespace MobiHybrid.Shared
{
    public class WebUIBinaryResource
    {
        private int _id;
        public int Id { get { return _id; } }

        public byte[] Content { get; set; }
        public string CharSet { get; set; }
        public string ContentType { get; set; }

        /// <summary>
        /// Compared exactly with WebUIManager.BuildVersion; a cached entry from another build is
        /// never returned.
        /// </summary>
        public string BuildVersion { get; set; }

        // Url
        public string ResourcePath { get; set; }

        /// <summary>
        /// Produces a one-line summary without Content, suitable for logs.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id:{0}, ContentType:{1}, CharSet:{2}, BuildVersion: {3}, ResourcePath:{4}, ",
                Id, ContentType, CharSet, BuildVersion, ResourcePath
                );
        }
    }
}
