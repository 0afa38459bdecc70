// Stand-in for UnityEngine.XR.Management.XRManagerSettings (XR Plugin Management package), written
// for this project: stopping the simulated XR display (see EngineHost.XRDevicePresent).
// Deinitializing the loader disconnects the simulated devices, as it shuts XR down.
namespace UnityEngine.XR.Management
{
    public sealed class XRManagerSettings : ScriptableObject
    {
        public void StopSubsystems()
        {
            if (XRState.Display != null) XRState.Display.Stop();
        }

        public void DeinitializeLoader()
        {
            XRState.SetPresent(false);
        }
    }
}
