// Stand-in for the Android device as the platform classes see it: the installed app's manifest and
// files, one app-data folder, the network, granted permissions, the apps that take intents, the UI
// thread and the work started from it on other threads, and a screen that prints what a person
// would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Runtime
{
    public enum NetworkKind
    {
        None,
        Wifi,
        Mobile,
    }

    public static class Device
    {
        static readonly List<string> screen = new List<string>();
        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        static readonly HashSet<string> granted = new HashSet<string>();
        static readonly object uiThread = new object();
        static readonly List<Task> started = new List<Task>();
        static Action<bool> pendingPermission;

        public static string DataDir { get; private set; }
        public static string AppDir { get; private set; }
        public static Assembly App { get; private set; }
        public static string PackageName { get; set; }
        public static string VersionName { get; set; }
        public static Dictionary<string, string> MetaData { get; } = new Dictionary<string, string>();
        /// <summary>Each FileProvider authority the manifest declares, with its paths resource (@xml/name).</summary>
        public static Dictionary<string, string> ProviderPaths { get; } = new Dictionary<string, string>();
        public static NetworkKind Network { get; private set; } = NetworkKind.Wifi;
        public static TextWriter Out { get; set; }

        /// <summary>A new device: an empty app-data folder, wifi on, nothing granted, nothing on screen.</summary>
        public static void Reset(string dataDir)
        {
            lock (screen)
            {
                screen.Clear();
            }
            granted.Clear();
            pendingPermission = null;
            Network = NetworkKind.Wifi;
            MetaData.Clear();
            ProviderPaths.Clear();
            Android.Webkit.CookieManager.Instance.RemoveAllCookie();
            Android.Webkit.CookieSyncManager.Instance = null;
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
        }

        /// <summary>Installs the app: its assembly and the folder holding its manifest, Resources and Assets.</summary>
        public static void Install(Assembly app)
        {
            App = app;
            AppDir = Path.GetDirectoryName(app.Location);
            receivers.Clear();
        }

        /// <summary>Runs UI work: a person's input, and what it starts on the UI thread, one piece at a time.</summary>
        public static void OnUiThread(Action work)
        {
            lock (uiThread)
            {
                work();
            }
        }

        /// <summary>Starts work on another thread that reaches the app once the UI work now running is done.</summary>
        internal static void Later(Action work)
        {
            lock (started)
            {
                started.Add(Task.Run(() => OnUiThread(work)));
            }
        }

        /// <summary>Waits, off the UI thread, until the work started on other threads is done.</summary>
        public static void Settle()
        {
            while (true)
            {
                Task[] pending;
                lock (started)
                {
                    pending = started.ToArray();
                    started.Clear();
                }
                if (pending.Length == 0)
                {
                    return;
                }
                Task.WaitAll(pending);
            }
        }

        public static void Print(string line)
        {
            lock (screen)
            {
                screen.Add(line);
            }
            Out?.WriteLine(line);
        }

        public static string[] Screen
        {
            get
            {
                lock (screen)
                {
                    return screen.ToArray();
                }
            }
        }

        public static string AppFolder(string name)
        {
            var dir = Path.Combine(DataDir, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The value of the app's generated Resource.&lt;kind&gt; constant of that name.</summary>
        public static int ResourceId(string kind, string name)
        {
            var field = App.GetTypes().FirstOrDefault(t => t.Name == kind && t.DeclaringType?.Name == "Resource")?.GetField(name);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public static string ResourceName(string kind, int id)
        {
            return App.GetTypes().First(t => t.Name == kind && t.DeclaringType?.Name == "Resource")
                .GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
        }

        public static bool IsGranted(string permission) => granted.Contains(permission);

        public static void RequestPermissions(string[] permissions, Action<bool> answer)
        {
            pendingPermission = answer;
            Print("PERMISSION REQUEST: " + string.Join(", ", permissions) + " (grant or deny)");
        }

        /// <summary>The person answers the permission dialog that is showing.</summary>
        public static bool AnswerPermission(bool grant)
        {
            var answer = pendingPermission;
            pendingPermission = null;
            if (answer == null)
            {
                return false;
            }
            answer(grant);
            return true;
        }

        internal static void Grant(IEnumerable<string> permissions)
        {
            granted.UnionWith(permissions);
        }

        internal static Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            // Connectivity is a sticky broadcast: a new receiver gets the current state at once.
            var sticky = new Intent(ConnectivityChange);
            if (filter.Actions.Contains(ConnectivityChange))
            {
                receiver.OnReceive(Android.App.Application.Context, sticky);
            }
            return sticky;
        }

        public const string ConnectivityChange = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>The person switches the network; registered receivers hear of it.</summary>
        public static void SetNetwork(NetworkKind kind)
        {
            Network = kind;
            Print("NETWORK: " + kind.ToString().ToLowerInvariant());
            foreach (var r in receivers.Where(r => r.Value.Actions.Contains(ConnectivityChange)).ToList())
            {
                r.Key.OnReceive(Android.App.Application.Context, new Intent(ConnectivityChange));
            }
        }

        /// <summary>Finds the installed app that takes the intent, or throws as Android does when none does.</summary>
        internal static void StartActivity(Intent intent)
        {
            var scheme = intent.Data?.Scheme;
            string handler = null;
            if (intent.Action == Intent.ActionView && (intent.Type == "application/pdf" || intent.Data?.ToString().EndsWith(".pdf") == true))
            {
                handler = "PDF viewer";
            }
            else if (intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https"))
            {
                handler = "Browser";
            }
            else if ((intent.Action == Intent.ActionView || intent.Action == Intent.ActionDial) && scheme == "tel")
            {
                handler = "Dialer";
            }
            else if (intent.Action == Intent.ActionSend)
            {
                handler = "Email";
            }
            if (handler == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            Print($"STARTED {handler}: {intent}");
        }
    }
}
