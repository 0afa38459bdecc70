/*
 * Snapshots a transform's parent and local position, rotation and scale at construction. It can
 * later put them back instantly or through DOTween tweens. Restore reparents before writing the
 * local values, because those values are relative to the parent.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class StoredTransform
{
    Transform _t;
    Transform _parent;
    Vector3 _position;
    Vector3 _scale;
    Quaternion _rotation;

    public Transform Transform => _t;

    public StoredTransform(Transform t)
    {
        _t = t;
        _parent = t.parent;
        _position = t.localPosition;
        _scale = t.localScale;
        _rotation = t.localRotation;
    }

    public void Restore()
    {
        _t.SetParent(_parent);
        _t.localPosition = _position;
        _t.localRotation = _rotation;
        _t.localScale = _scale;
    }

    public void TweenRestore(float time, Action callback = null)
    {
        // The parent is restored instantly; only the local values are tweened.
        _t.SetParent(_parent);
        TweenTo(time, _position, _rotation, _scale, callback);
    }

    public void TweenTo(float time, Vector3 position, Quaternion rotation, Vector3 scale, Action callback = null)
    {
        _t.DOLocalMove(position, time);
        _t.DOLocalRotateQuaternion(rotation, time);
        // Only the scale tween carries the callback; all three share one duration, so it fires as
        // the move and rotation end too.
        _t.DOScale(scale, time).OnComplete(() =>
        {
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void TweenToIdentity(float time, Action callback = null)
    {
        // Identity means zero local position, no rotation and unit scale under the current parent.
        TweenTo(time, Vector3.zero, Quaternion.identity, Vector3.one, callback);
    }
}
