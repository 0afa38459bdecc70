// Stand-in for Unity.Services.CloudSave.CloudSaveException (Unity Gaming Services, Cloud Save),
// written for this project.
using System;
using Unity.Services.Core;

namespace Unity.Services.CloudSave
{
    public class CloudSaveException : RequestFailedException
    {
        public CloudSaveException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
