// Stand-in for Mono.Android's Android.Webkit: a WebView that renders nothing. Loading a URL makes it
// the page and starts its load, which reaches the client after the UI work that asked for it; a
// javascript: URL is what the page receives and is printed; every other request goes through the
// WebViewClient's ShouldInterceptRequest, and what the client passes through is fetched over HTTP
// with the cookies CookieManager keeps. The device acts as the loaded page through Navigate,
// Request and ConsoleLog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.Runtime;

namespace Android.Net.Http
{
    /// <summary>
    /// Imitates Android's WebView without rendering: loading a URL records it and defers the fetch,
    /// and page and resource requests pass the client's interception hook before real HTTP with
    /// cookies kept per host.
    /// </summary>
    public class SslError : Java.Lang.Object
    {
    }
}

namespace Android.Webkit
{
    public enum CacheModes
    {
        NoCache = 2,
    }

    public enum ClientError
    {
        Connect = -6,
    }

    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class JsResult : Java.Lang.Object
    {
    }

    public class SslErrorHandler : Java.Lang.Object
    {
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        readonly string message;
        readonly string sourceId;
        readonly int lineNumber;

        public ConsoleMessage(string message, string sourceId, int lineNumber)
        {
            this.message = message;
            this.sourceId = sourceId;
            this.lineNumber = lineNumber;
        }

        public string Message() => message;
        public string SourceId() => sourceId;
        public int LineNumber() => lineNumber;
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public CacheModes CacheMode { get; set; }
        public bool LoadsImagesAutomatically { get; set; }
        public void SetAppCacheEnabled(bool flag) { }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        /// <summary>
        /// The encoding argument is dropped here, while Android keeps it as the response's
        /// encoding.
        /// </summary>
        public WebResourceResponse(string mimeType, string encoding, Stream data)
        {
            MimeType = mimeType;
            Data = data;
        }

        public string MimeType { get; }
        public Stream Data { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;
    }

    public class WebView : Android.Views.ViewGroup
    {
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false });
        WebViewClient client = new WebViewClient();
        WebChromeClient chrome = new WebChromeClient();
        bool destroyed;

        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string OriginalUrl { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }
        public void SetWebViewClient(WebViewClient viewClient) => client = viewClient;
        public void SetWebChromeClient(WebChromeClient chromeClient) => chrome = chromeClient;
        /// <summary>
        /// Lifecycle, timer, history, cache and memory calls do nothing here, while Android pauses
        /// timers and clears history or cache.
        /// </summary>
        public void OnResume() { }
        public void OnPause() { }
        public void ResumeTimers() { }
        public void PauseTimers() { }
        public void ClearHistory() { }
        public void ClearCache(bool includeDiskFiles) { }
        public void FreeMemory() { }
        public void Destroy() => destroyed = true;

        public virtual void LoadUrl(string url) => LoadUrl(url, new Dictionary<string, string>());

        public virtual void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            if (destroyed)
            {
                return;
            }
            // Android runs the script in the page; this stub prints it.
            if (url.StartsWith("javascript:"))
            {
                Device.Print("PAGE RECEIVES: " + url.Substring("javascript:".Length));
                return;
            }
            Open(url, additionalHttpHeaders);
        }

        void Open(string url, IDictionary<string, string> headers)
        {
            Url = OriginalUrl = url;
            Device.Print("PAGE: " + url);
            client.DoUpdateVisitedHistory(this, url, false);
            if (url != "about:blank")
            {
                Device.Later(() => Fetch(url, headers, true));
            }
        }

        /// <summary>The loaded page follows a link: the client may take it over, else it becomes the page.</summary>
        public void Navigate(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url))
            {
                Open(url, null);
            }
        }

        /// <summary>The loaded page requests a resource; returns its text, or null when it could not be had.</summary>
        public string Request(string url) => Fetch(url, null, false);

        /// <summary>The loaded page writes to its console.</summary>
        public void ConsoleLog(string message) => chrome.OnConsoleMessage(new ConsoleMessage(message, Url, 1));

        string Fetch(string url, IDictionary<string, string> headers, bool mainFrame)
        {
            client.OnLoadResource(this, url);
            var intercepted = client.ShouldInterceptRequest(this, url);
            if (intercepted != null)
            {
                var text = new StreamReader(intercepted.Data).ReadToEnd();
                Device.Print($"  {Uri.UnescapeDataString(url)} <- app: {intercepted.MimeType}, {text.Length} chars");
                return text;
            }
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var header in headers ?? new Dictionary<string, string>())
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                var cookie = CookieManager.Instance.GetCookie(url);
                if (cookie != null)
                {
                    request.Headers.Add("Cookie", cookie);
                }
                var response = Http.SendAsync(request).Result;
                if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                {
                    foreach (var value in setCookies)
                    {
                        CookieManager.Instance.SetCookie(url, value);
                    }
                }
                var body = response.Content.ReadAsStringAsync().Result;
                Device.Print($"  {url} <- {(int)response.StatusCode} {response.Content.Headers.ContentType}, {body.Length} chars");
                return body;
            }
            catch (Exception e) when (e is AggregateException || e is InvalidOperationException)
            {
                var error = (e.InnerException ?? e).Message;
                Device.Print($"  {url} <- failed: {error}");
                if (mainFrame)
                {
                    // Every failure is reported as a connect error here, while Android gives other
                    // codes for other failures, such as a failed host lookup.
                    client.OnReceivedError(this, ClientError.Connect, error, url);
                }
                return null;
            }
        }
    }

    /// <summary>Keeps cookies per host, name by name, as the web view's network stack does.</summary>
    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetCookie(string url, string value)
        {
            // Only the name and value before the first semicolon are kept, keyed by host alone;
            // Android also honours attributes such as Domain, Path and Expires.
            var pair = value.Split(';')[0].Split(new[] { '=' }, 2);
            lock (cookies)
            {
                var host = new System.Uri(url).Host;
                if (!cookies.TryGetValue(host, out var jar))
                {
                    cookies[host] = jar = new Dictionary<string, string>();
                }
                jar[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : "";
            }
        }

        public string GetCookie(string url)
        {
            lock (cookies)
            {
                return cookies.TryGetValue(new System.Uri(url).Host, out var jar) && jar.Count > 0
                    ? string.Join("; ", jar.Select(c => c.Key + "=" + c.Value))
                    : null;
            }
        }

        public void RemoveAllCookie()
        {
            lock (cookies)
            {
                cookies.Clear();
            }
        }
    }

    public class CookieSyncManager : Java.Lang.Object
    {
        public static CookieSyncManager Instance { get; internal set; }

        public static CookieSyncManager CreateInstance(Context context) => Instance ??= new CookieSyncManager();

        public void StartSync() { }
        public void StopSync() { }
        public void Sync() { }
    }
}
