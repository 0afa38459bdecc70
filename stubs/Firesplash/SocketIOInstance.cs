// Stand-in for Firesplash.UnityAssets.SocketIO.SocketIOInstance (Firesplash "SocketIO for Unity"),
// written for this project. Connect opens a TCP connection to the configured host and port in the
// background and speaks socket.io's packets without the Engine.IO transport: one packet a line,
// "40" (the server's connect), "42" followed by the event's JSON array ["name", data]. When nothing
// listens, or the server does not send its connect packet in time, it raises "connect_error" with
// the reason, as a failed connection does. Handlers run on the main thread, from the communicator's
// Update. Emit while not connected does nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firesplash.UnityAssets.SocketIO
{
    public delegate void SocketIOEvent(string data);

    internal enum SIOStatus
    {
        DISCONNECTED,
        CONNECTED,
        ERROR
    }

    public class SocketIOInstance
    {
        private const int ConnectTimeoutMs = 5000;

        private readonly Dictionary<string, List<SocketIOEvent>> m_Handlers = new Dictionary<string, List<SocketIOEvent>>();
        private readonly ConcurrentQueue<Action> m_MainThreadQueue = new ConcurrentQueue<Action>();
        private readonly SocketIOCommunicator m_Communicator;
        private string m_TargetAddress;
        private int m_Attempt;
        private TcpClient m_Client;
        private StreamWriter m_Writer;

        /// <summary>An instance of the communicator, whose socketIOAddress Connect() reads.</summary>
        internal SocketIOInstance(SocketIOCommunicator communicator)
        {
            m_Communicator = communicator;
            m_TargetAddress = communicator.socketIOAddress;
            Status = SIOStatus.DISCONNECTED;
        }

        private SIOStatus Status { get; set; }

        public bool IsConnected() { return Status == SIOStatus.CONNECTED; }

        public void Connect()
        {
            Connect(m_Communicator != null ? m_Communicator.socketIOAddress : m_TargetAddress);
        }

        private void Connect(string targetAddress)
        {
            m_TargetAddress = targetAddress;
            int attempt = ++m_Attempt;
            string host;
            int port;
            if (!ParseAddress(targetAddress, out host, out port))
            {
                Fail(attempt, "Invalid server address '" + targetAddress + "'");
                return;
            }
            Task.Run(async () =>
            {
                string error;
                TcpClient client = new TcpClient();
                try
                {
                    Task connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(ConnectTimeoutMs)) != connect)
                        error = "Connection timed out";
                    else if (connect.IsFaulted)
                        error = connect.Exception.GetBaseException().Message;
                    else
                    {
                        StreamReader reader = new StreamReader(client.GetStream());
                        Task<string> first = reader.ReadLineAsync();
                        if (await Task.WhenAny(first, Task.Delay(ConnectTimeoutMs)) == first && !first.IsFaulted && first.Result == "40")
                        {
                            m_MainThreadQueue.Enqueue(() =>
                            {
                                if (attempt != m_Attempt) { client.Dispose(); return; }
                                m_Client = client;
                                m_Writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                                Status = SIOStatus.CONNECTED;
                                Raise("connect", null);
                            });
                            await Receive(attempt, reader);
                            return;
                        }
                        error = "websocket error: no socket.io handshake from " + host + ":" + port;
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                client.Dispose();
                Fail(attempt, error);
            });
        }

        /// <summary>Queues the server's events ("42" packets) for the main thread until the connection ends.</summary>
        private async Task Receive(int attempt, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    // Only event packets reach the handlers. In socket.io, a "41" from the server
                    // ends the connection, but this stub skips it, so "disconnect" is raised only
                    // when the stream itself ends.
                    if (!line.StartsWith("42")) continue;
                    JArray packet = JArray.Parse(line.Substring(2));
                    string data = packet.Count < 2 ? null : packet[1].Type == JTokenType.String ? (string)packet[1] : packet[1].ToString(Formatting.None);
                    m_MainThreadQueue.Enqueue(() => { if (attempt == m_Attempt) Raise((string)packet[0], data); });
                }
            }
            catch (Exception)
            {
            }
            m_MainThreadQueue.Enqueue(() =>
            {
                if (attempt != m_Attempt) return;
                Status = SIOStatus.DISCONNECTED;
                Raise("disconnect", "transport close");
            });
        }

        public void Close()
        {
            m_Attempt++;
            bool wasConnected = Status == SIOStatus.CONNECTED;
            Status = SIOStatus.DISCONNECTED;
            if (m_Client != null) m_Client.Dispose();
            m_Client = null;
            m_Writer = null;
            if (wasConnected) Raise("disconnect", "io client disconnect");
        }

        public void Emit(string EventName, string Data)
        {
            if (!IsConnected()) return;
            JToken data;
            try { data = JToken.Parse(Data); } catch (JsonException) { data = Data; }
            try
            {
                m_Writer.WriteLine("42" + new JArray(EventName, data).ToString(Formatting.None));
            }
            catch (IOException)
            {
            }
        }

        public void On(string EventName, SocketIOEvent Callback)
        {
            List<SocketIOEvent> list;
            if (!m_Handlers.TryGetValue(EventName, out list)) m_Handlers[EventName] = list = new List<SocketIOEvent>();
            list.Add(Callback);
        }

        /// <summary>Runs what the background connection queued; called from the communicator's Update.</summary>
        internal void DispatchQueue()
        {
            Action action;
            while (m_MainThreadQueue.TryDequeue(out action)) action();
        }

        private void Fail(int attempt, string error)
        {
            m_MainThreadQueue.Enqueue(() =>
            {
                if (attempt != m_Attempt) return;
                Status = SIOStatus.ERROR;
                Raise("connect_error", error);
            });
        }

        private void Raise(string eventName, string data)
        {
            List<SocketIOEvent> list;
            if (!m_Handlers.TryGetValue(eventName, out list)) return;
            foreach (SocketIOEvent handler in list.ToArray())
            {
                try
                {
                    handler(data);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        /// <summary>"host:port", "host", or a URL: the host and port to reach.</summary>
        private static bool ParseAddress(string address, out string host, out int port)
        {
            host = null;
            port = 80;
            if (string.IsNullOrWhiteSpace(address)) return false;
            string a = address.Trim();
            int scheme = a.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                string s = a.Substring(0, scheme).ToLowerInvariant();
                if (s == "https" || s == "wss") port = 443;
                a = a.Substring(scheme + 3);
            }
            int slash = a.IndexOf('/');
            if (slash >= 0) a = a.Substring(0, slash);
            int colon = a.LastIndexOf(':');
            if (colon > 0)
            {
                int p;
                if (!int.TryParse(a.Substring(colon + 1), out p) || p <= 0 || p > 65535) return false;
                port = p;
                a = a.Substring(0, colon);
            }
            host = a;
            return host.Length > 0;
        }
    }
}
