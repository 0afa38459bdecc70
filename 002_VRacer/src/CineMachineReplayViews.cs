/*
 * Tags a replay camera rig with a view type and a direction, and on Awake clears each camera's VR
 * eye target.
 */
using UnityEngine;

public class CineMachineReplayViews : MonoBehaviour
{
    public ViewType Type;
    public Direction direction;

    public bool Match(bool reverse)
    {
        // Both matches either way; otherwise reverse true needs Reverse and false needs Forward.
        return direction == Direction.Both || (reverse && direction == Direction.Reverse) || (
                   !reverse && direction == Direction.Forward);
    }

    private void Awake()
    {
        foreach (Camera c in GetComponentsInChildren<Camera>(true))
        {
            c.stereoTargetEye = StereoTargetEyeMask.None;
        }
    }

    public enum Direction
    {
        Both,
        Forward,
        Reverse
    }

    public enum ViewType
    {
        TrackViews,
        Overview,
        RaceCam = TrackViews
    }
}
