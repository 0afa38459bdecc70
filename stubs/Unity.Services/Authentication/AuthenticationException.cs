// Stand-in for Unity.Services.Authentication.AuthenticationException (Unity Gaming Services), written
// for this project.
using System;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
