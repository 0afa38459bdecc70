/// <summary>
/// Replay item holding a view index and a target index at a frame, with no pickup.
/// </summary>
[System.Serializable]
public class DirectorKeyframe : ReplayPickupItem
{
    public int vIndex;
    public int tIndex;

    public DirectorKeyframe (int viewIndex, int targetIndex, int f) : base ((UnityEngine.Transform)null, Pickup.None)
    {
        vIndex = viewIndex;
        tIndex = targetIndex;
        frame = f;
    }
}
