// Stand-in for the enums that describe UnityEngine.XR input devices (Unity engine), written for this project.
using System;

namespace UnityEngine.XR
{
    [Flags]
    public enum InputDeviceCharacteristics : uint
    {
        None = 0,
        HeadMounted = 1,
        HeldInHand = 4,
        TrackedDevice = 32,
        Controller = 64,
        Left = 256,
        Right = 512
    }

    public enum InputDeviceRole : uint
    {
        Generic = 1,
        LeftHanded = 2,
        RightHanded = 3
    }
}
