/*
 * Receives UDP datagrams asynchronously on a local endpoint and decodes each as UTF-8 into
 * LastMessage, so readers only see the latest one. Each callback starts the next receive, and
 * Dispose closes the socket, which ends that chain.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Telemetry
{
    /// <summary>
    /// Listens for UDP datagrams on a port and keeps the last message received.
    /// </summary>
    public class UDPReceiver : IDisposable
    {
        private UdpClient _client;

        public string LastMessage { get; private set; }

        public UDPReceiver(string ip, int port)
        {
            // The constructor throws if the ip string does not parse or the port cannot be bound.
            _client = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), port));
            _client.BeginReceive(OnReceive, null);
        }

        private void OnReceive(IAsyncResult result)
        {
            try
            {
                IPEndPoint from = null;
                byte[] data = _client.EndReceive(result, ref from);
                // Set on a thread-pool callback thread, not on the caller's thread.
                LastMessage = Encoding.UTF8.GetString(data);
                _client.BeginReceive(OnReceive, null);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (NullReferenceException)
            {
            }
        }

        public void Dispose()
        {
            UdpClient c = _client;
            _client = null;
            c?.Close();
        }
    }
}
