/*
 * Event data holding a loading message; its setter is public, so handlers may change it.
 */
using System;
namespace MobiHybrid.Shared
{
    public class ShowLoadingEventArgs : EventArgs
    {
        public string Message { get; set; }
        public ShowLoadingEventArgs(string message)
        {
            Message = message;
        }
    }
}
