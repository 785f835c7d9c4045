/*
 * Routes the "Auth" command to AuthManager by the string in its "action" entry. Unknown actions
 * are ignored after being logged.
 */
using System;

namespace MobiHybrid.Shared
{
    public class AuthMessageHandler : NativeBridgeMessageHandler
    {
        protected override string CommandToHandle { get { return "Auth"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            AppContext.Logger.Info("AuthMessageHandler", (string)package.Data["action"]);
            // Each branch reads "action" through the Dictionary indexer, which throws
            // KeyNotFoundException if the key is absent. The comparisons are case-sensitive, so
            // "showLogin" must match exactly.
            if ((string)package.Data["action"] == "loginready")
            {
                AppContext.AuthManager.HandleLoginReady();
            }
            else if ((string)package.Data["action"] == "login")
            {
                // The "login" action must carry the keys email, password, webuibase and
                // webuistartpage; a missing key throws before HandleLogin runs.
                AppContext.AuthManager.HandleLogin(
                    (string)package.Data["email"],
                    (string)package.Data["password"],
                    (string)package.Data["webuibase"],
                    (string)package.Data["webuistartpage"]);
            }
            else if ((string)package.Data["action"] == "loginerror")
            {
                // The message text becomes LoginMessage after ResetAuth, then LoggedOutEvent
                // fires.
                AppContext.AuthManager.HandleLoginError((string)package.Data["message"]);
            }
            else if ((string)package.Data["action"] == "logout")
            {
                AppContext.AuthManager.HandleLogout();
            }
            else if ((string)package.Data["action"] == "showLogin")
            {
                AppContext.AuthManager.HandleShowLogin();
            }
            else if ((string)package.Data["action"] == "loggedin")
            {
                AppContext.AuthManager.HandleInitialLogin();
            }
            else if ((string)package.Data["action"] == "customerselected")
            {
                AppContext.AuthManager.HandleCustomerSelected();
            }
        }
    }
}
