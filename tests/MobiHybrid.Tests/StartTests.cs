/*
 * Drives the app through TestApp and checks the lines the device writes to Device.Screen, the
 * requests the portal server records, saved preferences and activity state. Each test opens its
 * own TestApp in a using statement, so the phone, server and temporary data directory are disposed
 * when the test ends. Mark and ScreenSince limit an assertion to output written after a chosen
 * point, which keeps earlier pages and messages from matching.
 */
using System.Linq;
using Android.Runtime;
using Xunit;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOpensTheLoginPageWithTheNativeVersionHeader()
        {
            using var app = new TestApp();
            // On a fresh start, the first page line must be the login page under the portal root.
            Assert.Equal("PAGE: " + TestApp.Portal + "login.html", Device.Screen.First(l => l.StartsWith("PAGE: ")));
            // The query runs under a lock on the list, so it does not read the list while other
            // code holding the same lock changes it.
            lock (app.Server.Requests)
            {
                // Single requires exactly one request for login.html, and that request must carry
                // the header value "Android 1.0".
                Assert.Equal("Android 1.0", app.Server.Requests.Single(r => r.Path == "/login.html").NativeVersion);
            }
        }

        [Fact]
        public void AStoredWebUiBaseOpensTheWebUiOnlyWithALoginCookie()
        {
            using var app = new TestApp();
            app.LogIn();
            // Without a cookie, the stored login alone still leads back to the login page after a
            // restart.
            app.Run("restart");
            Assert.EndsWith("login.html", Device.Screen.Last(l => l.StartsWith("PAGE: ")));

            app.Run("cookie http://127.0.0.1:5080/webui/ LoginToken=abc");
            // The mark is taken before the second restart, so the checks below see only that
            // restart's output.
            var mark = app.Mark();
            app.Run("restart");
            Assert.Contains("PAGE: " + TestApp.Portal + "start.html", app.ScreenSince(mark));
            Assert.Contains("HUD: Logging in...", app.ScreenSince(mark));
        }

        [Fact]
        public void BackSendsNativeBackButtonInTheWebUiAndLeavesFromLogin()
        {
            using var app = new TestApp();
            app.LogIn();
            var mark = app.Mark();
            app.Run("back");
            // Back must send exactly one bridge message, the NativeBackButton command, and must
            // leave the activity running.
            Assert.Contains("\"Command\":\"NativeBackButton\"", Assert.Single(app.ReceivedSince(mark)));
            Assert.False(app.Activity.IsFinishing);

            // After a logout and an API error, the page is the login page again, so back closes
            // the activity.
            app.Send("Auth", new { action = "logout" });
            app.Send("WebUiApiError", new { message = "boom" });
            app.Run("back");
            Assert.True(app.Activity.IsDestroyed);
        }

        [Fact]
        public void PauseSavesTheLastPageAndResumeRestoresItAcrossARestart()
        {
            using var app = new TestApp();
            app.LogIn();
            // A statechange tells the app the current web UI location, which pause must then save.
            app.Send("Ui", new { action = "statechange", state = TestApp.Portal + "webui/#/orders" });
            app.Run("pause");
            Assert.Contains("webui/#/orders", app.Prefs);

            // LastPage is cleared in memory, so the check after resume passes only if resume reads
            // the saved value back.
            AppContext.WebUIManager.LastPage = "";
            app.Run("resume");
            Assert.Equal(TestApp.Portal + "webui/#/orders", AppContext.WebUIManager.LastPage);

            app.Run("destroy");
            // After destroy, the dictionary of running timers must be empty.
            Assert.Empty(TestApp.Timers());

            app.Run("restart");
            var mark = app.Mark();
            app.Send("Auth", new { action = "customerselected" });
            // After a restart, selecting a customer sends exactly one message, and it contains the
            // page saved before.
            Assert.Contains("webui/#/orders", Assert.Single(app.ReceivedSince(mark)));
        }
    }
}
