/*
 * Routes the "Ui" command to WebUIManager by its "action" value: loading indicator, ready-to-show,
 * page state change, or app close. While _appClosed is true, every Ui message is logged as a
 * warning and dropped before any dispatch.
 */
using System;

namespace MobiHybrid.Shared
{
    public class UiMessageHandler : NativeBridgeMessageHandler
    {
        private bool _appClosed = false;

        protected override string CommandToHandle { get { return "Ui"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            if (_appClosed)
            {
                AppContext.Logger.Warn("UiMessageHandler", string.Format("app is closed - bypassing {0}", (string)package.Data["action"]));
                return;
            }

            AppContext.Logger.Info("UiMessageHandler", (string)package.Data["action"]);
            if ((string)package.Data["action"] == "showloading")
            {
                // "message" is optional; when it is absent, ShowLoading receives null.
                AppContext.WebUIManager.ShowLoading(package.Data.ContainsKey("message") ? (string)package.Data["message"] : null);
            }
            else if ((string)package.Data["action"] == "hideloading")
            {
                AppContext.WebUIManager.HideLoading();
            }
            else if ((string)package.Data["action"] == "customerselectready")
            {
                AppContext.WebUIManager.ReadyToShow();
            }
            else if ((string)package.Data["action"] == "statechange")
            {
                // "state" carries the page URL that HandleStateChange filters and may store as
                // LastPage.
                AppContext.WebUIManager.HandleStateChange((string)package.Data["state"]);
            }
            else if ((string)package.Data["action"] == "close")
            {
                AppContext.WebUIManager.HandleCloseApp();
            }
        }
    }
}
