/*
 * In VR, makes a handheld tablet follow the hand that is not holding the gun, and shows its canvas
 * only when the camera is behind it. Until a hand is known, LateUpdate finds the VRHand above the
 * gun and picks another VRHand as the tablet hand. It then limits the finger canvases to the
 * opposite node, mirrors the rotation offset for a left hand, and starts following 0.2 s later.
 * While following, position and rotation ease toward the hand by a blend that grows with distance
 * and angle. The component disables itself outside VR.
 */
using Meltetor.VR;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.XR;

public class TabletHandSnap : MonoBehaviour
{
	public float dampening = 0.5f;
	public float smoothDampening = 0.05f;
	/// <summary>
	/// Over the x..y range (in units) the follow blend ramps from smoothDampening up to dampening;
	/// moveRotation is the same range in degrees.
	/// </summary>
	public Vector2 moveDistance = new Vector2(0.005f, 0.04f);
	public Vector2 moveRotation = new Vector2(1, 5);
	public Transform gun;
	public SphereCollider freeZone;
	public Canvas canvas;
	private float _freeZoneRadius;
	private GraphicRaycaster _raycaster;
	private Livery.DecalGarageRotate _rotater;
	private bool _manipulating;

	private VRHand _hand;
	private VRHand _handDetected;
	/// <summary>
	/// Gives the node of the detected tablet hand, not the gun's hand, or LeftHand before one is
	/// found.
	/// </summary>
	public XRNode GunHand => _handDetected != null ? _handDetected.node : XRNode.LeftHand;

	private void Start()
	{
		if (!VRInput.isVR)
		{
			enabled = false;
			return;
		}
		_freeZoneRadius = freeZone.radius;
		_raycaster = canvas.GetComponent<VRRaycaster>();
		_rotater = FindObjectOfType<Livery.DecalGarageRotate>();
		if (_rotater) _rotater.OnManipulating += UpdateManipulating;
	}

	private void UpdateManipulating(bool x)
	{
		_manipulating = x;
	}

	public Vector3 positionOffset;
	public Vector3 rotation;

	private void LateUpdate()
	{
		if (_hand != null)
		{
			var position = _hand.TransformRightHandPosition(positionOffset);
			float distance = (position - transform.position).magnitude;
			// With the defaults, a gap of 0.0225 maps to (0.0225-0.005)/0.035 = 0.5, so the tablet
			// moves lerp(0.05,0.5,0.5) = 0.275 of the way this frame; gaps at or below 0.005 move
			// 5% and gaps above 0.04 move 50%.
			distance = Mathf.Clamp01((distance - moveDistance.x) / (moveDistance.y - moveDistance.x));
			distance = Mathf.Lerp(smoothDampening, dampening, distance);
			transform.position = Vector3.Lerp(transform.position, position, distance);

			Quaternion quat = transform.rotation;
			Quaternion target = _hand.transform.rotation * Quaternion.Euler(rotation);
			float angle = Quaternion.Angle(quat, target);
			// The angle works the same way, so with defaults a 3 degree gap gives (3-1)/4 = 0.5.
			angle = Mathf.Clamp01((angle - moveRotation.x) / (moveRotation.y - moveRotation.x));
			angle = Mathf.Lerp(smoothDampening, dampening, angle);
			transform.rotation = Quaternion.Slerp(quat, target, angle);
		}
		else if (_handDetected == null)
		{
			var hand = gun.GetComponentInParent<VRHand>();
			if (hand)
			{
				foreach (var h in FindObjectsOfType<VRHand>())
				{
					// Each VRHand other than the gun's is assigned in turn, so when there are
					// several, the last one found wins.
					if (h != hand) _handDetected = h;
				}
				if (_handDetected != null)
				{
					var canvas = GetComponentsInChildren<VRFingerCanvas>(true);
					var list = new List<XRNode>();
					list.Add(_handDetected.node == XRNode.LeftHand ? XRNode.RightHand : XRNode.LeftHand);
					foreach (var c in canvas) c.hands = list;
					if (_handDetected.Hand == HandType.Left)
					{
						// For a left hand, the y and z Euler offsets are negated to mirror the
						// pose.
						rotation.y *= -1;
						rotation.z *= -1;
					}
					// _hand is set only after the delay; meanwhile the non-null _handDetected
					// keeps this branch from running again.
					StartCoroutine(Wait(() => _hand = _handDetected));
				}
			}
		}
		Refresh();
	}

	IEnumerator Wait(System.Action callback)
	{
		yield return new WaitForSeconds(0.2f);
		callback();
	}

	void Refresh()
	{
		// The tablet is visible only when the decal rotator is not being manipulated and the UI
		// camera lies on the tablet's local negative-z side.
		var state = !_manipulating && transform.InverseTransformPoint(Globals.UICamera.transform.position).z < 0;
		canvas.enabled = state;
		if (_raycaster)
		{
			// The raycaster also requires the canvas group to be more than half opaque.
			_raycaster.enabled = state && canvas.GetComponent<CanvasGroup>().alpha > 0.5f;
		}
		// While hidden, the free zone is shrunk to almost nothing instead of being disabled.
		freeZone.radius = _freeZoneRadius * (state ? 1f : 0.0001f);
	}

	private void OnDestroy()
	{
		if (_rotater) _rotater.OnManipulating -= UpdateManipulating;
	}
}
