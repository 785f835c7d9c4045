// Stand-in for the Android device: installs the app, starts it as Android does (the [Application]
// class, then the MainLauncher activity through its lifecycle) and hands it a person's input typed
// on the console, printing what the person would see.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Webkit;

namespace AndroidHost
{
    public sealed class Phone : IDisposable
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Assembly app;
        bool resumed;
        string front;

        Phone(Assembly app)
        {
            this.app = app;
        }

        public Application App { get; private set; }
        public Activity Activity { get; private set; }

        /// <summary>A new device with an empty app-data folder, the app installed from appPath and started.</summary>
        public static Phone Start(string appPath, string dataDir)
        {
            Device.Reset(dataDir);
            var phone = new Phone(Assembly.LoadFrom(appPath));
            phone.Act(phone.Launch);
            return phone;
        }

        void Launch()
        {
            Device.Install(app);
            var manifest = XDocument.Load(Path.Combine(Device.AppDir, "Properties", "AndroidManifest.xml")).Root;
            var application = manifest.Element("application");
            Device.PackageName = (string)manifest.Attribute("package");
            Device.VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
            foreach (var meta in application.Elements("meta-data"))
            {
                Device.MetaData[(string)meta.Attribute(AndroidNs + "name")] = (string)meta.Attribute(AndroidNs + "value");
            }
            foreach (var provider in application.Elements("provider"))
            {
                Device.ProviderPaths[(string)provider.Attribute(AndroidNs + "authorities")] = (string)provider.Elements("meta-data")
                    .FirstOrDefault(m => (string)m.Attribute(AndroidNs + "name") == "android.support.FILE_PROVIDER_PATHS")?.Attribute(AndroidNs + "resource");
            }
            var types = app.GetTypes();
            App = (Application)Activator.CreateInstance(types.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null),
                IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Application.Context = App;
            App.OnCreate();
            Activity = (Activity)Activator.CreateInstance(types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            Activity.PerformCreate();
            Activity.PerformStart();
            Activity.PerformResume();
            resumed = true;
        }

        public WebView WebView => Find<WebView>(Activity?.ContentView);

        static T Find<T>(View view) where T : View =>
            view as T ?? (view as ViewGroup)?.Children.Select(Find<T>).FirstOrDefault(v => v != null);

        /// <summary>Runs one console command, as a person using the device.</summary>
        public void Run(string line) => Act(() => Do(line));

        /// <summary>A person acts on the UI thread, then waits for the page loads that started before looking.</summary>
        void Act(Action action)
        {
            Device.OnUiThread(action);
            Device.Settle();
            ShowFront();
        }

        void Do(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var arg = words.Length > 1 ? words[1].Trim() : "";
            if (Activity.IsDestroyed && words[0] != "restart")
            {
                Device.Print("The app is closed: restart starts it again.");
                return;
            }
            switch (words[0])
            {
                case "request":
                    WebView.Request(arg.StartsWith("{") ? "https://nativebridge.welsarix.com/?" + Uri.EscapeDataString(arg) : arg);
                    break;
                case "follow": WebView.Navigate(arg); break;
                case "console": WebView.ConsoleLog(arg); break;
                case "back": Activity.OnBackPressed(); break;
                case "tap":
                    var view = Activity.FindViewById<View>(Device.ResourceId("Id", arg));
                    if (view == null || !view.PerformClick())
                    {
                        Device.Print("TAP: no " + arg + " on screen");
                    }
                    break;
                case "network": Device.SetNetwork(Enum.Parse<NetworkKind>(arg, true)); break;
                case "grant":
                case "deny":
                    if (!Device.AnswerPermission(words[0] == "grant"))
                    {
                        Device.Print("PERMISSION: no request showing");
                    }
                    break;
                case "cookie":
                    var parts = arg.Split(' ', 2);
                    CookieManager.Instance.SetCookie(parts[0], parts[1]);
                    break;
                case "pause": Pause(); break;
                case "resume":
                    if (!resumed && !Activity.IsDestroyed)
                    {
                        Activity.PerformRestart();
                        Activity.PerformStart();
                        Activity.PerformResume();
                        resumed = true;
                    }
                    break;
                case "destroy": Destroy(); break;
                case "restart":
                    Destroy();
                    Launch();
                    break;
                default:
                    Device.Print("commands: request <json|url>, follow <url>, console <text>, back, tap <id>, network wifi|mobile|none, "
                                 + "grant, deny, cookie <url> <name=value>, pause, resume, destroy, restart, quit");
                    break;
            }
            if (Activity.IsFinishing && !Activity.IsDestroyed)
            {
                Destroy();
            }
        }

        void Pause()
        {
            if (resumed)
            {
                // This stub's pause always stops the activity as well, so an activity is either
                // resumed or stopped; on Android, an activity that is still partly visible gets
                // onPause without onStop.
                Activity.PerformPause();
                Activity.PerformStop();
                resumed = false;
            }
        }

        void Destroy()
        {
            if (!Activity.IsDestroyed)
            {
                Pause();
                Activity.PerformDestroy();
                Device.Print("CLOSED: " + Activity.GetType().Name);
            }
        }

        /// <summary>Prints the view in front of the screen when it changes: the last shown child of the content view.</summary>
        void ShowFront()
        {
            var shown = (Activity.ContentView as ViewGroup)?.Children.LastOrDefault(v => v.Visibility == ViewStates.Visible);
            var now = shown == null ? "nothing" : Describe(shown);
            if (now != front)
            {
                front = now;
                Device.Print("FRONT: " + now);
            }
        }

        static string Describe(View view)
        {
            var ids = (view as ViewGroup)?.Children.Where(v => v.Visibility == ViewStates.Visible).Select(Describe).ToList();
            var name = view.Id != 0 ? Device.ResourceName("Id", view.Id) : view.GetType().Name;
            var text = (view as Android.Widget.TextView)?.Text;
            name += text != null ? $" \"{text}\"" : "";
            return ids?.Count > 0 ? $"{name} [{string.Join(", ", ids)}]" : name;
        }

        public void Dispose()
        {
            if (Activity != null && !Activity.IsDestroyed)
            {
                Device.OnUiThread(Destroy);
            }
        }

        public static void Main(string[] args)
        {
            var data = Array.IndexOf(args, "--data");
            var appPath = args.Where((a, i) => i != data && i != data + 1).FirstOrDefault()
                          ?? Path.Combine(AppContext.BaseDirectory, "MobiHybrid.Droid.dll");
            Device.Out = Console.Out;
            using var phone = Start(appPath, data >= 0 ? args[data + 1] : Path.Combine(Path.GetTempPath(), "android-device"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    phone.Run(line);
                }
                catch (Exception e)
                {
                    // Here the exception is printed and the next command is read with the same
                    // activity. On Android, an exception left uncaught on the UI thread ends the
                    // app's process instead.
                    Device.Print("APP ERROR: " + (e.InnerException ?? e).Message);
                }
            }
        }
    }
}
