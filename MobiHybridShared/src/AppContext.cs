/*
 * Holds the process-wide set of managers and wires the native bridge to them. Init creates each
 * manager, opens the cache with the given database path and platform service, and registers one
 * handler per bridge command with NativeBridgeManager, so an incoming command reaches the manager
 * that owns it. Managers and handlers find each other only through these static properties, so
 * Init must run before any bridge message, log call or manager use. The nested Network class keeps
 * the current and previous connection state and two events that platform code raises for status
 * changes and reconnect attempts.
 */
using System;
using System.Net.Http;
using MobiHybrid.Shared;
using Newtonsoft.Json;

namespace MobiHybrid.Shared
{
    public static class AppContext
    {
        public static NativeBridgeManager NativeBridgeManager { get; private set; }
        public static WebUIManager WebUIManager { get; private set; }
        public static AuthManager AuthManager { get; private set; }
        public static ScannerManager ScannerManager { get; private set; }
        public static Logger Logger { get; private set; }
        public static PDFManager PDFManager { get; private set; }
        public static ExternalUriManager ExternalUriManager { get; private set; }
        public static CacheManager CacheManager { get; private set; }

        /// <summary>
        /// Calling Init again replaces every manager, including NativeBridgeManager, whose new
        /// instance has no Bridge until one is assigned. Registration order is the order in which
        /// handlers see each incoming message. The eight command names are all distinct, so at most
        /// one handler acts on a given message.
        /// </summary>
        public static void Init(string dbPath, Logger logger, IPlatformService platformService)
        {
            NativeBridgeManager = new NativeBridgeManager();
            WebUIManager = new WebUIManager();
            ScannerManager = new ScannerManager();
            AuthManager = new AuthManager();
            Logger = logger;
            CacheManager = new CacheManager();
            // The cache is opened before any handler is registered, so no bridge message can reach
            // WebUIManager's cache calls before the cache exists.
            CacheManager.Init(dbPath, platformService);
            PDFManager = new PDFManager();
            ExternalUriManager = new ExternalUriManager();

            NativeBridgeManager.Register(new DebugMessageHandler());
            NativeBridgeManager.Register(new UiMessageHandler());
            NativeBridgeManager.Register(new ScannerMessageHandler());
            NativeBridgeManager.Register(new AuthMessageHandler());
            NativeBridgeManager.Register(new AppReadyMessageHandler());
            NativeBridgeManager.Register(new WebUiApiErrorHandler());
            NativeBridgeManager.Register(new PDFMessageHandler());
            NativeBridgeManager.Register(new ExternalUriMessageHandler());
        }

        public static class DeviceInfo
        {
            private static string _osversion;

            public static string Device_OSVersion { set { _osversion = value; } }
            public static string AppVersion { get; set; }
        }

        public static class Network
        {
            // Watch this event for CHANGES
            public static event EventHandler NetworkStatusChanged = (x, y) => {};

            /// <summary>
            /// Every assignment shifts the old value into PreviousState, even when the value is
            /// unchanged. For example, going from Unknown to Connected leaves Previous=Unknown; a
            /// later assignment of Disconnected leaves Previous=Connected.
            /// </summary>
            public static NetworkState State { 
                get
                {
                    return _state;
                }
                set
                {
                    PreviousState = _state;
                    _state = value;
                }
            }

            public static NetworkState PreviousState = NetworkState.Unknown;
            private static NetworkState _state = NetworkState.Unknown;

            /// <summary>
            /// Setting State raises nothing by itself; callers set State and then call this method
            /// to notify subscribers. It logs through AppContext.Logger, so Init must have run
            /// first.
            /// </summary>
            public static void TriggerNetworkStatusChanged()
            {
                AppContext.Logger.Info("Network", string.Format("Status Change: {0}", State));
                if (NetworkStatusChanged != null)
                {
                    NetworkStatusChanged(null, EventArgs.Empty);
                }
            }

            // Watch this event for ATTEMPTS
            public static event EventHandler AttemptReconnect = (x, y) => {};

            /// <summary>
            /// Only raises AttemptReconnect and leaves State unchanged; subscribers do the
            /// reconnecting and report the result through State and TriggerNetworkStatusChanged.
            /// </summary>
            public static void Reconnect()
            {
                if (AttemptReconnect != null)
                {
                    AttemptReconnect(null, EventArgs.Empty);
                }
            }
        }
    }
}
