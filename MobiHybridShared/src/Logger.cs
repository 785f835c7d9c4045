/*
 * Keeps an in-memory list of log entries and leaves output to platform subclasses. Each public
 * level method builds a UTC-stamped AppLogEntry through AddToLog, appends it under a lock and then
 * hands it to the subclass's WriteConsole. The constructor records which outputs (console, email,
 * file system, server) are enabled. The save and send operations are abstract and are not called
 * from this class.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace MobiHybrid.Shared
{
    /// <summary>
    /// One log record. Its properties are set-only, so the stored values can be read only inside
    /// this class.
    /// </summary>
    public class AppLogEntry
    {
        private DateTime _timestamp;
        private string _severity;
        private string _tag;
        private string _message;

        public DateTime Timestamp { set {_timestamp = value;} }
        public string Severity { set {_severity = value;} }
        public string Tag { set {_tag = value;} }
        public string Message { set {_message = value;} }
    }

    public abstract class Logger
    {
        /// <summary>
        /// Labels stored in each entry's Severity; the lower three are mixed case and the upper
        /// three are capitalised.
        /// </summary>
        protected static readonly string TRACE = "Trace";
        protected static readonly string DEBUG = "Debug";
        protected static readonly string INFO = "Info";
        protected static readonly string WARN = "WARN";
        protected static readonly string ERROR = "ERROR";
        protected static readonly string FATAL = "FATAL";

        private bool _emailEnabled;
        private bool _fileSystemEnabled;
        private bool _serverEnabled;

        protected bool _useEmail { set { _emailEnabled = value; } }
        protected bool _useConsole { get; set; }
        protected bool _useFileSystem { set { _fileSystemEnabled = value; } }
        protected bool _useServer { set { _serverEnabled = value; } }

        protected List<AppLogEntry> _log { get; set; }

        public Logger(bool useConsole, bool useEmail, bool useFileSystem, bool useServer)
        {
            _log = new List<AppLogEntry>();
            _useConsole = useConsole;
            _useEmail = useEmail;
            _useFileSystem = useFileSystem;
            _useServer = useServer;
        }

        public void Trace(string subTag, string message)
        {
            AddToLog(TRACE, subTag, message);
        }

        public void Debug(string subTag, string message)
        {
            AddToLog(DEBUG, subTag, message);
        }

        public void Info(string subTag, string message)
        {
            AddToLog(INFO, subTag, message);
        }

        public void Warn(string subTag, string message)
        {
            AddToLog(WARN, subTag, message);
        }

        public void Error(string subTag, string message)
        {
            AddToLog(ERROR, subTag, message);
        }

        /// <summary>
        /// The lock serialises concurrent appends to the shared list. WriteConsole runs outside the
        /// lock, so output from different threads may interleave in a different order than the
        /// list.
        /// </summary>
        protected void AddToLog(string severity, string subTag, string message)
        {
            AppLogEntry entry = new AppLogEntry
            {
                Severity = severity,
                Tag = subTag,
                Message = message,
                Timestamp = DateTime.UtcNow
            };
            lock(_log)
            {
                _log.Add(entry);
            }

            WriteConsole(entry);
        }

        /// <summary>
        /// Implemented by each platform subclass; it is called once per log call, whatever the
        /// value of _useConsole.
        /// </summary>
        protected abstract void WriteConsole(AppLogEntry entry);
        protected abstract void SaveToFileSystem();
        protected abstract void SendEmail();
        protected abstract void SendToServer();
    }
}
