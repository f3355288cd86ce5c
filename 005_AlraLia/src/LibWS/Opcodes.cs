/*
 * Constants and checks for the WebSocket frame layer. CloseStatus carries the code and text taken
 * from a close frame. Opcodes names the 4-bit frame opcodes and sorts them, so the server's
 * receive loop can tell payload frames from close, ping and pong.
 */
namespace LibWS
{
	public class CloseStatus
	{
		public const ushort SC_NORMAL = 1000;
		public const ushort SC_GOING_AWAY = 1001;
		public const ushort SC_PROTOCOL_ERROR = 1002;
		public const ushort SC_UNSUPPORTED_DATA = 1003;
		public const ushort SC_RESERVED = 1004;
		public const ushort SC_NO_STS_RCVD = 1005;
		public const ushort SC_ABNORMAL = 1006;
		public const ushort SC_INVALID_PAYLOAD = 1007;
		public const ushort SC_POLICY_VIOLATION = 1008;
		public const ushort SC_MSG_TOO_BIG = 1009;
		public const ushort SC_MADATORY_EXT = 1010;
		public const ushort SC_INT_SVR_ERROR = 1011;
		public const ushort SC_TLS_HANDSHAKE = 1015;

		/// <summary>
		/// Starts at 1005 (SC_NO_STS_RCVD), so that code stays in place when no close frame arrives
		/// or the close payload is shorter than two bytes.
		/// </summary>
		public CloseStatus()
		{
			StatusCode = SC_NO_STS_RCVD;
		}

		public ushort StatusCode
		{
			get;
			internal set;
		}

		public string StatusText
		{
			get;
			internal set;
		}
	}

	public static class Opcodes
	{
		public const byte CONTINUATION_FRAME = 0;
		public const byte TEXT_FRAME = 1;
		public const byte BINARY_FRAME = 2;
		public const byte NONE_CONTROL_FRAME_1 = 3;
		public const byte NONE_CONTROL_FRAME_2 = 4;
		public const byte NONE_CONTROL_FRAME_3 = 5;
		public const byte NONE_CONTROL_FRAME_4 = 6;
		public const byte NONE_CONTROL_FRAME_5 = 7;
		public const byte CLOSE_CONNECTION = 8;
		public const byte PING = 9;
		public const byte PONG = 10;
		public const byte CONTROL_FRAME_1 = 11;
		public const byte CONTROL_FRAME_2 = 12;
		public const byte CONTROL_FRAME_3 = 13;
		public const byte CONTROL_FRAME_4 = 14;
		public const byte CONTROL_FRAME_5 = 15;

		/// <summary>
		/// True for 0 through 7, so continuation frames and the reserved non-control opcodes count
		/// as data; 8 through 15 are control frames.
		/// </summary>
		public static bool IsDataFrame(byte opcode)
		{
			return opcode >= 0 && opcode <= 7;
		}

		public static bool IsClearControlFrameOpcode(byte opcode)
		{
			return opcode == CLOSE_CONNECTION || opcode == PING || opcode == PONG;
		}

		public static bool IsClearDataFrameOpcode(byte opcode)
		{
			return opcode == TEXT_FRAME || opcode == BINARY_FRAME;
		}
	}
}
