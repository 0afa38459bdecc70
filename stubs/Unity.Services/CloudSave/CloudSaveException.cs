// Stand-in for Unity.Services.CloudSave.CloudSaveException (Unity Gaming Services, Cloud Save),
// written for this project.
using System;
using Unity.Services.Core;

namespace Unity.Services.CloudSave
{
    public enum CloudSaveExceptionReason
    {
        Unknown,
        NoInternetConnection,
        AccessTokenMissing,
        InvalidArgument,
        NotFound,
        Conflict
    }

    public class CloudSaveException : RequestFailedException
    {
        public CloudSaveExceptionReason Reason { get; }

        public CloudSaveException(CloudSaveExceptionReason reason, int errorCode, string message, Exception innerException = null) : base(errorCode, message, innerException)
        {
            Reason = reason;
        }
    }
}
