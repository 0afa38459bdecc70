/*
 * A handle that moves a pickup to a new slot on the track. In mouse mode it slides on a horizontal
 * plane in the owning segment's local space, and while dragging a white handle shows the nearest
 * valid pickup position. When the drag ends, the pickup is removed from its segment's list and
 * added to the nearest segment with that slot index. The selection callback then receives the
 * pickup, or null when no segment was found.
 */
using UnityEngine;
using VRacer.TrackEditor;

public class PickupGizmo : BaseGizmo
{
    public PickupGizmo(CustomSegmentBase s, SegmentPickups p, System.Action<SegmentPickups> OnSelect)
    {
        _constrainedHandle.color = Color.white;
        _constrainedHandle.selected = false;

        parent = s.transform;
        _onSelect = OnSelect;

        _segment = s;
        _pickup = p;
        position = s.PickupWorldPosition(p.pos);
        
        // The position is kept relative to the owning segment, and SetHandlePosition converts it
        // back to world space.
        _lastLocalHit = parent.InverseTransformPoint(position);

        SetHandlePosition();

        OnEndDrag += FindFinalPosition;
    }

    protected override void PostConstraint(Vector3 hit)
    {
        _lastLocalHit = hit;
        CustomSegmentBase segment;
        int index;
        float l;
        // Only the preview position is used here. The nearest segment and index are computed again
        // when the drag ends.
        SequenceEditor.Instance.FindNearestPickupPosition(parent.TransformPoint(_lastLocalHit), out segment, out index, out _constrainedPosition, out l);
        SetHandlePosition();
    }

    protected override void SetConstraint()
    {
        if (!Meltetor.VR.VRInput.isVR)
            _constraint = new PlaneConstraint(parent, _lastLocalHit, Vector3.up);
    }

    protected override void SetHandlePosition()
    {
        _handle.position = parent.TransformPoint(_lastLocalHit);
        _constrainedHandle.position = _constrainedPosition;
    }

    public override void Draw()
    {
        SetHandlePosition();
        _handle.Draw();
        if (Drag)
            _constrainedHandle.Draw();
    }

    private void FindFinalPosition(BaseGizmo g)
    {
        CustomSegmentBase segment = null;
        int index = -1;
        Vector3 worldPosition;
        float l;
        SequenceEditor.Instance.FindNearestPickupPosition(parent.TransformPoint(_lastLocalHit), out segment, out index, out worldPosition, out l);
        // An empty list is replaced by null, so every reader must treat a null list as having no
        // pickups.
        _segment.data.pickups.Remove(_pickup);
        if (_segment.data.pickups.Count == 0)
            _segment.data.pickups = null;
        if (segment != null)
        {
            // The target segment may have a null list, which is created before the pickup is
            // added.
            if (segment.data.pickups == null)
                segment.data.pickups = new System.Collections.Generic.List<SegmentPickups>();
            segment.data.pickups.Add(_pickup);
            // `pos` becomes the slot index within the new segment, the same value the constructor
            // turns into a world position.
            _pickup.pos = index;
            _onSelect?.Invoke(_pickup);
        }
        else
        {
            _onSelect?.Invoke(null);
        }
    }


    protected Handle _constrainedHandle = new Handle();


    private Vector3 _lastLocalHit;
    private Vector3 _constrainedPosition;
    private CustomSegmentBase _segment;
    private SegmentPickups _pickup;
    private System.Action<SegmentPickups> _onSelect;
}
