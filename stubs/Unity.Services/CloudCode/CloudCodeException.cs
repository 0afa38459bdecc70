// Stand-in for Unity.Services.CloudCode.CloudCodeException (Unity Gaming Services, Cloud Code),
// written for this project.
using System;
using Unity.Services.Core;

namespace Unity.Services.CloudCode
{
    public enum CloudCodeExceptionReason
    {
        Unknown,
        NoInternetConnection,
        AccessTokenMissing,
        NotFound,
        ScriptError,
        Unauthorized
    }

    public class CloudCodeException : RequestFailedException
    {
        public CloudCodeExceptionReason Reason { get; }

        public CloudCodeException(CloudCodeExceptionReason reason, int errorCode, string message, Exception innerException = null) : base(errorCode, message, innerException)
        {
            Reason = reason;
        }
    }
}
