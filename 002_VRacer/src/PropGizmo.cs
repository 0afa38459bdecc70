/*
 * A handle for moving a prop transform. In mouse mode the hit is constrained to a horizontal plane
 * through the prop's local position, and only the handle's offset changes. In VR, a helper object
 * is created at the prop's pose on the first refresh after a drag begins and parented to the
 * pointer. Each refresh copies the helper's world position and rotation onto the prop, so the prop
 * follows the hand. The helper is destroyed when the drag ends.
 */
using System;
using UnityEngine;

using GizmoHandle = Handle;

[Serializable]
public class PropGizmo : BaseGizmo
{
    private Transform _object;
    private Transform _helper;
    private bool _beginDrag;

    public PropGizmo(Transform p)
    {
        _object = p;
        parent = p.parent;
        position = _object.localPosition;

        if (Meltetor.VR.VRInput.isVR)
        {
            OnBeginDrag += (x) =>
            {
                _beginDrag = true;
            };
            OnEndDrag += (x) =>
            {
                UnityEngine.Object.Destroy(_helper.gameObject);
            };
        }
    }

    protected override void SetHandlePosition()
    {
        _handle.position = position + _offset;
		if (parent != null)
		{
			_handle.position = parent.TransformPoint(_handle.position);
		}
    }

	protected override void SetConstraint()
	{
        // In VR no constraint exists, which is why PostConstraint checks for null.
        if (!Meltetor.VR.VRInput.isVR)
            _constraint = new PlaneConstraint(parent, position, normal);
    }

    protected override void PostConstraint(Vector3 hit)
    {
        if (_constraint != null)
        {
            _offset = _constraint.Apply(hit) - position;
            SetHandlePosition();
        }
    }

    public override void RefreshVR(Transform pointer, Vector3 worldPosition)
    {
        // The helper is created on the first refresh, not in the begin-drag handler, because only
        // RefreshVR receives the pointer transform.
        if (_beginDrag)
        {
            _beginDrag = false;
            _helper = new GameObject("_helper").transform;
            _helper.position = _object.position;
            _helper.rotation = _object.rotation;

            _helper.SetParent(pointer);
        }

        _object.position = _helper.position;
        _object.rotation = _helper.rotation;
        // `position` is re-read after the prop moves, so the handle follows the prop before the
        // base refresh runs.
        position = _object.localPosition;
        base.RefreshVR(pointer, worldPosition);
    }

    public override void Draw()
    {
        SetHandlePosition();
        _handle.Draw();
    }

    public Vector3 normal = Vector3.up;
    private Vector3 _offset = Vector3.zero;
}
