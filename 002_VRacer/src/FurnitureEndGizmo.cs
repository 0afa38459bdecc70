/*
 * A handle that drags the end of a furniture segment along the track. In mouse mode the raw hit is
 * constrained to a horizontal plane and stored in the root's local space. PostConstraint snaps it
 * to the nearest track position, clamps that as a length along the track, and shows the result
 * with a second white handle while dragging. On drag end, SequenceEditor receives the new end
 * length only if it changed. The start-line variant is red, ignores drags and registers no drag
 * handlers.
 */
using System;
using UnityEngine;
using VRacer.TrackEditor;

public class FurnitureEndGizmo : BaseGizmo
{
    public FurnitureEndGizmo(SegmentFurniture s, int index, bool startLineGizmo, Transform root)
    {
        _startLineGizmo = startLineGizmo;
        color = CustomSegmentBase.blue;
        colorHover = CustomSegmentBase.blueHover;
        // The start line uses red for both states, so it shows no hover change.
        if (_startLineGizmo)
        {
            color = CustomSegmentBase.red;
            colorHover = CustomSegmentBase.red;
        }

        _index = index;
        _constrainedHandle.color = Color.white;
        _constrainedHandle.selected = false;

        parent = root;

        _segment = s;
        _nextSegment = _segment.Next();


        position = s.EndWorldPosition();

        // The hit is stored relative to the root, and SetHandlePosition converts it back to world
        // space each time it places the handle.
        _lastLocalHit = parent.InverseTransformPoint(position);

        SetHandlePosition();

        if (!_startLineGizmo)
        {
            OnBeginDrag += BeginDrag;
            OnEndDrag += FindFinalPosition;
        }

        _lengthFromStart = _segment.EndLengthOnTrack();
        _initialLengthFromStart = _lengthFromStart;
    }

    protected override void PostConstraint(Vector3 localHit)
    {
        if (_startLineGizmo)
            return;

        _lastLocalHit = localHit;
        CustomSegmentBase segment;
        int index;
        float l;
        SequenceEditor.Instance.FindNearestPickupPosition(parent.TransformPoint(_lastLocalHit), out segment, out index, out _constrainedPosition, out l);

        // The end must stay 10 units past this segment's start and 10 units before the next
        // segment's end, or before the track end. For example, with a start of 100 and a next end
        // of 300, `l` is clamped into 110..290.
        float minDist = _segment.StartLengthOnTrack() + 10;
        float maxDist = (_nextSegment != null) ? _nextSegment.EndLengthOnTrack() : CustomTrackManager.Instance.Length;
        maxDist -= 10f; //Move out of the way for the next furniture segment

        //Staying on the spline gives it the best results
        _lengthFromStart = Mathf.Clamp(l, minDist, maxDist);
        // The snapped position is rebuilt from the clamped length, so the white handle never sits
        // outside the allowed range even when the nearest point does.
        _constrainedPosition = CustomTrackManager.Instance.WorldPosition(_lengthFromStart, Vector3.zero, 0.5f);

        SetHandlePosition();
    }

    protected override void SetConstraint()
    {
        // In VR no plane constraint is created here.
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

    private void BeginDrag(BaseGizmo g)
    {
        SequenceEditor.Instance.FurnitureSelectionIndex = _index;
    }

    private void FindFinalPosition(BaseGizmo g)
    {
        // An unchanged length makes no editor call, so a click without moving leaves the track
        // data untouched.
        if (_initialLengthFromStart != _lengthFromStart)
        {
            SequenceEditor.Instance.SetFurnitureEnd(_segment, _lengthFromStart);
        }
    }


    protected Handle _constrainedHandle = new Handle();


    private Vector3 _lastLocalHit;
    private SegmentFurniture _segment;
    private SegmentFurniture _nextSegment;
    private int _index;
    private bool _startLineGizmo;

    private System.Action<SegmentPickups> _onSelect;

    private Vector3 _constrainedPosition;
    private float _initialLengthFromStart, _lengthFromStart;
}
