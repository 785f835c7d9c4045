using System;
using System.Collections.Generic;
using MobiHybrid.Shared;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;

namespace MobiHybrid.Shared
{
    /// <summary>
    /// Passes JSON messages between the web view and native code: incoming ones arrive as
    /// intercepted URLs, outgoing ones go through the platform Bridge.
    /// </summary>
    public class NativeBridgeManager
    {

        #region Fields

        /// <summary>
        /// The custom domain used to trigger the intercept message
        /// </summary>
        public readonly string CUSTOM_DOMAIN = "https://nativebridge.welsarix.com";

        /// <summary>
        /// The kludged JS to allow the webview to recieve some messages.
        /// </summary>
        public readonly string JSON_CALLBACK = "function JSON_CALLBACK(data) { return { success: true } };";

        /// <summary>
        /// The javascirpt we send to the webview to transmit data
        /// </summary>
        public readonly string SEND_JS = "javascript:if (nativeBridgeAngularProxy != undefined) nativeBridgeAngularProxy({0});";

        /// <summary>
        /// The HTTP headers used to communicate to the web layers what version
        /// of the native layer the device currently has loaded.
        /// </summary>
        public readonly string NATIVE_VERSION_HEADER_KEY = "X-IB-Native-Version";

        /// <summary>
        /// Must be set by the platform before the first SendMessage, which otherwise throws.
        /// </summary>
        public INativeBridge Bridge { private get; set; }
        /// <summary>
        /// The list of registered <c>NativeBridgeMessageHandler</c>'s
        /// </summary>
        private List<NativeBridgeMessageHandler> RegisteredHandlers;

        private string _nativeVersionHeaderValue;
        public string NativeVersionHeaderValue
        {
            get
            {
                if (string.IsNullOrEmpty(_nativeVersionHeaderValue))
                {
                    throw new Exception("Configuration error: NativeVersion not set.");
                }
                return _nativeVersionHeaderValue;
            }
            set { _nativeVersionHeaderValue = value; }
        }

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeBridgeManager"/> class.
        /// </summary>
        public NativeBridgeManager()
        {
            RegisteredHandlers = new List<NativeBridgeMessageHandler>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a handler to the list of Registered Handlers.
        /// </summary>
        /// <param name='messageHandler'>
        /// message handler to be added.
        /// </param>
        public void Register(NativeBridgeMessageHandler messageHandler)
        {
            RegisteredHandlers.Add(messageHandler);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calls <c>HandlePackage</c> for every registered <c>NativeBridgeMessageHandler</c>,
        /// which in turn determines whether to act on the <c>NativeBridgeMessage</c>
        /// or move to the next <c>NativeBridgeMessageHandler</c>
        /// </summary>
        /// <param name='message'>
        /// The <c>NativeBridgeMessage</c> received.
        /// </param>
        private void ReceiveMessage(NativeBridgeMessage message)
        {
            AppContext.Logger.Info("NATIVE MESSAGE RECEIVED", SerializeForLog(message));
            // Each handler checks the command itself, so one message can reach several handlers if
            // they share a command.
            foreach(var handler in RegisteredHandlers)
            {
                handler.CheckMessage(message);
            }
        }

        /// <summary>
        /// Replaces only a top-level "password" value with "***" so credentials sent by login never
        /// land in the log.
        /// </summary>
        private static string SerializeForLog(NativeBridgeMessage message)
        {
            if (message != null && message.Data.ContainsKey("password"))
            {
                var redacted = new NativeBridgeMessage(message.Command);
                foreach (var pair in message.Data)
                {
                    redacted.Data[pair.Key] = pair.Key == "password" ? (object)"***" : pair.Value;
                }
                return JsonConvert.SerializeObject(redacted);
            }
            return JsonConvert.SerializeObject(message);
        }

        #endregion

        #region Event Handlers

        public void SendMessage(NativeBridgeMessage message)
        {
            AppContext.Logger.Info("NATIVE MESSAGE SENT", SerializeForLog(message));
            if (Bridge != null)
            {
                Bridge.SendMessage(message);
            }
            else
            {
                throw new Exception("Native bridge not found!");
            }
        }

        public void HandleMessageUrl(string url)
        {
            AppContext.Logger.Info("NATIVEBRIDGEMANAGER: HandleMessageUrl",
                url != null && url.Contains("password") ? "(credentials omitted)" : url);
            // A malformed payload makes Json.NET throw, and a "null" payload leaves message null
            // so ReceiveMessage fails in the handler loop.
            var message = JsonConvert.DeserializeObject<NativeBridgeMessage>(
                Uri.UnescapeDataString(url.Substring(AppContext.NativeBridgeManager.CUSTOM_DOMAIN.Length + 2))
                );
            ReceiveMessage(message);
        }

        #endregion
    }
}
