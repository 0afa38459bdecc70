// Stand-in for Unity.Services.Authentication.IAuthenticationService (Unity Gaming Services), written
// for this project.
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        event Action SignedIn;
        event Action<RequestFailedException> SignInFailed;
        event Action SignedOut;
        event Action Expired;

        bool IsSignedIn { get; }
        bool IsAuthorized { get; }
        bool IsExpired { get; }
        bool SessionTokenExists { get; }
        string AccessToken { get; }
        string PlayerId { get; }
        string PlayerName { get; }
        string Profile { get; }
        PlayerInfo PlayerInfo { get; }

        Task SignInAnonymouslyAsync(SignInOptions options = null);
        Task<string> UpdatePlayerNameAsync(string playerName);
        Task<string> GetPlayerNameAsync();
        void SignOut(bool clearCredentials = false);
        void ClearSessionToken();
    }
}
