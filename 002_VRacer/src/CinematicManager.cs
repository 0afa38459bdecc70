/*
 * Maps a 0..1 progress value to a world position and frame on the track, limited to the sub-range
 * of track length set by range. Its two endpoints are drawn as red spheres in the editor.
 */
using UnityEngine;


public class CinematicManager : CinematicManagerBase
{
    public bool drawRange = true;
    public Vector2 range = new Vector2(0, 1);

    /// <summary>
    /// Progress is remapped into the range before it is scaled by length. For example, range
    /// (0.2,0.6) with progress 0.5 samples 0.4 * Length. Without a track band it returns the origin
    /// with world up and forward.
    /// </summary>
    public Vector3 GetPosition(float progress, float offset, out Vector3 up, out Vector3 forward)
    {
        if (!CheckTrackInfo())
        {
            up = Vector3.up;
            forward = Vector3.forward;
            return Vector3.zero;
        }
        else
            return _trackInfo.GetPositionFromLength(Mathf.Lerp(range.x, range.y, progress) * _trackInfo.Length, out up, out forward, false, offset);
    }

    void OnDrawGizmos()
    {
        if (trackBand == null || _trackInfo == null || !drawRange)
            return;

        Gizmos.color = Color.red;

        Vector3 up, forward;
        Gizmos.DrawSphere(_trackInfo.GetPositionFromLength(range.x * _trackInfo.Length, out up, out forward, false, 0.5f), 5);
        Gizmos.DrawSphere(_trackInfo.GetPositionFromLength(range.y * _trackInfo.Length, out up, out forward, false, 0.5f), 5);
    }
}
