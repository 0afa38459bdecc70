// Part of the stand-in for Unity Gaming Services' Cloud Code, written for this project: a plain
// stand-in for the game's server scripts. What the game posts (leaderboard scores, ghosts, player
// data, published custom tracks, their ratings and played counts) is kept in "nodeserver.json"
// under Application.persistentDataPath; the reads answer with it, as JSON text in the shapes the
// game parses; grants answer none. A function it does not hold fails as the service does for a
// script that is not deployed. Calls need a signed-in player; tasks complete on the main thread in a
// later frame. The start's socket.io stand-in answers from the same store (Answer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Services.Authentication;
using UnityEngine;

namespace Unity.Services.CloudCode
{
    /// <summary>
    /// Each call loads the whole store from the file, runs one named function on it under a single
    /// process-wide lock, and writes the store back, even after a read. A leaderboard keeps one
    /// entry per player per track, so a new post replaces that player's old score. Ghosts and
    /// custom tracks are updated in place only when the given id belongs to the caller; otherwise a
    /// new entry with a fresh id is added. Ranked lists number entries from 1 after sorting, and a
    /// player with no posted data gives null country and rank.
    /// </summary>
    public sealed class LocalCloudCode : ICloudCodeService
    {
        public const string FileName = "nodeserver.json";
        private static readonly object s_Lock = new object();

        private sealed class Store
        {
            public Dictionary<string, Dictionary<string, JObject>> leaderboards = new Dictionary<string, Dictionary<string, JObject>>();
            public List<JObject> ghosts = new List<JObject>();
            public Dictionary<string, JObject> players = new Dictionary<string, JObject>();
            public List<JObject> customTracks = new List<JObject>();
        }

        public async Task<TResult> CallEndpointAsync<TResult>(string function, Dictionary<string, object> args = null)
        {
            await Task.Yield();
            string player = AuthenticationService.Instance.PlayerInfo?.Id;
            if (player == null)
                throw new CloudCodeException("Cloud Code function '" + function + "': the player is not signed in.");
            string text = Answer(Application.persistentDataPath, player, function, args == null ? new JObject() : JObject.FromObject(args));
            return typeof(TResult) == typeof(string) ? (TResult)(object)text : JsonConvert.DeserializeObject<TResult>(text);
        }

        /// <summary>Runs a server function for the player with the store kept in folder; gives its answer as text (JSON, or a plain string).</summary>
        public static string Answer(string folder, string player, string function, JObject a)
        {
            lock (s_Lock)
            {
                string file = Path.Combine(folder, FileName);
                Store store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) : new Store();
                object answer = Call(store, player, function, a);
                File.WriteAllText(file, JsonConvert.SerializeObject(store, Formatting.Indented));
                return answer as string ?? JsonConvert.SerializeObject(answer);
            }
        }

        private static object Call(Store store, string player, string function, JObject a)
        {
            string name = (string)a["username"];
            switch (function)
            {
                case "whoAmI":
                    return player;
                case "grants":
                    return new JArray();
                case "playerData":
                    a["userId"] = player;
                    store.players[player] = a;
                    return "ok";
                case "leaderboardPost":
                    Board(store, (string)a["trackId"])[player] = new JObject { ["userId"] = player, ["userName"] = name, ["score"] = (int)a["score"] };
                    return Ranked(store, (string)a["trackId"], int.MaxValue);
                case "leaderboardRead":
                    return Ranked(store, (string)a["trackId"], int.MaxValue);
                case "leaderboardReadTop":
                    return Ranked(store, (string)a["trackId"], 10);
                case "ghostPost":
                    JObject ghost = store.ghosts.FirstOrDefault(g => (string)g["_id"] == (string)a["id"] && (string)g["userId"] == player);
                    if (ghost == null)
                    {
                        ghost = new JObject { ["_id"] = Guid.NewGuid().ToString("N") };
                        store.ghosts.Add(ghost);
                    }
                    ghost["userId"] = player;
                    ghost["userName"] = name;
                    ghost["trackId"] = a["trackId"];
                    ghost["time"] = a["time"];
                    ghost["replayData"] = a["replay"];
                    return (string)ghost["_id"];
                case "ghostList":
                    return store.ghosts.Where(g => (string)g["trackId"] == (string)a["trackId"])
                        .Select(g => new JObject { ["_id"] = g["_id"], ["userId"] = g["userId"], ["userName"] = g["userName"], ["trackId"] = g["trackId"], ["time"] = g["time"] }).ToList();
                case "ghostGet":
                    List<string> ids = a["docIdList"].Type == JTokenType.Array ? a["docIdList"].ToObject<List<string>>() : JsonConvert.DeserializeObject<List<string>>((string)a["docIdList"]);
                    return store.ghosts.Where(g => ids.Contains((string)g["_id"])).Select(g =>
                    {
                        JObject p = Player(store, (string)g["userId"]);
                        JObject copy = (JObject)g.DeepClone();
                        copy["livery"] = p["livery"];
                        copy["country"] = p["country"];
                        copy["xpRank"] = p["rank"];
                        return copy;
                    }).ToList();
                case "statsLeaderboardRead":
                    string type = (string)a["type"];
                    return store.players.Values.Where(p => p[type] != null).OrderByDescending(p => (double)p[type])
                        .Select((p, i) => new JObject { ["userId"] = p["userId"], ["userName"] = p["username"], ["score"] = (int)(double)p[type], ["rank"] = i + 1, ["country"] = p["country"], ["xpRank"] = p["rank"] }).ToList();
                case "customTrackPost":
                    JObject track = store.customTracks.FirstOrDefault(t => (string)t["_id"] == (string)a["trackId"] && (string)t["userId"] == player);
                    if (track == null)
                    {
                        track = new JObject { ["_id"] = Guid.NewGuid().ToString("N"), ["userId"] = player, ["votes"] = 0, ["stars"] = 0, ["played"] = 0, ["averageRating"] = 0 };
                        store.customTracks.Add(track);
                    }
                    track["userName"] = name;
                    track["trackName"] = a["trackName"];
                    track["data"] = a["data"];
                    track["date"] = DateTime.UtcNow;
                    return (string)track["_id"];
                case "customTracks":
                    IEnumerable<JObject> tracks = store.customTracks;
                    switch ((string)a["type"])
                    {
                        case "mine": tracks = tracks.Where(t => (string)t["userId"] == player).OrderByDescending(t => (DateTime)t["date"]); break;
                        case "played": tracks = tracks.OrderByDescending(t => (int)t["played"]); break;
                        case "rating": tracks = tracks.OrderByDescending(t => (float)t["averageRating"]); break;
                        default: tracks = tracks.OrderByDescending(t => (DateTime)t["date"]); break;
                    }
                    return tracks.Take(50).ToList();
                case "customTrackRate":
                    foreach (JObject t in store.customTracks.Where(t => (string)t["_id"] == (string)a["trackId"]))
                    {
                        t["stars"] = (int)t["stars"] + (int)a["stars"];
                        t["votes"] = (int)t["votes"] + ((bool)a["newVote"] ? 1 : 0);
                        t["averageRating"] = (int)t["votes"] == 0 ? 0f : (float)(int)t["stars"] / (int)t["votes"];
                    }
                    return "true";
                case "customTrackPlayed":
                    foreach (JObject t in store.customTracks.Where(t => (string)t["_id"] == (string)a["trackId"]))
                    {
                        t["played"] = (int)t["played"] + 1;
                    }
                    return "true";
                default:
                    throw new CloudCodeException("Cloud Code function '" + function + "' not found.");
            }
        }

        private static Dictionary<string, JObject> Board(Store store, string trackId)
        {
            if (!store.leaderboards.TryGetValue(trackId, out Dictionary<string, JObject> board))
                store.leaderboards[trackId] = board = new Dictionary<string, JObject>();
            return board;
        }

        private static JObject Player(Store store, string id)
        {
            return store.players.TryGetValue(id, out JObject p) ? p : new JObject();
        }

        /// <summary>The board's entries, best first (a "_neon" board by the highest score, the others by the lowest time), with their rank and their players' country and rank.</summary>
        private static List<JObject> Ranked(Store store, string trackId, int count)
        {
            IEnumerable<JObject> entries = Board(store, trackId).Values;
            entries = trackId.Contains("_neon") ? entries.OrderByDescending(e => (int)e["score"]) : entries.OrderBy(e => (int)e["score"]);
            return entries.Take(count).Select((e, i) =>
            {
                JObject p = Player(store, (string)e["userId"]);
                return new JObject { ["userId"] = e["userId"], ["userName"] = e["userName"], ["score"] = e["score"], ["rank"] = i + 1, ["country"] = p["country"], ["xpRank"] = p["rank"] };
            }).ToList();
        }
    }
}
