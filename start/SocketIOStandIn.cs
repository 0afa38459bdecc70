// Stand-in for the game's socket.io server (the host NodeServerManager connects to), written for
// this project: see SocketIOStandIn below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Services.CloudCode;

namespace VRacerStart
{
    /// <summary>
    /// Stand-in for the game's socket.io server (NodeServerManager's host), written for this project:
    /// listens on this machine (the build settings' socketIOPort) and speaks the Firesplash
    /// stand-in's packets, one a line ("40" on connect, then "42" and the event's JSON array). It
    /// answers each request the game emits with a "response" event {reqId, response}, from the store
    /// the Cloud Code stand-in keeps under the persistent data folder (LocalCloudCode.Answer); the
    /// player is the one the connection authenticated as.
    /// </summary>
    public sealed class SocketIOStandIn : IDisposable
    {
        /// <summary>The game's socket commands and the server functions that answer them.</summary>
        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>
        {
            { "readLeaderboard", "leaderboardRead" }, { "postLeaderboard", "leaderboardPost" },
            { "postGhost", "ghostPost" }, { "getGhostList", "ghostList" }, { "getGhosts", "ghostGet" },
            { "postPlayerData", "playerData" }, { "getCustomTracks", "customTracks" },
            { "postCustomTrack", "customTrackPost" }, { "rateCustomTrack", "customTrackRate" },
            { "playedCustomTrack", "customTrackPlayed" },
        };

        private readonly TcpListener _listener;
        private readonly string _folder;

        /// <summary>Starts listening on the loopback address at port, keeping the store in folder.</summary>
        public SocketIOStandIn(int port, string folder)
        {
            _folder = folder;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Accept);
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                string userId = null, userName = null;
                try
                {
                    await writer.WriteLineAsync("40");
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        if (!line.StartsWith("42")) continue;
                        JArray packet = JArray.Parse(line.Substring(2));
                        JObject data = packet[1] as JObject ?? new JObject();
                        string command = (string)packet[0], response;
                        if (command == "authenticate")
                        {
                            userId = (string)data["userId"];
                            userName = (string)data["userName"];
                            response = "true";
                        }
                        else if (userId != null && Functions.TryGetValue(command, out string function))
                        {
                            data["username"] = userName;
                            response = LocalCloudCode.Answer(_folder, userId, function, data);
                        }
                        else
                        {
                            continue;
                        }
                        JObject answer = new JObject { ["reqId"] = data["reqId"], ["response"] = response };
                        await writer.WriteLineAsync("42" + new JArray("response", answer).ToString(Formatting.None));
                    }
                }
                catch (Exception e) when (e is IOException || e is JsonException || e is CloudCodeException)
                {
                }
            }
        }
    }
}
