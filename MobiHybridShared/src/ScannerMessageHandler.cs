/*
 * Routes the "Scanner" command to ScannerManager by its "action" value: "open", "displaySku" or
 * "close". Other actions are ignored.
 */
using System;

namespace MobiHybrid.Shared
{
    public class ScannerMessageHandler : NativeBridgeMessageHandler
    {
        protected override string CommandToHandle { get { return "Scanner"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            if ((string)package.Data["action"] == "open")
            {
                var OCR_regex = "";
                // "ocr_regex" is optional, and an empty string stands for no regex. The other keys
                // are read with the indexer and throw if missing.
                if (package.Data.ContainsKey("ocr_regex"))
                {
                    OCR_regex = (String)package.Data["ocr_regex"];
                }
                AppContext.ScannerManager.OpenScanner(OCR_regex);
            }
            else if ((string)package.Data["action"] == "displaySku")
            {
                // All five keys must be present and must be strings or null. The web UI's
                // "SkuFound" key maps to SkuFoundFlag.
                AppContext.ScannerManager.HandleSkuDisplay(
                    (string)package.Data["Description"],
                    (string)package.Data["BrandSkuNumber"],
                    (string)package.Data["ManufacturerName"],
                    (string)package.Data["ImageUrl"],
                    (string)package.Data["SkuFound"]
                    );
            }
            else if ((string)package.Data["action"] == "close")
            {
                AppContext.ScannerManager.CloseScanner();
            }
        }
    }
}
