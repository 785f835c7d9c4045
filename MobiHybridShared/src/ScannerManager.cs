/*
 * Connects the native barcode scanner with the web UI. Results and closing travel to the web UI as
 * "Scanner" bridge messages. Open, close and SKU-display requests from the web UI are turned into
 * events that native scanner code subscribes to. Each event is raised only when it has a
 * subscriber, and sender is null for the open and close events.
 */
using System;

namespace MobiHybrid.Shared
{
    public class ScannerManager
    {
        private string _scannerLicenseKeyiOS;

        /// <summary>
        /// The iOS license key can only be written; the Android key has a getter as well.
        /// </summary>
        public string ScannerLicenseKeyiOS { set { _scannerLicenseKeyiOS = value; } }
        public string ScannerLicenseKeyDroid { get; set; }

        /// <summary>
        /// Sends action "handleBarcode" with the scanned text, its symbology and the rapid-scan
        /// flag as a boolean "rapidScanMode" value.
        /// </summary>
        public void DidScanBarcode(string barcode, string symbology, Boolean mode)
        {
            NativeBridgeMessage message =  new NativeBridgeMessage("Scanner");
            message.Data["action"] = "handleBarcode";
            message.Data["barcode"] = barcode;
            message.Data["symbology"] = symbology;
            message.Data["rapidScanMode"] = mode;
            AppContext.NativeBridgeManager.SendMessage(message);
        }

        public void ScannerClosed()
        {
            NativeBridgeMessage message =  new NativeBridgeMessage("Scanner");
            message.Data["action"] = "scannerClosed";
            AppContext.NativeBridgeManager.SendMessage(message);
        }

        /// <summary>
        /// The regex reaches subscribers inside ScannerEventArgs. An empty string is passed when
        /// the web UI sent none.
        /// </summary>
        public void OpenScanner(string OCRRegex)
        {
            if (OpenScannerEvent != null)
            {
                OpenScannerEvent(null, new ScannerEventArgs(OCRRegex));
            }
        }

        public event EventHandler OpenScannerEvent;
        public event EventHandler CloseScannerEvent;

        public void CloseScanner()
        {
            if (CloseScannerEvent != null)
            {
                CloseScannerEvent(null, EventArgs.Empty);
            }
        }

         /// <summary>
         /// The SkuDisplay model is built only when DisplaySkuEvent has a subscriber. SkuFoundFlag
         /// stays the string the web UI sent.
         /// </summary>
         public void HandleSkuDisplay(string Description, string BrandSkuNumber, string ManufacturerName, string ImageUrl, string SkuFoundFlag)
         {
            EventHandler handler = DisplaySkuEvent;

            if (handler != null)
            {
                var skuData = new Models.SkuDisplay
                {
                    Description = Description,
                    BrandSkuNumber = BrandSkuNumber,
                    ManufacturerName = ManufacturerName,
                    ImageUrl = ImageUrl,
                    SkuFoundFlag = SkuFoundFlag
                };
            
                handler(this, new SkuDisplayEventArgs (skuData));
            }
         }

         /// <summary>
         /// Raised with SkuDisplayEventArgs for the native UI to show the scanned SKU.
         /// </summary>
         public event EventHandler DisplaySkuEvent;

    }
}
