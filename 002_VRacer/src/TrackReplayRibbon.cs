/*
 * Builds a ribbon mesh along a recorded bike path from a BikeAnimationController. The ribbon is
 * placed one unit above the bike and drawn on the UI layer, with UV v rising from 0 toward 1 along
 * the replay.
 */
using UnityEngine;

/// <summary>
/// TrackReplayRibbon. A set of triangles following the car. 
/// </summary>
public class TrackReplayRibbon : Ribbon {
    public float halfWidth = 1;

    // Start is called before the first frame update
    void Start()
    {
        // Falls back to the custom track preview material when none is assigned.
        if (material == null)
        {
            material = JMonoSingleton<CustomTrackManager>.Instance.settings.trackPreviewMaterial;
        }
    }

    public void RefreshRenderer(BikeAnimationController anim) {
        Create("ReplayRibbon");
        _renderer.gameObject.layer = LayerMask.NameToLayer("UI");
        _vertices.Clear();
        _uvs.Clear();
        _triangles.Clear();
        _mesh.Clear();
        // With no animation the mesh stays cleared and empty.
        if (anim != null) {
            int totalFrame = anim.TotalFrameCount - 1;
            // totalFrame / 1000 is integer division, so RoundToInt receives a whole number. The
            // step keeps the ribbon to about a thousand samples. For example, 4501 frames give
            // totalFrame 4500, offset 4 and count 1125, and 1124 samples are taken.
            int offset = Mathf.Max(1, Mathf.RoundToInt(totalFrame / 1000));
            int count = totalFrame / offset;
            for (int i=0;i<count-1;++i) {
                BikeData data = anim.Evaluate(i * offset);
                _vertices.Add(data.Position + halfWidth * data.Right + data.Up);
                _vertices.Add(data.Position - halfWidth * data.Right + data.Up);
                Vector2 v = new Vector2(0, (i*offset)*1.0f/totalFrame);
                _uvs.Add(v); v.x = 1;
                _uvs.Add(v);
                // From the second sample on, k is the first vertex of the previous pair. Two
                // triangles join that pair to the one just added.
                if (i > 0) {
                    int k = _vertices.Count - 4;
                    _triangles.Add(k);
                    _triangles.Add(k+1);
                    _triangles.Add(k+3);
                    _triangles.Add(k);
                    _triangles.Add(k+3);
                    _triangles.Add(k+2);
                }
            }

            _mesh.SetVertices(_vertices);
            _mesh.SetUVs(0,_uvs);
            _mesh.SetTriangles(_triangles,0);
            _mesh.RecalculateBounds();
        }
    }
}
