/*
 * Lets raycast code get a normal blended across a MeshCollider triangle instead of its flat face
 * normal. Start caches the collider mesh's per-vertex normals and triangle indices, and
 * SmoothedNormal weights them with the hit's barycentric coordinates. When the object's scale is
 * not one, the normals are recomputed in world space instead. For a matching track collider, the
 * collider mesh is first replaced by a denser strip, so the cached data comes from the refined
 * mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicsMeshWithSmoothNormals : JMonoBehaviour {

    [SerializeField] [Range(1, 10)] private float _normalLength = 1;

    protected Vector3[] _normals;
    protected int[] _triangles;

    [SerializeField] protected bool _worldSpace;

    // debug
    [Header("Debug")]
    [SerializeField] bool _drawNormals;
    Vector3[] _positions;

    void Start() {
        // The refinement runs before the normals are read, so the cache matches the mesh the
        // collider actually uses.
        if (gameObject.layer == 18 && name.ToLower().Contains("trackcollider")) {
            RefineTrackCollider();
        }

        if (_normals == null) {
            MeshCollider mc = GetComponent<MeshCollider>();
            if (mc != null) {
                // Baking the transform into the vertices before RecalculateNormals gives normals
                // that stay correct under non-uniform scale. They describe the transform as it was
                // at that moment and are marked as world space.
                if ((mc.transform.lossyScale - Vector3.one).sqrMagnitude > 0.0001f) {

                    Mesh backup = Instantiate(mc.sharedMesh);
                    Vector3[] vertices = backup.vertices;
                    for (int i = 0; i < vertices.Length; i++) {
                        vertices[i] = transform.TransformPoint(vertices[i]);
                    }
                    backup.vertices = vertices;
                    backup.RecalculateNormals();

                    _normals = backup.normals;
                    _worldSpace = true;

                    Destroy(backup);
                }
                else {
                    _normals = mc.sharedMesh.normals;
                }

                _triangles = mc.sharedMesh.triangles;
            }
        }
    }

    void OnDrawGizmos() {
        if (_drawNormals) {
            // In edit mode Start may not have run, so it is called here to fill the cache.
            if (_normals == null) {
                Start();
            }

            if (_positions == null) {
                _positions = GetComponent<MeshCollider>().sharedMesh.vertices;
            }

            Gizmos.color = Color.green;
            for (int i = 0; i < _positions.Length; i++) {
                Gizmos.DrawLine(transform.TransformPoint(_positions[i]), transform.TransformPoint(_positions[i]) + _normalLength * transform.TransformDirection(_normals[i]));
            }
        }
    }

    /// <summary>
    /// The hit must come from this object's MeshCollider, because triangleIndex indexes its mesh.
    /// Barycentric weights (0.5, 0.5, 0) average the first two vertex normals. Local normals are
    /// turned into world space before they are returned.
    /// </summary>
    public Vector3 SmoothedNormal(RaycastHit aHit) {
        if (_normals == null) {
            return aHit.normal;
        }

        Vector3 a = _normals[_triangles[aHit.triangleIndex * 3]];
        Vector3 b = _normals[_triangles[aHit.triangleIndex * 3 + 1]];
        Vector3 c = _normals[_triangles[aHit.triangleIndex * 3 + 2]];
        Vector3 bary = aHit.barycentricCoordinate;
        Vector3 n = (bary[0] * a + bary[1] * b + bary[2] * c).normalized;
        if (!_worldSpace) {
            return transform.TransformDirection(n);
        }
        return n;
    }

    /// <summary>
    /// Start runs again in full, including the collider refinement whenever the layer and name
    /// conditions hold.
    /// </summary>
    public void RebuildSmoothedNormals() {
        _normals = null;
        Start();
    }

    [ContextMenu("RefineTrackCollider")]
    void RefineTrackCollider() {
        int subdiv = 5;
        Mesh prev = GetComponent<MeshCollider>().sharedMesh;
        Vector3[] initVertices = prev.vertices;
        Vector3[] initNormals = prev.normals;

        Vector3[] v = new Vector3[subdiv * initVertices.Length / 2];
        Vector3[] n = new Vector3[subdiv * initVertices.Length / 2];

        int j = 0;
        List<int> triangles = new List<int>();

        for (int i = 0; i < initVertices.Length; i += 2) {
            Vector3 from = initVertices[i];
            Vector3 to = initVertices[i + 1];
            Vector3 nFrom = initNormals[i];
            Vector3 nTo = initNormals[i + 1];
            for (int k = 0; k < subdiv; k++) {
                v[j] = Vector3.Lerp(from, to, k * 1.0f / (subdiv - 1));
                n[j++] = Vector3.Lerp(nFrom, nTo, k * 1.0f / (subdiv - 1)).normalized;
            }
        }

        int vertCount = v.Length;

        // Each quad joins row i to row i + 1 with two triangles. The % vertCount wraps the last
        // row onto the first, which closes the strip into a loop.
        for (int i = 0; i < initVertices.Length / 2; i++) {
            for (int k = 0; k < subdiv - 1; k++) {
                int offset = i * subdiv + k;
                triangles.Add(offset);
                triangles.Add((offset + subdiv) % vertCount);
                triangles.Add(offset + 1);

                triangles.Add((offset + subdiv) % vertCount);
                triangles.Add((offset + subdiv + 1) % vertCount);
                triangles.Add(offset + 1);
            }
        }



        Mesh copy = new Mesh();
        copy.vertices = v;
        copy.normals = n;
        copy.triangles = triangles.ToArray();
        copy.RecalculateBounds();
        // The new mesh replaces the collider's shared mesh, and its normals are the ones Start
        // then caches.
        GetComponent<MeshCollider>().sharedMesh = copy;
    }
}
