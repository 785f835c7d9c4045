// Stand-in for Mono.Android's application model (Android.App, Android.Content, Android.OS,
// Android.Net) plus the support library's FileProvider and the AndHUD progress overlay: each member
// the app calls does the plain thing Android does, on the device that Android.Runtime.Device holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public static Context Context { get; internal set; }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

    public class Activity : Context
    {
        public View ContentView { get; private set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { IsDestroyed = true; }
        public virtual void OnBackPressed() { Finish(); }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();

        public void SetContentView(View view)
        {
            ContentView = view;
            view.Attach(true);
        }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        /// <summary>
        /// Runs the action at once on the calling thread, unlike Android, which does that only when
        /// called from the UI thread and otherwise posts the action to the UI thread's queue.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        public virtual void Finish()
        {
            // Only marks the activity as finishing and prints a line, unlike Android, which goes
            // on to pause, stop and destroy the activity.
            IsFinishing = true;
            Device.Print("FINISHED: " + GetType().Name);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Device.RequestPermissions(permissions, grant =>
            {
                if (grant)
                {
                    Device.Grant(permissions);
                }
                // The whole request gets one answer here, unlike Android's dialog, which can grant
                // or deny each permission on its own.
                OnRequestPermissionsResult(requestCode, permissions,
                    permissions.Select(p => grant ? Permission.Granted : Permission.Denied).ToArray());
            });
        }

        /// <summary>The activity's own preferences, kept in a file named after it as Android does.</summary>
        public ISharedPreferences GetPreferences(FileCreationMode mode) =>
            new SharedPreferences(Path.Combine(Device.AppFolder("shared_prefs"), GetType().Name + ".xml"));
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly Dictionary<string, string> values;

        public SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file)
                ? XDocument.Load(file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue) => values.TryGetValue(key, out var v) ? v : defValue;

        public ISharedPreferencesEditor Edit() => new SharedPreferences(file);

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            if (value == null)
            {
                // A null value drops the key from this editor only. Commit then writes the
                // editor's other keys over the file and leaves the stored key there, unlike
                // Android, where putString with null removes it.
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
            return this;
        }

        public bool Commit()
        {
            // Only the keys this editor changed are written over what the file holds now.
            var current = new SharedPreferences(file).values;
            foreach (var pair in values)
            {
                current[pair.Key] = pair.Value;
            }
            new XDocument(new XElement("map", current.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value)))).Save(file);
            return true;
        }

        /// <summary>
        /// Writes to the file at once, as Commit does, unlike Android's apply, which changes the
        /// in-memory values at once and writes to disk in the background.
        /// </summary>
        public void Apply() => Commit();
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NewTask = 268435456,
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface ISharedPreferences : IJavaObject
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
        void Apply();
    }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";

        public Context()
        {
        }

        public Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public string PackageName => Device.PackageName;
        public PackageManager PackageManager => new PackageManager();
        public Java.IO.File CacheDir => new Java.IO.File(Device.AppFolder("cache"));
        public Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager();
        public Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();

        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Device.AppFolder(Path.Combine("external", "files", type ?? "")));

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Device.RegisterReceiver(receiver, filter);

        public void StartActivity(Intent intent) => Device.StartActivity(intent);

        public Permission CheckSelfPermission(string permission) =>
            Device.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case LayoutInflaterService: return new LayoutInflater(this);
                default: return null;
            }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        internal List<string> Actions { get; } = new List<string>();
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        /// <summary>
        /// Both flag methods drop the flags in this stub, unlike Android, which keeps them on the
        /// intent and acts on them when the activity starts.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { extras[name] = value; return this; }

        public override string ToString() =>
            $"{Action} {Data} {Type} {string.Join(" ", extras.Select(e => e.Key + "=" + e.Value))}".Trim();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Ignores the package name and answers with the device's version for any name, unlike
        /// Android, which throws NameNotFoundException for a package that isn't installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = Device.VersionName };

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) =>
            new ApplicationInfo { MetaData = flags.HasFlag(PackageInfoFlags.MetaData) ? new Android.OS.Bundle(Device.MetaData) : null };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public Android.OS.Bundle MetaData { get; set; }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Device.AppDir, "Assets", fileName));
    }

    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 2 here, unlike Android, where it is the density of the device's own screen.
        /// </summary>
        public float Density => 2f;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        M = 23,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The version is fixed at Android 9 (API 28) here, unlike Android, which reports the
            /// release the device runs.
            /// </summary>
            public static string Release => "9";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values;

        public Bundle(Dictionary<string, string> values)
        {
            this.values = new Dictionary<string, string>(values);
        }

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
    }

    public interface IBinder : IJavaObject
    {
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts run at once: the device has one thread of UI work.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            action();
            return true;
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static readonly string DirectoryDownloads = "Download";
        /// <summary>
        /// External storage always reads as mounted here, unlike Android, which reports the
        /// storage's current state, and that state can be unmounted or removed.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File DataDirectory => new Java.IO.File(Device.AppFolder("data"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Device.AppFolder(Path.Combine("sdcard", type.TrimStart('/'))));
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string LastPathSegment => text.TrimEnd('/').Split('/').Last();
        public override string ToString() => text;
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnectedOrConnecting { get; internal set; }
        public ConnectivityType Type { get; internal set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Device.Network == NetworkKind.None ? null : new NetworkInfo
        {
            IsConnectedOrConnecting = true,
            Type = Device.Network == NetworkKind.Wifi ? ConnectivityType.Wifi : ConnectivityType.Mobile,
        };
    }
}

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>The app's folder each kind of shared root in a paths resource stands for.</summary>
        static readonly Dictionary<string, Func<Context, Java.IO.File>> Roots = new Dictionary<string, Func<Context, Java.IO.File>>
        {
            ["cache-path"] = context => context.CacheDir,
            ["external-files-path"] = context => context.GetExternalFilesDir(null),
        };

        /// <summary>
        /// A content:// URI for a file under one of the shared folders that the paths resource of a
        /// provider in the manifest names: content://authority/name/path-under-that-folder.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!Device.ProviderPaths.TryGetValue(authority, out var paths) || paths == null)
            {
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            var xml = XDocument.Load(Path.Combine(Device.AppDir, "Resources", "xml", paths.Substring(paths.IndexOf('/') + 1) + ".xml"));
            foreach (var shared in xml.Root.Elements().Where(e => Roots.ContainsKey(e.Name.LocalName)))
            {
                var root = Path.Combine(Roots[shared.Name.LocalName](context).AbsolutePath, (string)shared.Attribute("path") ?? "");
                var relative = Path.GetRelativePath(root, file.AbsolutePath);
                if (!relative.StartsWith("..") && !Path.IsPathRooted(relative))
                {
                    return Android.Net.Uri.Parse($"content://{authority}/{(string)shared.Attribute("name")}/{relative.Replace('\\', '/')}");
                }
            }
            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}

namespace AndroidHUD
{
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public string Status { get; private set; }

        /// <summary>
        /// Only records and prints the status and ignores the context and progress, unlike AndHUD
        /// itself, which shows a progress overlay on the screen.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1)
        {
            Status = status;
            Device.Print("HUD: " + status);
        }

        public void Dismiss(Context context = null)
        {
            if (Status != null)
            {
                Device.Print("HUD: dismissed");
            }
            Status = null;
        }
    }
}
