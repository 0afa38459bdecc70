// Part of the stand-in for Unity Gaming Services' Authentication, written for this project: signs
// in on this machine only. The anonymous player (id, session token, name, creation time) is kept in
// "unity_services_auth.json" under Application.persistentDataPath, so signing in again from the same
// folder gives the same PlayerId until the credentials are cleared. Tasks complete on the main
// thread in a later frame.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Services.Core;
using UnityEngine;

namespace Unity.Services.Authentication
{
    internal sealed class LocalAuthenticationService : IAuthenticationService
    {
        internal const string FileName = "unity_services_auth.json";

        private sealed class StoredPlayer
        {
            public string playerId;
            public string sessionToken;
            public string playerName;
            public DateTime createdAt;
        }

        private StoredPlayer m_Player;

        public event Action SignedIn;
        public event Action<RequestFailedException> SignInFailed;
        public event Action SignedOut;
        public event Action Expired;

        public bool IsSignedIn { get; private set; }

        public bool IsAuthorized { get { return IsSignedIn; } }

        public bool IsExpired { get { return false; } }

        public bool SessionTokenExists
        {
            get { StoredPlayer p = Load(); return p != null && !string.IsNullOrEmpty(p.sessionToken); }
        }

        public string AccessToken { get; private set; }

        public string PlayerId { get { return IsSignedIn ? m_Player.playerId : null; } }

        public string PlayerName { get { return IsSignedIn ? m_Player.playerName : null; } }

        public string Profile { get { return "default"; } }

        public PlayerInfo PlayerInfo { get; private set; }

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        public async Task SignInAnonymouslyAsync(SignInOptions options = null)
        {
            await Task.Yield();
            if (IsSignedIn)
                throw new AuthenticationException(AuthenticationErrorCodes.ClientInvalidUserState, "Invalid state for this operation. The player is already signed in.");
            try
            {
                StoredPlayer player = Load();
                if (player == null || string.IsNullOrEmpty(player.playerId) || string.IsNullOrEmpty(player.sessionToken))
                {
                    player = new StoredPlayer();
                    player.playerId = RandomText(28);
                    player.sessionToken = RandomText(40);
                    player.createdAt = DateTime.UtcNow;
                    Save(player);
                }
                m_Player = player;
            }
            catch (IOException e)
            {
                RequestFailedException failure = new AuthenticationException(CommonErrorCodes.Unknown, "Could not keep the player's session: " + e.Message, e);
                if (SignInFailed != null) SignInFailed(failure);
                throw failure;
            }
            AccessToken = RandomText(64);
            PlayerInfo = new PlayerInfo(m_Player.playerId, m_Player.createdAt);
            IsSignedIn = true;
            if (SignedIn != null) SignedIn();
        }

        public async Task<string> UpdatePlayerNameAsync(string playerName)
        {
            await Task.Yield();
            RequireSignedIn();
            if (string.IsNullOrEmpty(playerName) || playerName.Length > 50 || playerName.IndexOf(' ') >= 0)
                throw new AuthenticationException(AuthenticationErrorCodes.InvalidParameters, "Invalid player name: it must be 1 to 50 characters with no spaces.");
            m_Player.playerName = playerName + "#" + new System.Random(Guid.NewGuid().GetHashCode()).Next(10000).ToString("0000");
            Save(m_Player);
            return m_Player.playerName;
        }

        public async Task<string> GetPlayerNameAsync()
        {
            await Task.Yield();
            RequireSignedIn();
            return m_Player.playerName;
        }

        public void SignOut(bool clearCredentials = false)
        {
            bool wasSignedIn = IsSignedIn;
            IsSignedIn = false;
            AccessToken = null;
            PlayerInfo = null;
            m_Player = null;
            if (clearCredentials) Delete();
            if (wasSignedIn && SignedOut != null) SignedOut();
        }

        public void ClearSessionToken()
        {
            if (IsSignedIn)
                throw new AuthenticationException(AuthenticationErrorCodes.ClientInvalidUserState, "The session token can only be cleared when the player is signed out.");
            Delete();
        }

        private void RequireSignedIn()
        {
            if (!IsSignedIn)
                throw new AuthenticationException(AuthenticationErrorCodes.ClientNoActiveSession, "The player is not signed in.");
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

        private static void Delete()
        {
            if (File.Exists(FilePath)) File.Delete(FilePath);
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
