/*
 * Carries the URL of a file to download to subscribers of PDFManager.DownloadFileEvent.
 */
using System;

namespace MobiHybrid.Shared
{
    public class DownloadFileEventArgs : EventArgs
    {
        public string FileUrl { get; set; }
        public DownloadFileEventArgs(string fileUrl)
        {
            FileUrl = fileUrl;
        }
    }
}
