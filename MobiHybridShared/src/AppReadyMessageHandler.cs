/*
 * Handles the "AppReady" command by passing its buildVersion value to WebUIManager, which records
 * that build and prunes the cache.
 */
using System;
using MobiHybrid.Shared;

namespace MobiHybrid.Shared
{
    public class AppReadyMessageHandler : NativeBridgeMessageHandler
    {
        protected override string CommandToHandle { get { return "AppReady"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            AppContext.WebUIManager.HandleWebUiReady((string)package.Data["buildVersion"]);
        }
    }
}
