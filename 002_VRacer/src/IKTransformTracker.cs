/*
 * Copies the pose of src, expressed in root's space, into this transform's local pose, with an
 * extra Euler rotation. Clear makes it track itself relative to its parent.
 */
using UnityEngine;

public class IKTransformTracker : JMonoBehaviour
{

    public Transform src;
    public Transform root;

    public Vector3 rotation = Vector3.zero;

    public void Clear()
    {
        src = transform;
        root = transform.parent;
        rotation = Vector3.zero;

    }

    /// <summary>
    /// One helper shared by every instance, created on first use and reparented under each caller's
    /// root in turn.
    /// </summary>
    static Transform _helper;

    public void Refresh()
    {
        if(_helper == null)
        {
            _helper = new GameObject("_ikHelper").transform;
        }

        _helper.position = src.position;
        _helper.rotation = src.rotation;
        _helper.parent = root;

        transform.localPosition = _helper.localPosition;
        transform.localRotation = _helper.localRotation * Quaternion.Euler(rotation);
    }
}
