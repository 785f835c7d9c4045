/*
 * Logs the "msg" value of each "Debug" command; a non-string value is logged as null.
 */
using System;

namespace MobiHybrid.Shared
{
    public class DebugMessageHandler : NativeBridgeMessageHandler
    {
        protected override string CommandToHandle { get { return "Debug"; } }

        protected override void HandlePackage(NativeBridgeMessage package)
        {
            AppContext.Logger.Info("****JSDEBUG", package.Data["msg"] as string);
        }
    }
}
