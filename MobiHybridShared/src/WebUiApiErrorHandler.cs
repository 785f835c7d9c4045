/*
 * Logs the whole "WebUiApiError" message as JSON at Error level, then raises
 * WebUIManager.WebUiError.
 */
using System;
using Newtonsoft.Json;

namespace MobiHybrid.Shared
{
    public class WebUiApiErrorHandler : NativeBridgeMessageHandler
    {
        protected override string CommandToHandle { get { return "WebUiApiError"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            AppContext.Logger.Error("WEBUIERROR", JsonConvert.SerializeObject(package));
            AppContext.WebUIManager.HandleWebUiApiError();
        }
    }
}
