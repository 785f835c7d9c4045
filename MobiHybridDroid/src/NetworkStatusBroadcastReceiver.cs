/*
 * Reacts to Android broadcasts by recomputing the connection state from the active network and
 * storing it in the shared AppContext.Network. Listeners are notified only when the new state
 * differs from the previous one.
 */
using System;
using Android.Content;
using Android.Net;
using Android.App;
using MobiHybrid.Shared;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var OldState = AppContext.Network.State;
            AppContext.Network.State = GetNetworkState();
            // Capturing the old state before overwriting it lets repeated broadcasts with an
            // unchanged state pass without raising the change event.
            if (OldState != AppContext.Network.State)
                AppContext.Network.TriggerNetworkStatusChanged();
        }

        private NetworkState GetNetworkState()
        {
            NetworkState state = NetworkState.Disconnected;
            ConnectivityManager cm = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            NetworkInfo activeNetwork = cm.ActiveNetworkInfo;
            // No active network, or one neither connected nor connecting, counts as Disconnected;
            // any connected type other than Wifi counts as data.
            if (activeNetwork != null && activeNetwork.IsConnectedOrConnecting)
            {
                state = activeNetwork.Type == ConnectivityType.Wifi ? NetworkState.ConnectedWifi : NetworkState.ConnectedData;
            }
            else
            {
                state = NetworkState.Disconnected;
            }
            return state;
        }
    }
}
