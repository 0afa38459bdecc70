// Stand-in for Unity.Services.CloudCode.CloudCodeService (Unity Gaming Services, Cloud Code),
// written for this project: the game's Cloud Code scripts run on a server that can't be had, so
// LocalCloudCode answers their calls on this machine from what the game posted.
using Unity.Services.Core;

namespace Unity.Services.CloudCode
{
    public static class CloudCodeService
    {
        private static readonly LocalCloudCode s_Instance = new LocalCloudCode();

        public static ICloudCodeService Instance
        {
            get
            {
                UnityServices.EnsureInitialized("Cloud Code");
                return s_Instance;
            }
        }
    }
}
