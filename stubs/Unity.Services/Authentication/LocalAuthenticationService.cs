// Part of the stand-in for Unity Gaming Services' Authentication, written for this project: signs
// in on this machine only. The anonymous player's id is kept in "unity_services_auth.json" under
// Application.persistentDataPath, so signing in again from the same folder gives the same PlayerId.
// Tasks complete on the main thread in a later frame.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Unity.Services.Authentication
{
    /// <summary>
    /// Signs in by reading the stored player from the file, or making a new one when the file is
    /// missing, is not valid JSON or has an empty id; a new player gets a 28-character id of
    /// letters and digits and is saved. PlayerInfo and IsSignedIn are set only after that succeeds,
    /// and a file error becomes an AuthenticationException.
    /// </summary>
    internal sealed class LocalAuthenticationService : IAuthenticationService
    {
        internal const string FileName = "unity_services_auth.json";

        private sealed class StoredPlayer
        {
            public string playerId;
        }

        private StoredPlayer m_Player;

        internal bool IsSignedIn { get; private set; }

        internal string PlayerId { get { return IsSignedIn ? m_Player.playerId : null; } }

        public PlayerInfo PlayerInfo { get; private set; }

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        public async Task SignInAnonymouslyAsync()
        {
            await Task.Yield();
            if (IsSignedIn)
                throw new AuthenticationException("Invalid state for this operation. The player is already signed in.");
            try
            {
                StoredPlayer player = Load();
                if (player == null || string.IsNullOrEmpty(player.playerId))
                {
                    player = new StoredPlayer();
                    player.playerId = RandomText(28);
                    Save(player);
                }
                m_Player = player;
            }
            catch (IOException e)
            {
                throw new AuthenticationException("Could not keep the player's session: " + e.Message, e);
            }
            PlayerInfo = new PlayerInfo(m_Player.playerId);
            IsSignedIn = true;
        }

        private static StoredPlayer Load()
        {
            string path = FilePath;
            if (!File.Exists(path)) return null;
            try
            {
                return JsonConvert.DeserializeObject<StoredPlayer>(File.ReadAllText(path));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static void Save(StoredPlayer player)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(player, Formatting.Indented));
        }

        private static string RandomText(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            System.Random random = new System.Random(Guid.NewGuid().GetHashCode());
            StringBuilder sb = new StringBuilder(length);
            for (int i = 0; i < length; i++) sb.Append(chars[random.Next(chars.Length)]);
            return sb.ToString();
        }
    }
}
