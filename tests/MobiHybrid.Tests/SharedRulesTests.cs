using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using MobiHybrid.Shared;
using Newtonsoft.Json;
using Xunit;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Tests
{
    /// <summary>The Shared rules, driven through the bridge as the web view client feeds it.</summary>
    public class SharedRulesTests : IDisposable
    {
        const string Base = "http://127.0.0.1:5080/webui/";
        const string Start = "http://127.0.0.1:5080/start.html";
        const string Login = "http://127.0.0.1:5080/login.html";
        readonly string cacheDir = Path.Combine(Path.GetTempPath(), "mobihybrid-shared-" + Guid.NewGuid().ToString("N"));
        readonly RecordingBridge bridge = new RecordingBridge();

        public SharedRulesTests()
        {
            Directory.CreateDirectory(cacheDir);
            AppContext.Init(cacheDir, new MobiHybrid.Droid.AndroidLogger(true, false, true, true), new PlatformServiceShared());
            AppContext.AuthManager.LoginStartPage = Login;
            AppContext.AuthManager.ServerScheme = "http";
            AppContext.NativeBridgeManager.NativeVersionHeaderValue = "Android 1.0";
            AppContext.NativeBridgeManager.Bridge = bridge;
            AppContext.Network.State = NetworkState.ConnectedWifi;
        }

        [Fact]
        public void LoginPrefixesTheSchemeBeforeLoggedInAndRewritesDevHostsOnlyWhenForced()
        {
            var seen = new List<string>();
            AppContext.AuthManager.LoggedInEvent += (s, e) =>
                seen.Add(AppContext.AuthManager.WebUiBase + " " + AppContext.AuthManager.WebUiStartPage);
            LogIn();
            LogIn(host: "m-test.edorrefen.com");
            AppContext.AuthManager.ForceDevUrls = true;
            LogIn(host: "m-test.edorrefen.com");
            Assert.Equal(new[]
            {
                Base + " " + Start,
                "http://m-test.edorrefen.com/webui/ http://m-test.edorrefen.com/start.html",
                "http://m.dev.e-dorrefen.com/webui/ http://m.dev.e-dorrefen.com/start.html",
            }, seen);
        }

        [Fact]
        public void LeavingResetsAuthAndSendsItsLoginMessageUnlessDisconnected()
        {
            var auth = AppContext.AuthManager;
            var loggedOut = 0;
            auth.LoggedOutEvent += (s, e) => loggedOut++;
            var cases = new (object data, string message)[]
            {
                (new { action = "loginerror", message = "Bad password." }, "Bad password."),
                (new { action = "logout" }, "Logged out."),
                (new { action = "showLogin" }, ""),
            };
            foreach (var (data, message) in cases)
            {
                LogIn();
                Send("Auth", data);
                Assert.Equal(new[] { "", "", "", "", message }, new[] { auth.Username, auth.Password, auth.WebUiBase, auth.WebUiStartPage, auth.LoginMessage });
                auth.ShowLoginMessaging();
                Assert.Equal("ShowLoginMessage", bridge.Sent.Last().Command);
                Assert.Equal(message, bridge.Sent.Last().Data["message"]);
                Assert.Equal("", auth.LoginMessage);
            }
            Assert.Equal(3, loggedOut);

            var statusChanged = 0;
            EventHandler onStatus = (s, e) => statusChanged++;
            AppContext.Network.NetworkStatusChanged += onStatus;
            try
            {
                LogIn();
                AppContext.Network.State = NetworkState.Disconnected;
                Send("Auth", new { action = "showLogin" });
            }
            finally
            {
                AppContext.Network.NetworkStatusChanged -= onStatus;
                AppContext.Network.State = NetworkState.ConnectedWifi;
            }
            Assert.Equal(new[] { "ann@example.com", Base, Start }, new[] { auth.Username, auth.WebUiBase, auth.WebUiStartPage });
            Assert.Equal(3, loggedOut);
            Assert.Equal(1, statusChanged);

            auth.HandleTimeout();
            Assert.Equal("", auth.WebUiBase);
            Assert.Equal("There was a timeout problem with your last request. Please ensure you have network connectivity.", auth.LoginMessage);
        }

        [Fact]
        public void StateChangeKeepsOnlyAnOrdinaryPageAsLastPage()
        {
            LogIn();
            Send("Ui", new { action = "statechange", state = Base + "#/orders" });
            foreach (var state in new[] { Base + "#/scanner", Base + "#/ServerError", "", Start.ToUpperInvariant() })
            {
                Send("Ui", new { action = "statechange", state });
                Assert.Equal(Base + "#/orders", AppContext.WebUIManager.LastPage);
            }
        }

        [Fact]
        public void AppReadyWipesTheCacheOnlyForANewBuildVersion()
        {
            LogIn();
            var marker = Path.Combine(cacheDir, "versionator.txt");
            Send("AppReady", new { buildVersion = "1" });
            Cache(Base + "app.js", "text/javascript");
            Send("AppReady", new { buildVersion = "1" });
            Assert.True(AppContext.WebUIManager.TryGetCachedResponse(Base + "app.js", out _));
            Send("AppReady", new { buildVersion = "" });
            Assert.Equal(2, Directory.GetFiles(cacheDir).Length);
            Assert.Equal("1", File.ReadAllText(marker));
            Send("AppReady", new { buildVersion = "2" });
            Assert.Equal(new[] { marker }, Directory.GetFiles(cacheDir));
            Assert.Equal("2", File.ReadAllText(marker));
        }

        [Fact]
        public void CacheAndCaptureFollowTheBuildVersionAndWebUiBase()
        {
            var web = AppContext.WebUIManager;
            Assert.False(web.ShouldCaptureRequest(Base + "app.js"));
            LogIn();
            Assert.False(web.ShouldCache(Base + "app.js"));
            web.BuildVersion = "1";
            Assert.True(web.ShouldCache(Base + "app.js"));
            Assert.False(web.ShouldCache(Base));
            Assert.False(web.ShouldCache(Login));
            Assert.True(web.ShouldCaptureRequest(Base + "app.js"));
            foreach (var url in new[] { Base + "api/orders", Base + "#/orders", Base + "Images/logo.png", Login })
            {
                Assert.False(web.ShouldCaptureRequest(url), url);
            }

            Cache(Base + "site.css", "text/css");
            Assert.True(web.TryGetCachedResponse(Base + "site.css", out var hit));
            Assert.Equal(new byte[] { 1, 2, 3 }, hit.Content);
            Assert.Equal("text/css", hit.ContentType);
            web.BuildVersion = "2";
            Assert.False(web.TryGetCachedResponse(Base + "site.css", out _));
        }

        [Fact]
        public void PdfFileNameComesFromTheContentDispositionHeader()
        {
            Assert.Equal("inv.pdf", PDFManager.GetPDFFileNameFromResponseHeaders(Headers("attachment; filename=inv.pdf")));
            Assert.Equal("unknown.pdf", PDFManager.GetPDFFileNameFromResponseHeaders(Headers("attachment")));
            Assert.Throws<InvalidOperationException>(() => PDFManager.GetPDFFileNameFromResponseHeaders(Headers(null)));
        }

        [Fact]
        public void LoginPasswordNeverReachesTheLogButTheEmailDoes()
        {
            LogIn(password: "s3cretPw");
            Assert.DoesNotContain(TestApp.Log(), m => m != null && m.Contains("s3cretPw"));
            Assert.Contains(TestApp.Log(), m => m != null && m.Contains("ann@example.com"));
        }

        static void Send(string command, object data) =>
            AppContext.NativeBridgeManager.HandleMessageUrl("https://nativebridge.welsarix.com/?" +
                Uri.EscapeDataString(JsonConvert.SerializeObject(new { Command = command, Data = data })));

        static void LogIn(string password = "pw", string host = "127.0.0.1:5080") =>
            Send("Auth", new { action = "login", email = "ann@example.com", password, webuibase = host + "/webui/", webuistartpage = host + "/start.html" });

        static void Cache(string url, string contentType)
        {
            var content = new ByteArrayContent(new byte[] { 1, 2, 3 });
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            AppContext.WebUIManager.CacheResponse(new HttpResponseMessage { Content = content }, url);
        }

        static HttpContentHeaders Headers(string contentDisposition)
        {
            var content = new ByteArrayContent(new byte[0]);
            if (contentDisposition != null)
            {
                content.Headers.Add("Content-Disposition", contentDisposition);
            }
            return content.Headers;
        }

        public void Dispose()
        {
            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
        }

        sealed class RecordingBridge : INativeBridge
        {
            public readonly List<NativeBridgeMessage> Sent = new List<NativeBridgeMessage>();

            public void SendMessage(NativeBridgeMessage message) => Sent.Add(message);
        }
    }
}
