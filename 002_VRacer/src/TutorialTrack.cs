/*
 * Builds a procedural strip mesh that runs straight or bends along a circular arc, and scrolls its
 * texture to suggest motion. OnEnable creates a child object holding a new mesh, a copy of the
 * material and a fixed triangle list. Set takes bank and bike speed and eases bendAngle toward a
 * bank-scaled maximum. LateUpdate rebuilds vertex positions and UVs every frame, and OnDisable
 * destroys the mesh, the material copy and the child, so each enable starts fresh.
 */
using UnityEngine;

public class TutorialTrack : MonoBehaviour
{
    [Header("Settings")]
    public float length = 100;
    public float width = 6f;
    public Material material;
    public int tesselation = 100;
    public float tile = 10;
    public float maxBendAngle = 70;
    public float bendAngle;
    public float bendDampening =.02f;
    public float speedFactor = 1;

    [Header("Debug")]
    public float speed = 1;

    private MeshFilter _mf;
    private Mesh       _mesh;
    private Material   _material;
    private Vector3[]  _verts;
    private Vector2[]  _uvs;
    private float      _offset;

    /// <summary>
    /// Each call closes a bendDampening fraction of the gap to maxBendAngle * bank. With bank 0.5
    /// the target is 35 degrees, and each call moves 2% of the way there. speed is bikeSpeed *
    /// speedFactor / 100.
    /// </summary>
    public void Set(float bank, float bikeSpeed)
    {
        bendAngle = Mathf.Lerp(bendAngle, maxBendAngle * bank, bendDampening);
        speed = bikeSpeed * speedFactor / 100f;
    }

    private void OnEnable()
    {
        _mf = new GameObject("_track").AddComponent<MeshFilter>();
        _mf.transform.SetParent(transform);
        _mf.transform.localPosition = Vector3.zero;
        _mf.transform.localRotation = Quaternion.identity;
        _mf.transform.localScale = Vector3.one;
        _mf.gameObject.layer = gameObject.layer;

        _mesh = new Mesh();
        _mf.sharedMesh = _mesh;

        // The copy is owned by this component and destroyed in OnDisable.
        _material = Instantiate(material);
        _mf.gameObject.AddComponent<MeshRenderer>().sharedMaterial = _material;

        // Vertices come in pairs, one pair per row: index 2i is on one edge and 2i+1 on the other.
        _verts = new Vector3[tesselation * 2];
        _mesh.vertices = _verts;

        _uvs = new Vector2[tesselation * 2];

        // Each gap between adjacent rows is a quad of two triangles, so tesselation - 1 quads need
        // 6 indices each. For example, 100 rows give 594 indices.
        var tris = new int[6 * (tesselation - 1)];
        var index = 0;
        for (var i = 0; i < tesselation - 1; i++)
        {
            tris[index++] = i * 2;
            tris[index++] = (i + 1) * 2;
            tris[index++] = (i + 1) * 2 + 1;

            tris[index++] = i * 2;
            tris[index++] = (i + 1) * 2 + 1;
            tris[index++] = i * 2 + 1;
        }
        _mesh.triangles = tris;
    }

    private void OnDisable()
    {
        Destroy(_mesh);
        Destroy(_material);
        Destroy(_mf.gameObject);
    }

    private void LateUpdate()
    {
        _offset += Time.deltaTime * speed;
        // Wrapping by tile keeps the offset bounded. With the default tile of 10 and a repeating
        // texture, the wrap is a whole-number shift in V.
        _offset %= tile;

        // The arc's length equals length, so the radius is length divided by the bend in radians.
        // For example, 100 units over 70 degrees (about 1.22 rad) gives a radius near 82. pos puts
        // the circle's centre to the right for positive bends and to the left for negative ones.
        var radius = bendAngle == 0 ? 0 : Mathf.Abs(length / (bendAngle * Mathf.Deg2Rad));
        var pos = (bendAngle > 0 ? 1 : -1) * radius * Vector3.right;

        for (var i = 0; i < tesselation; i++)
        {
            if (bendAngle == 0)
            {
                // Row i sits at z = i * length / tesselation, so the last row ends one step short
                // of length.
                _verts[2 * i] = new Vector3(-width / 2, 0, i * length / tesselation);
                _verts[2 * i + 1] = new Vector3(width / 2, 0, i * length / tesselation);
            }
            else if (bendAngle > 0)
            {
                /* Clockwise */
                var angle = bendAngle * Mathf.Deg2Rad * i * 1f / tesselation;
                _verts[2 * i] = pos + new Vector3(-Mathf.Cos(angle), 0, Mathf.Sin(angle)) * (radius + width / 2);
                _verts[2 * i + 1] = pos + new Vector3(-Mathf.Cos(angle), 0, Mathf.Sin(angle)) * (radius - width / 2);
            }
            else
            {
                /* Counter clockwise */
                var angle = Mathf.Abs(bendAngle) * Mathf.Deg2Rad * i * 1f / tesselation;
                _verts[2 * i] = pos + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * (radius - width / 2);
                _verts[2 * i + 1] = pos + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * (radius + width / 2);
            }
        }

        _mesh.vertices = _verts;

        for (var i = 0; i < tesselation; i++)
        {
            _uvs[i * 2] = new Vector2(0, _offset + i * tile / tesselation);
            _uvs[i * 2 + 1] = new Vector2(1, _offset + i * tile / tesselation);
        }
        _mesh.uv = _uvs;
        // The vertices move every frame, so the bounds are recomputed to keep culling from using
        // the previous frame's extent.
        _mesh.RecalculateBounds();
    }
}
