// Stand-in for Unity.Services.CloudSave.CloudSaveService (Unity Gaming Services, Cloud Save),
// written for this project: the service instance, usable once Unity Services are initialized; the
// signed-in player's data is kept on this machine (LocalPlayerDataService).
using Unity.Services.Core;

namespace Unity.Services.CloudSave
{
    public static class CloudSaveService
    {
        private static readonly LocalCloudSave s_Instance = new LocalCloudSave();

        public static ICloudSaveService Instance
        {
            get
            {
                UnityServices.EnsureInitialized("Cloud Save");
                return s_Instance;
            }
        }

        private sealed class LocalCloudSave : ICloudSaveService, ICloudSaveDataService
        {
            private readonly LocalPlayerDataService m_Player = new LocalPlayerDataService();

            public ICloudSaveDataService Data { get { return this; } }

            public IPlayerDataService Player { get { return m_Player; } }
        }
    }
}
