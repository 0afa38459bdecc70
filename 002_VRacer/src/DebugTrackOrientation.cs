/*
 * Draws gizmos for the TrackSegment on the same object at fraction f of its length. Settings gives
 * local positions and directions, which the transform turns into world space, and the blue, red
 * and green lines show forward, right and up.
 */
using UnityEngine;

public class DebugTrackOrientation : MonoBehaviour {

    public float lineLength = 5;
    [Range(0,1)]
    public float f;

    private TrackSegment _ts;

    void Start() {
        _ts = GetComponent<TrackSegment>();
    }

    void OnDrawGizmos() {
        // _ts is set only in Start, so nothing is drawn until the component has started.
        if(_ts == null) {
            return;
        }
        Vector3 pos = transform.TransformPoint(_ts.Settings.Position(f));
        Gizmos.color = Color.red;
        Gizmos.DrawCube(pos, Vector3.one);

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(pos, pos + lineLength * transform.TransformDirection(_ts.Settings.Forward(f)));
        Gizmos.color = Color.red;
        Gizmos.DrawLine(pos, pos + lineLength * transform.TransformDirection(_ts.Settings.Right(f)));
        Gizmos.color = Color.green;
        Gizmos.DrawLine(pos, pos + lineLength * transform.TransformDirection(_ts.Settings.Up(f)));
    }
}
