/*
 * Sets up shared app state when the process starts. It deletes a leftover database file, builds a
 * logger and initialises the shared AppContext with the cache directory. It then records the OS
 * and app versions and registers a connectivity receiver. AppContext.Init must run before any use
 * of Logger or DeviceInfo, since both are reached through it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using static Android.Net.ConnectivityManager;
using MobiHybrid.Shared;
using Android.OS;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    [Application]
    public class AndroidApp : Application
    {
        public AndroidApp(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public override void OnCreate()
        {
            base.OnCreate();
            // Runs before AppContext.Init, so no logger exists yet; failures are swallowed inside
            // the call.
            PlatformServiceShared.TryCleanupAnyOldSqliteDb();
            // Flags are console, email, file system and server in that order, so only email is
            // off.
            AndroidLogger logger = new AndroidLogger(true, false, true, true);
            AppContext.Init(this.CacheDir.AbsolutePath, logger, new PlatformServiceShared());
            AppContext.Logger.Trace("APP", "ONCREATE");
            AppContext.DeviceInfo.Device_OSVersion = Android.OS.Build.VERSION.Release;
            AppContext.DeviceInfo.AppVersion = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
            StartNetworkMonitor();
        }

        public override void OnTerminate()
        {
            AppContext.Logger.Trace("APP", "ONTERMINATE");
            base.OnTerminate();
        }


        void StartNetworkMonitor()
        {
            AppContext.Logger.Trace("APP", "Start Network Monitor");
            // The receiver is registered on the application context, which lives as long as the
            // process.
            Application.Context.RegisterReceiver(
                new NetworkStatusBroadcastReceiver(),
                new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
        }
    }
}
