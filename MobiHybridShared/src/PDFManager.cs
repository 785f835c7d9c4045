/*
 * Hands PDF download requests to native subscribers through DownloadFileEvent, and extracts a file
 * name from an HTTP Content-Disposition header.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MobiHybrid.Shared
{
    public class PDFManager
    {
        public event EventHandler DownloadFileEvent;
        public void DownloadPDF(string pdfUrl)
        {
            EventHandler handler = DownloadFileEvent;
            if (handler != null)
            {
                handler(this, new DownloadFileEventArgs(pdfUrl));
            }
        }

        /// <summary>
        /// For "attachment; filename=report.pdf", the split gives " filename=report.pdf", its
        /// trimmed name matches, and the result is "report.pdf". Quotes around the value are kept,
        /// a "filename*" parameter does not match, and "unknown.pdf" is returned when nothing
        /// matches.
        /// </summary>
        public static string GetPDFFileNameFromResponseHeaders(HttpContentHeaders headers)
        {
            // HttpHeaders.GetValues throws InvalidOperationException when the header is absent, so
            // the header must be present.
            var fileName = headers.GetValues("Content-Disposition").FirstOrDefault();
            var fileNameFinal = "unknown.pdf";
            foreach (var part in fileName.Split(';'))
            {
                var partArray = part.Split('=');
                if (partArray[0].Trim().ToLower() == "filename")
                {
                  fileNameFinal = partArray[1];
                  break;
                }
            }
            return fileNameFinal;
        }
    }
}
