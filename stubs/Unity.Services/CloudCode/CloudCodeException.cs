// Stand-in for Unity.Services.CloudCode.CloudCodeException (Unity Gaming Services, Cloud Code),
// written for this project.
using System;
using Unity.Services.Core;

namespace Unity.Services.CloudCode
{
    public class CloudCodeException : RequestFailedException
    {
        public CloudCodeException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
