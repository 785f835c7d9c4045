/*
 * Sends bridge messages from native code into the page. Each message is serialised to JSON,
 * formatted into the SEND_JS template and loaded as a URL in the web view. The load is posted to
 * the main looper because WebView calls must run on the UI thread.
 */
using System;
using MobiHybrid.Shared;
using Android.Webkit;
using Android.OS;
using Newtonsoft.Json;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    public class AndroidNativeBridge : INativeBridge
    {
        public CustomWebView WebView { get; set; }

        public AndroidNativeBridge(CustomWebView webView)
        {
            WebView = webView;
        }

        public void SendMessage(NativeBridgeMessage package)
        {
            if (WebView != null)
            {
                using (var h = new Handler(Looper.MainLooper))
                {
                    h.Post(() =>
                    {
                        // WebView is read inside the callback, so if the property is replaced
                        // before the post runs, the new view receives the message.
                        WebView.LoadUrl(string.Format(AppContext.NativeBridgeManager.SEND_JS, JsonConvert.SerializeObject(package)));
                    });
                }
            }
        }
    }
}
