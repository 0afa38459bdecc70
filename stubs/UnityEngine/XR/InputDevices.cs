// Stand-in for UnityEngine.XR.InputDevices (Unity engine), written for this project: lists the
// simulated devices (none until the host calls EngineHost.XRDevicePresent(true)).
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    /// <summary>
    /// Device lists are read from XRState's records. GetDevicesAtXRNode adds at most one device per
    /// node, whereas Unity can list several devices at the same node.
    /// </summary>
    public static class InputDevices
    {
        public static event Action<InputDevice> deviceConnected;
        public static event Action<InputDevice> deviceDisconnected;

        static InputDevices()
        {
            XRState.Init();
        }

        public static void GetDevices(List<InputDevice> inputDevices)
        {
            if (inputDevices == null) throw new ArgumentNullException("inputDevices");
            inputDevices.Clear();
            foreach (XRDeviceRecord d in XRState.Devices)
            {
                if (d.connected) inputDevices.Add(new InputDevice(d.id));
            }
        }

        public static void GetDevicesAtXRNode(XRNode node, List<InputDevice> inputDevices)
        {
            if (inputDevices == null) throw new ArgumentNullException("inputDevices");
            inputDevices.Clear();
            XRDeviceRecord d = XRState.AtNode(node);
            if (d != null) inputDevices.Add(new InputDevice(d.id));
        }

        public static void GetDevicesWithRole(InputDeviceRole role, List<InputDevice> inputDevices)
        {
            if (inputDevices == null) throw new ArgumentNullException("inputDevices");
            inputDevices.Clear();
            foreach (XRDeviceRecord d in XRState.Devices)
            {
                if (d.connected && d.role == role) inputDevices.Add(new InputDevice(d.id));
            }
        }

        /// <summary>A reset engine is a new run of the game: the old handlers go.</summary>
        internal static void ClearHandlers()
        {
            deviceConnected = null;
            deviceDisconnected = null;
        }

        internal static void RaiseConnected(InputDevice device)
        {
            if (deviceConnected != null) deviceConnected(device);
        }

        internal static void RaiseDisconnected(InputDevice device)
        {
            if (deviceDisconnected != null) deviceDisconnected(device);
        }
    }
}
