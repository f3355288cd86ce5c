/*
 * Event argument types for the server. PreProcessEventArgs carries the parsed handshake header
 * before a protocol runs. ProtocolEventArgs adds the server, so a handler can send and receive on
 * the accepted connection.
 */
using System;
using LibWS;
using System.Net.Sockets;

namespace LibWS
{
	/// <summary>
	/// 协议执行之前事件参数
	/// </summary>
	public class PreProcessEventArgs : EventArgs
	{
		public PreProcessEventArgs(WebSocketHeader header)
		{
			Header = header;
		}

		public WebSocketHeader Header
		{
			get;
			private set;
		}
	}

	/// <summary>
	/// 协议事件参数
	/// </summary>
	public class ProtocolEventArgs : EventArgs
	{
		public ProtocolEventArgs(WSServer server, WebSocketHeader header)
		{
			Server = server;
			Header = header;
		}

		public WSServer Server
		{
			get;
			private set;
		}

		public WebSocketHeader Header
		{
			get;
			private set;
		}
	}
}
