/*
 * Forwards the "url" value of a "PDF" command to PDFManager.DownloadPDF.
 */
using System;

namespace MobiHybrid.Shared
{
    public class PDFMessageHandler : NativeBridgeMessageHandler
    {
        protected override string CommandToHandle { get { return "PDF"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            var url = (string)package.Data["url"];
            AppContext.PDFManager.DownloadPDF(url);
        }
    }
}
