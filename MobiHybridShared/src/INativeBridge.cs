/*
 * Contract for sending one NativeBridgeMessage through a native bridge.
 */
namespace MobiHybrid.Shared
{
    public interface INativeBridge
    {
        void SendMessage(NativeBridgeMessage message);
    }
}
