// Stand-in for Unity.Services.Authentication.AuthenticationService (Unity Gaming Services), written
// for this project: the service instance, usable once Unity Services are initialized.
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public static class AuthenticationService
    {
        private static LocalAuthenticationService s_Instance;

        static AuthenticationService()
        {
            UnityEngine.Engine.OnReset += () => s_Instance = null;
        }

        public static IAuthenticationService Instance
        {
            get
            {
                UnityServices.EnsureInitialized("Authentication");
                if (s_Instance == null) s_Instance = new LocalAuthenticationService();
                return s_Instance;
            }
        }
    }
}
