/*
 * Routes the web view's requests. Bridge URLs under the custom domain go to the
 * NativeBridgeManager and get a fixed script back. URLs the WebUIManager captures are fetched or
 * served from its cache. The start page is fetched directly so its build-version header can be
 * recorded. Everything else falls through to normal WebView loading. Fetched responses become
 * WebResourceResponse objects, with a bundled failure page when nothing came back. Load errors and
 * missing responses tell the container activity the network is disconnected. tel: links open the
 * dialer.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Android.Net.Http;
using System.IO;
using MobiHybrid.Shared;
using Android.Content.PM;
using System;
using Java.Lang;
using AppContext = MobiHybrid.Shared.AppContext;
using System.Linq;
using Android.Net;

namespace MobiHybrid.Droid
{
    public class CustomWebViewClient : WebViewClient
    {
        private CustomWebView _view;
        private MainActivity _container;
        bool _webUiFinished;
        bool _webUiAppReady;

        /// <summary>
        /// Header read from the start-page response to set WebUIManager.BuildVersion.
        /// </summary>
        private readonly string BuildVersionHeaderName = "X-IB-Build-Version";

        public CustomWebViewClient(MainActivity container, CustomWebView view) : base()
        {
            _view = view;
            _container = container;
        }

        public override void DoUpdateVisitedHistory(Android.Webkit.WebView view, string url, bool isReload)
        {
        }

        public override void OnReceivedError(Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            AppContext.Logger.Error("WebConsoleERROR", $"{errorCode}: {description} at {failingUrl}");
            // Any reported load error is treated as lost connectivity and passed to the container.
            _container.NetworkStatusChanged(NetworkState.Disconnected);
        }

        public override void OnLoadResource(Android.Webkit.WebView view, string url)
        {
            base.OnLoadResource(view, url);
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {

            // tel: links go to the dialer. Returning true stops the WebView from trying to load
            // them itself.
            if (url.StartsWith("tel:"))
            {
                Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
                // NewTask is required because the activity is started from the application
                // context.
                intent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, url);
        }

        public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
        {
        }

        /// <summary>
        /// Android calls this on a background thread, not the UI thread, which is why the blocking
        /// .Result calls below do not stall the UI.
        /// </summary>
        public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, string url)
        {
            // The URL itself carries the bridge message. The page receives JSON_CALLBACK back as a
            // script body.
            if (url.StartsWith(AppContext.NativeBridgeManager.CUSTOM_DOMAIN))
            {
                AppContext.NativeBridgeManager.HandleMessageUrl(url);
                var json = new MemoryStream(Encoding.UTF8.GetBytes(AppContext.NativeBridgeManager.JSON_CALLBACK));
                return new WebResourceResponse("application/javascript", "utf-8", json);
            }

            //Try and intercept URL requests (based on a hard coded list, or a list returned by the server, or ones we already have cached) before they're loaded
            if (AppContext.WebUIManager.ShouldCaptureRequest(url))
            {
                // The response is disposed when the using block ends. By then its body has been
                // copied into a MemoryStream, so the returned object does not depend on it.
                using (HttpResponseMessage httpResponse = GetUrlResponse(url))
                {
                    // A null from GetUrlResponse reaches the converter and becomes the failure
                    // page.
                    return HttpResponseToWebResourceResponse(httpResponse);
                }
            }

            //Try and intercept the 'start' page request and make a special request for it, also caching the build version header that comes back
            else if (AppContext.WebUIManager.IsStartPage(url))
            {
                // The start page goes through GetUrlResponseForStartPage, which skips the cache
                // and reads the build-version header.
                using (HttpResponseMessage httpResponse = GetUrlResponseForStartPage(url))
                {
                    return HttpResponseToWebResourceResponse(httpResponse);
                }
            }
            else
            {
                AppContext.Logger.Debug("WEBVIEWCLIENT:Passthru", url);
                return base.ShouldInterceptRequest(view, url);
            }
        }



        /// <summary>
        /// Takes the newly aquired http response object and turns it into the built-in ones Android wants.
        /// 
        /// Also checks and notifies us of connection errors.
        /// </summary>
        /// <param name="httpResponse"></param>
        /// <returns></returns>
        WebResourceResponse HttpResponseToWebResourceResponse(HttpResponseMessage httpResponse)
        {
            // Null means the fetch threw. Non-200 responses that carry a body still pass through
            // as content.
            if (httpResponse == null || httpResponse.Content == null)
            {
                _container.NetworkStatusChanged(NetworkState.Disconnected);
                // The failure page is served from the app's bundled assets.
                return new WebResourceResponse("text/html", "UTF-8", Android.App.Application.Context.Assets.Open("Content/spa/fail.html"));
            }

            // The whole body is buffered so the caller can dispose the HttpResponseMessage
            // immediately after this returns.
            var byteArray = httpResponse.Content.ReadAsByteArrayAsync().Result;
            var dataStream = new MemoryStream(byteArray);
            // A missing media type defaults to application/javascript and a missing charset to
            // utf-8. For example, "text/css" with no charset yields ("text/css", "utf-8").
            var contentType = httpResponse.Content.Headers.ContentType == null || httpResponse.Content.Headers.ContentType.MediaType == null ?
                              "application/javascript" : httpResponse.Content.Headers.ContentType.MediaType;
            var charset = httpResponse.Content.Headers.ContentType == null || httpResponse.Content.Headers.ContentType.CharSet == null ?
                              "utf-8" : httpResponse.Content.Headers.ContentType.CharSet;
            return new WebResourceResponse(contentType, charset, dataStream);
        }



        /// <summary>
        /// Created on first use and then reused for every captured and start-page fetch made by
        /// this client.
        /// </summary>
        public HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient();
                    _httpClient.Timeout = TimeSpan.FromSeconds(60); //timeout - this applies to all requests, not individual requests as with earlier versions of .NET.....
                }
                return _httpClient;
            }
        }

        HttpClient _httpClient = null;

        public HttpResponseMessage GetUrlResponse(string url)
        {
            //FIRST TRY AND GET THE URL VIA THE REQUEST CACHE
            //IF YOU CAN THEN YOU DONT NEED TO CALL BACK TO MAIN SPA TO GET A WEB SKIN
            HttpResponseMessage httpResponse;
            WebUIBinaryResource resource;
            // A cache hit rebuilds a response from the stored bytes and content type and skips the
            // network.
            if (!AppContext.WebUIManager.TryGetCachedResponse(url, out resource))
            {
                try
                {
                    //HTTP REQUEST AND CACHE MISS
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.Add(AppContext.NativeBridgeManager.NATIVE_VERSION_HEADER_KEY, AppContext.NativeBridgeManager.NativeVersionHeaderValue);
                    // .Result wraps network failures and timeouts in AggregateException, which the
                    // catch below handles; other exception types propagate to the WebView.
                    httpResponse = HttpClient.SendAsync(request).Result;
                    if (httpResponse == null)
                        AppContext.Logger.Error("WARNING: Got NULL response from url", url);
                    else if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                        AppContext.Logger.Warn("WARNING: Got NON-200 response code back from url " + httpResponse.StatusCode.ToString(), url);
                }
                catch (AggregateException ex)
                {
                    AppContext.Logger.Error("ERROR FETCHING CONTENT ", $"Error For Url '{url}', Exception {ex.Message}");
                    return null;
                }
                // Responses reach CacheResponse whatever their status code, and are then returned
                // as they are.
                AppContext.WebUIManager.CacheResponse(httpResponse, url);
            }
            else
            {
                // The rebuilt response has the default 200 status and no headers beyond the
                // content type.
                httpResponse = new HttpResponseMessage();
                httpResponse.Content = new ByteArrayContent(resource.Content);
                // The stored content type must be a valid media type, because MediaTypeHeaderValue
                // rejects null or empty values.
                httpResponse.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(resource.ContentType) { CharSet = resource.CharSet };
            }

            return httpResponse;
        }


        /// <summary>
        /// The start page is never read from the cache. Each request goes to the network, so a
        /// changed build-version header is picked up.
        /// </summary>
        public HttpResponseMessage GetUrlResponseForStartPage(string url)
        {
            AppContext.Logger.Debug("GetUrlResponseForStartPage:RemoteRequest", url);

            HttpResponseMessage httpResponse;
            try
            {
                //HTTP REQUEST
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add(AppContext.NativeBridgeManager.NATIVE_VERSION_HEADER_KEY, AppContext.NativeBridgeManager.NativeVersionHeaderValue);
                httpResponse = HttpClient.SendAsync(request).Result;
                if (httpResponse != null && httpResponse.Headers != null)
                {
                    if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        AppContext.Logger.Warn("Got NON-200 response code back from StartUrl" + httpResponse.StatusCode.ToString(), url);
                    }

                    //setup build version
                    var foundBuildversion = httpResponse.Headers.Where(h => h.Key == this.BuildVersionHeaderName).FirstOrDefault();
                    if (foundBuildversion.Value != null)
                    {
                        string actualbuildversion = foundBuildversion.Value.FirstOrDefault();
                        // An empty or missing header value leaves the previous BuildVersion in
                        // place.
                        if (!string.IsNullOrEmpty(actualbuildversion))
                            AppContext.WebUIManager.BuildVersion = actualbuildversion;
                    }

                    //log the headers
                    foreach (var header in httpResponse.Headers)
                    {
                        // Only the first value of a multi-valued header is logged.
                        string val = header.Value.FirstOrDefault();
                        AppContext.Logger.Debug("GetUrlResponseForStartPage: Header", string.Format("{0} = {1}", header.Key, val));
                    }
                }

            }
            catch (AggregateException ex)
            {
                AppContext.Logger.Error("ERROR FETCHING CONTENT ", $"Error For Url '{url}', Exception {ex.Message}");
                return null;
            }
            return httpResponse;
        }
    }
}
