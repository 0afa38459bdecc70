// Stand-in for Unity.Services.Core.ServicesInitializationException (Unity Gaming Services), written
// for this project: thrown when a service is used before UnityServices.InitializeAsync has finished.
using System;

namespace Unity.Services.Core
{
    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string message) : base(message)
        {
        }
    }
}
