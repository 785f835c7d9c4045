/*
 * Passes a URI string to HandleExternalUriEvent subscribers as HandleUriEventArgs; with no
 * subscriber the request is dropped.
 */
using System;

namespace MobiHybrid.Shared
{
    public class ExternalUriManager
    {
        public event EventHandler HandleExternalUriEvent;

        public void HandleRequest(string uriString)
        {
            if (HandleExternalUriEvent != null)
            {
                HandleExternalUriEvent(this, new HandleUriEventArgs(uriString));
            }
        }
    }
}
