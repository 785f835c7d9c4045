/*
 * Hosts the app's single screen: a web view running the web UI, a loading overlay, a camera
 * scanner for barcodes and OCR text, and a network-outage panel, all stacked in one
 * RelativeLayout. Which layer shows is decided by bringing a child to the front or toggling its
 * visibility. OnCreate builds the layers, OnResume subscribes to the shared AppContext manager
 * events and loads the login or start page, and OnPause unsubscribes and saves settings. Scanner
 * and PDF requests arrive as events, may wait on a runtime permission, and then run their Impl
 * method. CurrentAppMode and scannerWindowStartupState are shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobiHybrid.Shared;
using Newtonsoft.Json;
using Evsanix.DataCapture.Barcode.Capture;
using Evsanix.DataCapture.Barcode.Data;
using Evsanix.DataCapture.Barcode.UI.Overlay;
using Evsanix.DataCapture.Core.Area;
using Evsanix.DataCapture.Core.Capture;
using Evsanix.DataCapture.Core.Common.Geometry;
using Evsanix.DataCapture.Core.Data;
using Evsanix.DataCapture.Core.Source;
using Evsanix.DataCapture.Core.UI;
using Evsanix.DataCapture.Core.UI.Overlay;
using Evsanix.DataCapture.Core.UI.Viewfinder;
using Evsanix.DataCapture.Text.Capture;
using Evsanix.DataCapture.Text.Data;
using Evsanix.DataCapture.Text.UI;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    /// <summary>
    /// The activity is locked to portrait and is the launcher entry, so it is the screen created
    /// when the app starts. With the no-title-bar theme, the stacked views fill the whole window.
    /// </summary>
    [Activity(Label = "IB", Icon = "@drawable/ic_launcher", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = true)]
    public class MainActivity : Activity, IBarcodeCaptureListener, ITextCaptureListener
    {
		/// <summary>
		/// Active or Paused. Only PauseScanning and ResumeScanning change it. WebUiError reads it,
		/// and because it starts as Active, that check passes whenever scanning has not been
		/// paused.
		/// </summary>
		private ScannerState currentScannerState = ScannerState.Active;
        /// <summary>
        /// Holds the default pattern until ScannerManager_OpenScanner replaces it with the event's
        /// pattern. It is spliced into a JSON string literal in AddScanView and ToggleToOcr.
        /// </summary>
        private string OCRRegex = "[A]{10}";
        /// <summary>
        /// Characters the OCR capture may return. It is sent in the same JSON as OCRRegex each time
        /// the text settings are built.
        /// </summary>
        private string OCRWhiteList = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890-";
        /// <summary>
        /// Kept across openings, so OpenScannerImpl reopens in whichever mode, barcode or OCR, was
        /// last selected.
        /// </summary>
        private ScannerType currentScannerType = ScannerType.Barcode;
        /// <summary>
        /// Holds the requested file path across the storage-permission round trip, so
        /// DownloadPDFImpl can read it whether it is called directly or from
        /// OnRequestPermissionsResult.
        /// </summary>
        private string currentPDFURIState = "";

        /// <summary>
        /// Filled in OnCreate from the manifest meta-data and passed to AppCenter.Start.
        /// </summary>
        public static string appCenterApiKey;

        private RelativeLayout _mainLayout;
        private CustomWebView _webView;
        private ImageView _overlay;
        /// <summary>
        /// The scanner_overlay layout inflated into dataCaptureView. Every scanner button, the auto
        /// switch and the resume control are looked up through this view.
        /// </summary>
        private View _customScannerOverlay;
        /// <summary>
        /// Added last in OnCreate, so it sits on top until the web view is brought forward.
        /// NetworkStatusChanged brings it back to the front when the network drops.
        /// </summary>
        private View _networkOutage;
        /// <summary>
        /// Re-entry guard for OpenScannerImpl. Opening and Open reject a new open. Closing and
        /// Closed allow one.
        /// </summary>
        private ScannerWindowStartupState scannerWindowStartupState = ScannerWindowStartupState.Closed;

        /// <summary>
        /// Request codes passed to RequestPermissions and matched again in
        /// OnRequestPermissionsResult.
        /// </summary>
        private const int PERMISSION_REQUEST_ID_CAMERA = 0;
        private const int PERMISSION_REQUEST_ID_EXTERNAL_STORAGE = 1;
        /// <summary>
        /// One capture context serves both the barcode and text captures. camera stays null if
        /// SetupCamera found no default camera, which is why most calls use camera?.
        /// </summary>
        DataCaptureContext dataCaptureContext;
        Camera camera;
        DataCaptureView dataCaptureView;

        /// <summary>
        /// The barcode and text captures share dataCaptureContext. The toggles keep only one of
        /// them enabled at a time.
        /// </summary>
        BarcodeCapture barcodeCapture;
        BarcodeCaptureOverlay barcodeCaptureOverlay;

        TextCaptureOverlay textCaptureOverlay;
        TextCaptureSettings textCaptureSettings;
        TextCapture textCapture;
		/// <summary>
		/// The cookie header copied from the web view for the most recent PDF request.
		/// </summary>
		private string cookies;
        /// <summary>
        /// Set while a camera-permission dialog is pending, so repeated open events during the
        /// dialog return early instead of asking again. It is cleared in
        /// OnRequestPermissionsResult.
        /// </summary>
        private bool openScannerRequestActive = false;

        /// <summary>
        /// Drives OnBackPressed, OnResume, Reconnect and ShowOverlay. The values are Closed, Login,
        /// WebUi and Scanner.
        /// </summary>
        public AppMode CurrentAppMode { get; set; }
        /// <summary>
        /// Forwarded with OCR results only. OnBarcodeScanned always passes false.
        /// </summary>
        public bool RapidScanModeOn { get; set; }

        protected override async void OnCreate(Bundle bundle)
        {
            AppContext.Logger.Trace("MainActivity", "ONCREATE");
            base.OnCreate(bundle);

            // The key comes from the application's manifest meta-data entry. The analytics and
            // crash services start before any other setup, so later Crashes.TrackError calls have
            // a started client.
            appCenterApiKey = PackageManager.GetApplicationInfo(PackageName, PackageInfoFlags.MetaData).MetaData.GetString("com.welsarix.appcenter.API_KEY");
            AppCenter.Start(appCenterApiKey, typeof(Analytics), typeof(Crashes));

            // Must run before AddScanView, because it sets ScannerManager.ScannerLicenseKeyDroid,
            // which AddScanView uses to create the capture context.
            ReadAppSettings();

            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            _mainLayout = new RelativeLayout(this) { LayoutParameters = layoutParams };

            // Children added later are drawn above earlier ones. The resulting stack is web view,
            // overlay, scanner view, and outage panel on top.
            AddWebView(_mainLayout);
            AddOverlay(_mainLayout);
            await AddScanView(_mainLayout);
            AddNetOutageView(_mainLayout);

            SetContentView(_mainLayout);
            // Without this the outage panel, added last, would cover the web view at startup.
            _mainLayout.BringChildToFront(_webView);

            // Creates the CookieSyncManager instance that OnResume, OnPause and the
            // cookie-flushing handlers reach through CookieSyncManager.Instance, so it must exist
            // before the first resume.
            CookieSyncManager.CreateInstance(this);
        }

        protected override void OnStart()
        {
            AppContext.Logger.Trace("MainActivity", "ONSTART");
            base.OnStart();
        }

        protected override void OnRestart()
        {
            AppContext.Logger.Trace("MainActivity", "ONRESTART");
            base.OnRestart();
        }

        /// <summary>
        /// Order matters here. The web view resumes first. Events are then subscribed, and a fresh
        /// native bridge wraps the current web view. Cookies are synced. A scanner left open is
        /// closed, because OnPause turned its camera off. Settings are restored. Finally a page is
        /// loaded only if none has been loaded yet.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            AppContext.Logger.Trace("MainActivity", $"ONRESUME - CurrentAppMode == {CurrentAppMode.ToString()}");

            _webView.OnResume();
            _webView.ResumeTimers();
            AddEvents();

            // A new bridge is created on each resume. OnDestroy sets it back to null.
            AppContext.NativeBridgeManager.Bridge = new AndroidNativeBridge(_webView);

            CookieSyncManager.Instance.StartSync();
            AppContext.Logger.Trace("MainActivity", "CookieSync");
            CookieSyncManager.Instance.Sync();

            if (CurrentAppMode == AppMode.Scanner)
            {
                // Passing true also calls ScannerManager.ScannerClosed, so the web app learns the
                // scan was abandoned. CloseScanner then returns the mode to WebUi.
                CloseScanner(true);
                _mainLayout.BringChildToFront(_webView);
            }

            PreferenceManager.RestoreAppSettings(this);

            // A start page is chosen only while the web view has no loaded page. Once any URL has
            // loaded, including about:blank, later resumes leave the current page alone.
            if (_webView.OriginalUrl == null)
            {
                // The web UI opens directly when a base address is set and a login cookie exists
                // for it. Otherwise the login page is shown.
                if (!string.IsNullOrEmpty(AppContext.AuthManager.WebUiBase)
                    && CookieUtil.HasLoginCookie(AppContext.AuthManager.WebUiBase))
                {
                    OpenWebUi();
                }
                else
                {
                    OpenLogin();
                }
            }
        }

        /// <summary>
        /// An empty grantResults array, as when the dialog is dismissed, is treated the same as a
        /// denial for both request codes.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            switch (requestCode)
            {
                case PERMISSION_REQUEST_ID_CAMERA:
                    // Cleared whatever the answer, so a later open event can request the
                    // permission again.
                    openScannerRequestActive = false;
                    if (grantResults.Length > 0 &&
                        grantResults[0] == Permission.Granted)
                    {
                        OpenScannerImpl();
                    }
                    else
                    {
                        Toast.MakeText(this, "Camera access is required for barcode scanning", ToastLength.Long).Show();
                        // On a camera denial the web app is told the scanner closed, so it is not
                        // left waiting for a result.
                        CloseScanner(true);
                    }
                    break;
                case PERMISSION_REQUEST_ID_EXTERNAL_STORAGE:
                    if (grantResults.Length > 0 &&
                        grantResults[0] == Permission.Granted)
                    {
                        // Reads the path stored in currentPDFURIState by
                        // PDFManager_DownloadFileEvent before the permission was requested.
                        DownloadPDFImpl();
                    }
                    else
                    {
                        // On a storage denial only a toast is shown. The stored path stays in
                        // place until the next download event overwrites it.
                        Toast.MakeText(this, "Storage access is required to download PDFs", ToastLength.Long).Show();
                    }
                    break;
            }
        }

        protected override void OnPause()
        {
            AppContext.Logger.Trace("MainActivity", "ONPAUSE");
            base.OnPause();

            _webView.OnPause();
            _webView.PauseTimers();
            // The camera is released while in the background; resume closes the scanner.
            camera?.SwitchToDesiredStateAsync(FrameSourceState.Off);

            // Unsubscribing here pairs with AddEvents in OnResume, so manager events that fire
            // while the screen is in the background are not handled.
            RemoveEvents();
            // App settings are saved on every pause. OnResume reads them back through
            // RestoreAppSettings.
            PreferenceManager.PersistAppSettings(this);

            CookieSyncManager.Instance.StopSync();
        }

        protected override void OnStop()
        {
            AppContext.Logger.Trace("MainActivity", "ONSTOP");
            // Suppressed removing things on stop
            base.OnStop();
        }

        /// <summary>
        /// Views are detached from the layout first. The web view is then blanked, cleared,
        /// destroyed and dropped. The bridge is nulled so no message is sent into the destroyed
        /// view.
        /// </summary>
        protected override void OnDestroy()
        {
            AppContext.Logger.Trace("MainActivity", "ONDESTROY");

            _mainLayout.RemoveAllViews();

            _webView.ClearHistory();
            _webView.ClearCache(true);
            _webView.LoadUrl("about:blank");
            _webView.FreeMemory();
            _webView.PauseTimers();
            _webView.RemoveAllViews();
            _webView.Destroy();
            _webView = null;

            AppContext.NativeBridgeManager.Bridge = null;

            _customScannerOverlay.Dispose();
            _customScannerOverlay = null;

            _networkOutage.Dispose();
            _networkOutage = null;

            _overlay.Dispose();
            _overlay = null;

            // Stops the WebUiLoad and overlay-hide timers so their callbacks, which use the web
            // view and overlay, do not fire after teardown.
            CustomTimers.StopAll();

            base.OnDestroy();
        }

        /// <summary>
        /// In Closed or Login mode, back closes the app. In Scanner mode, it closes the scanner and
        /// notifies the web app. In WebUi mode, it is forwarded to the web UI as a NativeBackButton
        /// message.
        /// </summary>
        public override void OnBackPressed()
        {
            AppContext.Logger.Trace("MainActivity", "ONBACKPRESSED");

            if (CurrentAppMode == AppMode.Closed || CurrentAppMode == AppMode.Login)
            {
                Finish();
            }
            else if (CurrentAppMode == AppMode.Scanner)
            {
                CloseScanner(true);
            }
            else
            {
                try
                {
                    AppContext.NativeBridgeManager.SendMessage(new NativeBridgeMessage("NativeBackButton"));
                }
                catch (Exception e)
                {
                    // A failed send is reported to the crash service with a tag and logged. The
                    // exception is not rethrown, so the back press itself never crashes the
                    // activity.
                    var crashProperties = new Dictionary<string, string> { { "errorType", "MainActivity_OnBackPressed_failed" } };
                    Crashes.TrackError(e, crashProperties);
                    AppContext.Logger.Error("Error in MainActivity::OnBackPressed", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs in OnResume and mirrors RemoveEvents in OnPause. Any handler added here must also
        /// be removed there, or each resume would attach it again and it would fire more than once.
        /// </summary>
        private void AddEvents()
        {
            AppContext.Logger.Trace("MainActivity", "ADD EVENTS");
            AppContext.Network.AttemptReconnect += Network_AttemptReconnect;
            AppContext.ScannerManager.OpenScannerEvent += ScannerManager_OpenScanner;
            AppContext.ScannerManager.CloseScannerEvent += ScannerManager_CloseScannerEvent;
            AppContext.AuthManager.LoggedInEvent += AuthManager_LoggedInEvent;
            AppContext.AuthManager.LoggedOutEvent += AuthManager_LoggedOutEvent;
            AppContext.AuthManager.TimedOutEvent += AuthManager_TimedOutEvent;
            AppContext.AuthManager.CustomerSelectedEvent += AuthManager_CustomerSelected;
            AppContext.WebUIManager.ShowLoadingEvent += WebUIManager_ShowLoadingEvent;
            AppContext.WebUIManager.HideLoadingEvent += WebUIManager_HideLoadingEvent;
            AppContext.WebUIManager.ReadyToShowEvent += WebUIManager_ReadyToShowEvent;
            AppContext.WebUIManager.WebUiError += WebUIManager_WebUiError;
            AppContext.WebUIManager.CloseApp += WebUIManager_CloseApp;
            AppContext.WebUIManager.WebUiReady += WebUIManager_WebUiReady;
            AppContext.Network.NetworkStatusChanged += Network_NetworkStatusChanged;
            AppContext.AuthManager.LoginReadyEvent += AuthManager_LoginReadyEvent;
            AppContext.AuthManager.InitialLoginEvent += AuthManager_InitialLoginEvent;
            AppContext.PDFManager.DownloadFileEvent += PDFManager_DownloadFileEvent;
            AppContext.ExternalUriManager.HandleExternalUriEvent += ExternalUriManager_HandleExternalUriEvent;
        }

        private void RemoveEvents()
        {
            AppContext.Logger.Trace("MainActivity", "REMOVE EVENTS");
            AppContext.Network.AttemptReconnect -= Network_AttemptReconnect;
            AppContext.ScannerManager.OpenScannerEvent -= ScannerManager_OpenScanner;
            AppContext.ScannerManager.CloseScannerEvent -= ScannerManager_CloseScannerEvent;
            AppContext.AuthManager.LoggedInEvent -= AuthManager_LoggedInEvent;
            AppContext.AuthManager.LoggedOutEvent -= AuthManager_LoggedOutEvent;
            AppContext.AuthManager.TimedOutEvent -= AuthManager_TimedOutEvent;
            AppContext.AuthManager.CustomerSelectedEvent -= AuthManager_CustomerSelected;
            AppContext.WebUIManager.ShowLoadingEvent -= WebUIManager_ShowLoadingEvent;
            AppContext.WebUIManager.HideLoadingEvent -= WebUIManager_HideLoadingEvent;
            AppContext.WebUIManager.ReadyToShowEvent -= WebUIManager_ReadyToShowEvent;
            AppContext.WebUIManager.WebUiError -= WebUIManager_WebUiError;
            AppContext.WebUIManager.CloseApp -= WebUIManager_CloseApp;
            AppContext.WebUIManager.WebUiReady -= WebUIManager_WebUiReady;
            AppContext.Network.NetworkStatusChanged -= Network_NetworkStatusChanged;
            AppContext.AuthManager.LoginReadyEvent -= AuthManager_LoginReadyEvent;
            AppContext.AuthManager.InitialLoginEvent -= AuthManager_InitialLoginEvent;
            AppContext.PDFManager.DownloadFileEvent -= PDFManager_DownloadFileEvent;
            AppContext.ExternalUriManager.HandleExternalUriEvent -= ExternalUriManager_HandleExternalUriEvent;
        }

        public void AuthManager_LoginReadyEvent(object sender, EventArgs e)
        {
            // HideOverlay only schedules the hide one second later, so the login messaging starts
            // while the spinner is still fading out.
            HideOverlay();
            AppContext.Logger.Trace("MainActivity", "Showing Login");
            AppContext.AuthManager.ShowLoginMessaging();
        }

        private void AuthManager_LoggedInEvent(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "AuthManager_LoggedInEvent");
            // The blank load runs on the UI thread. OpenWebUi queues its start-page load the same
            // way, so the old login page is cleared before the start page is requested.
            RunOnUiThread(() => {
                _webView.LoadUrl("about:blank");
            });
            OpenWebUi();
        }

        private void WebUIManager_WebUiReady(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "WebUIManager_WebUiReady");
            // SendLoginMessage chooses between native login and cookie-based auto login.
            SendLoginMessage();
            // Stops the 60-second timer started in OpenWebUi, so AuthManager.HandleTimeout does
            // not fire once the page has reported ready.
            CustomTimers.StopTimer(TimerType.WebUiLoad);
        }

        private void AuthManager_InitialLoginEvent(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "AuthManager_InitialLoginEvent");
            // Cookies and settings are written out right away after the first login, instead of
            // waiting for the next OnPause.
            CookieSyncManager.Instance.Sync();
            PreferenceManager.PersistAppSettings(this);
        }

        private void WebUIManager_ReadyToShowEvent(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "WebUIManager_ReadyToShowEvent");
            HideOverlay();
        }

        private void AuthManager_CustomerSelected(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", $"AuthManager_CustomerSelected: LastPage = {AppContext.WebUIManager.LastPage}");
            // With no remembered page, only a warning is logged and no navigation happens. The
            // cookie sync below still runs.
            if (!string.IsNullOrEmpty(AppContext.WebUIManager.LastPage))
            {
                AppContext.WebUIManager.ShowLastPage(AppContext.WebUIManager.LastPage);
            }
            else
            {
                AppContext.Logger.Warn("No Last page", "Maybe we should load WebUiStartPage : (which would be here " + AppContext.AuthManager.WebUiStartPage +")");
            }
            CookieSyncManager.Instance.Sync();
        }

        private void AuthManager_TimedOutEvent(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "AuthManager_TimedOutEvent");
            // A timeout while the login page is already showing is treated as an outage, and the
            // outage panel is shown. From any other mode the app switches back to the login page.
            if (CurrentAppMode == AppMode.Login)
            {
                NetworkStatusChanged(NetworkState.Disconnected);
            }
            else
            {
                CurrentAppMode = AppMode.Login;
                OpenLogin();
                RunOnUiThread(() => {});
            }
        }

        private void AuthManager_LoggedOutEvent(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "AuthManager_LoggedOutEvent");
            // While offline the event is ignored, so the outage panel stays up and LastPage is
            // kept.
            if (AppContext.Network.State == NetworkState.Disconnected) return;

            // Clearing LastPage stops a later CustomerSelected event from returning to the
            // previous session's page. The change is persisted right away.
            AppContext.WebUIManager.LastPage = "";
            PreferenceManager.PersistAppSettings(this);
            OpenLogin();
        }

        private void WebUIManager_WebUiError(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "WebUIManager_WebUiError");
            // Because currentScannerState starts as Active, this branch also runs when the scanner
            // is not open, unless scanning was paused. It closes without notifying the web app,
            // hides the overlay and stops the load timer.
            if (currentScannerState == ScannerState.Active)
            {
                CloseScanner(false);
                HideOverlay();
                CustomTimers.StopTimer(TimerType.WebUiLoad);
            }
            // When the error coincides with an outage, the outage panel is brought forward.
            if (AppContext.Network.State == NetworkState.Disconnected)
            {
                NetworkStatusChanged(AppContext.Network.State);
            }
        }

        private void WebUIManager_CloseApp(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "WebUIManager_CloseApp");
            // Setting Closed first makes any ShowOverlay queued afterwards do nothing, because
            // ShowOverlay skips the Closed mode.
            CurrentAppMode = AppMode.Closed;
            Finish();
        }

        private void WebUIManager_HideLoadingEvent(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", $"WebUIManager_HideLoadingEvent");
            HideOverlay();
        }

        private void WebUIManager_ShowLoadingEvent(object sender, ShowLoadingEventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "WebUIManager_ShowLoadingEvent");
            // A null, empty or whitespace message falls back to "Loading...".
            if (String.IsNullOrWhiteSpace(e.Message))
            {
                ShowOverlay("Loading...");
            }
            else
            {
                ShowOverlay(e.Message);
            }
        }

        private void Network_AttemptReconnect(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", $"Network_AttemptReconnect: State: {AppContext.Network.State.ToString()}");
            // Only reloads when the network is not Disconnected. Otherwise the outage panel stays.
            if (AppContext.Network.State != NetworkState.Disconnected)
            {
                Reconnect();
            }
        }

        private void Network_NetworkStatusChanged(object sender, EventArgs e)
        {
            AppContext.Logger.Info("MainActivity", $"Network_NetworkStatusChanged: {AppContext.Network.State}");
            NetworkStatusChanged(AppContext.Network.State);
        }

        private void ScannerManager_CloseScannerEvent(object sender, EventArgs e)
        {
            AppContext.Logger.Trace("MainActivity", "Received Close Scanner Event");
            // Passes false because this close was requested through ScannerManager, so it does not
            // call ScannerClosed back.
            CloseScanner(false);
        }

        private void PDFManager_DownloadFileEvent(object sender, EventArgs e)
        {
            currentPDFURIState = ((DownloadFileEventArgs)e).FileUrl.TrimStart('/');

            // Runtime permission checks apply from API 23 (M) up. Below that, the download starts
            // directly.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (this.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
                {
                    RequestPermissions(
                        new String[]
                        {
                            Android.Manifest.Permission.WriteExternalStorage
                        },
                        PERMISSION_REQUEST_ID_EXTERNAL_STORAGE
                    );
                    // The download continues in OnRequestPermissionsResult once the user answers.
                    return;
                }
            }

            DownloadPDFImpl();
        }

        private void DownloadPDFImpl()
        {
            // Runs on the UI thread. The loading overlay is shown, the URL is built from the
            // stored path, and the web view's cookies for that URL are copied onto a plain HTTP
            // request, so the server sees the same session as the web UI. The native version
            // header is added as well.
            RunOnUiThread(async () =>
            {
                AppContext.WebUIManager.ShowLoading();

                var fileName = currentPDFURIState;
                var url = new Uri(DataCaller.BaseUri, fileName);

                // The app-specific Downloads directory under external storage. The file is written
                // there and then shared through the FileProvider.
                string downloadDir = GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;

                CookieSyncManager.Instance.Sync();
                cookies = CookieManager.Instance.GetCookie(url.ToString());

                // The UI thread does not wait for the download; any failure on the way, from the
                // request to writing the file, hides the overlay and shows the error.
                try
                {
                    using var client = new System.Net.Http.HttpClient();
                    client.DefaultRequestHeaders.Add(AppContext.NativeBridgeManager.NATIVE_VERSION_HEADER_KEY, AppContext.NativeBridgeManager.NativeVersionHeaderValue);
                    var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
                    request.Headers.Add("Cookie", cookies);
                    using var response = await client.SendAsync(request);

                    // A non-success status ends the download with a toast, and nothing is written.
                    if (!response.IsSuccessStatusCode)
                    {
                        AppContext.WebUIManager.HideLoading();
                        Toast.MakeText(this, "Error Downloading PDF", ToastLength.Long).Show();
                        return;
                    }

                    // The continuation runs on a thread-pool thread. That is why the UI work below
                    // is wrapped in RunOnUiThread. If reading the body fails, tsk.Result throws,
                    // the continuation faults, and the await raises the error into the catch
                    // below.
                    await response.Content.ReadAsByteArrayAsync().ContinueWith(tsk =>
                    {
                        var bytes = tsk.Result;

                        // The file name is taken from the response headers. Path.GetFileName keeps
                        // only its last segment, so a header name like x/y.pdf is written as y.pdf
                        // directly in the download directory.
                        var filename = PDFManager.GetPDFFileNameFromResponseHeaders(response.Content.Headers);
						var file = System.IO.Path.Combine(downloadDir, System.IO.Path.GetFileName(filename));
                        System.IO.File.WriteAllBytes(file, bytes);

                        // The authority PackageName + ".provider" must match the FileProvider
                        // declared for this package, or GetUriForFile throws.
                        var uri = FileProvider.GetUriForFile(this, PackageName + ".provider", new Java.IO.File(file));

                        RunOnUiThread(() =>
                        {
                            try
                            {
                                AppContext.WebUIManager.HideLoading();
                                var intent = new Intent(Intent.ActionView, uri);
                                intent.SetDataAndType(uri, "application/pdf");
                                // Grants the viewer read access to the content URI, since the file
                                // lives in this app's storage.
                                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                                StartActivity(intent);
                            }
                            catch (Android.Content.ActivityNotFoundException)
                            {
                                Toast.MakeText(this, "No Application Available to View PDF", ToastLength.Long).Show();
                            }

                            // The completion toast is shown even when no viewer was found, right
                            // after the "No Application" toast.
                            Toast.MakeText(this, "Download Complete...", ToastLength.Long).Show();
                        });
                    });
                }
                catch (Exception)
                {
                    AppContext.WebUIManager.HideLoading();
                    Toast.MakeText(this, "Error Downloading PDF", ToastLength.Long).Show();
                }
            });
        }

        protected void ExternalUriManager_HandleExternalUriEvent(object sender, System.EventArgs e)
        {
            // The URI string is handed to ACTION_VIEW unchanged. Whichever app claims the scheme
            // opens it, and if none does, a toast names the URI.
            var uri = ((HandleUriEventArgs)e).UriString;

            RunOnUiThread(() =>
            {
                try
                {
                    var intent = new Intent(Intent.ActionView);
                    intent.SetData(Android.Net.Uri.Parse(uri));
                    StartActivity(intent);
                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    Toast.MakeText(this, "No application available to handle the request: " + uri, ToastLength.Long).Show();
                }
            });
        }

        protected void ScannerManager_OpenScanner(object sender, EventArgs e)
        {
            // An empty OCR pattern aborts the open. The user sees a toast, and the web app is told
            // the scanner closed.
            var ocr = ((ScannerEventArgs)e).OCRRegEx;

            if (string.IsNullOrEmpty(ocr))
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Error Reading the OCR Configuration", ToastLength.Long).Show();
                });
                CloseScanner(true);
                return;
            }

            // Doubles every backslash so the pattern survives being placed inside a JSON string
            // literal. For example, \d{5} becomes \\d{5} in the JSON, which the parser reads back
            // as \d{5}.
            OCRRegex = ocr.Replace("\\", "\\\\");

            RunOnUiThread(() =>
            {
            });

			// A camera-permission dialog is already pending. Its result handler opens the scanner,
			// so this duplicate request stops here.
			if (openScannerRequestActive)
			{
				return;
			}

            openScannerRequestActive = true;
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (this.CheckSelfPermission(Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
                {
                    RequestPermissions(
                        new String[]
                        {
                            Android.Manifest.Permission.Camera
                        },
                        PERMISSION_REQUEST_ID_CAMERA
                    );
                    return;
                }
            }
            // Reached when the permission is already granted or the OS is below API 23. The flag
            // is cleared because no dialog is pending.
            openScannerRequestActive = false;
            OpenScannerImpl();

        }

        /// <summary>
        /// Marks the scanner Opening, hides the keyboard, switches to Scanner mode, then shows the
        /// capture view on top, turns the camera on and applies the remembered mode. The state
        /// becomes Open after the UI work has been queued, which may be before that work has run.
        /// </summary>
        protected async Task OpenScannerImpl()
        {
            if (scannerWindowStartupState == ScannerWindowStartupState.Opening ||
                scannerWindowStartupState == ScannerWindowStartupState.Open)
            {
                AppContext.Logger.Error("MainViewController", "SCANNER ALREADY OPENED OR OPENING!!! " + scannerWindowStartupState.ToString());
                return;
            }

            scannerWindowStartupState = ScannerWindowStartupState.Opening;

            AppContext.Logger.Trace("MainActivity", "ScannerManager_OpenScanner");

            var inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // The overlay's window token identifies this activity's window, so any soft keyboard
            // open over the web view is dismissed before the camera shows.
            inputMethodManager.HideSoftInputFromWindow(_customScannerOverlay.WindowToken, HideSoftInputFlags.None);

            CurrentAppMode = AppMode.Scanner;
			

            RunOnUiThread(() =>
			{
                dataCaptureView.Visibility = ViewStates.Visible;
                _mainLayout.BringChildToFront(dataCaptureView);
                _mainLayout.RequestLayout();

                var autoMode = _customScannerOverlay.FindViewById<Switch>(Resource.Id.autoSwitch);
                // Reapplies the switch's current state. The toggle call just below then overrides
                // it: barcode mode always starts scanning, while OCR mode starts paused with the
                // resume control shown.
                ToggleAutoScanningModeImpl(autoMode.Checked, false);

                // The camera is turned on here and off again in CloseScanner, the scan callbacks
                // and OnPause. When no camera exists, the call does nothing.
                camera?.SwitchToDesiredStateAsync(FrameSourceState.On);

                if (currentScannerType == ScannerType.Barcode)
                {
                    ToggleToBarcode();
                }
                else
                {
                    ToggleToOcr();
                }

            });
            AppContext.Logger.Trace("MainActivity", "End - ScannerManager_OpenScanner");

            scannerWindowStartupState = ScannerWindowStartupState.Open;
        }

        /// <summary>
        /// Swaps the text overlay for the barcode overlay and enables only barcode capture. Auto
        /// mode is forced on, so barcodes are read as soon as the mode changes, and the remembered
        /// type becomes Barcode.
        /// </summary>
        private void ToggleToBarcode()
        {
            System.Console.WriteLine("Changing to Barcode");

            _customScannerOverlay.FindViewById<ImageButton>(Resource.Id.barcodeButton).SetImageResource (Resource.Drawable.barcode_blue);
            _customScannerOverlay.FindViewById<ImageButton>(Resource.Id.ocrButton).SetImageResource (Resource.Drawable.ocr_white);
            _customScannerOverlay.FindViewById<TextView>(Resource.Id.messagetext).SetText("Place box over barcode to scan", TextView.BufferType.Normal);

            dataCaptureView.RemoveOverlay(textCaptureOverlay);
            dataCaptureView.AddOverlay(barcodeCaptureOverlay);

            textCapture.Enabled = false;
            barcodeCapture.Enabled = true;

            currentScannerType = ScannerType.Barcode;
            ToggleAutoScanningModeImpl(true, false);
        }

        /// <summary>
        /// Rebuilds the text settings from JSON on every switch, so the pattern from the latest
        /// open event takes effect. Scanning is then paused with the auto switch unchecked, and the
        /// user must press resume to read text.
        /// </summary>
        private void ToggleToOcr()
        {
            System.Console.WriteLine("Changing to OCR");
            _customScannerOverlay.FindViewById<ImageButton>(Resource.Id.ocrButton).SetImageResource (Resource.Drawable.ocr_blue);
            _customScannerOverlay.FindViewById<ImageButton>(Resource.Id.barcodeButton).SetImageResource (Resource.Drawable.barcode_white);
            _customScannerOverlay.FindViewById<TextView>(Resource.Id.messagetext).SetText("Place box over product number to scan", TextView.BufferType.Normal);
            _customScannerOverlay.FindViewById<Switch>(Resource.Id.autoSwitch).Checked = false;

            // update the ocr config
            var options = "{ \"regex\": \"" + OCRRegex + "\", \"characterWhitelist\": \"" + OCRWhiteList + "\" } ";

            textCaptureSettings.UpdateFromJson(options);
            textCapture.ApplySettingsAsync(textCaptureSettings);

            dataCaptureView.RemoveOverlay(barcodeCaptureOverlay);
            dataCaptureView.AddOverlay(textCaptureOverlay);

            barcodeCapture.Enabled = false;
            textCapture.Enabled = true;

            currentScannerType = ScannerType.OCR;
            ToggleAutoScanningModeImpl (false, false);
        }

        /// <summary>
        /// Marks the scanner Closing, optionally notifies the web app, and queues the UI work: both
        /// captures are disabled, the view is hidden and the camera is turned off. The state ends
        /// at Closed, which lets OpenScannerImpl run again.
        /// </summary>
        private void CloseScanner(bool notifyWebApp)
        {
            scannerWindowStartupState = ScannerWindowStartupState.Closing;

            AppContext.Logger.Trace("MainActivity", "Close Scanner");
            if (notifyWebApp)
            {
                AppContext.ScannerManager.ScannerClosed();
            }

            RunOnUiThread(() =>
            {
                barcodeCapture.Enabled = false;
                textCapture.Enabled = false;

                dataCaptureView.Visibility = ViewStates.Invisible;

                camera?.SwitchToDesiredStateAsync(FrameSourceState.Off);
            });
            // Only an open scanner hands back to the web UI; login and closed modes stay.
            if (CurrentAppMode == AppMode.Scanner)
            {
                CurrentAppMode = AppMode.WebUi;
            }

            scannerWindowStartupState = ScannerWindowStartupState.Closed;
        }

        private void SendLoginMessage()
        {
            // With a stored username and password, the native login message is sent. Otherwise
            // cookies are flushed first so the auto-login message can rely on the session cookie.
            if (AppContext.AuthManager.HasUsernamePassword)
            {
                AppContext.Logger.Info("MainActivity", "SendLoginMessage - Sending Native Login");
                AppContext.AuthManager.SendNativeLoginMessage();
            }
            else
            {
                AppContext.Logger.Info("MainActivity", "SendLoginMessage - Sync Cookies");
                CookieSyncManager.Instance.Sync();
                AppContext.Logger.Info("MainActivity", "SendLoginMessage - Sending Auto Login");
                AppContext.AuthManager.SendAutoLoginMessage();
            }
        }

        /// <summary>
        /// Sets WebUi mode. When offline, it shows the outage panel and stops. Otherwise it shows a
        /// white "Logging in..." overlay, starts a 60 000 ms timer that calls HandleTimeout unless
        /// WebUiReady stops it first, and loads the start page.
        /// </summary>
        private void OpenWebUi()
        {
            AppContext.Logger.Trace("MainActivity", "OpenWebUi");
            CurrentAppMode = AppMode.WebUi;
            if (AppContext.Network.State == NetworkState.Disconnected)
            {
                AppContext.Logger.Info("MainActivity", $"OpenWebUi - Network Disconnected");
                NetworkStatusChanged(NetworkState.Disconnected);
                return;
            }

            // The white background hides the page being loaded underneath, not just the spinner.
            ShowOverlay("Logging in...", true);

            CustomTimers.StartTimer(60000,
                TimerType.WebUiLoad,
                (o, e) => {
                    AppContext.Logger.Error("MainViewController", "OpenWebUi - webui load timed out");
                    AppContext.AuthManager.HandleTimeout();
                });
            AppContext.Logger.Info("MainActivity", "OpenWebUi - LoadUrl: " + AppContext.AuthManager.WebUiStartPage);
            RunOnUiThread(() =>
            {
                _webView.Visibility = ViewStates.Visible;
                _webView.LoadUrl(AppContext.AuthManager.WebUiStartPage);
            });
        }

        /// <summary>
        /// Sets Login mode and loads the login start page, or shows the outage panel when offline.
        /// Unlike OpenWebUi, it shows no overlay and starts no load timer.
        /// </summary>
        private void OpenLogin()
        {
            AppContext.Logger.Trace("MainActivity", $"OpenLogin: {AppContext.AuthManager.LoginStartPage}");
            CurrentAppMode = AppMode.Login;
            if (AppContext.Network.State == NetworkState.Disconnected)
            {
                AppContext.Logger.Warn("MainActivity", $"OpenLogin - Network Disconnected");
                NetworkStatusChanged(NetworkState.Disconnected);
                return;
            }

            RunOnUiThread(() =>
            {
                _webView.Visibility = ViewStates.Visible;
                _webView.LoadUrl(AppContext.AuthManager.LoginStartPage);
            });
        }

        /// <summary>
        /// Reloads the page for the current mode. In Scanner or Closed mode, nothing is reloaded;
        /// the web view is only brought forward, which hides the outage panel.
        /// </summary>
        public void Reconnect()
        {
            AppContext.Logger.Trace("MainActivity", $"Reconnect - AppMode: {CurrentAppMode}");
            if (CurrentAppMode == AppMode.Login)
            {
                OpenLogin();
            }
            else if (CurrentAppMode == AppMode.WebUi)
            {
                OpenWebUi();
            }
            _mainLayout.BringChildToFront(_webView);
            _mainLayout.Invalidate();

            RunOnUiThread(() => _webView.Visibility = ViewStates.Visible);
        }

        /// <summary>
        /// Only Disconnected is handled here. All timers stop, the overlay hides, and the web view
        /// is blanked and hidden behind the outage panel. Other states do nothing; the page returns
        /// through Reconnect.
        /// </summary>
        public void NetworkStatusChanged(NetworkState state)
        {
            AppContext.Logger.Trace("MainActivity", $"NetworkStatusChanged: {state}");
            if (state == NetworkState.Disconnected)
            {
                CustomTimers.StopAll();
                HideOverlay();
                RunOnUiThread(() =>
                {
                    _webView.LoadUrl("about:blank");
                    _webView.Visibility = ViewStates.Invisible;
                    _mainLayout.BringChildToFront(_networkOutage);
                });
            }
        }

        /// <summary>
        /// Cancels any pending delayed hide first. For example, if HideOverlay runs at 0 s and
        /// ShowOverlay at 0.4 s, the overlay stays up instead of vanishing at 1 s. The white
        /// background is used only for the login load; otherwise the page shows through.
        /// </summary>
        public void ShowOverlay(string message = "Loading...", bool useWhiteBackground = false)
        {
            AppContext.Logger.Trace("MainActivity", "ShowOverlay:" + message);
            CustomTimers.StopTimer(TimerType.LoadingOverlayHide);
            RunOnUiThread(() =>
            {
                // Skipped once the app is closing, so no spinner appears while Finish is in
                // progress.
                if (CurrentAppMode != AppMode.Closed)
                {
                    if (useWhiteBackground)
                    {
                        _overlay.SetBackgroundColor(Color.White);
                    }
                    else
                    {
                        _overlay.SetBackgroundColor(Color.Transparent);
                    }

                    _overlay.Visibility = ViewStates.Visible;
                    _mainLayout.BringChildToFront(_overlay);
                    AndroidHUD.AndHUD.Shared.Show(this, message, -1);
                }
            });
        }

        /// <summary>
        /// The hide is delayed by 1000 ms through the LoadingOverlayHide timer, so a quick hide
        /// followed by a show does not make the overlay flicker.
        /// </summary>
        public void HideOverlay()
        {
            AppContext.Logger.Trace("MainActivity", $"HideOverlay - started");
            CustomTimers.StartTimer(1000,
                                        TimerType.LoadingOverlayHide,
                                        (o, e) =>
                                        {
                                            AppContext.Logger.Trace("MainActivity", "HideOverlay - fired");
                                            RunOnUiThread(() =>
                                            {
                                                AndroidHUD.AndHUD.Shared.Dismiss(this);
                                                _overlay.Visibility = ViewStates.Invisible;
                                            });
                                        });
        }

        void AddWebView(RelativeLayout layout)
        {
            AppContext.Logger.Trace("MainActivity", "AddWebView");
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            _webView = new CustomWebView(this) { LayoutParameters = layoutParams };
            // The web view client receives both this activity and the web view. The chrome client
            // is created without either.
            _webView.Init(new CustomWebViewClient(this, _webView), new CustomWebChromeClient(), this);
            layout.AddView(_webView);
        }

		/// <summary>
		/// A full-screen white ImageView, hidden until ShowOverlay makes it visible and brings it
		/// to the front.
		/// </summary>
		void AddOverlay(RelativeLayout layout)
        {
            AppContext.Logger.Trace("MainActivity", "AddOverlay");
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layoutParams.AddRule(LayoutRules.CenterHorizontal);
            layoutParams.AddRule(LayoutRules.AlignParentTop);
            _overlay = new ImageView(this) {LayoutParameters = layoutParams};
            _overlay.SetBackgroundColor(Color.White);
            // Padding passes through PxToDp. On a screen with density 2.0, the left and right
            // padding become 50 and the top padding 100.
            _overlay.SetPadding(PxToDp(100), PxToDp(200), PxToDp(100), 0);
            _overlay.Visibility = ViewStates.Invisible;
            layout.AddView(_overlay);
        }

		/// <summary>
		/// GetDefaultCamera may return null. The frame source is then never set, and every later
		/// camera?. call does nothing.
		/// </summary>
		private async Task SetupCamera ()
		{
			// Use the default camera and set it as the frame source of the context.
			camera = Camera.GetDefaultCamera();

		    if (camera != null) {
				// Use the recommended camera settings for the BarcodeCapture mode.
				await camera.ApplySettingsAsync(BarcodeCapture.RecommendedCameraSettings);
				await dataCaptureContext.SetFrameSourceAsync(camera);
			}
		}

		/// <summary>
		/// Enables the listed symbologies, adds 6 to the symbol counts Code 39 accepts, and turns
		/// on the UPC-A leading-zero extension.
		/// </summary>
		private async Task<BarcodeCaptureSettings> SetupBarcodeSettings ()
		{
			// The camera finishes its setup on its own; creation does not wait for it, so OnCreate
			// has built the whole screen before OnResume runs.
			_ = SetupCamera();
			var settings = BarcodeCaptureSettings.Create();

			// The settings instance initially has all types of barcodes (symbologies) disabled.
			var symbologies = new HashSet<Symbology>()
			{
				Symbology.Ean13Upca,
				Symbology.Upce,
				Symbology.Code39,
				Symbology.Ean8,
				Symbology.Code128,
				Symbology.InterleavedTwoOfFive,
				Symbology.Code93,
				Symbology.Codabar,
				Symbology.Gs1Databar,
				Symbology.Gs1DatabarExpanded,
				Symbology.MsiPlessey
			};

			settings.EnableSymbologies(symbologies);


			// Also accept Code 39 barcodes with 6 symbols.

			var symbologySettings = settings.GetSymbologySettings(Symbology.Code39);


			// The existing counts are kept and 6 is appended. ToHashSet drops a duplicate if 6 was
			// already present.
			var activeSymbolCount = symbologySettings.ActiveSymbolCounts.ToList();
			activeSymbolCount.Add(6);
			symbologySettings.ActiveSymbolCounts = activeSymbolCount.ToHashSet();

			var upc = settings.GetSymbologySettings(Symbology.Ean13Upca);
			upc.Enabled = true;
			upc.SetExtensionEnabled("remove_leading_upca_zero", true);
			return settings;
		}

        /// <summary>
        /// Creates the capture context from the Android license key and the barcode and text
        /// captures on that context. It builds both overlays with orange-bordered viewfinders,
        /// inflates the scanner controls into the capture view and wires their clicks. Both
        /// captures start disabled and the view invisible until OpenScannerImpl.
        /// </summary>
        private async Task AddScanView(RelativeLayout layout)
        {
            dataCaptureContext = DataCaptureContext.ForLicenseKey(AppContext.ScannerManager.ScannerLicenseKeyDroid);
            AppContext.Logger.Trace("MainActivity", "AddScanView");
			var settings = await SetupBarcodeSettings();

            // The active area is the area in which a barcode must be presented in order to be recognized. 
            settings.LocationSelection =
                RectangularLocationSelection.Create(
                    new SizeWithUnit(new FloatWithUnit(0.75f, MeasureUnit.Fraction), new FloatWithUnit(0.15f, MeasureUnit.Fraction))
                );

            barcodeCapture = BarcodeCapture.Create(dataCaptureContext, settings);
            barcodeCapture.AddListener(this);

            // The first text settings use the default OCRRegex. ToggleToOcr rebuilds them from the
            // current pattern later.
            var options = "{ \"regex\": \"" + OCRRegex + "\", \"characterWhitelist\": \"" + OCRWhiteList + "\" } ";

            // The text area is 75% of the width by 5% of the height, a thinner strip than the
            // barcode area's 75% by 15%.
            var roi = new SizeWithUnit(new FloatWithUnit(0.75f, MeasureUnit.Fraction), new FloatWithUnit(0.05f, MeasureUnit.Fraction));
            textCaptureSettings = TextCaptureSettings.FromJson(options);
            textCaptureSettings.LocationSelection = RectangularLocationSelection.Create(roi);


            textCapture = TextCapture.Create(dataCaptureContext, textCaptureSettings);
            textCapture.AddListener(this);

            dataCaptureView = DataCaptureView.Create(this, dataCaptureContext);

            barcodeCaptureOverlay = BarcodeCaptureOverlay.Create(barcodeCapture, dataCaptureView);
            textCaptureOverlay = TextCaptureOverlay.Create(textCapture, dataCaptureView);

            // Each viewfinder is sized the same as its capture's location selection, so the box
            // the user sees matches the area in which codes are recognized.
            var barcodeOverlayViewFinder = SpotlightViewfinder.Create();
            barcodeOverlayViewFinder.SetSize(
                new SizeWithUnit(new FloatWithUnit(0.75f, MeasureUnit.Fraction), new FloatWithUnit(0.15f, MeasureUnit.Fraction))
            );
            barcodeOverlayViewFinder.EnabledBorderColor = Android.Graphics.Color.Orange.ToArgb();
            barcodeOverlayViewFinder.DisabledBorderColor = Android.Graphics.Color.White.ToArgb();

            var ocrOverlayViewFinder = SpotlightViewfinder.Create();
            ocrOverlayViewFinder.SetSize(
                new SizeWithUnit(new FloatWithUnit(0.75f, MeasureUnit.Fraction), new FloatWithUnit(0.05f, MeasureUnit.Fraction))
            );
            ocrOverlayViewFinder.EnabledBorderColor = Android.Graphics.Color.Orange.ToArgb();
            ocrOverlayViewFinder.DisabledBorderColor = Android.Graphics.Color.White.ToArgb();

            barcodeCaptureOverlay.Viewfinder = barcodeOverlayViewFinder;
            textCaptureOverlay.Viewfinder = ocrOverlayViewFinder;

            barcodeCapture.Enabled = false;
            textCapture.Enabled = false;

            dataCaptureView.Visibility = ViewStates.Invisible;

            var inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
            // Passing dataCaptureView as the root attaches the inflated controls to it, so they
            // show and hide together with the camera view.
            _customScannerOverlay = inflater.Inflate(Resource.Layout.scanner_overlay, dataCaptureView);

            _customScannerOverlay.FindViewById<Button>(Resource.Id.closebt).Click += ((o, e) => {
                CloseScanner(true);
            });

            _customScannerOverlay.FindViewById<Button>(Resource.Id.resumebt).Click += ((o, e) =>
            {
                ResumeScanning();
            });

            _customScannerOverlay.FindViewById<Switch> (Resource.Id.autoSwitch).Click += ((o, e) => {
                ToggleAutoScanningMode(o as Switch);
            });

            _customScannerOverlay.FindViewById<ImageButton>(Resource.Id.barcodeButton).Click += ((o, e) => {
                ToggleToBarcode();
            });

            _customScannerOverlay.FindViewById<ImageButton>(Resource.Id.ocrButton).Click += ((o, e) => {
                ToggleToOcr();
            });

            _customScannerOverlay.FindViewById<ImageButton>(Resource.Id.torchToggle).Click += ((o, e) =>
            {
                // Toggles only between Off and On. Any other desired torch state is left
                // unchanged, and nothing happens without a torch.
                if (camera.TorchAvailable)
                {
                    if (camera.DesiredTorchState == TorchState.Off)
                    {
                        camera.DesiredTorchState = TorchState.On;
                    }
                    else if (camera.DesiredTorchState == TorchState.On)
                    {
                        camera.DesiredTorchState = TorchState.Off;
                    }
                }
            });

            layout.AddView(dataCaptureView);
        }

        /// <summary>
        /// Takes the first newly recognized barcode and ignores empty results. Capture is disabled
        /// at once so later frames cannot report again. The result goes to ScannerManager, then the
        /// view is hidden, the camera turned off and the mode returned to WebUi.
        /// </summary>
        public void OnBarcodeScanned(BarcodeCapture barcodeCapture, BarcodeCaptureSession session, IFrameData data)
        {
            AppContext.Logger.Trace("MainActivity", "OnBarcodeScanned");
			var barcode = session?.NewlyRecognizedBarcodes.FirstOrDefault();

		    if (barcode == null || String.IsNullOrEmpty(barcode.Data)) {
		        return;
		    }
            barcodeCapture.Enabled = false;
            // Left at Closing rather than Closed. OpenScannerImpl accepts Closing, so the next
            // open event can start the scanner again.
            scannerWindowStartupState = ScannerWindowStartupState.Closing;

            // The symbology name is sent as the type. The rapid-scan flag is always false for
            // barcodes.
            AppContext.ScannerManager.DidScanBarcode(barcode.Data, barcode.Symbology.ToString(), false);

            RunOnUiThread(() =>
            {
                CurrentAppMode = AppMode.WebUi;
                dataCaptureView.Visibility = ViewStates.Invisible;
                camera?.SwitchToDesiredStateAsync(FrameSourceState.Off);
            });
            data.Dispose();
        }

        public void OnObservationStarted(BarcodeCapture barcodeCapture)
        {
            // No Action
        }

        public void OnObservationStopped(BarcodeCapture barcodeCapture)
        {
            // No Action
        }

        public void OnSessionUpdated(BarcodeCapture barcodeCapture, BarcodeCaptureSession session, IFrameData data)
        {
            // No Action
        }

        /// <summary>
        /// Mirrors OnBarcodeScanned for text. The first non-empty captured value is reported with
        /// type "OCR" and the current RapidScanModeOn, after which capture is disabled and the
        /// scanner view hidden.
        /// </summary>
        public void OnTextCaptured(TextCapture textCapture, TextCaptureSession session, IFrameData frameData)
        {
            var text = session?.NewlyCapturedTexts.FirstOrDefault();
            if (text == null || String.IsNullOrEmpty(text.Value)) {
                return;
            }

            textCapture.Enabled = false;
            scannerWindowStartupState = ScannerWindowStartupState.Closing;

            AppContext.Logger.Trace("MainActivity", "DIDSCAN");
            AppContext.Logger.Info("OCR", "OCR Scan: " + text.Value);

            AppContext.ScannerManager.DidScanBarcode (text.Value, "OCR", RapidScanModeOn);

            RunOnUiThread(() =>
            {
                camera?.SwitchToDesiredStateAsync(FrameSourceState.Off);
                dataCaptureView.Visibility = ViewStates.Invisible;
                CurrentAppMode = AppMode.WebUi;
            });

            frameData.Dispose();
        }

        public void OnObservationStarted(TextCapture textCapture)
        {
            // No Action
        }

        public void OnObservationStopped(TextCapture textCapture)
        {
            // No Action
        }

        /// <summary>
        /// Disables only the capture for the current type. The other one is already off because of
        /// the toggles.
        /// </summary>
        private void PauseScanning()
        {
            this.currentScannerState = ScannerState.Paused;
            if (currentScannerType == ScannerType.Barcode)
            {
                barcodeCapture.Enabled = false;
            }
            else if (currentScannerType == ScannerType.OCR)
            {
                textCapture.Enabled = false;
            }
        }

        /// <summary>
        /// Hides the resume control, enables the capture for the current type and re-checks the
        /// auto switch, so the UI shows continuous scanning.
        /// </summary>
        private void ResumeScanning()
        {
            this.currentScannerState = ScannerState.Active;
			_customScannerOverlay.FindViewById<RelativeLayout> (Resource.Id.resumecontrol).Visibility = ViewStates.Invisible;
            if (currentScannerType == ScannerType.Barcode)
            {
                barcodeCapture.Enabled = true;
            }
            else if (currentScannerType == ScannerType.OCR)
            {
                textCapture.Enabled = true;
            }
			_customScannerOverlay.FindViewById<Switch> (Resource.Id.autoSwitch).Checked = true;
        }

        private void ToggleAutoScanningMode(Switch modeSwitch)
        {
			ToggleAutoScanningModeImpl(modeSwitch.Checked, true);
        }

		/// <summary>
		/// In auto mode, ResumeScanning does the work. In manual mode, scanning pauses and the
		/// resume button appears, so each read needs a tap.
		/// </summary>
		private void ToggleAutoScanningModeImpl(bool autoMode, bool userTriggered)
		{
			var resumeControl = _customScannerOverlay.FindViewById<RelativeLayout> (Resource.Id.resumecontrol);
			if (autoMode)
			{
                ResumeScanning();

				resumeControl.Visibility = ViewStates.Invisible;
				_customScannerOverlay.FindViewById<Switch> (Resource.Id.autoSwitch).Checked = true;
			}
			else 
			{
                PauseScanning();

				resumeControl.Visibility = ViewStates.Visible;
			}
		}

        void AddNetOutageView(RelativeLayout layout)
        {
            AppContext.Logger.Trace("MainActivity", "AddNetOutageView");
			var inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
			// Inflated with attachToRoot false and then added explicitly, so it stays as a child
			// of the main layout behind any view brought to the front.
			_networkOutage = inflater.Inflate(Resource.Layout.network_outage, layout, false);
			layout.AddView(_networkOutage);
            _networkOutage.FindViewById<Button>(Resource.Id.netadjustbt).Click += ((o, e) => {
                // The retry button only asks the network to reconnect when its state is not
                // Disconnected.
                if (AppContext.Network.State != NetworkState.Disconnected)
                {
                    AppContext.Network.Reconnect();
                }
            });
        }

        private int PxToDp(float pixelValue)
        {
            // Divides by the screen density and truncates. For example, 200 at density 3.0 gives
            // 66.
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }
            
        /// <summary>
        /// Reads Settings.xml, embedded in the assembly that holds AuthManager's type, and copies
        /// its values into the shared managers and DataCaller.BaseUri. Every element read must
        /// exist under config, because Element returns null for a missing one and reading .Value
        /// then throws.
        /// </summary>
        void ReadAppSettings()
        {
            AppContext.Logger.Trace("MainActivity", "ReadAppSettings");
            var assembly = AppContext.AuthManager.GetType().Assembly;
            var scannerLicenseKeyiOS = string.Empty;
            var scannerLicenseKeyDroid = string.Empty;
            var loginStartPage = string.Empty;
            var serverScheme = string.Empty;
            var baseUri = string.Empty;
            var useDevUrls = false;
            using (Stream stream = assembly.GetManifestResourceStream("MobiHybrid.Shared.Settings.xml"))
            using (StreamReader reader = new StreamReader(stream))
            {
                var root = XDocument.Parse(reader.ReadToEnd());
                var nativeClientAppId = root.Element("config").Element("NativeClientAppId").Value;
                loginStartPage = root.Element("config").Element("LoginStartPage").Value;
                baseUri = root.Element("config").Element("BaseUri").Value;
                serverScheme = root.Element("config").Element("ServerScheme").Value;
                // Only the exact text "true" turns dev URLs on. Any other value, including "True",
                // leaves them off.
                useDevUrls = root.Element("config").Element("UseDevUrls").Value == "true" ? true : false;
                var nativeVersion = root.Element("config").Element(AppContext.NativeBridgeManager.NATIVE_VERSION_HEADER_KEY).Value;
                // The platform is prefixed to the configured version. For example, a version of
                // 3.2 gives the header value "Android 3.2".
                var nativeHeaderValue = $"Android {nativeVersion}";
                scannerLicenseKeyiOS = root.Element("config").Element("EvsanixLicenseKeyiOS").Value;
                scannerLicenseKeyDroid = root.Element("config").Element("EvsanixLicenseKeyDroid").Value;
                AppContext.AuthManager.ForceDevUrls = useDevUrls;
                AppContext.AuthManager.LoginStartPage = loginStartPage;
                AppContext.AuthManager.ServerScheme = serverScheme;
                AppContext.NativeBridgeManager.NativeVersionHeaderValue = nativeHeaderValue;
                AppContext.ScannerManager.ScannerLicenseKeyiOS = scannerLicenseKeyiOS;
                AppContext.ScannerManager.ScannerLicenseKeyDroid = scannerLicenseKeyDroid;
                // BaseUri must be an absolute URI, or this constructor throws. DownloadPDFImpl
                // resolves file paths against it.
                DataCaller.BaseUri = new Uri(baseUri);
            }
            AppContext.Logger.Info("MainActivity:LoginStartPage", AppContext.AuthManager.LoginStartPage);
        }
    }
}
