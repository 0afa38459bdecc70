// Stand-in for Unity.Services.Core.RequestFailedException (Unity Gaming Services), written for this
// project: the base of the services' request errors.
using System;

namespace Unity.Services.Core
{
    public class RequestFailedException : Exception
    {
        public RequestFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
