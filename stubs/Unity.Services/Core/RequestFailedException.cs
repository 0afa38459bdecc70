// Stand-in for Unity.Services.Core.RequestFailedException and CommonErrorCodes (Unity Gaming
// Services), written for this project: the base of the services' request errors.
using System;

namespace Unity.Services.Core
{
    public class RequestFailedException : Exception
    {
        public int ErrorCode { get; }

        public RequestFailedException(int errorCode, string message) : this(errorCode, message, null)
        {
        }

        public RequestFailedException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }

    public static class CommonErrorCodes
    {
        public const int Unknown = 0;
        public const int TransportError = 1;
        public const int Timeout = 2;
        public const int ServiceUnavailable = 3;
        public const int NotFound = 54;
    }
}
