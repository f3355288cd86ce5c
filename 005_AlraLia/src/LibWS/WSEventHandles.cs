/*
 * Delegates for protocol events and for the server's pre-processing event.
 */
namespace LibWS
{
	public delegate void ProtocolEventHandler(IProtocol senser, ProtocolEventArgs e);
	
	public delegate void PreProcessEventHandler(WSServer server, PreProcessEventArgs e);
}
