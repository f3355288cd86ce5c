/*
 * Plain data holder for a client's origin, IP address and port.
 */
using System.Net;

namespace eSign.Server.Infrastructures
{
    public class ClientInfo
    {
        public string Origin { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
    }
}
