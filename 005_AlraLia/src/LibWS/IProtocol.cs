using System;

namespace LibWS
{
	/// <summary>
	/// Extends IDisposable, so whoever obtains an instance must dispose it.
	/// </summary>
	public interface IProtocol : IDisposable
	{
		
		/// <summary>
		/// thuc hien yeu cau bao mat
		/// neu tra la true thi header phau hqp va thuc thi tiep, neu false header khong hợp va thoat
		/// </summary>
		bool SecurityCheck(WebSocketHeader header);

		/// <summary>
		/// ham se tu dong duoc thuc hien neu header tuyen chon hop le voi protcol
		/// </summary>
		void Perform(WSServer server, WebSocketHeader header);
	}
}
