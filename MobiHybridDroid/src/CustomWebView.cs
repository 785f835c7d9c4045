using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using MobiHybrid.Shared;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    public class CustomWebView : WebView
    {
        public MainActivity Container { get; set; }

        public CustomWebView(Context context) :
            base(context)
        {
        }

        public CustomWebView(Context context, Display display) :
            base(context)
        {
        }

        public CustomWebView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
        }

        public void Init(WebViewClient viewClient, WebChromeClient chromeClient, MainActivity container)
        {
            this.Container = container;
            Settings.JavaScriptEnabled = true;
            Settings.CacheMode = CacheModes.NoCache;
            Settings.SetAppCacheEnabled(false);
            Settings.LoadsImagesAutomatically = true;
            this.SetWebViewClient(viewClient);
            this.SetWebChromeClient(chromeClient);
            // Remote debugging of the page is for debug builds only.
#if DEBUG
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                WebView.SetWebContentsDebuggingEnabled(true);
            }
#endif
        }

        public override void LoadUrl(string url)
        {
            var headers = new Dictionary<string, string>();
            headers["Pragma"] = "no-cache";
            headers["Cache-Control"] = "no-cache";
            headers[AppContext.NativeBridgeManager.NATIVE_VERSION_HEADER_KEY] = AppContext.NativeBridgeManager.NativeVersionHeaderValue;
            base.LoadUrl(url, headers);
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            this.Destroy();
        }
    }
}
