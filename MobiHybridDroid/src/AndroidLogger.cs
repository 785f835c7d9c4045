/*
 * Logger for Android that writes the in-memory log as indented JSON to external storage and can
 * hand that file to a mail app through a send intent. SendEmail and SaveToFileSystem both go
 * through one writer method. That method returns the written file, or null when external storage
 * is not mounted. The base Logger decides when these overrides are called.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using Android.Net;
using Android.Content;
using Android.App;
using MobiHybrid.Shared;
using Android.OS;

namespace MobiHybrid.Droid
{
    public class AndroidLogger : MobiHybrid.Shared.Logger
    {
        /// <summary>
        /// Only read and cleared in SendToServer; nothing shown assigns it.
        /// </summary>
        System.Exception _crashException;

        public AndroidLogger(bool useConsole, bool useEmail, bool useFileSystem, bool useServer) : base(useConsole, useEmail, useFileSystem, useServer)
        {
        }

        protected override void SendToServer()
        {
            if (_crashException != null)
            {
                _crashException = null;
            }
        }

        protected override void SendEmail()
        {
            var fileToSend = SaveToFileSystemFoReal();
            // Null means external storage was not mounted, so there is nothing to attach.
            if (fileToSend == null)
            {
                return;
            }
            Android.Net.Uri uri = Android.Net.Uri.FromFile(fileToSend);
            Intent it = new Intent(Intent.ActionSend);
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            it.AddFlags(ActivityFlags.NewTask);
            it.PutExtra(Intent.ExtraSubject, uri.LastPathSegment);
            it.PutExtra(Intent.ExtraStream, uri);
            // This MIME type makes Android offer email clients for the share.
            it.SetType("message/rfc822");
            Android.App.Application.Context.StartActivity(it);
            // The mail app reads the attachment after this returns, so it is only removed when
            // the app exits.
            fileToSend.DeleteOnExit();
        }

        protected override void SaveToFileSystem()
        {
            SaveToFileSystemFoReal();
        }

        Java.IO.File SaveToFileSystemFoReal()
        {
            string filePath = null;
            string state = Android.OS.Environment.ExternalStorageState;
            if (state == Android.OS.Environment.MediaMounted)
            {
                var now = System.DateTime.Now;
                FileStream stream = null;
                //Android.OS.Environment.GetDataDirectory Mscorlib conflict..
                var folderpath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DataDirectory.Path).Path;
                
                if (!Directory.Exists(folderpath))
                {
                    Directory.CreateDirectory(folderpath);
                }
               
                // The name is two-digit month, day and year, then 12-hour hhmmss with no AM/PM
                // marker. Saves that produce the same digits reuse one file, which the Truncate
                // branch below overwrites.
                var filename = $"AndroidLog-{now.ToString("MMddyy")}-{now.ToString("hhmmss")}.json";
                filePath = Path.Combine(folderpath, filename);

                if (File.Exists(filePath))
                {
                    // Truncate empties the existing file, so bytes from a longer earlier log do
                    // not trail the new JSON.
                    stream = new FileStream(filePath, System.IO.FileMode.Truncate);
                }
                else
                {
                    stream = new FileStream(filePath, System.IO.FileMode.Create);
                }

                var jsoncrash = JsonConvert.SerializeObject(_log, Formatting.Indented);
                // Disposing the writer also closes the underlying stream, so the later Close has
                // nothing left to do.
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(jsoncrash);
                }
                stream.Close();
                var fileToSend = new Java.IO.File(filePath);
                // Made readable so the receiving mail app can open the attachment.
                fileToSend.SetReadable(true);
                return fileToSend;
            }
            return null;
        }

        protected override void WriteConsole(AppLogEntry entry)
        {
            // The branch is empty, so nothing reaches the console even when useConsole is true.
            if (_useConsole)
            {

                //stop android logging
            }

        }


    }
}
