// Stand-in for Unity.Services.Authentication.AuthenticationException and AuthenticationErrorCodes
// (Unity Gaming Services), written for this project.
using System;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(int errorCode, string message, Exception innerException = null) : base(errorCode, message, innerException)
        {
        }
    }

    public static class AuthenticationErrorCodes
    {
        public const int ClientInvalidUserState = 10000;
        public const int ClientNoActiveSession = 10001;
        public const int InvalidParameters = 10002;
    }
}
