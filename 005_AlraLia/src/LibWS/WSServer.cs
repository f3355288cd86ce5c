/*
 * Single-connection WebSocket server running on its own STA thread. Each loop pass listens,
 * accepts one socket, answers the opening handshake, raises PreProcess, and passes the connection
 * to a handler chosen by the client's Sec-WebSocket-Protocol header. The handler comes from a
 * factory registered by name and gets the server itself. It uses ReceiveBinary, ReceiveString and
 * Send on the shared _socket until Perform returns; then the socket and listener are closed and
 * the loop starts over.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace LibWS
{
	/// <summary>
	/// Web Socket Server
	/// </summary>
	public class WSServer
	{
		public event EventHandler Stopped;
		public event PreProcessEventHandler PreProcess;
		private string _ip;
		private int _port;
		private bool _running;
		private TcpListener _listener;
		private Socket _socket;
		private Thread mThread;
		/// <summary>
		/// Opcodes of the latest close/ping/pong frame and the latest text/binary frame seen within
		/// one ReceiveBinary call; both are reset to 0 when it starts.
		/// </summary>
		private byte _lastClearCtrlFrmOpcode;
		private byte _lastClearDataFrmOpcode;
		private Dictionary<string, Func<IProtocol>> _protocols;
		/// <summary>
		/// Chunk size for reading payloads and for splitting streams into frames in Send(Stream).
		/// </summary>
		private const int _bufferSize = 1024 * 128;		//128K	MAX
		/// <summary>
		/// Sent as a single text frame after the handshake: accepted, no handler for the requested
		/// protocol, or refused by the handler's SecurityCheck.
		/// </summary>
		public const string AP_ACCEPTED = "1";
		public const string AP_IGNORED = "2";
		public const string AP_SECURITY_BLOCKED = "3";

		public WSServer(string ip, int port)
		{
			_ip = ip;
			_port = port;
		}

		public string DefaultProtocol
		{
			get;
			set;
		}

		/// <summary>
		/// Registering the same name again replaces the earlier factory; returning this allows
		/// chained calls.
		/// </summary>
		public WSServer RegisterProtocol(string name, Func<IProtocol> factory)
		{
			if (_protocols == null)
				_protocols = new Dictionary<string, Func<IProtocol>>();

			_protocols[name] = factory;

			return this;
		}

		public void Start()
		{
			// Only one server thread runs at a time. _running is set before the thread starts so
			// that RunServer's loop is entered.
			if (mThread == null || mThread.IsAlive == false)
			{
				mThread = new Thread(RunServer);
				mThread.SetApartmentState(ApartmentState.STA);
				_running = true;
				mThread.Start();
			}
		}

		public void Stop()
		{
			if (mThread != null && mThread.IsAlive)
			{
				// Clearing _running and stopping the listener ends the accept loop, and a blocked
				// AcceptSocket throws a SocketException that RunServer catches. Abort and Join end
				// a thread still inside a handler, and Stopped fires only after that.
				_running = false;
				if (_listener != null)
				{
					_listener.Stop();
					_listener = null;
				}
				mThread.Abort();
				mThread.Join();
				mThread = null;
				if (Stopped != null)
				{
					Stopped(this, new EventArgs());
				}
			}
		}

		public CloseStatus ReceiveBinary(out byte[] result, out byte opcode)
		{
			MemoryStream outStream = new MemoryStream();
			CloseStatus status = ReceiveBinary(outStream, out opcode);

			result = outStream.ToArray();
			return status;
		}

		/// <summary>
		/// Reads frames until a data frame with FIN completes the message or a close frame arrives.
		/// Data payloads are written to outStream as they arrive, and pings are answered inline.
		/// dtOpcode is the last text or binary opcode seen, so a text frame followed by
		/// continuation frames reports 1.
		/// </summary>
		public CloseStatus ReceiveBinary(Stream outStream, out byte dtOpcode)
		{
			CloseStatus status = new CloseStatus();
            bool fin = false;
            int len;
            byte finFlg = 0, opcode = 0;
            ulong myPayloadLength = 0;
            byte[] bytes, dataBytes;
            MemoryStream buffStream = null;

			_lastClearCtrlFrmOpcode = Opcodes.CONTINUATION_FRAME;
			_lastClearDataFrmOpcode = Opcodes.CONTINUATION_FRAME;
			// Built on the shared socket without owning it, so disposing it in finally leaves the
			// socket open for later sends and receives.
			NetworkStream ntwkStream = new NetworkStream(_socket);
			try
			{
				do
				{
					byte firstByte = (byte)ntwkStream.ReadByte();
					finFlg = (byte)((firstByte & 0x80) >> 7);
					opcode = (byte)(firstByte & 0x0F);

					byte secondByte = (byte)ntwkStream.ReadByte();

					len = secondByte & 0x7F;		// 实际使用的字节数
					// For example, 126 followed by 0x01 0x00 gives 256, and 127 is followed by
					// eight big-endian length bytes.
					if (0 <= len && len <= 125)
                        myPayloadLength = (ulong)len;
                    else if (len == 126)
                    {
                        bytes = new byte[2];
                        ntwkStream.Read(bytes, 0, 2);
                        myPayloadLength = bytes[0];
                        myPayloadLength <<= 8;
                        myPayloadLength |= bytes[1];
                    }
                    else if (len == 127)
                    {
                        bytes = new byte[8];
                        ntwkStream.Read(bytes, 0, 8);
                        myPayloadLength = bytes[0];
                        for (int j = 1; j < 8; ++j)
                        {
                            myPayloadLength <<= 8;
                            myPayloadLength |= bytes[j];
                        }
                    }

                    // These four bytes are the client's masking key.
                    bytes = new byte[4];
                    ntwkStream.Read(bytes, 0, 4);		// 该位永远不为0
                    ulong readLen = 0;
                    int count;
                    bool isOK = false;

					if (Opcodes.IsClearDataFrameOpcode(opcode))
					{
						_lastClearDataFrmOpcode = opcode;
					}
					else if (Opcodes.IsClearControlFrameOpcode(opcode))
					{
						_lastClearCtrlFrmOpcode = opcode;
					}

					// Control payloads are buffered so they can be acted on whole; data payloads
					// stream straight to outStream.
					if (!Opcodes.IsDataFrame(opcode))
						buffStream = new MemoryStream();

                    do
                    {
						dataBytes = new byte[_bufferSize];
						// Reads at most one buffer or what is left of this frame, so the next
						// frame's header is not consumed.
						count = ntwkStream.Read(dataBytes, 0, (int)Math.Min(_bufferSize, myPayloadLength - readLen));
						if (count <= 0 && readLen < myPayloadLength)
							throw new EndOfStreamException();
						for (uint i = 0; i < count; ++i)
						{
							// Indexing by readLen + i keeps the key position continuous across
							// chunks; the byte at offset 131072 uses mask index 0.
							dataBytes[i] = (byte)(dataBytes[i] ^ bytes[(readLen + i) % 4]);
						}
						readLen += (uint)count;

						if (Opcodes.IsDataFrame(opcode))
						{
							outStream.Write(dataBytes, 0, count);
							outStream.Flush();
                            if (readLen >= myPayloadLength)
                            {
                                isOK = true;
                                if (finFlg == 1)
                                {
                                    fin = true;
                                }
                            }
						}
						else
						{
							buffStream.Write(dataBytes, 0, count);
							if (readLen >= myPayloadLength)
								isOK = true;
						}
                    } while (!isOK);
					if (!Opcodes.IsDataFrame(opcode))
					{
						dataBytes = buffStream.ToArray();
						// Pong frames match no case and are dropped once their payload is read.
						switch (_lastClearCtrlFrmOpcode)
						{
							case Opcodes.CLOSE_CONNECTION:
								// A close frame ends the receive even in the middle of a message.
								// Its first two bytes form a big-endian status code and the rest
								// is UTF-8 text; for example, 0x03 0xE8 gives 1000.
								fin = true;
								if (myPayloadLength >= 2)
								{
									isOK = true;
									ushort receiveScode = (ushort)((dataBytes[0] << 8) | dataBytes[1]);
									string receiveSText = Encoding.UTF8.GetString(dataBytes, 2, (int)myPayloadLength - 2);

									status.StatusCode = receiveScode;
									status.StatusText = receiveSText;
								}
								break;
							case Opcodes.PING:
								// Pong with FIN set and the ping's 7-bit length, unmasked,
								// followed by the same payload.
								ntwkStream.Write(new byte[] { (byte)(0x80 | Opcodes.PONG), (byte)(secondByte & 0x7F) }, 0, 2);
								ntwkStream.Write(dataBytes, 0, (int)myPayloadLength);
								break;
						}
						buffStream.Close();
						buffStream.Dispose();
					}
                } while (!fin);
			}
			finally
			{
				if (ntwkStream != null)
				{
					ntwkStream.Dispose();
				}
			}

			dtOpcode = _lastClearDataFrmOpcode;
			return status;
		}

		/// <summary>
		/// Receive Text or Binary
		/// </summary>
		/// <returns></returns>
		public string ReceiveString()
		{
			// Decodes the whole message as UTF-8 whatever its opcode; the close status is
			// discarded.
			StringBuilder strBld = new StringBuilder();

			byte dtOpcode;
			byte[] dataBytes;
			ReceiveBinary(out dataBytes, out dtOpcode);
			strBld.Append(Encoding.UTF8.GetString(dataBytes));
			return strBld.ToString();
		}

		public void Send(string str)
		{
			byte[] sendBytes = Encoding.UTF8.GetBytes(str);
			Send(sendBytes, Opcodes.TEXT_FRAME);
		}

		public void Send(byte data)
		{
			Send(new byte[] { data }, Opcodes.BINARY_FRAME);
		}

		/// <summary>
		/// Sends data as one unmasked frame with FIN set. For 300 text bytes the header is 0x81,
		/// 0x7E, 0x01, 0x2C and sendLen is 304. Payloads up to 125 bytes keep len at 0 and use a
		/// two-byte header.
		/// </summary>
		public void Send(byte[] data, byte opcode)
		{
			int headerLen = 2;
			ulong len = 0;
			byte finFlg = 1;

			byte firstByte = (byte)((finFlg << 7) | opcode);

			byte lenByte;

			if (data.Length <= 0x7D)
				lenByte = (byte)data.Length;
			else if (data.Length <= UInt16.MaxValue)
			{
				lenByte = 0x7E;
				len = (UInt16)data.Length;
				headerLen += 2;
			}
			else
			{
				lenByte = 0x7F;
				len = (ulong)data.Length;
				headerLen += 8;
			}

			int sendLen = data.Length + 2;

			if (len > 0)
				sendLen += headerLen - 2;

			byte[] sendBytes = new byte[sendLen];
			sendBytes[0] = firstByte;
			sendBytes[1] = lenByte;
			if (len > 0)
			{
				for (int i = 2; i < headerLen; ++i)
					sendBytes[i] = (byte)(len >> (8 * (headerLen - 1 - i)));
			}

			for (int i = 0; i < data.Length; ++i)
				sendBytes[headerLen + i] = data[i];

			_socket.Send(sendBytes);
		}

		/// <summary>
		/// Splits the stream into frames of at most _bufferSize bytes. The first frame carries
		/// opcode and later ones are continuations. FIN goes on the frame that brings the total to
		/// stream.Length. A 200,000-byte stream goes out as 131,072 bytes with FIN 0, then 68,928
		/// bytes with FIN 1. An empty stream sends one empty final frame.
		/// </summary>
		public void Send(Stream stream, byte opcode)
		{
            byte finFlg = 0;
            byte firstByte;
            byte lenByte;
			byte[] readBytes;
            int readCount;
            long totalCount = 0;
            long streamLen = stream.Length;

            do
            {
				readBytes = new byte[_bufferSize];
				readCount = stream.Read(readBytes, 0, _bufferSize);
                totalCount += readCount;

                if (totalCount == streamLen)
                    finFlg = 1;
                firstByte = (byte)((finFlg << 7) | opcode);
				opcode = 0;
                if (readCount <= 0x7D)
                {
                    lenByte = (byte)readCount;
                    _socket.Send(new[] { firstByte, lenByte });
                }
                else if (readCount <= UInt16.MaxValue)
                {
                    lenByte = 0x7E;
                    _socket.Send(new[] { firstByte, lenByte });

                    UInt16 len = (UInt16)readCount;
                    _socket.Send(new[] { (byte)(len >> 8), (byte)(len & 0xFF) });
                }
                else
                {
                    lenByte = 0x7F;
                    _socket.Send(new[] { firstByte, lenByte });

                    ulong len = (ulong)readCount;
                    byte[] bytes = new byte[]{
						(byte)(len >> 56),
						(byte)((len >> 48) & 0xFF),
						(byte)((len >> 40) & 0xFF),
						(byte)((len >> 32) & 0xFF),
						(byte)((len >> 24) & 0xFF),
						(byte)((len >> 16) & 0xFF),
						(byte)((len >> 8) & 0xFF),
						(byte)(len & 0xFF),
					};
                    _socket.Send(bytes);
                }

                _socket.Send(readBytes, readCount, SocketFlags.None);
            } while (totalCount < streamLen);
		}

		/// <summary>
		/// An empty name falls back to DefaultProtocol. Null comes back when nothing is registered,
		/// the name is unknown, the factory is null, or the factory throws.
		/// </summary>
		private IProtocol GetProtocol(string name)
		{
			if (string.IsNullOrEmpty(name))
				name = DefaultProtocol;

			if (_protocols == null)
				return null;

			if (_protocols.ContainsKey(name))
			{
				Func<IProtocol> factory = _protocols[name];
				if (factory == null)
					return null;

				try
				{
					return factory();
				}
				catch
				{
				}
			}

			return null;
		}

		private void FirePreProcessEvent(PreProcessEventArgs e)
		{
			if (PreProcess != null)
				PreProcess(this, e);
		}

		#region main app
		/// <summary>
		/// A listener is created for each connection and stopped after it, so one client is served
		/// at a time. Socket and I/O errors end only the current connection; the loop continues
		/// while _running.
		/// </summary>
		private void RunServer()
		{
			while (_running)
			{
				try
				{
					IPAddress addr = IPAddress.Parse(_ip);
					_listener = new TcpListener(addr, _port);
					_listener.Start();

					_socket = _listener.AcceptSocket();
					// The handshake finishes before PreProcess and the handler run, because both
					// need the parsed request header.
					WebSocketHeader reqHeader = ShakeHand();

					FirePreProcessEvent(new PreProcessEventArgs(reqHeader));
					ProcessRequest(reqHeader);
				}
				catch (SocketException)
				{
				}
				catch (IOException)
				{
				}
				finally
				{
					if (_socket != null)
					{
						_socket.Disconnect(false);
						_socket.Close();
						_socket.Dispose();
						_socket = null;
					}

					if (_listener != null)
					{
						_listener.Stop();
						_listener = null;
					}
				}
			}
		}
		#endregion

		#region shake hand
		/// <summary>
		/// Parses the request header and answers with a 101 response carrying the computed accept
		/// key, echoing any requested subprotocol. The empty line written last ends the response,
		/// and disposing the writer flushes it.
		/// </summary>
		private WebSocketHeader ShakeHand()
		{
			WebSocketHeader retHeader;
			using (NetworkStream ntwkStream = new NetworkStream(_socket))
			{
				using (StreamReader reader = new StreamReader(ntwkStream))
				{
					using (StreamWriter writer = new StreamWriter(ntwkStream))
					{
						retHeader = WebSocketHeader.Parse(reader);

						writer.WriteLine("HTTP/1.1 101 Web Socket Protocol Handshake");
						writer.WriteLine("Upgrade: WebSocket");
						writer.WriteLine("Connection: Upgrade");
						writer.WriteLine("Sec-WebSocket-Accept: " + EncodeAcceptKey(retHeader["Sec-WebSocket-Key"]));
						writer.WriteLine("WebSocket-Origin: {0}: {1}", _ip, _port);
						writer.WriteLine("WebSocket-Location: {0}: {1}", _ip, _port);

						if (retHeader["Sec-WebSocket-Protocol"] != null)
						{
							writer.WriteLine("Sec-WebSocket-Protocol: " + retHeader["Sec-WebSocket-Protocol"]);
						}

						writer.WriteLine("");
					}
				}
			}

			return retHeader;
		}

		private string EncodeAcceptKey(string key)
		{
			// The client key joined with the fixed GUID the WebSocket handshake defines, hashed
			// with SHA-1 and base64-encoded.
			string newKey = key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
			byte[] bytes = Encoding.UTF8.GetBytes(newKey);
			SHA1 mySHA1 = SHA1.Create();
			byte[] hashBytes = mySHA1.ComputeHash(bytes);

			return Convert.ToBase64String(hashBytes);
		}
		#endregion

		/// <summary>
		/// Acts only when the client asked for a subprotocol; otherwise nothing is sent and
		/// RunServer's finally closes the connection. The handler is disposed after Perform
		/// returns.
		/// </summary>
		private void ProcessRequest(WebSocketHeader header)
		{
			string protocol = header["Sec-WebSocket-Protocol"];
			if (string.IsNullOrEmpty(protocol) == false)
			{
				using (IProtocol handler = GetProtocol(protocol))
				{
					if (handler == null)
					{
						Send(AP_IGNORED);
					}
					else if (handler.SecurityCheck(header))
					{
						Send(AP_ACCEPTED);
						handler.Perform(this, header);
					}
					else
					{
						Send(AP_SECURITY_BLOCKED);
					}
				}
			}
		}
	}
}
