/*
 * Forwards the "uri" value of a "LoadExternalUri" command to ExternalUriManager.HandleRequest.
 */
using System;

namespace MobiHybrid.Shared
{
    public class ExternalUriMessageHandler : NativeBridgeMessageHandler
    {
        protected override string CommandToHandle { get { return "LoadExternalUri"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            var url = (string)package.Data["uri"];
            AppContext.ExternalUriManager.HandleRequest(url);
        }
    }
}
