/*
 * Tests the scanner screen without a portal server, acting in place of the capture SDK's
 * callbacks. ScanBarcode calls the listeners the barcode capture holds. CaptureText builds a
 * Java-side text session and calls the listeners held by the Java text capture behind the managed
 * object's Handle. Private views and captures are reached through TestApp.Field by name. Received
 * parses each Proxy(...) call the page got, keeps only Scanner commands and joins their Data
 * values with spaces, so assertions compare short strings such as "scannerClosed".
 */
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Views;
using Evsanix.DataCapture.Barcode.Capture;
using Evsanix.DataCapture.Barcode.Data;
using Evsanix.DataCapture.Core.Data;
using Evsanix.DataCapture.Core.UI;
using Evsanix.DataCapture.Text.Capture;
using MobiHybrid.Droid;
using Newtonsoft.Json.Linq;
using Xunit;
using JavaText = Com.Evsanix.Datacapture.Text.Capture;
using JavaVM = Java.Interop.JavaVM;

namespace MobiHybrid.Tests
{
    public class ScannerTests
    {
        /// <summary>
        /// A raw device "request" carrying the same Scanner open message the page posts. Tests swap
        /// its regex text to send other regexes.
        /// </summary>
        const string OpenRequest = "request {\"Command\":\"Scanner\",\"Data\":{\"action\":\"open\",\"ocr_regex\":\"[A-Z]{3}\"}}";

        /// <summary>
        /// An empty frame object, passed only to fill the frame argument of the listener calls.
        /// </summary>
        sealed class Frame : Java.Lang.Object, IFrameData
        {
        }

        /// <summary>
        /// Opens the scanner with the given regex and grants the camera prompt, so the capture view
        /// is already up when the test starts.
        /// </summary>
        static TestApp Open(string regex = "[A-Z]{3}")
        {
            var app = new TestApp(server: false);
            app.Send("Scanner", new { action = "open", ocr_regex = regex });
            app.Run("grant");
            return app;
        }

        /// <summary>The Scanner messages the page received since mark: their Data values.</summary>
        static string[] Received(TestApp app, int mark) => app.ReceivedSince(mark)
            .Select(l => JObject.Parse(l.Substring(l.IndexOf("Proxy(") + 6).TrimEnd(';', ')')))
            .Where(m => (string)m["Command"] == "Scanner").Select(m => string.Join(" ", m["Data"].Values())).ToArray();

        static BarcodeCapture Barcodes(TestApp app) => app.Field<BarcodeCapture>("barcodeCapture");

        static TextCapture Texts(TestApp app) => app.Field<TextCapture>("textCapture");

        /// <summary>
        /// Only Visible counts as shown; both Invisible and Gone count as hidden.
        /// </summary>
        static bool Shown(TestApp app) => app.Field<DataCaptureView>("dataCaptureView").Visibility == ViewStates.Visible;

        /// <summary>As the licensed SDK does: the listeners the barcode capture holds get a session with the barcodes.</summary>
        static void ScanBarcode(TestApp app, params Barcode[] barcodes)
        {
            // Each listener gets a new session built from the given barcodes. With no barcodes the
            // session list is empty, which the empty-recognition test relies on.
            foreach (var listener in Barcodes(app).Listeners)
            {
                listener.OnBarcodeScanned(Barcodes(app), new BarcodeCaptureSession(new List<Barcode>(barcodes)), new Frame());
            }
        }

        /// <summary>As the licensed SDK does from Java: each listener the Java side holds gets a session with the texts.</summary>
        static void CaptureText(TestApp app, params string[] texts)
        {
            // The session is created on the Java side and wrapped with DoNotTransfer, so the
            // managed wrapper does not take ownership of the handle.
            var session = Java.Lang.Object.GetObject<TextCaptureSession>(JavaVM.NewRef(new JavaText.TextCaptureSession(texts)),
                JniHandleOwnership.DoNotTransfer);
            // The listeners are taken from the Java text capture, not from a managed list. Each
            // one is wrapped back into ITextCaptureListener before it is called.
            foreach (var listener in ((JavaText.TextCapture)JavaVM.Deref(Texts(app).Handle)).Listeners)
            {
                Java.Lang.Object.GetObject<ITextCaptureListener>(JavaVM.NewRef(listener), JniHandleOwnership.DoNotTransfer)
                    .OnTextCaptured(Texts(app), session, new Frame());
            }
        }

        /// <summary>
        /// Reads the regex held by the Java capture settings, that is, the regex actually applied
        /// rather than the one the page asked for.
        /// </summary>
        static string JavaRegex(TestApp app) => ((JavaText.TextCapture)JavaVM.Deref(Texts(app).Handle)).Settings.Regex;

        [Fact]
        public void OpenAsksForTheCameraThenScansABarcodeToThePage()
        {
            using var app = new TestApp(server: false);
            var mark = app.Mark();
            app.Run(OpenRequest);
            Assert.Contains("PERMISSION REQUEST: android.permission.CAMERA (grant or deny)", app.ScreenSince(mark));
            app.Run("grant");
            // After the grant, the capture view is in front with its barcode prompt, and barcode
            // capture is enabled.
            Assert.Matches("^FRONT: DataCaptureView .*messagetext \"Place box over barcode to scan\"", app.LastFront);
            Assert.True(Barcodes(app).Enabled);

            mark = app.Mark();
            ScanBarcode(app, new Barcode("0123", Symbology.Code128));
            // One scan sends a single handleBarcode with the data and symbology. It also hides the
            // view, disables barcode capture and turns the camera off.
            Assert.Equal(new[] { "handleBarcode 0123 Code128 False" }, Received(app, mark));
            Assert.False(Shown(app));
            Assert.False(Barcodes(app).Enabled);
            Assert.Equal("CAMERA: off", app.ScreenSince(mark).Last(l => l.StartsWith("CAMERA")));

            MobiHybrid.Shared.Models.SkuDisplay sku = null;
            MobiHybrid.Shared.AppContext.ScannerManager.DisplaySkuEvent += (s, e) => sku = ((MobiHybrid.Shared.SkuDisplayEventArgs)e).SkuData;
            app.Send("Scanner", new { action = "displaySku", Description = "Bolt", BrandSkuNumber = "0123", ManufacturerName = "Acme", ImageUrl = "b.png", SkuFound = "true" });
            // Every displaySku field must reach DisplaySkuEvent unchanged, including SkuFound as
            // its flag.
            Assert.Equal("Bolt 0123 Acme b.png true", $"{sku.Description} {sku.BrandSkuNumber} {sku.ManufacturerName} {sku.ImageUrl} {sku.SkuFoundFlag}");
        }

        [Fact]
        public void CloseButtonAndBackTellThePageButItsOwnCloseDoesNot()
        {
            using var app = Open();
            // Each pass reopens the scanner and closes it one way. The close button and back send
            // scannerClosed, the page's own close request sends nothing, and all three take the
            // capture view out of the front.
            foreach (var close in new[] { "tap closebt", "back", "request {\"Command\":\"Scanner\",\"Data\":{\"action\":\"close\"}}" })
            {
                app.Run(OpenRequest);
                Assert.StartsWith("FRONT: DataCaptureView", app.LastFront);
                var mark = app.Mark();
                app.Run(close);
                Assert.Equal(close.StartsWith("request") ? new string[0] : new[] { "scannerClosed" }, Received(app, mark));
                Assert.DoesNotContain("DataCaptureView", app.LastFront);
            }
        }

        [Fact]
        public void EmptyRegexOrDeniedCameraShowsAToastAndTellsThePageItClosed()
        {
            using var app = new TestApp(server: false);
            var mark = app.Mark();
            // An empty regex is rejected at open with a toast, and the page is told the scanner
            // closed.
            app.Send("Scanner", new { action = "open", ocr_regex = "" });
            Assert.Contains("TOAST: Error Reading the OCR Configuration", app.ScreenSince(mark));
            Assert.Equal(new[] { "scannerClosed" }, Received(app, mark));

            app.Run(OpenRequest);
            mark = app.Mark();
            // A denied camera prompt also ends with a toast and scannerClosed.
            app.Run("deny");
            Assert.Contains("TOAST: Camera access is required for barcode scanning", app.ScreenSince(mark));
            Assert.Equal(new[] { "scannerClosed" }, Received(app, mark));
        }

        [Fact]
        public void OcrModeUsesThePagesRegexPausesResumesSendsTextAndTogglesTheTorch()
        {
            using var app = Open(@"[A-Z]{3}\d+");
            // Switching to OCR applies the page's regex to the Java settings. It leaves both
            // captures off until resumebt is tapped, and autoSwitch pauses text capture again.
            app.Run("tap ocrButton");
            Assert.Equal(@"[A-Z]{3}\d+", JavaRegex(app));
            Assert.False(Barcodes(app).Enabled);
            Assert.False(Texts(app).Enabled);
            Assert.Contains("resumecontrol [resumebt]", app.LastFront);
            app.Run("tap resumebt");
            Assert.True(Texts(app).Enabled);
            Assert.DoesNotContain("resumecontrol", app.LastFront);
            app.Run("tap autoSwitch");
            Assert.False(Texts(app).Enabled);
            Assert.Contains("resumecontrol [resumebt]", app.LastFront);

            var mark = app.Mark();
            app.Run("tap torchToggle", "tap torchToggle");
            // Two taps on the torch give one on line and then one off line, in that order.
            Assert.Equal(new[] { "TORCH: on", "TORCH: off" }, app.ScreenSince(mark).Where(l => l.StartsWith("TORCH")));

            app.Run("tap resumebt");
            mark = app.Mark();
            CaptureText(app, "ABC123");
            // Captured text is sent with OCR as its symbology, and the view is hidden afterwards.
            Assert.Equal(new[] { "handleBarcode ABC123 OCR False" }, Received(app, mark));
            Assert.False(Shown(app));
        }

        [Fact]
        public void WebUiApiErrorClosesTheScannerWithoutTellingThePage()
        {
            using var app = Open();
            var mark = app.Mark();
            app.Send("WebUiApiError", new { message = "boom" });
            // An API error closes the scanner and returns the app to WebUi mode without any
            // Scanner message to the page.
            Assert.Empty(Received(app, mark));
            Assert.DoesNotContain("DataCaptureView", app.LastFront);
            Assert.Equal(AppMode.WebUi, app.Activity.CurrentAppMode);
        }

        [Fact]
        public void RepeatedOpensAreIgnoredUntilTheScannerClosesThenTheNewRegexApplies()
        {
            using var app = new TestApp(server: false);
            app.Run(OpenRequest, OpenRequest);
            // A second open while the first is pending raises no second permission prompt.
            Assert.Single(Device.Screen, l => l.StartsWith("PERMISSION REQUEST"));
            app.Run("grant", "tap ocrButton", "tap resumebt");

            var open = OpenRequest.Replace("[A-Z]{3}", "[0-9]{4}");
            app.Run(open);
            Assert.True(Texts(app).Enabled);
            // An open sent while text capture is running is ignored, so the old regex stays.
            Assert.Equal("[A-Z]{3}", JavaRegex(app));

            CaptureText(app, "ABC");
            // Once a capture has closed the scanner, the same open works and applies the new
            // regex.
            app.Run(open);
            Assert.StartsWith("FRONT: DataCaptureView", app.LastFront);
            Assert.Equal("[0-9]{4}", JavaRegex(app));
        }

        [Fact]
        public void EmptyRecognitionsAreIgnoredAndTheBarcodeButtonReturnsFromOcr()
        {
            using var app = Open();
            var mark = app.Mark();
            // A session with no barcodes, and a barcode with empty data, are both ignored: capture
            // stays enabled.
            ScanBarcode(app);
            ScanBarcode(app, new Barcode("", Symbology.Code128));
            Assert.True(Barcodes(app).Enabled);
            app.Run("tap ocrButton", "tap resumebt");
            // The text side ignores empty input in the same way, and nothing reaches the page.
            CaptureText(app);
            CaptureText(app, "");
            Assert.True(Texts(app).Enabled);
            Assert.Empty(Received(app, mark));

            app.Run("tap barcodeButton");
            Assert.True(Barcodes(app).Enabled);
            Assert.False(Texts(app).Enabled);
            // Returning from OCR leaves the barcode overlay as the view's only overlay.
            Assert.Equal(new object[] { app.Field<object>("barcodeCaptureOverlay") },
                app.Field<DataCaptureView>("dataCaptureView").Overlays);
        }
    }
}
