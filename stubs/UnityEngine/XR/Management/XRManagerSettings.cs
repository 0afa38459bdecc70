// Stand-in for UnityEngine.XR.Management.XRManagerSettings (XR Plugin Management package), written
// for this project: starting and stopping the simulated XR display (see EngineHost.XRDevicePresent).
// Deinitializing the loader disconnects the simulated devices, as it shuts XR down.
namespace UnityEngine.XR.Management
{
    public sealed class XRManagerSettings : ScriptableObject
    {
        public XRLoader activeLoader { get; private set; }

        public bool isInitializationComplete { get { return XRState.Present; } }

        public void StartSubsystems()
        {
            if (XRState.Display != null) XRState.Display.Start();
        }

        public void StopSubsystems()
        {
            if (XRState.Display != null) XRState.Display.Stop();
        }

        public void DeinitializeLoader()
        {
            XRState.SetPresent(false);
            activeLoader = null;
        }
    }
}
