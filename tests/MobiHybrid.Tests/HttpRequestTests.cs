using System.IO;
using System.Linq;
using Android.Runtime;
using MobiHybrid.Droid;
using Newtonsoft.Json.Linq;
using Xunit;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Tests
{
    public class HttpRequestTests
    {
        /// <summary>Lets the 60 s web UI load timer run out now.</summary>
        static void RunOutLoadTimer() => ((System.Timers.Timer)TestApp.Timers()[TimerType.WebUiLoad]).Interval = 1;

        /// <summary>
        /// Returns every recorded request whose path matches exactly; Path is the URL's
        /// AbsolutePath, so a query string never takes part. The lock matches Server.Handle, which
        /// adds entries under the same lock from its listener thread. ToArray copies the matches,
        /// so they can be checked after the lock is released.
        /// </summary>
        static WebUiServer.ServedRequest[] Served(TestApp app, string path)
        {
            lock (app.Server.Requests)
            {
                return app.Server.Requests.Where(r => r.Path == path).ToArray();
            }
        }

        [Fact]
        public void LoginLoadsTheStartPageAndAppReadySendsTheCredentials()
        {
            // The server is started with build "7", which it returns in the X-IB-Build-Version
            // header; the test expects WebUIManager.BuildVersion to pick up that value after
            // login.
            using var app = new TestApp(build: "7");
            var mark = app.Mark();
            app.Send("Auth", new { action = "loginready" });
            // Before any login, a loginready from the page gets exactly one message back, and that
            // message is ShowLoginMessage.
            Assert.Contains("ShowLoginMessage", Assert.Single(app.ReceivedSince(mark)));

            app.LogIn("secret");
            Assert.Contains("HUD: Logging in...", app.ScreenSince(mark));
            Assert.Contains("PAGE: " + TestApp.Portal + "start.html", app.ScreenSince(mark));
            // The start page must be fetched exactly once, and that request must carry the native
            // version header.
            Assert.Equal("Android 1.0", Assert.Single(Served(app, "/start.html")).NativeVersion);
            Assert.Equal("7", AppContext.WebUIManager.BuildVersion);
            // Login arms the web UI load timer; the AppReady below must remove it again.
            Assert.True(TestApp.Timers().Contains(TimerType.WebUiLoad));

            mark = app.Mark();
            // Two AppReady messages are sent in a row: the first must deliver NativeLogin with the
            // typed credentials, and the second gets AutoLogin instead.
            app.Send("AppReady", new { buildVersion = "7" });
            app.Send("AppReady", new { buildVersion = "7" });
            var received = app.ReceivedSince(mark);
            Assert.Contains("{\"Data\":{\"username\":\"ann@example.com\",\"password\":\"secret\"},\"Command\":\"NativeLogin\"}", received[0]);
            Assert.Contains("\"Command\":\"AutoLogin\"", received[1]);
            Assert.False(TestApp.Timers().Contains(TimerType.WebUiLoad));

            app.Send("Auth", new { action = "loggedin" });
            // After loggedin, the web UI base is written to the stored preferences.
            Assert.Contains("127.0.0.1:5080/webui/", app.Prefs);
            // The statechange records the orders page, and the customerselected that follows must
            // answer with a single GotoPage to that same page.
            app.Send("Ui", new { action = "statechange", state = TestApp.Portal + "webui/#/orders" });
            mark = app.Mark();
            app.Send("Auth", new { action = "customerselected" });
            Assert.Contains("{\"Data\":{\"url\":\"http://127.0.0.1:5080/webui/#/orders\"},\"Command\":\"GotoPage\"}", Assert.Single(app.ReceivedSince(mark)));
        }

        [Fact]
        public void ALoadTimeoutReturnsToLoginOrShowsTheOutageScreenOnLogin()
        {
            using var app = new TestApp();
            app.LogIn();
            var mark = app.Mark();
            // RunOutLoadTimer sets the Interval of a System.Timers.Timer, which fires on a
            // thread-pool thread, so its effects are polled with WaitFor rather than asserted at
            // once.
            RunOutLoadTimer();
            Assert.True(TestApp.WaitFor(() => app.ScreenSince(mark).Contains("PAGE: " + TestApp.Portal + "login.html")));
            app.Send("Auth", new { action = "loginready" });
            // The next loginready after a timeout carries the timeout text as its only message.
            Assert.Contains("There was a timeout problem with your last request.", app.ReceivedSince(mark).Single());

            app.LogIn();
            app.Send("Auth", new { action = "logout" });
            RunOutLoadTimer();
            // After logout the same timeout does not go back to login; instead the web view is
            // hidden and the retry button is shown.
            Assert.True(TestApp.WaitFor(() => app.Phone.WebView.Visibility == Android.Views.ViewStates.Invisible));
            Assert.True(app.Activity.FindViewById<Android.Widget.Button>(Resource.Id.netadjustbt).IsShown);
        }

        [Fact]
        public void WebUiResourcesAreCachedPerBuildAndANewBuildWipesThem()
        {
            using var app = new TestApp();
            app.LogIn();
            app.Send("AppReady", new { buildVersion = "1" });
            var script = TestApp.Portal + "webui/app.js";
            // AppReady with build "1" enables caching, so the second request for the script must
            // return the same text. The server must then have seen only one request for it.
            var fresh = app.Phone.WebView.Request(script);
            Assert.Equal(fresh, app.Phone.WebView.Request(script));
            Assert.Single(Served(app, "/webui/app.js"));

            // With the server stopped, the script still comes back unchanged, which proves it is
            // served from the cache.
            app.Server.Dispose();
            Assert.Equal(fresh, app.Phone.WebView.Request(script));

            var cache = Path.Combine(app.DataDir, "cache");
            app.Send("AppReady", new { buildVersion = "1" });
            app.Send("AppReady", new { buildVersion = "" });
            // Repeating build "1", or sending an empty build version, leaves two files in the
            // cache folder.
            Assert.Equal(2, Directory.GetFiles(cache).Length);
            app.Send("AppReady", new { buildVersion = "2" });
            // A different build wipes the cache, leaving a single file whose text is the new build
            // version.
            Assert.Equal("2", File.ReadAllText(Assert.Single(Directory.GetFiles(cache))));
        }

        [Fact]
        public void PdfIsDownloadedWithTheWebViewCookiesAndOpenedThroughTheFileProvider()
        {
            // The PDF url is relative ("/docs/invoice.pdf"), and the app resolves it against the
            // portal.
            using var app = new TestApp();
            var mark = app.Mark();
            app.Send("PDF", new { url = "/docs/invoice.pdf" });
            // The download first asks for storage permission, and nothing is fetched until the
            // "grant" command answers that prompt.
            Assert.Contains("PERMISSION REQUEST: android.permission.WRITE_EXTERNAL_STORAGE (grant or deny)", app.ScreenSince(mark));
            app.Run("grant");
            Assert.True(TestApp.WaitFor(() => app.ScreenSince(mark).Contains("TOAST: Download Complete...")));
            Assert.Contains("STARTED PDF viewer: android.intent.action.VIEW content://com.welsarix.mobihybrid.provider/downloads/invoice.pdf application/pdf",
                app.ScreenSince(mark));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(app.DataDir, "external", "files", "Download", "invoice.pdf")));
            // The stub sets the PortalSession cookie only on responses to requests that arrived
            // without one. A PortalSession cookie on this request therefore means the app
            // forwarded a cookie the web view had already received.
            var served = Assert.Single(Served(app, "/docs/invoice.pdf"));
            Assert.Equal("Android 1.0", served.NativeVersion);
            Assert.StartsWith("PortalSession=", served.Cookie);

            // Each failing case must show the error toast and must leave "dismissed" as the last
            // HUD line, so no loading overlay is left on screen.
            void FailsWithTheErrorAndHidesTheOverlay(string pdf)
            {
                mark = app.Mark();
                app.Send("PDF", new { url = pdf });
                Assert.True(TestApp.WaitFor(() => app.ScreenSince(mark).Contains("TOAST: Error Downloading PDF")));
                Assert.True(TestApp.WaitFor(() => app.ScreenSince(mark).Last(l => l.StartsWith("HUD")) == "HUD: dismissed"));
            }
            // This file does not exist, so the stub answers 404.
            FailsWithTheErrorAndHidesTheOverlay("docs/missing.pdf");
            // This file exists but is served as application/json without a Content-Disposition
            // header.
            FailsWithTheErrorAndHidesTheOverlay("data/answer.json");
            app.Server.Dispose();
            // No server is listening here, so the connection itself fails.
            FailsWithTheErrorAndHidesTheOverlay("docs/invoice.pdf");
        }

        [Fact]
        public void DataCallerPostsJsonUnderTheBaseUriAndGetsBytes()
        {
            using var app = new TestApp();
            // The JSON answer is read from the stub's www folder and parsed into a JObject. The
            // request is recorded as a POST whose body is the serialized anonymous object.
            var answer = (JObject)DataCaller.Post("data/answer.json", new { query = 1 });
            Assert.Equal("ok", (string)answer["status"]);
            var posted = Assert.Single(Served(app, "/data/answer.json"));
            Assert.Equal("POST", posted.Method);
            Assert.Equal("{\"query\":1}", posted.Body);
            // An HTML page comes back where JSON is expected, and the result is null rather than
            // an exception.
            Assert.Null(DataCaller.Post("login.html", new { query = 1 }));

            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(DataCaller.GetByteArray("docs/invoice.pdf")));
            app.Server.Dispose();
            // With the server stopped, GetByteArray returns an empty array instead of throwing.
            Assert.Empty(DataCaller.GetByteArray("docs/invoice.pdf"));
        }
    }
}
