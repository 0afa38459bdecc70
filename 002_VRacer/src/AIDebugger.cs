/*
 * Debug aid that, on every physics step, logs the position of the first BikeFloorCollision found
 * while it is near or on the track border, then draws these logs as gizmo cubes: red when on the
 * borders, blue otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIDebugger : MonoBehaviour
{
    List<Vector3> _offtrackPos = new List<Vector3>();
    List<Vector3> _outsidetrackPos = new List<Vector3>();
    private BikeFloorCollision _bike;


    void FixedUpdate()
    {
        if (_bike == null)
            _bike = FindObjectOfType<BikeFloorCollision>();
        if (_bike != null && _bike.nearOrOnBorder)
        {
            if (_bike.OnBorders)
                _outsidetrackPos.Add(_bike.transform.position);
            else
                _offtrackPos.Add(_bike.transform.position);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        foreach (var v in _offtrackPos)
            Gizmos.DrawCube(v, Vector3.one);

        Gizmos.color = Color.red;
        foreach (var v in _outsidetrackPos)
            Gizmos.DrawCube(v, Vector3.one);
    }
}
