/*
 * Base class for bridge handlers. CheckMessage compares the command with CommandToHandle (ordinal,
 * case-sensitive) and calls HandlePackage only on a match.
 */
namespace MobiHybrid.Shared
{
	public abstract class NativeBridgeMessageHandler
	{
		protected abstract string CommandToHandle { get; }

		public void CheckMessage(NativeBridgeMessage message)
		{
			if (message.Command == CommandToHandle)
			{
				HandlePackage(message);
			}
		}

        protected abstract void HandlePackage(NativeBridgeMessage package);
	}
}
