/*
 * Every frame, in edit mode too, casts a ray straight down from the object and draws a red gizmo
 * line to the first collider hit; nothing is drawn while the ray misses.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainCollisionDebugger : MonoBehaviour
{
    private bool _hit;
    private Vector3 _hitPoint;

    void Update()
    {
        _hit = Physics.Raycast( new Ray( transform.position, Vector3.down ), out RaycastHit hit );

        if ( _hit )
        {
            _hitPoint = hit.point;
        }
    }

    private void OnDrawGizmos()
    {
        if ( _hit )
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine( transform.position, _hitPoint );
        }
    }

}
