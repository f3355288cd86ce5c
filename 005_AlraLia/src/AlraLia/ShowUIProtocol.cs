/*
 * Protocol handler that accepts a handshake only when its Origin header is exactly "td-client"
 * and, when performed, raises ShowUI with the server and header so a subscriber can work with the
 * connection.
 */
using System;
using LibWS;

namespace AlraLia
{
	internal class ShowUIProtocol : IProtocol, IDisposable
	{
		public event ProtocolEventHandler ShowUI;

		#region IProtocol Members

		public bool SecurityCheck(WebSocketHeader header)
		{
			if (header["Origin"] == "td-client")
				return true;

			return false;
		}

		public void Perform(WSServer server, WebSocketHeader header)
		{
			if (ShowUI != null)
			{
				ShowUI(this, new ProtocolEventArgs(server, header));
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
