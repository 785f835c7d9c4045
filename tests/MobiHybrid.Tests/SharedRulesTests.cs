/*
 * Checks rules of the Shared layer through a running app. They cover dev host rewriting, which
 * statechange urls may become the last page, and which web UI requests the app fetches itself.
 * They also check that the password stays out of the log and that PDF file names come from
 * Content-Disposition.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using MobiHybrid.Shared;
using Xunit;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Tests
{
    /// <summary>The Shared rules the app rests on, driven through the app as the device starts it.</summary>
    public class SharedRulesTests
    {
        [Fact]
        public void LoginRewritesTestHostsToDevHostsOnlyWhenForced()
        {
            using var app = new TestApp(server: false);
            app.Run("network none");
            // Each pass sets ForceDevUrls, logs in and reads the computed start page. Only the
            // forced pass gives the rewritten dev host.
            var starts = new[] { false, true }.Select(force =>
            {
                AppContext.AuthManager.ForceDevUrls = force;
                app.LogIn(host: "m-test.edorrefen.com");
                return AppContext.AuthManager.WebUiStartPage;
            }).ToArray();
            Assert.Equal(new[] { "http://m-test.edorrefen.com/start.html", "http://m.dev.e-dorrefen.com/start.html" }, starts);
        }

        [Fact]
        public void StateChangeKeepsOnlyAnOrdinaryPageAsLastPage()
        {
            using var app = new TestApp();
            app.LogIn();
            // The scanner and ServerError routes, the start page (matched regardless of case) and,
            // below, an empty state must all leave orders as the last page.
            foreach (var state in new[] { "webui/#/orders", "webui/#/scanner", "webui/#/ServerError", "START.HTML" })
            {
                app.Send("Ui", new { action = "statechange", state = TestApp.Portal + state });
            }
            app.Send("Ui", new { action = "statechange", state = "" });
            var mark = app.Mark();
            app.Send("Auth", new { action = "customerselected" });
            Assert.Contains("\"url\":\"" + TestApp.Portal + "webui/#/orders\"", Assert.Single(app.ReceivedSince(mark)));
        }

        [Fact]
        public void OnlyWebUiResourcesOutsideApiHashAndImagesAreFetchedNatively()
        {
            using var app = new TestApp();
            var mark = app.Mark();
            // This request is made before login and must not be fetched by the app.
            app.Run("request " + TestApp.Portal + "webui/app.js");
            app.LogIn();
            foreach (var path in new[] { "api/orders", "#/orders", "Images/logo.png", "app.css" })
            {
                app.Run("request " + TestApp.Portal + "webui/" + path);
            }
            var fetched = app.ScreenSince(mark).Where(l => l.StartsWith("  " + TestApp.Portal + "webui/"));
            // After login, api/, #/ and Images/ paths are left to the web view, so only app.css is
            // fetched natively; fetched lines are marked " <- app: ".
            Assert.Equal(new[] { false, false, false, false, true }, fetched.Select(l => l.Contains(" <- app: ")));
        }

        [Fact]
        public void LoginPasswordNeverReachesTheLogButTheEmailDoes()
        {
            using var app = new TestApp();
            app.LogIn("s3cretPw");
            app.Send("AppReady", new { buildVersion = "1" });
            // Log entries are null-checked before Contains, since the log may hold null messages.
            Assert.DoesNotContain(TestApp.Log(), m => m != null && m.Contains("s3cretPw"));
            Assert.Contains(TestApp.Log(), m => m != null && m.Contains("ann@example.com"));
        }

        [Fact]
        public void PdfFileNameComesFromTheContentDispositionHeader()
        {
            // Content-Disposition without a filename gives "unknown.pdf", while a missing header
            // throws InvalidOperationException.
            Assert.Equal("unknown.pdf", PDFManager.GetPDFFileNameFromResponseHeaders(Headers("attachment")));
            Assert.Throws<InvalidOperationException>(() => PDFManager.GetPDFFileNameFromResponseHeaders(Headers(null)));
        }

        /// <summary>
        /// Builds the headers of empty content and adds Content-Disposition only when a value is
        /// given, so null means no such header at all.
        /// </summary>
        static HttpContentHeaders Headers(string contentDisposition)
        {
            var content = new ByteArrayContent(new byte[0]);
            if (contentDisposition != null)
            {
                content.Headers.Add("Content-Disposition", contentDisposition);
            }
            return content.Headers;
        }
    }
}
