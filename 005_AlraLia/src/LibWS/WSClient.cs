/*
 * Minimal WebSocket client. Connect opens a TCP connection and performs the opening handshake;
 * ReceiveData then reads whole messages from the same stream, and Close releases it. The handshake
 * sends Origin "td-client" and an optional subprotocol. It then reads the server's reply header
 * exactly up to its blank line, leaving the first frame unread. ReceiveData needs Connect to have
 * set _stream first.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace LibWS
{
	class WSClient
	{
		private string _ip;
		private int _portNumber;
		private string _protocol;
		private TcpClient _client;
		private Stream _stream;

		public WSClient(string ip, int port) : this(ip, port, null)
		{
		}

		public WSClient(string ip, int port, string protocol)
		{
			_ip = ip;
			_portNumber = port;
			_protocol = protocol;
		}

		public void Connect()
		{
			_client = new TcpClient();
			_client.Connect(_ip, _portNumber);
			_stream = _client.GetStream();

			ShakeHand();
		}

		/// <summary>
		/// Does nothing when not connected or already closed, because the first call clears
		/// _stream.
		/// </summary>
		public void Close()
		{
			if (_stream != null)
			{
				_stream.Close();
				_stream.Dispose();
				_stream = null;
				_client.Close();
				_client = null;
			}
		}

		#region shake hand
		private WebSocketHeader ShakeHand()
		{
			MemoryStream headerBytes = new MemoryStream();

			WebSocketHeader header = new WebSocketHeader();
			header.Header = string.Format("GET ws://{0}:{1}/ HTTP/1.1", _ip, _portNumber);
			header["Upgrade"] = "websocket";
			header["Connection"] = "Upgrade";
			header["Host"] = "127.0.0.1";
			header["Origin"] = "td-client";
			header["Sec-WebSocket-Version"] = "13";
			// Each handshake gets a new key: the 16 bytes of a new GUID, base64-encoded into 24
			// characters.
			header["Sec-WebSocket-Key"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
			if (!string.IsNullOrEmpty(_protocol))
			{
				header["Sec-WebSocket-Protocol"] = _protocol;
			}

			byte[] sendBytes = Encoding.UTF8.GetBytes(header.ToString() + Environment.NewLine);
			_stream.Write(sendBytes, 0, sendBytes.Length);

			// The reply is read byte by byte up to its empty line, so no byte of the frame that
			// follows is taken from _stream.
			int b, lineLen = 0;
			while ((b = _stream.ReadByte()) >= 0)
			{
				headerBytes.WriteByte((byte)b);
				if (b == '\n')
				{
					// A line holding only "\r\n" ends the header; lineLen counts the non-CR
					// characters of the current line.
					if (lineLen == 0)
						break;
					lineLen = 0;
				}
				else if (b != '\r')
					lineLen++;
			}
			headerBytes.Position = 0;
			StreamReader reader = new StreamReader(headerBytes);

			return WebSocketHeader.Parse(reader);
		}
		#endregion

		#region receive
		/// <summary>
		/// Receive Text or Binary
		/// </summary>
		/// <returns></returns>
		public string ReceiveData()
		{
			StringBuilder strBld = new StringBuilder();
			byte[] dataBytes = null;

			byte finFlg = 0;
			// Reads frames until one has the FIN bit set and appends each payload decoded as
			// UTF-8, so a fragmented message comes back as one string.
			do
			{
				byte firstByte = (byte)_stream.ReadByte();
				finFlg = (byte)((firstByte & 0x80) >> 7);

				byte secondByte = (byte)_stream.ReadByte();
				byte maskFlg = (byte)(secondByte & 0x80);

				int length = secondByte & 0x7F;
				byte[] tmp;
				UInt64 myPayloadLength;
				// A length up to 125 is used as is. 126 means a 16-bit big-endian length follows
				// and 127 means a 64-bit one; for example, bytes 0x01 0x00 after 126 give 256.
				if (0 <= length && length <= 125)
					myPayloadLength = (UInt32)length;
				else if (length == 126)
				{
					tmp = new byte[2];
					_stream.Read(tmp, 0, 2);
					myPayloadLength = (UInt64)((tmp[0] << 8) | tmp[1]);
				}
				else if (length == 127)
				{
					tmp = new byte[8];
					_stream.Read(tmp, 0, 8);
					myPayloadLength = 0;
					for (int j = 0; j < 8; ++j)
						myPayloadLength = (myPayloadLength << 8) | tmp[j];
				}
				else
				{
					return null;
				}

				// Masked payload bytes are XORed with the 4-byte key by position, so payload byte
				// 5 uses mask[1].
				if (maskFlg != 0)
				{
					byte[] mask = new byte[4];
					_stream.Read(mask, 0, 4);
					tmp = new byte[myPayloadLength];
					for (int read = 0, n; read < tmp.Length; read += n)
						if ((n = _stream.Read(tmp, read, tmp.Length - read)) <= 0)
							throw new EndOfStreamException();

					dataBytes = new byte[myPayloadLength];
					for (int i = 0; i < tmp.Length; ++i)
						dataBytes[i] = (byte)(tmp[i] ^ mask[i % 4]);
				}
				else
				{
					dataBytes = new byte[myPayloadLength];
					for (int read = 0, n; read < dataBytes.Length; read += n)
						if ((n = _stream.Read(dataBytes, read, dataBytes.Length - read)) <= 0)
							throw new EndOfStreamException();
				}
				strBld.Append(Encoding.UTF8.GetString(dataBytes));
			} while (finFlg == 0);

			return strBld.ToString();
		}
		#endregion
	}
}
