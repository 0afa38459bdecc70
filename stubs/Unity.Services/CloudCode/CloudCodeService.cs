// Stand-in for Unity.Services.CloudCode.CloudCodeService (Unity Gaming Services, Cloud Code),
// written for this project: there is no service to reach from here, so every call fails as it does
// with no network: the task faults, on the main thread in a later frame, with a CloudCodeException.
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.CloudCode
{
    public static class CloudCodeService
    {
        private static readonly OfflineCloudCode s_Instance = new OfflineCloudCode();

        public static ICloudCodeService Instance
        {
            get
            {
                UnityServices.EnsureInitialized("Cloud Code");
                return s_Instance;
            }
        }

        private sealed class OfflineCloudCode : ICloudCodeService
        {
            public async Task<TResult> CallEndpointAsync<TResult>(string function, Dictionary<string, object> args = null)
            {
                await Task.Yield();
                throw new CloudCodeException("Cloud Code function '" + function + "' could not be called: no internet connection.");
            }
        }
    }
}
