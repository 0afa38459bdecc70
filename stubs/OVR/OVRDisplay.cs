// Stand-in for OVRDisplay (Oculus / Meta XR integration), written for this project: plain; holds the
// RecenteredPose handlers (nothing here recenters).
using System;

public class OVRDisplay
{
    public event Action RecenteredPose;

    internal void ClearHandlers()
    {
        RecenteredPose = null;
    }
}
