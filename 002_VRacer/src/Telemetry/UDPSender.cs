using System;
using System.Net.Sockets;
using System.Text;

namespace Telemetry
{
    /// <summary>
    /// Sends text messages as UDP datagrams to one host and port.
    /// </summary>
    public class UDPSender : IDisposable
    {
        private UdpClient _client;

        public UDPSender(string ip, int port)
        {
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
            _client.Send(data, data.Length);
        }

        public void Dispose()
        {
            _client?.Close();
            _client = null;
        }
    }
}
