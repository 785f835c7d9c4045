/*
 * Starts one app run per test: it can start the web server on port 5080 serving the www folder
 * next to the test binaries, then starts the phone with the MainActivity assembly and a new data
 * directory. Tests drive it through text commands to Phone.Run. Send wraps a command and its data
 * as JSON after "request". Checks read Device.Screen lines, the preferences file, or private
 * fields and properties through reflection. The assembly attribute turns off parallel tests,
 * because the port, the screen and static app state are shared. Dispose shuts the phone, then the
 * server, then deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Runtime;
using AndroidHost;
using MobiHybrid.Droid;
using Newtonsoft.Json;
using WebUiServer;
using Xunit;
using AppContext = MobiHybrid.Shared.AppContext;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobiHybrid.Tests
{
    /// <summary>
    /// The app started on a new device as the device stand-in starts it, with the portal server
    /// stand-in on the port Settings.xml names when asked for.
    /// </summary>
    sealed class TestApp : IDisposable
    {
        public const string Portal = "http://127.0.0.1:5080/";
        /// <summary>
        /// Each instance gets its own GUID-named directory, so saved preferences never carry over
        /// from one test to the next.
        /// </summary>
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "mobihybrid-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Pass server false for runs without a portal; build is handed to the Server.
        /// </summary>
        public TestApp(bool server = true, string build = "1")
        {
            if (server)
            {
                Server = new Server(Path.Combine(System.AppContext.BaseDirectory, "www"), 5080, build);
                Server.Start();
            }
            // The phone starts after the server, so its first page load finds the server already
            // listening.
            Phone = Phone.Start(typeof(MainActivity).Assembly.Location, dataDir);
        }

        public Phone Phone { get; }
        public Server Server { get; }
        public MainActivity Activity => (MainActivity)Phone.Activity;
        public string DataDir => dataDir;

        /// <summary>The loaded page sends a bridge message.</summary>
        public void Send(string command, object data) =>
            Phone.Run("request " + JsonConvert.SerializeObject(new { Command = command, Data = data }));

        public void Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Phone.Run(command);
            }
        }

        public int Mark() => Device.Screen.Length;

        public string[] ScreenSince(int mark) => Device.Screen.Skip(mark).ToArray();

        /// <summary>The bridge messages the page received since mark.</summary>
        public string[] ReceivedSince(int mark) =>
            ScreenSince(mark).Where(l => l.StartsWith("PAGE RECEIVES: ")).ToArray();

        /// <summary>
        /// Last with a predicate throws when no FRONT line has been written yet.
        /// </summary>
        public string LastFront => Device.Screen.Last(l => l.StartsWith("FRONT: "));

        /// <summary>The activity's saved preferences file.</summary>
        public string Prefs => File.ReadAllText(Path.Combine(dataDir, "shared_prefs", "MainActivity.xml"));

        /// <summary>The timers CustomTimers keeps running, by type.</summary>
        public static System.Collections.IDictionary Timers() => (System.Collections.IDictionary)typeof(CustomTimers)
            .GetField("_timers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Reads a private instance field of the current activity; a wrong name makes GetField
        /// return null and the call throw.
        /// </summary>
        public T Field<T>(string name) =>
            (T)typeof(MainActivity).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Activity);

        public void LogIn(string password = "pw", string host = "127.0.0.1:5080") => Send("Auth", new
        {
            action = "login",
            email = "ann@example.com",
            password,
            webuibase = host + "/webui/",
            webuistartpage = host + "/start.html",
        });

        /// <summary>The messages the app's logger holds, oldest first.</summary>
        public static List<string> Log()
        {
            // The log is a non-public instance property of the shared logger, and each entry's
            // text is the non-public _message field.
            var entries = (System.Collections.IList)typeof(MobiHybrid.Shared.Logger)
                .GetProperty("_log", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppContext.Logger);
            var message = typeof(MobiHybrid.Shared.AppLogEntry).GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance);
            // The copy is made under a lock on the entry list, so the returned list is a snapshot.
            lock (entries)
            {
                return entries.Cast<object>().Select(e => (string)message.GetValue(e)).ToList();
            }
        }

        /// <summary>
        /// Polls every 50 ms: with the default 5000, a condition that stays false is checked at 0,
        /// 50, … 5000 ms (101 checks) and then false is returned; a condition already true returns
        /// at once without sleeping.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            for (var waited = 0; !condition(); waited += 50)
            {
                if (waited >= milliseconds)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            Phone.Dispose();
            Server?.Dispose();
            // Deleted last and recursively, once the phone that writes into it has been disposed.
            Directory.Delete(dataDir, true);
        }
    }
}
