/*
 * Event data carrying the URI string that ExternalUriManager raises to subscribers.
 */
using System;
namespace MobiHybrid.Shared
{
    public class HandleUriEventArgs : EventArgs
    {
        public string UriString { get; set; }

        public HandleUriEventArgs(string uriString)
        {
            UriString = uriString;
        }
    }
}
