/*
 * Forwards each page console message to the app logger, with its line number and source, before
 * default handling. JavaScript alerts get the default behaviour.
 */
using System;
using Android.Webkit;
using Android.App;
using Android.Graphics;
using Android.Views;
using MobiHybrid.Shared;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    public class CustomWebChromeClient : WebChromeClient
    {
        public override bool OnJsAlert(Android.Webkit.WebView view, string url, string message, JsResult result)
        {
            return base.OnJsAlert(view, url, message, result);
        }

        public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
        {
            // LineNumber and SourceId refer to the page's script, not to this code.
            AppContext.Logger.Info("WEBCONSOLE", $"{consoleMessage.Message()} {consoleMessage.LineNumber()} {consoleMessage.SourceId()}");
            return base.OnConsoleMessage(consoleMessage);
        }
    }
}
