/*
 * Coordinates the hybrid web UI with native code. It turns bridge messages into events for the
 * native shell, tracks the web UI's build version and last visited page, and decides which
 * requests are intercepted and cached. The build version reported through HandleWebUiReady drives
 * the cache: cache reads and writes are skipped until a version is set, entries are stored under
 * the current version, and entries for other versions are pruned. URL checks depend on
 * AuthManager's WebUiBase, start page and login page, so they give meaningful answers only after
 * login has set those values.
 */
using System;
using MobiHybrid.Shared;
using System.Net.Http;

namespace MobiHybrid.Shared
{
    /// <summary>
    /// Events start with a no-op handler, so raising them never needs a subscriber.
    /// </summary>
    public class WebUIManager
    {
        #region Events

        /// <summary>
        /// Watch this event for changes for when the App is selected.
        /// </summary>
        public event EventHandler WebUiReady = (x, y) => {};
        public event EventHandler WebUiError = (x, y) => {};

        /// <summary>
        /// Watch these events for HTML loading indicator
        /// </summary>
        public event EventHandler<ShowLoadingEventArgs> ShowLoadingEvent = (x, y) => {};
        public event EventHandler HideLoadingEvent = (x, y) => {};
        public event EventHandler ReadyToShowEvent = (x,y) => {};
        public event EventHandler CloseApp = (x, y) => {};
        /// <summary>
        /// Private, so only code inside this class can subscribe to it.
        /// </summary>
        private event EventHandler StateChangeEvent = (x, y) => {};

        #endregion

        #region Properties
        public string BuildVersion { get; set; }
        public string LastPage { get; set; }
        /// <summary>
        /// Static switch shared by every instance; when false, ShouldCache is false for all URLs.
        /// </summary>
        public static bool UseCache = true;

        #endregion

        #region Public Methods

        public void HandleWebUiApiError()
        {
            if (WebUiError != null)
            {
                WebUiError(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The build version is recorded and the cache pruned before WebUiReady fires, so
        /// subscribers already see the new BuildVersion.
        /// </summary>
        public void HandleWebUiReady(string buildVersion)
        {
            AppContext.Logger.Info("WebUIManager", string.Format("HandleWebUiReady - Build Version: {0}", buildVersion));

            HandleBuildVersionChange(buildVersion);

            if (WebUiReady != null)
            {
                WebUiReady(null, EventArgs.Empty);
            }
        }

        public void ShowLoading(string message = null)
        {
            if (ShowLoadingEvent != null)
            {
                ShowLoadingEvent(null, new ShowLoadingEventArgs(message));
            }
        }

        public void HideLoading()
        {
            if (HideLoadingEvent != null)
            {
                HideLoadingEvent(null, EventArgs.Empty);
            }
        }

        public void ReadyToShow()
        {
            if (ReadyToShowEvent != null)
            {
                ReadyToShowEvent(null, EventArgs.Empty);
            }
        }

        public void HandleCloseApp()
        {
            if (CloseApp != null)
            {
                CloseApp(null, EventArgs.Empty);
            }
        }

        public void HandleStateChange(string url)
        {
            AppContext.Logger.Info("WebUIManager", string.Format("HandleStateChange: {0}", url));


            if (string.IsNullOrEmpty(url) ||
                url.ToLower().Contains("/scanner") ||
                url.ToLower().Contains("error"))
            {
                return;
            }

            if (string.Equals(AppContext.AuthManager.WebUiStartPage, url, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            LastPage = url;
            if (StateChangeEvent != null)
            {
                StateChangeEvent(null, EventArgs.Empty);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A blank version is still stored, which disables caching, but it does not prune anything.
        /// </summary>
        private void HandleBuildVersionChange(string buildVersion)
        {
            AppContext.Logger.Info("BUILD", "Build version is " + buildVersion);
            BuildVersion = buildVersion;

            if (!string.IsNullOrWhiteSpace(buildVersion))
            {
                AppContext.CacheManager.DeleteNonCurrentUrls(buildVersion);
            }
        }

        #endregion

        /// <summary>
        /// Asks the web UI to navigate to the given URL through a "GotoPage" message.
        /// </summary>
        public void ShowLastPage(string lastUrl)
        {
            NativeBridgeMessage message =  new NativeBridgeMessage("GotoPage");
            message.Data["url"] = lastUrl;
            AppContext.NativeBridgeManager.SendMessage(message);
        }

        #region Cache Calls

        // Returns true if we have a good cached payload
        public bool TryGetCachedResponse(string url, out WebUIBinaryResource response)
        {
            // Returns a hit only when the URL is cacheable, a resource exists, and its
            // BuildVersion exactly matches the current one; otherwise response is null.
            if (!ShouldCache(url))
            {
                response = null;
                return false;
            }

            // ShouldCache has already rejected a blank BuildVersion, so the empty-string fallback
            // matters only if BuildVersion changes between the two reads.
            var currentBuildVersion = BuildVersion ?? "";

            WebUIBinaryResource payload = GetLatestWebUIBinaryResource(url);

            if (payload == null)
            {
                response = null;
                return false;
            }

            if (payload.BuildVersion != currentBuildVersion)
            {
                // If old version theres nothing we can do
                response = null;
                return false;
            }

            response = payload;

            return true;
        }

        // Cache a response
        public void CacheResponse(HttpResponseMessage response, string url)
        {
            // Skips URLs excluded by ShouldCache. The build-version check below logs a warning,
            // which ShouldCache's own blank-version check already makes unreachable unless
            // BuildVersion changes in between.
            if (!ShouldCache(url))
            {
                return;
            }
            
            if (string.IsNullOrWhiteSpace(BuildVersion))
            {
                AppContext.Logger.Warn("WebUiManager.CacheResponse", "Cant cache response, no build version has been set!!");
                return;
            }

            // Create a cached payload to actually store in the db
            WebUIBinaryResource existingResource = GetLatestWebUIBinaryResource(url);

            // Blocks the calling thread until the whole body is read.
            byte[] contentBytes = response.Content.ReadAsByteArrayAsync().Result;


            // The existing resource only decides the branch. Both branches give CacheManager.Add a
            // new resource with identical fields. With no Content-Type or media type, the defaults
            // are "application/javascript" and "utf-8". For "image/png", CharSet is taken from the
            // header, which may be null.
            if (existingResource == null)
            {
                WebUIBinaryResource newResource = new WebUIBinaryResource
                {
                    Content = contentBytes,
                    ContentType = response.Content.Headers.ContentType == null
                        || response.Content.Headers.ContentType.MediaType == null
                        ? "application/javascript"
                        : response.Content.Headers.ContentType.MediaType,
                    CharSet = response.Content.Headers.ContentType == null
                        || response.Content.Headers.ContentType.MediaType == null
                        ? "utf-8"
                        : response.Content.Headers.ContentType.CharSet,
                    BuildVersion = BuildVersion,
                    ResourcePath = url
                };
                AppContext.CacheManager.Add( newResource );
            }
            else
            {
                WebUIBinaryResource newResource = new WebUIBinaryResource
                {
                    Content = contentBytes,
                    ContentType =   response.Content.Headers.ContentType == null
                                    || response.Content.Headers.ContentType.MediaType == null
                                    ? "application/javascript" 
                                    :response.Content.Headers.ContentType.MediaType,
                    CharSet =       response.Content.Headers.ContentType == null
                                    || response.Content.Headers.ContentType.MediaType == null
                                    ? "utf-8" 
                                    :response.Content.Headers.ContentType.CharSet,
                    BuildVersion = BuildVersion,
                    ResourcePath = url
                };
                AppContext.CacheManager.Add( newResource );
            }
        }

        /// <summary>
        /// Looks up the URL under the current BuildVersion.
        /// </summary>
        public WebUIBinaryResource GetLatestWebUIBinaryResource(string url)
        {
            return AppContext.CacheManager.GetLatestWebUIBinaryResource(url, BuildVersion);
        }

        #endregion

        #region Url checks

        /// <summary>
        /// Requires a build version and UseCache, and excludes the base URL and the login start
        /// page (case-insensitive). Reading LoginStartPage throws if it is unconfigured, once the
        /// earlier conditions pass.
        /// </summary>
        public bool ShouldCache(string url)
        {
            if (string.IsNullOrWhiteSpace(BuildVersion))
            {
                return false;
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            return Shared.WebUIManager.UseCache
                   && !string.Equals(url, AppContext.AuthManager.WebUiBase, comparison)
                   && !string.Equals(url, AppContext.AuthManager.LoginStartPage, comparison);
        }

        public bool ShouldCaptureRequest(string url)
        {
            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            if (string.IsNullOrWhiteSpace(AppContext.AuthManager.WebUiBase))
            {
                return false;
            }

            return url.StartsWith(AppContext.AuthManager.WebUiBase, comparison)
                   && !url.StartsWith(AppContext.AuthManager.WebUiBase + "api", comparison)
                   && !url.StartsWith(AppContext.AuthManager.WebUiBase + "#", comparison)
                   && !url.StartsWith(AppContext.AuthManager.WebUiBase + "Images", comparison);
        }

        /// <summary>
        /// Exact, case-sensitive match, unlike the case-insensitive start-page check in
        /// HandleStateChange.
        /// </summary>
        public bool IsStartPage(string url)
        {
            if(url == null)
            {
                return false;
            }
            return url.Equals(AppContext.AuthManager.WebUiStartPage);
        }

        #endregion
    }
}
