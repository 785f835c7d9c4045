/*
 * Saves and restores web UI navigation and authentication settings in the activity's private
 * preferences, moving them between that store and the shared AppContext managers. Restore reads
 * four keys into the managers, and persist writes them back in one committed edit and logs a
 * failed commit. Read and Write handle single string keys, log and swallow exceptions, and Read
 * returns an empty string on failure.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Android.Support.V4.Content;
using MobiHybrid.Shared;
using AppContext = MobiHybrid.Shared.AppContext;


namespace MobiHybrid.Droid
{
    public static class PreferenceManager
    {
        public static void RestoreAppSettings(Activity context)
        {
            using (var prefs = context.GetPreferences(FileCreationMode.Private))
            {
                AppContext.WebUIManager.LastPage = prefs.GetString("webui-lastpage-url", "");
                AppContext.AuthManager.WebUiStartPage = prefs.GetString("webui-start-url", "");
                AppContext.AuthManager.WebUiBase = prefs.GetString("webui-base", "");
                // A build version already set in memory takes precedence over the stored one; a
                // missing key yields null rather than an empty string.
                if (string.IsNullOrEmpty(AppContext.WebUIManager.BuildVersion))
                {
                    AppContext.WebUIManager.BuildVersion = prefs.GetString("LatestWebBuildVersion", null);
                }
                AppContext.Logger.Info("RestoreAppSettings", $"Restored webui-base: {AppContext.AuthManager.WebUiBase}, webui-start-url: {AppContext.AuthManager.WebUiStartPage},  webui-lastpage-url {AppContext.WebUIManager.LastPage}, LatestWebBuildVersion {AppContext.WebUIManager.BuildVersion}");
            }
        }


        public static void PersistAppSettings(Activity context)
        {
            using (var prefs = context.GetPreferences(FileCreationMode.Private))
            using (var editor = prefs.Edit())
            {
                // A null last page is stored as an empty string, matching the empty default used
                // when restoring.
                editor.PutString("webui-lastpage-url", AppContext.WebUIManager.LastPage ?? "");
                editor.PutString("webui-start-url", AppContext.AuthManager.WebUiStartPage);
                editor.PutString("webui-base", AppContext.AuthManager.WebUiBase);
                // A blank build version is skipped so it cannot overwrite the last stored version.
                if(!string.IsNullOrWhiteSpace(AppContext.WebUIManager.BuildVersion))
                {
                    editor.PutString("LatestWebBuildVersion", AppContext.WebUIManager.BuildVersion);
                }
                // Commit writes synchronously and returns false on failure, which is only logged;
                // the in-memory settings are left as they are.
                if (!editor.Commit())
                {
                    AppContext.Logger.Error("PersistAppSettings", "Couldn't commit preferences!!");
                }
            }
            AppContext.Logger.Info("PersistAppSettings", $"Persisted webui-base: {AppContext.AuthManager.WebUiBase}, webui-start-url: {AppContext.AuthManager.WebUiStartPage},  webui-lastpage-url {AppContext.WebUIManager.LastPage}, LatestWebBuildVersion {AppContext.WebUIManager.BuildVersion}");
        }

        private static string Read(Context context, string key)
        {
            string data = string.Empty;
            try
            {
                // The cast requires an Activity, since GetPreferences is an Activity method; any
                // other Context throws, and the catch returns the empty default.
                data = ((Activity)context).GetPreferences(FileCreationMode.Private).GetString(key, "");
            }
            catch (System.Exception exc)
            {
                AppContext.Logger.Error("Android:Preferences", exc.Message);
            }

            return data;
        }

        private static void Write(Context context, string key, string content)
        {
            try
            {
                var editor = ((Activity)context).GetPreferences(FileCreationMode.Private).Edit();
                editor.PutString(key, content);
                // Apply saves asynchronously, unlike the Commit in PersistAppSettings, so a failed
                // write to storage is not reported here.
                editor.Apply();
            }
            catch (System.Exception exc)
            {
                AppContext.Logger.Error("Android:Preferences", exc.Message);
            }
        }
    }
}
