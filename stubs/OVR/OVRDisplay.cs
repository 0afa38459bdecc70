// Stand-in for OVRDisplay (Oculus / Meta XR integration), written for this project: plain; raises
// RecenteredPose when the host calls EngineHost.OVRRecenter.
using System;

public class OVRDisplay
{
    public event Action RecenteredPose;

    internal void ClearHandlers()
    {
        RecenteredPose = null;
    }

    internal void RaiseRecentered()
    {
        if (RecenteredPose != null) RecenteredPose();
    }
}
