/*
 * Holds the login state shared by native code and the web UI: credentials, the text for the login
 * screen, and the web UI base and start URLs built from the server scheme. The "Auth" bridge
 * handler calls the Handle methods, which update this state and then raise events that native code
 * subscribes to. The Send and Show methods go the other way and post messages to the web UI
 * through NativeBridgeManager. Logout, timeout and login error all clear state through ResetAuth
 * and then set LoginMessage before raising their event, so subscribers can read the new message.
 */
using System;
using System.Linq;
using MobiHybrid.Shared;
using MobiHybrid.Shared.Models;

namespace MobiHybrid.Shared
{
    public class AuthManager
    {
        private string _loginStartPage;
        /// <summary>
        /// Reading this property throws until a non-empty value is set. ShouldCache in WebUIManager
        /// reads it, so it must be configured before cached requests are checked.
        /// </summary>
        public string LoginStartPage
        {
            get
            {
                if (string.IsNullOrEmpty(_loginStartPage))
                {
                    throw new Exception("Configuration error: LoginStartPage not set.");
                }
                return _loginStartPage;
            }
            set { _loginStartPage = value; }
        }

        private string _serverScheme;
        /// <summary>
        /// Prefixed with "://" to form WebUiBase and WebUiStartPage. The getter throws if it is
        /// unset, so HandleLogin fails until it is configured.
        /// </summary>
        public string ServerScheme
        {
            get
            {
                if (string.IsNullOrEmpty(_serverScheme))
                {
                    throw new Exception("Configuration error: ServerScheme not set.");
                }
                return _serverScheme;
            }
            set { _serverScheme = value; }
        }

        /// <summary>
        /// When true, HandleLogin rewrites fixed test-host fragments in both received URLs to their
        /// dev counterparts before prefixing the scheme.
        /// </summary>
        public bool ForceDevUrls { get; set; }

        public AuthManager()
        {
            ResetAuth();
        }

        /// <summary>
        /// Sets every field to an empty string rather than null, so the string checks elsewhere see
        /// "no value" without null handling.
        /// </summary>
        private void ResetAuth()
        {
            Username = "";
            Password = "";
            LoginMessage = "";
            WebUiStartPage = "";
            WebUiBase = "";
        }

        public string Username { get; set; }
        public string Password { get; set; }

        public string LoginMessage { get; set; }

        public string WebUiBase { get; set; }
        public string WebUiStartPage { get; set; }

        public bool HasUsernamePassword
        {
            // Whitespace-only values count as missing.
            get { return !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password); }
        }

        public void SendNativeLoginMessage()
        {
            var message = new NativeBridgeMessage("NativeLogin");
            message.Data["username"] = Username;
            message.Data["password"] = Password;
            // The credentials are cleared as soon as they are copied into the message, before
            // sending. If SendMessage throws because no bridge is set, they are already gone.
            Username = "";
            Password = "";
            AppContext.NativeBridgeManager.SendMessage(message);
        }

        // For communicating login errors to WebUi
        public void ShowLoginMessaging()
        {
            var message = new NativeBridgeMessage("ShowLoginMessage");
            message.Data["message"] = LoginMessage;
            AppContext.NativeBridgeManager.SendMessage(message);
            // Cleared after sending so the same message is shown only once.
            LoginMessage = string.Empty;
        }

        public void HandleLogin(string email, string password, string webuibase, string webuistartpage)
        {
            Username = email;
            Password = password;
            if (ForceDevUrls)
            {
                webuibase = webuibase.Replace(@"m-test.", @"m.dev.").Replace(@".edorrefen.", @".e-dorrefen.");
                webuistartpage = webuistartpage.Replace(@"m-test.", @"m.dev.").Replace(@".edorrefen.", @".e-dorrefen.");
            }
            WebUiBase = ServerScheme + "://" + webuibase;
            WebUiStartPage = ServerScheme + "://" + webuistartpage;
            if (LoggedInEvent != null)
            {
                LoggedInEvent(null, EventArgs.Empty);
            }
        }

        public void HandleTimeout()
        {
            ResetAuth();
            // Set after ResetAuth, which would otherwise wipe it.
            LoginMessage = "There was a timeout problem with your last request. Please ensure you have network connectivity.";
            if (TimedOutEvent != null)
            {
                TimedOutEvent(null, EventArgs.Empty);
            }
        }

        // Communicated from WebUi side
        public void HandleLogout()
        {
            ResetAuth();
            LoginMessage = "Logged out.";
            if (LoggedOutEvent != null)
            {
                LoggedOutEvent(null, EventArgs.Empty);
            }
        }

        public void HandleLoginError(string errorMessage)
        {
            ResetAuth();
            LoginMessage = errorMessage;
            if (LoggedOutEvent != null)
            {
                LoggedOutEvent(null, EventArgs.Empty);
            }
        }

        public void HandleShowLogin()
        {
            AppContext.Logger.Trace("AUTHMANAGER", "HandleShowLogin");
            // Any state other than Disconnected, including Unknown, lets the login screen be
            // shown.
            if (AppContext.Network.State != NetworkState.Disconnected)
            {
                ResetAuth();
                LoginMessage = string.Empty;
                if (LoggedOutEvent != null)
                {
                    LoggedOutEvent(null, EventArgs.Empty);
                }
            }
            else
            {
                // While offline, auth state is left untouched and network subscribers are
                // re-notified instead of showing the login screen.
                AppContext.Network.TriggerNetworkStatusChanged();
            }
        }

        // External into native
        public event EventHandler LoginReadyEvent;
        public event EventHandler LoggedInEvent;
        public event EventHandler LoggedOutEvent;
        public event EventHandler TimedOutEvent;
        public event EventHandler CustomerSelectedEvent;
        public event EventHandler InitialLoginEvent;

        public void SendAutoLoginMessage()
        {
            NativeBridgeMessage message = new NativeBridgeMessage("AutoLogin");
            AppContext.NativeBridgeManager.SendMessage(message);
        }

        internal void HandleInitialLogin()
        {
            if (InitialLoginEvent != null)
            {
                InitialLoginEvent(null, EventArgs.Empty);
            }
        }

        internal void HandleCustomerSelected()
        {
            if (CustomerSelectedEvent != null)
            {
                CustomerSelectedEvent(null, EventArgs.Empty);
            }
        }

        internal void HandleLoginReady()
        {
            if (LoginReadyEvent != null)
            {
                LoginReadyEvent(null, EventArgs.Empty);
            }
        }
    }
}
