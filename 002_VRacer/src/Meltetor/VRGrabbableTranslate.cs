/*
 * Lets a VR hand grab and drag an object: it counts as near when the hand is inside a scaled
 * sphere around an offset point, and while held it eases toward the hand each physics step,
 * keeping the gap it had at grab time. Disabling can reset it to the position captured in Awake.
 */
using UnityEngine;

namespace Meltetor {

public class VRGrabbableTranslate : VRGrabbableBase
{
	public float radius = 0.05f;
	public Vector3 offset = new Vector3(0,0,0);
	public float dampening = 0.1f;
	public bool restorePositionOnDisable = true;

	Vector3 _positionToHand;
	Vector3 _defaultPosition;

	public override bool Near(Vector3 position) {
		// Compares squared distances to skip a square root; the radius scales with lossyScale.z,
		// so 0.05 at scale 2 reaches 0.1.
		return (position - transform.TransformPoint(offset)).sqrMagnitude < radius * transform.lossyScale.z * radius * transform.lossyScale.z;
	}

	public override void Grab(Transform hand) {
		base.Grab(hand);
		// Stores the object's offset from the hand so dragging keeps that gap instead of snapping
		// onto the hand.
		_positionToHand = transform.position - hand.transform.position;
	}

	public override void Release() {
		base.Release();
		_hand = null;
	}


    private void Awake() {
		_defaultPosition = transform.localPosition;
	}

	public override void OnDisable() {
		base.OnDisable();
		if (restorePositionOnDisable) {
			transform.localPosition = _defaultPosition;
		}
    }

	void FixedUpdate() {
		if (_hand != null) {
			// Lerp by dampening closes a fixed fraction of the gap per step, 10% for 0.1, giving a
			// lagging follow.
			transform.position = Vector3.Lerp(transform.position, _hand.transform.position + _positionToHand, dampening);
		}
	}
	void OnDrawGizmosSelected() {
	    Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.TransformPoint(offset), radius * transform.lossyScale.z);
	}
}

}
