// Stand-in for Unity.Services.Authentication.IAuthenticationService (Unity Gaming Services), written
// for this project.
using System.Threading.Tasks;

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        PlayerInfo PlayerInfo { get; }

        Task SignInAnonymouslyAsync();
    }
}
