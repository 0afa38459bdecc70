// Stand-in for Unity.Services.Core.UnityServices (Unity Gaming Services), written for this project:
// initialisation completes on the main thread in a later frame (its continuation goes through the
// engine's synchronization context); the state goes back to Uninitialized when the host resets the
// engine.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        private static Task s_Initialization;

        static UnityServices()
        {
            UnityEngine.Engine.OnReset += () =>
            {
                s_Initialization = null;
                State = ServicesInitializationState.Uninitialized;
            };
        }

        private static ServicesInitializationState State { get; set; } = ServicesInitializationState.Uninitialized;

        public static Task InitializeAsync()
        {
            if (s_Initialization == null) s_Initialization = Initialize();
            return s_Initialization;
        }

        private static async Task Initialize()
        {
            State = ServicesInitializationState.Initializing;
            await Task.Yield();
            State = ServicesInitializationState.Initialized;
        }

        /// <summary>Throws, as the services' Instance getters do, when initialisation has not finished.</summary>
        internal static void EnsureInitialized(string service)
        {
            if (State != ServicesInitializationState.Initialized)
                throw new ServicesInitializationException("The " + service + " service is used before Unity Services are initialized: call and await UnityServices.InitializeAsync() first.");
        }
    }
}
