using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using VRacer.DataModel;
using VRacer.TrackEditor;

/// <summary>
/// Base component of the custom-track segments (straight or curve, loop, jump, end connector).
/// A segment describes its path in its own local space through LocalPosition(t, offset): t runs
/// along the segment from 0 (start) to 1 (end), offset runs across it, 0 being the left edge of
/// the road, 1 its right edge, 0.5 the centre line, -1 the outer edge of the left border and 2
/// the outer edge of the right border. Every other query (world position, frame, raceline,
/// pickups, minimap, editor mesh) is derived from it.
/// </summary>
public abstract class CustomSegmentBase : MonoBehaviour
{
    /// <summary>
    /// Record of one segment in a saved track: its type and its settings as JSON.
    /// </summary>
    [Serializable]
    public class SaveSegment
    {
        public int type;
        public string data;

        public SaveSegment(int type, string data)
        {
            this.type = type;
            this.data = data;
        }

        public SaveSegment Clone()
        {
            return new SaveSegment(type, data);
        }
    }

    /// <summary>
    /// Height of the centre line above the segment's start along t: a cubic that starts at 0 with
    /// the slope the previous segment ends with (set by SmoothIn) and reaches data.height with
    /// the slope data.outTangent. Slopes are rises per unit of length, so the track has no kink
    /// where two segments meet.
    /// </summary>
    public class HeightController
    {
        private readonly CustomSegmentBase _segment;
        private float _inTangent;

        public HeightController(CustomSegmentBase segment)
        {
            _segment = segment;
        }

        public void SmoothIn(HeightController previous)
        {
            _inTangent = previous != null ? previous._segment.data.outTangent : 0f;
        }

        public float Value(float t)
        {
            float length = Mathf.Max(0f, _segment.Length);
            float t2 = t * t;
            float t3 = t2 * t;
            // Hermite basis from 0 to data.height, tangents scaled from slopes to the whole run.
            return (t3 - 2f * t2 + t) * _inTangent * length
                + (-2f * t3 + 3f * t2) * _segment.data.height
                + (t3 - t2) * _segment.data.outTangent * length;
        }
    }

    public static readonly Color red = new Color(0.85f, 0.1f, 0.1f);
    public static readonly Color redHover = new Color(1f, 0.4f, 0.4f);
    public static readonly Color blue = new Color(0.1f, 0.35f, 0.9f);
    public static readonly Color blueHover = new Color(0.4f, 0.65f, 1f);

    /// <summary>
    /// Largest bank and slope angles, in degrees, the editor's rotate handles allow.
    /// </summary>
    protected const float rollLimit = 60f;
    protected const float slopeLimit = 45f;

    /// <summary>
    /// Step in t used for the forward direction; small against any segment length.
    /// </summary>
    private const float ForwardStep = 0.001f;

    public SettingsBase data = new SettingsBase();

    protected Action<CustomSegmentBase> _onDrag;
    protected List<BaseGizmo> _gizmoList = new List<BaseGizmo>();

    private HeightController _heightController;
    private bool _selected;
    private Mesh _editorMesh;

    /// <summary>
    /// Neighbours in the track's ring, set when the track lays its segments out.
    /// </summary>
    public CustomSegmentBase next { get; set; }
    public CustomSegmentBase previous { get; set; }

    /// <summary>
    /// Bank at the start, in degrees: the previous segment's outRoll. The bank eases from it to
    /// data.outRoll along the segment.
    /// </summary>
    public float inRoll { get; set; }

    public HeightController heightController
    {
        get
        {
            if (_heightController == null)
                _heightController = new HeightController(this);
            return _heightController;
        }
    }

    /// <summary>
    /// Saved type number: 0 straight or curve, 1 loop, 2 jump, -1 end connector.
    /// </summary>
    public virtual int Type => 0;

    public virtual float Length => data.length;

    /// <summary>
    /// Left border, road and right border widths in x, y and z.
    /// </summary>
    public virtual Vector3 WidthInfo
    {
        get { return new Vector3(data.lbW, data.tW, data.rbW); }
        set
        {
            data.lbW = value.x;
            data.tW = value.y;
            data.rbW = value.z;
        }
    }

    public int ProfileIndex
    {
        get { return data.profile; }
        set { data.profile = value; }
    }

    public virtual void Init()
    {
        data.FixDefaultValues();
    }

    /// <summary>
    /// Called after the segment is placed and every frame in the editor; segments that cache
    /// world data refresh it here.
    /// </summary>
    public virtual void Refresh()
    {
    }

    /// <summary>
    /// Default path: straight ahead along local z over data.length.
    /// </summary>
    public virtual Vector3 LocalPosition(float t, float offset = 0.5f)
    {
        float rightOffset = RightOffset(t, offset);
        float roll = RollRad(t);
        return new Vector3(
            rightOffset * Mathf.Cos(roll),
            rightOffset * Mathf.Sin(-roll) + RollVerticalOffset(t, roll) + heightController.Value(t),
            data.length * t);
    }

    public virtual void CreateGizmo(int mode, Action<CustomSegmentBase> OnDrag)
    {
        _onDrag = OnDrag;
        RemoveGizmos();
        AddGizmos();
    }

    public virtual SaveSegment Save()
    {
        return new SaveSegment(Type, JsonConvert.SerializeObject(data));
    }

    public virtual void Load(SaveSegment d)
    {
        data = JsonConvert.DeserializeObject<SettingsBase>(d.data) ?? new SettingsBase();
        data.FixDefaultValues();
    }

    // ---- geometry ----

    /// <summary>
    /// Widths at t: they ease from the previous segment's widths to this segment's, so the edges
    /// run on without a step.
    /// </summary>
    protected Vector3 WidthAt(float t)
    {
        Vector3 end = WidthInfo;
        Vector3 start = previous != null ? previous.WidthInfo : end;
        return Vector3.Lerp(start, end, CurveUtils.EaseInOut(Mathf.Clamp01(t)));
    }

    /// <summary>
    /// Signed distance from the centre line, positive to the right, of the lateral position
    /// offset (see the class summary). With a 16 wide road and 4.5 borders: 0 gives -8, 1 gives
    /// 8, -1 gives -12.5, 2 gives 12.5.
    /// </summary>
    public float RightOffset(float t, float offset)
    {
        Vector3 w = WidthAt(t);
        float half = 0.5f * w.y;
        if (offset < 0f)
            return -half + offset * w.x;
        if (offset > 1f)
            return half + (offset - 1f) * w.z;
        return -half + offset * w.y;
    }

    /// <summary>
    /// Bank at t in radians, eased from inRoll to data.outRoll; positive lowers the right edge.
    /// </summary>
    public float RollRad(float t)
    {
        return Mathf.Lerp(inRoll, data.outRoll, CurveUtils.EaseInOut(Mathf.Clamp01(t))) * Mathf.Deg2Rad;
    }

    /// <summary>
    /// Lift that keeps the lower edge of a banked road from dipping under the centre line's
    /// height, counted from the lift the segment starts with so it is 0 at t = 0 and segments
    /// join without a step.
    /// </summary>
    public float RollVerticalOffset(float t, float roll)
    {
        float startLift = 0.5f * WidthAt(0f).y * Mathf.Abs(Mathf.Sin(RollRad(0f)));
        return 0.5f * WidthAt(t).y * Mathf.Abs(Mathf.Sin(roll)) - startLift;
    }

    /// <summary>
    /// Direction of the path at t: the chord over ForwardStep on each side of t, kept inside the
    /// segment, so at its ends it is the direction of the last (or first) step.
    /// </summary>
    public Vector3 LocalForward(float t, float offset = 0.5f)
    {
        float a = Mathf.Clamp01(t - ForwardStep);
        float b = Mathf.Clamp01(t + ForwardStep);
        Vector3 d = LocalPosition(b, offset) - LocalPosition(a, offset);
        return d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.forward;
    }

    private Vector3 LocalRight(float t)
    {
        Vector3 d = LocalPosition(t, 1f) - LocalPosition(t, 0f);
        if (d.sqrMagnitude > 1e-12f)
            return d.normalized;
        Vector3 r = Vector3.Cross(Vector3.up, LocalForward(t));
        return r.sqrMagnitude > 1e-12f ? r.normalized : Vector3.right;
    }

    /// <summary>
    /// World position at heightPos along the segment (0..1) and forward across it (the lateral
    /// position, 0.5 the centre line).
    /// </summary>
    public Vector3 WorldPosition(float heightPos, float forward = 0.5f)
    {
        return transform.TransformPoint(LocalPosition(heightPos, forward));
    }

    /// <summary>
    /// Direction of travel at heightPos along the segment, at the lateral position forward.
    /// </summary>
    public Vector3 WorldForward(float heightPos, float forward = 0.5f)
    {
        return transform.TransformDirection(LocalForward(heightPos, forward));
    }

    public Vector3 WorldRight(float t)
    {
        return transform.TransformDirection(LocalRight(t));
    }

    /// <summary>
    /// Road surface normal: forward crossed with the banked right direction.
    /// </summary>
    public Vector3 WorldUp(float t, float offset)
    {
        Vector3 up = Vector3.Cross(LocalForward(t, offset), LocalRight(t));
        if (up.sqrMagnitude < 1e-12f)
            up = Vector3.up;
        return transform.TransformDirection(up.normalized);
    }

    /// <summary>
    /// Frame at a point of the segment: x right, y up, z forward, origin on the point.
    /// </summary>
    public Matrix4x4 WorldMatrix(float t, float offset)
    {
        return Matrix4x4.TRS(WorldPosition(t, offset), Quaternion.LookRotation(WorldForward(t, offset), WorldUp(t, offset)), Vector3.one);
    }

    // ---- editor gizmos and display ----

    public void AddGizmos()
    {
        if (!GizmoManager.Exists)
            return;
        foreach (BaseGizmo g in _gizmoList)
            GizmoManager.Instance.AddGizmo(g);
    }

    public void RemoveGizmos()
    {
        if (GizmoManager.Exists)
        {
            foreach (BaseGizmo g in _gizmoList)
                GizmoManager.Instance.RemoveGizmo(g);
        }
        _gizmoList.Clear();
    }

    /// <summary>
    /// Lets each handle recompute its place after the track moved.
    /// </summary>
    public void RefreshGizmos()
    {
        foreach (BaseGizmo g in _gizmoList)
            g.NotifyRefresh();
    }

    public void Select(bool selected)
    {
        _selected = selected;
    }

    /// <summary>
    /// Outlines the road edges; the selected segment in yellow, the others alternating white and
    /// grey by index so segment boundaries show.
    /// </summary>
    public void Draw(int index)
    {
        if (!GizmoDisplay.Exists)
            return;
        int sections = SectionCount(CustomTrackManager.rendererSpacing);
        if (sections == 0)
            return;
        Color color = _selected ? Color.yellow : (index % 2 == 0 ? Color.white : Color.gray);
        Vector3 left = WorldPosition(0f, 0f);
        Vector3 right = WorldPosition(0f, 1f);
        GizmoDisplay.Instance.DrawLine(left, right, color, false);
        for (int i = 1; i <= sections; i++)
        {
            float t = (float)i / sections;
            Vector3 l = WorldPosition(t, 0f);
            Vector3 r = WorldPosition(t, 1f);
            GizmoDisplay.Instance.DrawLine(left, l, color, false);
            GizmoDisplay.Instance.DrawLine(right, r, color, false);
            left = l;
            right = r;
        }
    }

    /// <summary>
    /// Rebuilds the editor mesh on this object: the road (offsets 0..1) as submesh 0 and both
    /// borders as submesh 1, with the editor materials of the segment's profile.
    /// </summary>
    public void RefreshRenderer()
    {
        if (_editorMesh == null)
        {
            _editorMesh = new Mesh();
            _editorMesh.name = name + "_editor";
        }
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
            filter = gameObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null)
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        filter.sharedMesh = _editorMesh;
        _editorMesh.Clear();

        TrackEditorSettings settings = CustomTrackManager.Exists ? CustomTrackManager.Instance.settings : null;
        if (settings != null && settings.trackEditorMaterial != null && settings.trackEditorBorderMaterial != null)
            meshRenderer.sharedMaterials = new Material[] { settings.GetEditorMaterial(ProfileIndex), settings.GetEditorBorderMaterial(ProfileIndex) };

        int sections = SectionCount(CustomTrackManager.rendererSpacing);
        if (sections == 0)
            return;

        float[] columns = { -1f, 0f, 1f, 2f };
        float length = Length;
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> road = new List<int>();
        List<int> borders = new List<int>();
        for (int i = 0; i <= sections; i++)
        {
            float t = (float)i / sections;
            for (int c = 0; c < columns.Length; c++)
            {
                vertices.Add(LocalPosition(t, columns[c]));
                uvs.Add(new Vector2(c / 3f, length * t * 0.1f));
            }
            if (i == 0)
                continue;
            int row = (i - 1) * columns.Length;
            AddQuad(borders, row, row + columns.Length);
            AddQuad(road, row + 1, row + 1 + columns.Length);
            AddQuad(borders, row + 2, row + 2 + columns.Length);
        }
        _editorMesh.SetVertices(vertices);
        _editorMesh.SetUVs(0, uvs);
        _editorMesh.subMeshCount = 2;
        _editorMesh.SetTriangles(road, 0);
        _editorMesh.SetTriangles(borders, 1);
        _editorMesh.RecalculateBounds();
        _editorMesh.RecalculateNormals();
    }

    /// <summary>
    /// Two triangles between the column starting at a (this row) and at b (next row), facing up.
    /// </summary>
    private static void AddQuad(List<int> triangles, int a, int b)
    {
        triangles.Add(a);
        triangles.Add(b);
        triangles.Add(a + 1);
        triangles.Add(b);
        triangles.Add(b + 1);
        triangles.Add(a + 1);
    }

    /// <summary>
    /// Road ribbon of the segment for the track preview, in the space of the segment's parent.
    /// uv.y is the distance from the track start over totalLength, so it runs 0..1 over the whole
    /// track; the segment's start is read from the last uv added, segments being added in track
    /// order.
    /// </summary>
    public void CreateMinimapGeometry(List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, float totalLength)
    {
        int sections = SectionCount(CustomTrackManager.rendererSpacing);
        if (sections == 0)
            return;
        float length = Length;
        float start = uvs.Count > 0 ? uvs[uvs.Count - 1].y * totalLength : 0f;
        Transform space = transform.parent;
        for (int i = 0; i <= sections; i++)
        {
            float t = (float)i / sections;
            Vector3 left = WorldPosition(t, 0f);
            Vector3 right = WorldPosition(t, 1f);
            if (space != null)
            {
                left = space.InverseTransformPoint(left);
                right = space.InverseTransformPoint(right);
            }
            float v = totalLength > 0f ? (start + length * t) / totalLength : 0f;
            int first = vertices.Count;
            vertices.Add(left);
            vertices.Add(right);
            uvs.Add(new Vector2(0f, v));
            uvs.Add(new Vector2(1f, v));
            if (i > 0)
                AddQuad(triangles, first - 2, first);
        }
    }

    /// <summary>
    /// Sections of about spacing length; 0 for a segment of no length.
    /// </summary>
    private int SectionCount(float spacing)
    {
        float length = Length;
        if (!(length > 0.01f))
            return 0;
        return Mathf.Max(1, Mathf.RoundToInt(length / spacing));
    }

    // ---- raceline ----

    /// <summary>
    /// Writes this segment's raceline points from index on, reusing the entries already there
    /// (so their raceline position carries over) and adding the missing ones; returns the index
    /// after the last one. Points are spaced about colliderSpacing apart and t = 1 is left to the
    /// next segment.
    /// </summary>
    public int AddToRaceline(List<AiData> raceline, int index)
    {
        if (index > raceline.Count)
            index = raceline.Count;
        int count = SectionCount(CustomTrackManager.colliderSpacing);
        for (int i = 0; i < count; i++, index++)
        {
            float t = (float)i / count;
            AiData d;
            if (index < raceline.Count)
            {
                d = raceline[index];
            }
            else
            {
                d = new AiData();
                raceline.Add(d);
            }
            d.center = WorldPosition(t, 0.5f);
            d.forward = WorldForward(t, 0.5f);
            d.right = WorldRight(t);
            d.up = WorldUp(t, 0.5f);
            d.halfWidth = 0.5f * WidthAt(t).y;
            d.lengthFromStartLine = index > 0 ? raceline[index - 1].lengthFromStartLine + (d.center - raceline[index - 1].center).magnitude : 0f;
        }
        return index;
    }

    /// <summary>
    /// Index after this segment's raceline points, leaving them as they are.
    /// </summary>
    public int SkipForRaceline(int index)
    {
        return index + SectionCount(CustomTrackManager.colliderSpacing);
    }

    // ---- pickups ----

    /// <summary>
    /// Pickup slots along the segment, one every colliderSpacing, at least one.
    /// </summary>
    private int PickupSlotCount => Mathf.Max(1, Mathf.RoundToInt(Length / CustomTrackManager.colliderSpacing));

    public Vector3 PickupWorldPosition(int pos)
    {
        return WorldPosition((float)pos / PickupSlotCount, 0.5f);
    }

    /// <summary>
    /// Drops pickups without a configuration, brings positions back onto the segment's slots
    /// after it got shorter, and leaves a null list when none remain.
    /// </summary>
    public void CleanPickups()
    {
        if (data.pickups == null)
            return;
        int slots = PickupSlotCount;
        for (int i = data.pickups.Count - 1; i >= 0; i--)
        {
            SegmentPickups p = data.pickups[i];
            if (p == null || p.config == null || p.config.Count == 0)
                data.pickups.RemoveAt(i);
            else
                p.pos = Mathf.Clamp(p.pos, 0, slots - 1);
        }
        if (data.pickups.Count == 0)
            data.pickups = null;
    }

    /// <summary>
    /// One pickup node per pickup row of the segment, on the centre line; each slot value is the
    /// pickup type (0 none, 1 turbo, 2 weapon).
    /// </summary>
    public List<SpeedNode> CreatePickupSpeedNodes()
    {
        List<SpeedNode> nodes = new List<SpeedNode>();
        if (data.pickups == null)
            return nodes;
        foreach (SegmentPickups p in data.pickups)
        {
            if (p == null || p.config == null)
                continue;
            SpeedNode node = new SpeedNode();
            node.type = SpeedNode.Type.Pickup;
            node.position = PickupWorldPosition(p.pos);
            node.data = new PickupNodeData();
            node.data.count = p.config.Count;
            node.data.pickupType = p.config.Select(c => (Pickup)c).ToList();
            nodes.Add(node);
        }
        return nodes;
    }

    private void OnDestroy()
    {
        RemoveGizmos();
        if (_editorMesh != null)
            Destroy(_editorMesh);
    }
}
