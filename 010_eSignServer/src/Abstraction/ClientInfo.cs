/*
 * Plain holder for a client's origin string, IP address and port number.
 */
namespace eSign.Server.Abstraction
{
	public class ClientInfo
	{
		public string Origin { get; set; }
		public string IPAddress { get; set; }
		public int Port { get; set; }
	}
}
