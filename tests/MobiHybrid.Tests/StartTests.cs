using System.Linq;
using Android.Runtime;
using Xunit;

namespace MobiHybrid.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOpensTheLoginPageWithTheNativeVersionHeader()
        {
            using var app = new TestApp();
            Assert.Contains("PAGE: " + TestApp.Portal + "login.html", Device.Screen);
            lock (app.Server.Requests)
            {
                Assert.Equal("Android 1.0", app.Server.Requests.Single(r => r.Path == "/login.html").NativeVersion);
            }
        }
    }
}
