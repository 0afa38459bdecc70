/*
 * Pairs one vertex position with its texture coordinate.
 */
using UnityEngine;

public class VertexInfo {

    public Vector3 position;
    public Vector2 uv;

    public VertexInfo(Vector3 pos, Vector2 u)
    {
        position = pos;
        uv = u;
    }

}
