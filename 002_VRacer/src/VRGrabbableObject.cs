/*
 * Makes a small object follow the grabbing hand with a lag, then tween back to where it was when
 * let go. On grab, _holder is parented to the hand, and _holderSmooth stays unparented and is
 * eased toward _holder each LateUpdate. The object itself rides under _holderSmooth. On release,
 * the saved transform is tweened back and both helpers are destroyed when the tween ends. While
 * the snapshot exists, whether held or returning, Near refuses new grabs.
 */
using UnityEngine;

public class VRGrabbableObject : VRGrabbableBase
{
    public float radius = 0.05f;
    public float releaseTime = 0.2f;
    public float dampening = .1f;
    public Vector3 offset = new Vector3(0, 0, 0.06f);
    public Vector3 offsetFromHand;

    StoredTransform _snapShot;

    public override bool Near(Vector3 position)
    {
        if (_snapShot == null)
        {
            // Sphere test around the offset point, with the radius scaled by world z scale. Radius
            // 0.05 at a z scale of 2 gives 0.1, compared as squared distances.
            return (position - transform.TransformPoint(offset)).sqrMagnitude < radius * transform.lossyScale.z * radius * transform.lossyScale.z;
        }

        return false;
    }

    Transform _holder;
    Transform _holderSmooth;

    public override void Grab(Transform hand)
    {
        _snapShot = new StoredTransform(transform);
        _holder = new GameObject("holder").transform;
        _holderSmooth = new GameObject("holder").transform;
        // _holderSmooth is created at the world origin with an identity pose. As a child of
        // _holder it picks up _holder's position, rotation and scale, and unparenting keeps that
        // world pose. Both helpers therefore start matching the object.
        _holderSmooth.SetParent(_holder);

        _holder.position = transform.position;
        _holder.rotation = transform.rotation;
        _holder.localScale = transform.lossyScale;

        _holderSmooth.SetParent(null);

        transform.SetParent(_holderSmooth);
        // Parented last, with world pose kept, so _holder follows the hand from the object's
        // current spot.
        _holder.SetParent(hand);

        base.Grab(hand);
    }

    public override void Release()
    {
        // restore if need be
        if (_snapShot != null)
        {
            // The snapshot is cleared only when the tween finishes, so the object can't be grabbed
            // again while it moves back.
            _snapShot.TweenRestore(releaseTime, () =>
            {
                _snapShot = null;
                Destroy(_holder.gameObject);
                Destroy(_holderSmooth.gameObject);
            });
        }

        base.Release();
    }

    private void LateUpdate()
    {
        if (_holderSmooth)
        {
            // Each frame closes a dampening fraction of the gap: with 0.1, 10% of the remaining
            // distance and angle.
            _holderSmooth.position = Vector3.Lerp(_holderSmooth.position, _holder.position, dampening);
            _holderSmooth.rotation = Quaternion.Slerp(_holderSmooth.rotation, _holder.rotation, dampening);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        Gizmos.DrawWireSphere(transform.TransformPoint(offset), radius * transform.lossyScale.z);
    }
}
