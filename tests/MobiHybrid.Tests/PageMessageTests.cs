/*
 * Sends page messages (Auth, Ui, LoadExternalUri, Debug, WebUiApiError) and device commands
 * through TestApp, then checks the screen log and app state. The screen log is the list of
 * Device.Screen lines such as PAGE:, HUD:, FRONT: and TOAST:. The tests cover leaving to the login
 * page, the loading overlay, external links, the offline retry screen and what reaches the log.
 * LastPage reads the newest PAGE: line, which lets a test check where the web view ended up after
 * several loads.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Android.Runtime;
using Android.Views;
using MobiHybrid.Droid;
using MobiHybrid.Shared;
using Xunit;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Tests
{
    public class PageMessageTests
    {
        /// <summary>
        /// Enumerable.Last throws InvalidOperationException if no page has been loaded yet.
        /// </summary>
        static string LastPage(TestApp app) => Device.Screen.Last(l => l.StartsWith("PAGE: ")).Substring("PAGE: ".Length);

        [Fact]
        public void LeavingReturnsToLoginWithItsMessage()
        {
            using var app = new TestApp();
            app.LogIn();
            app.Send("Ui", new { action = "statechange", state = TestApp.Portal + "webui/#/orders" });
            app.Send("Auth", new { action = "loginerror", message = "Wrong password" });
            Assert.Equal(TestApp.Portal + "login.html", LastPage(app));
            // A loginerror clears the last page both in memory and in the stored preferences.
            Assert.Equal("", AppContext.WebUIManager.LastPage);
            Assert.Contains("<string name=\"webui-lastpage-url\"></string>", app.Prefs);
            var mark = app.Mark();
            app.Send("Auth", new { action = "loginready" });
            Assert.Contains("\"message\":\"Wrong password\"", Assert.Single(app.ReceivedSince(mark)));

            app.LogIn();
            app.Send("Auth", new { action = "showLogin" });
            Assert.Equal(TestApp.Portal + "login.html", LastPage(app));
            // When online, showLogin also clears the web UI base.
            Assert.Equal("", AppContext.AuthManager.WebUiBase);

            app.LogIn();
            app.Run("network none");
            // Counting the earlier about:blank loads lets the assertion demand exactly one new
            // blank page. When offline, showLogin keeps WebUiBase and loads that blank page
            // instead of login.html.
            var blank = Device.Screen.Count(l => l == "PAGE: about:blank");
            app.Send("Auth", new { action = "showLogin" });
            Assert.Equal("http://127.0.0.1:5080/webui/", AppContext.AuthManager.WebUiBase);
            Assert.Equal(blank + 1, Device.Screen.Count(l => l == "PAGE: about:blank"));
        }

        [Fact]
        public void TheOverlayShowsItsMessageAndHidesASecondAfterHideloading()
        {
            using var app = new TestApp();
            app.Send("Ui", new { action = "showloading", message = "Saving" });
            Assert.Equal("HUD: Saving", Device.Screen.Last(l => l.StartsWith("HUD")));
            // Showing the overlay brings an ImageView to the front.
            Assert.Equal("FRONT: ImageView", app.LastFront);
            app.Send("Ui", new { action = "hideloading" });
            app.Send("Ui", new { action = "showloading" });
            // A hideloading followed at once by showloading leaves the overlay up even after 1.3
            // s, longer than the one-second delay the test name gives for hiding. Without a
            // message, the HUD shows the default Loading... text.
            Thread.Sleep(1300);
            Assert.Equal("HUD: Loading...", Device.Screen.Last(l => l.StartsWith("HUD")));

            app.Send("Ui", new { action = "customerselectready" });
            // Dismissal after customerselectready happens asynchronously, hence WaitFor.
            Assert.True(TestApp.WaitFor(() => Device.Screen.Last(l => l.StartsWith("HUD")) == "HUD: dismissed"));
            app.Send("Ui", new { action = "statechange", state = TestApp.Portal + "webui/#/stock" });
            Assert.Equal("FRONT: CustomWebView", app.LastFront);

            app.Send("Ui", new { action = "close" });
            // After the Ui close message the activity is destroyed. A later ShowOverlay call then
            // must not draw any HUD line.
            Assert.True(app.Activity.IsDestroyed);
            var mark = app.Mark();
            app.Activity.ShowOverlay("Late");
            Assert.DoesNotContain(app.ScreenSince(mark), l => l.StartsWith("HUD"));
        }

        [Fact]
        public void ExternalLinksOpenAViewIntentOrTheDialer()
        {
            using var app = new TestApp();
            app.Send("LoadExternalUri", new { uri = "https://example.com/help" });
            Assert.Contains("STARTED Browser: android.intent.action.VIEW https://example.com/help", Device.Screen);
            app.Send("LoadExternalUri", new { uri = "foo:bar" });
            // A scheme with no handler produces a toast naming the uri instead of starting
            // anything.
            Assert.Contains("TOAST: No application available to handle the request: foo:bar", Device.Screen);

            // A tel: link followed inside the web view opens the dialer with ACTION_DIAL, and the
            // web view stays on the login page.
            app.Run("follow tel:5551234");
            Assert.Contains("STARTED Dialer: android.intent.action.DIAL tel:5551234", Device.Screen);
            Assert.Equal(TestApp.Portal + "login.html", LastPage(app));
        }

        [Fact]
        public void TheOutageScreenShowsOfflineAndRetryReloadsOnceBackOn()
        {
            using var app = new TestApp();
            var retry = app.Activity.FindViewById<Android.Widget.Button>(Resource.Id.netadjustbt);
            app.Run("network none");
            Assert.Equal(NetworkState.Disconnected, AppContext.Network.State);
            Assert.Equal("about:blank", LastPage(app));
            Assert.Equal(ViewStates.Invisible, app.Phone.WebView.Visibility);
            Assert.True(retry.IsShown);

            var mark = app.Mark();
            // Tapping retry while still offline must not load any page.
            app.Run("tap netadjustbt");
            Assert.DoesNotContain(app.ScreenSince(mark), l => l.StartsWith("PAGE: "));
            app.Run("network mobile", "tap netadjustbt");
            Assert.Equal(NetworkState.ConnectedData, AppContext.Network.State);
            Assert.Equal(TestApp.Portal + "login.html", LastPage(app));
            Assert.Equal("FRONT: CustomWebView", app.LastFront);

            app.LogIn();
            app.Server.Dispose();
            var page = app.Phone.WebView.Request(TestApp.Portal + "webui/app.js");
            // With the server stopped, a web UI request returns the bundled fail.html from
            // Assets/Content/spa, and the web view is hidden.
            Assert.Equal(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Assets", "Content", "spa", "fail.html")), page);
            Assert.Equal(ViewStates.Invisible, app.Phone.WebView.Visibility);

            mark = app.Mark();
            app.Run("tap netadjustbt");
            // Retry reloads the start page; because the server is still stopped, it ends on
            // about:blank with the web view hidden.
            Assert.Contains("PAGE: " + TestApp.Portal + "start.html", app.ScreenSince(mark));
            Assert.Equal("about:blank", LastPage(app));
            Assert.Equal(ViewStates.Invisible, app.Phone.WebView.Visibility);
        }

        [Fact]
        public void PageReportsGoToTheLog()
        {
            using var app = new TestApp();
            app.Send("Debug", new { msg = "page says hi" });
            app.Send("WebUiApiError", new { message = "orders failed", status = 500 });
            app.Run("console TypeError: x is undefined");
            var log = TestApp.Log();
            Assert.Contains("page says hi", log);
            Assert.Contains("{\"Data\":{\"message\":\"orders failed\",\"status\":500},\"Command\":\"WebUiApiError\"}", log);
            // The console line is logged with its text first, then 1, then the page it came from.
            Assert.Contains(TestApp.Log(), l => l.StartsWith("TypeError: x is undefined 1 " + TestApp.Portal + "login.html"));
        }
    }
}
