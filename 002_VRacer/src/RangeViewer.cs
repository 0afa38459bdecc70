/*
 * Temporary track sequence over one Straight segment on a new object: the constructor puts it in
 * place of the current sequence for GlobalRange and CompositeRoot and sets the _UVRange global
 * shader vector to all -1, and Dispose restores both and destroys the segment object, so the
 * earlier sequence comes back only through Dispose. Distances t are read over a fixed length of
 * 100.
 */
using UnityEngine;
using VRacer.TrackEditor;

public class RangeViewer : ITrackSequence
{
    CustomSegmentBase _segment;
    ITrackSequence _previous;
	Vector3 _shaderRange;

	public Transform segmentRenderer;

    public RangeViewer()
    {
        _previous = GlobalRange.trackSequence;
        GlobalRange.trackSequence = this;
        CompositeRoot.trackSequence = this;

        segmentRenderer = new GameObject("S").transform;
        _segment = segmentRenderer.gameObject.AddComponent<Straight>();
        _segment.Init();
        _segment.Refresh();
		_segment.RefreshRenderer();

		// The current value is kept so Dispose can put it back.
		_shaderRange = Shader.GetGlobalVector("_UVRange");
		Shader.SetGlobalVector("_UVRange", new Vector4(-1, -1, -1, -1));
    }

    public void Dispose()
    {
		Shader.SetGlobalVector("_UVRange", _shaderRange);
        Object.Destroy(_segment.gameObject);
        GlobalRange.trackSequence = _previous;
        CompositeRoot.trackSequence = _previous;
    }

    public float Length
    {
		get { return 100f; }
    }
	public float FurnitureWallColliderSpacing { get { return 10f; } }
	public float TrackHeight { get { return 5f; } }

    public void PositionAndOrientationFromBuiltTrack(Transform tr, float t, Vector3 offset, bool worldUp = false, bool absoluteHeight = false, float height = 0, float side = 2)
    {
        Debug.LogError("obsolete");
    }

    public Vector3 WorldPosition(float t, Vector3 offset, float side = 2)
    {
        // Maps t to the segment's 0..1 parameter: t = 25 gives 0.25.
        float p = ( t / Length);
        var ret = _segment.WorldMatrix(p, side).MultiplyPoint3x4(offset);
        return ret;
	}

    public Vector3 WorldPosition(float t, Vector3 offset, Vector3 worldUpOffset, bool absoluteHeight = false, float height = 0, float side = 2)
    {
        float d = (t / Length);
        float f = d;

        CustomSegmentBase seg = _segment;
        Vector3 position = seg.WorldPosition(f, side);
        Vector3 forward = seg.WorldForward(f, 0.5f);
        Vector3 up = seg.WorldUp(f, 0.5f);
        Vector3 right = seg.WorldRight(f);
        Vector3 res = position + offset.x * right + forward * offset.z + up * offset.y;
        if(absoluteHeight)
            res = new Vector3(res.x, height, res.z);

        up = Vector3.up;
        // For forward (0, 0, 1), right here is (-1, 0, 0) and the level forward stays (0, 0, 1).
        right = Vector3.Cross(forward, Vector3.up).normalized;
        forward = Vector3.Cross(-right, Vector3.up).normalized;
        return res + forward * worldUpOffset.z + up * worldUpOffset.y + right * worldUpOffset.x;
    }
}
