using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Telemetry
{
    /// <summary>
    /// Sends text messages as UDP datagrams to one host and port; a port outside 1..65535 is refused
    /// at once. Nothing waits for the receiver: a datagram nobody listens for is lost.
    /// </summary>
    public class UDPSender : IDisposable
    {
        private UdpClient _client;

        public UDPSender(string ip, int port)
        {
            if (port <= 0 || port > IPEndPoint.MaxPort)
            {
                throw new ArgumentOutOfRangeException(nameof(port), port, "no port to send to");
            }
            _client = new UdpClient();
            _client.Connect(ip, port);
        }

        public void Send(string message)
        {
            if (_client == null)
            {
                return;
            }
            byte[] data = Encoding.UTF8.GetBytes(message);
            try
            {
                _client.Send(data, data.Length);
            }
            catch (SocketException)
            {
                // the receiver was not listening when an earlier datagram arrived
            }
        }

        public void Dispose()
        {
            _client?.Close();
            _client = null;
        }
    }
}
