/*
 * A yellow handle fixed at a local position under a transform, used to select an item by index. It
 * never moves: the constraint is a NoConstraint and PostConstraint is empty. Dragging cancels any
 * pending ForceSingleGizmo request. When the drag ends, the index goes to SequenceEditor's track
 * selection in Tracks mode or its furniture selection in Furniture mode. Any other mode selects
 * nothing.
 */
using VRacer.TrackEditor;
using UnityEngine;

public class SelectionGizmo : BaseGizmo
{
    public SelectionGizmo(int index, Vector3 localPosition, Transform p)
    {
        color = Color.yellow;
        // The hover colour is a slightly darker yellow, because every channel, alpha included, is
        // scaled by 0.9.
        colorHover = 0.9f * Color.yellow;
        _handle.selected = false;

        _index = index;
        parent = p;
        _localPosition = localPosition;

        OnDrag += (x, y) =>
        {
            GizmoManager.Instance.ForceSingleGizmo(null);
        };
        OnEndDrag += (x) =>
        {
            switch ((SequenceEditor.Mode)SequenceEditor.Instance.GlobalMode)
            {
                case SequenceEditor.Mode.Tracks:
                    SequenceEditor.Instance.SelectionIndex = _index;
                    break;
                case SequenceEditor.Mode.Furniture:
                    SequenceEditor.Instance.FurnitureSelectionIndex = _index;
                    break;
            }
        };
    }
    
    protected override void PostConstraint(Vector3 localHit)
    {
    }

    protected override void SetConstraint()
    {
        _constraint = new NoConstraint();
    }

    protected override void SetHandlePosition()
    {
        // The handle is recomputed from the parent on every draw, so it follows the parent if the
        // parent moves.
        _handle.position = parent.TransformPoint(_localPosition);
    }

    public override void Draw()
    {
        SetHandlePosition();
        _handle.Draw();
    }

    private int _index;
    private Vector3 _localPosition;
}
