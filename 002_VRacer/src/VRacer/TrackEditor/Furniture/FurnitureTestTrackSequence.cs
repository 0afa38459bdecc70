/*
 * Describes a fixed test track. For its first 200 units it runs straight along z. Beyond that it
 * bends into an arc of the given radius whose centre sits at x = -radius. From a quarter of its
 * length to its end it rolls smoothly up to twist degrees. Build samples WorldPosition to make a
 * mesh with a centre strip and two border strips.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
public class FurnitureTestTrackSequence : ITrackSequence
{
    public float radius = 200;
    public float twist = 45;
    public float halfWidth = 8;
    public float borderWidth = 4;
    public float length = 300;

    public float Length => length;
    public float TrackHeight => 0;
    public float FurnitureWallColliderSpacing => 10;

    protected Vector3 Forward => Vector3.forward;

    protected Vector3 Up => Vector3.up;

    protected Vector3 Right => Vector3.right;

    public void PositionAndOrientationFromBuiltTrack(Transform tr, float lengthOnTrack, Vector3 localPosition, bool worldUp = false, bool absoluteHeight = false, float height = 0f, float side = 2f)
    {
        Debug.LogError("obsolete");
    }

    public Vector3 WorldPosition(float lengthOnTrack, Vector3 localPosition, float side = 2f)
    {
        // There is no roll before lengthOnTrack/length reaches 0.25; the roll then eases from 0 to
        // twist at the full length.
        var rot = Quaternion.Euler (0, 0, twist * Ease((Mathf.Clamp (lengthOnTrack / length,0.25f,1f) - 0.25f) / 0.75f));

        // Side runs from 0 to 1 across the track surface, and values beyond that reach into the
        // borders. Examples: 0.5 gives x=0, 1 gives 8, the default 2 gives 8+4=12, and -1 gives
        // -12.
        float halfPos = Mathf.Abs (side - 0.5f);
        Vector3 pos = new Vector3((halfPos >= 0.5f) ? halfWidth + Mathf.Lerp (0, borderWidth, halfPos - 0.5f) : Mathf.Lerp(0,halfWidth,halfPos * 2), 0, lengthOnTrack - 200) + localPosition;
        if (side < 0.5f)
        {
            pos.x *= -1;
        }


        pos = rot * pos;

        // Only points past z=0 (track length over 200) are wrapped: a point's z distance becomes
        // an angle, in degrees, around the arc centre.
        if (pos.z > 0)
        {
            pos.x += radius;
            float arcLength = 360 * pos.z / (2 * radius * Mathf.PI);
            pos.z = 0;
            pos = Quaternion.Euler(0,-arcLength,0) * pos;
            pos.x -= radius;
        }
        pos.z += 200;

        return pos;
    }

    /// <summary>
    /// Delegates to the three-argument overload, so the up offset and height arguments have no
    /// effect.
    /// </summary>
    public Vector3 WorldPosition(float lengthOnTrack, Vector3 localPosition, Vector3 worldUpOffset, bool absoluteHeight = false, float height = 0, float side = 2)
    {
        return WorldPosition(lengthOnTrack, localPosition, side);
    }

    /// <summary>
    /// Smoothstep curve: 3t²-2t³, which is 0 at t=0, 0.5 at t=0.5 and 1 at t=1.
    /// </summary>
    private float Ease(float t)
    {
        return t * t * (3 - 2 * t);
    }

    public GameObject Build ()
    {
        GameObject tr = new GameObject("Track");

        var vertices = new List<Vector3>();
        var index = new List<int>();
        int pointCount = 100;
        // Strips are the left border (-1..-0.1), the track (0..1) and the right border (1.1..2),
        // each sampled 100 times.
        AddQuads (pointCount, vertices, index, -1, -0.1f);
        AddQuads (pointCount, vertices, index, 0, 1.0f);
        AddQuads (pointCount, vertices, index, 1.1f, 2f);

        var mesh = new Mesh ();
        mesh.SetVertices (vertices);
        mesh.SetIndices (index, MeshTopology.Triangles, 0);
        mesh.RecalculateBounds ();
        mesh.RecalculateNormals ();

        var renderer = tr.AddComponent<MeshFilter>();
        renderer.sharedMesh = mesh;

        // A renderer is added only when the URP Lit shader is found; without it the object has a
        // mesh but no renderer.
        var mr = Shader.Find("Universal Render Pipeline/Lit");
        if (mr != null)
        {
            tr.AddComponent<MeshRenderer> ().sharedMaterial = new Material(mr);
        }

        return tr;
    }

    /// <summary>
    /// Each sample adds a left and a right vertex. From the second sample on, two triangles join
    /// the new pair to the previous pair. Indices start at the current vertex count, so strips stay
    /// separate.
    /// </summary>
    private void AddQuads(int count, List<Vector3> vertices, List<int> indices, float left, float right)
    {
        for (int i = 0; i < count; ++i)
        {
            float l = Length * i / count * 1.0f;
            int index = vertices.Count;
            vertices.Add (WorldPosition (l, Vector3.zero, left));
            vertices.Add (WorldPosition (l, Vector3.zero, right));

            if (i > 0)
            {
                indices.Add (index - 2);
                indices.Add (index);
                indices.Add (index - 1);

                indices.Add (index - 1);
                indices.Add (index);
                indices.Add (index + 1);
            }
        }
    }
}
}
