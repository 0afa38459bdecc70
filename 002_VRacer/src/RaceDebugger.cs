/*
 * Draws a gizmo box for each race opponent at the pose its recorded animation gives at time
 * offset, the first in red and the rest in blue, and copies the first one's position into
 * playerPosition.
 */
using UnityEngine;

public class RaceDebugger : MonoBehaviour
{
    public bool drawGizmos = true;
    public Vector3 scale = new Vector3( 0.8f, 1, 2 );

    public float offset;

    private OpponentManager _opp;

    public Vector3 playerPosition;

    private void Awake()
    {
        _opp = JMonoSingleton< OpponentManager >.Instance;
    }

    private void OnDrawGizmos()
    {
        if ( !drawGizmos )
            return;

        BikeData wantedData = null;

        for ( int i = 0; i < _opp.RaceOpponents.Count; i++ )
        {
            Gizmos.color = i == 0 ? Color.red : Color.blue;
            wantedData = _opp.RaceOpponents[ i ].RecordAnim.Evaluate( offset );
            // The matrix carries pose and size, so a unit cube at the origin comes out scale-sized
            // at the recorded pose.
            Gizmos.matrix = Matrix4x4.TRS( wantedData.Position, wantedData.Rotation, scale );
            Gizmos.DrawCube( Vector3.zero, Vector3.one );

            if ( i == 0 )
                playerPosition = wantedData.Position;
        }
    }
}
