/*
 * A grab point that a hand controller activates by calling Init with a hand and its trigger. Awake
 * leaves it disabled, so Update runs only after Init. While the hand stays inside this object's
 * sphere collider, a trigger value above 0.5 starts an animated snap of the hand's rigid body
 * toward a stored pose, mirrored on X for left hands. When the animated value reaches 1, Grabbed
 * is set and the hand is parented under this handle. The grab ends when the trigger falls below
 * 0.1 or the hand state controller is disabled. Leaving the sphere disables the component, and
 * OnDisable then runs Ungrab to restore the hand.
 */
using System;
using UnityEngine;

namespace Meltetor.VR
{
	[RequireComponent(typeof(SphereCollider))]
	public class HandHandle : JMonoBehaviour 
	{
		/// <summary>
		/// Found in Awake when not serialized. Disabling it in Init keeps overlap queries from
		/// finding this handle again until Ungrab re-enables it.
		/// </summary>
		[HideInInspector][SerializeField]SphereCollider _trigger;
		/// <summary>
		/// Pose of the hand relative to this transform, kept in right-hand form; left-hand captures
		/// are mirrored by SaveHandPosition.
		/// </summary>
		[SerializeField]Vector3 _localPosition = Vector3.zero;
		[SerializeField]Quaternion _localRotation = Quaternion.identity;

		public HandType handType = HandType.both;

		public AnimationClip tryGrabPose;
		public AnimationClip grabPose;
		public AnimationClip actionPose;

		public static int layer = 30;

		public float snapInDampening = .1f;
		public float snapOutDampening = .1f;

		public float finalizeSnapDistance = .01f;

		/// <summary>
		/// Scaling by this negates X, so (0.1, 0.2, 0) becomes (-0.1, 0.2, 0), mirroring a
		/// right-hand pose into a left-hand one.
		/// </summary>
		public static Vector3 _mirror = new Vector3(-1,1,1);
		/// <summary>
		/// Falls back to the right-hand pose when no hand is set, so the gizmo can draw before
		/// Init; Rotation has no fallback and needs _hand.
		/// </summary>
		public Vector3 Position => HandPosition(_hand != null ? _hand.handType : HandType.right);
		public Quaternion Rotation => HandRotation(_hand.handType);

		PropertyControllerAnimatedFloat _grabTransition = new PropertyControllerAnimatedFloat(0.0f, 0.1f);
		/// <summary>
		/// 1 while a snap-in driven by _grabTransition is running, otherwise 0.
		/// </summary>
		int _snapTransitionState = 0;

		/// <summary>
		/// Once SetOverrideTrigger has been called, the override is used; otherwise the trigger
		/// passed to Init is used.
		/// </summary>
		protected VRTrigger Trigger => !_useOverride ? _grabTrigger : _overrideGrabTrigger;
		public Vector3 HandPosition(HandType type)
		{
			return transform.TransformPoint(Vector3.Scale(type == HandType.left ? _mirror : Vector3.one,_localPosition));
		}

		public Quaternion HandRotation(HandType type)
		{
			// A quaternion cannot be mirrored by scaling, so the forward and up axes are mirrored
			// separately and rebuilt with LookRotation.
			return Quaternion.LookRotation(transform.TransformDirection(Vector3.Scale(type == HandType.left ? _mirror : Vector3.one, _localRotation * Vector3.forward)),transform.TransformDirection(Vector3.Scale(type == HandType.left ? _mirror : Vector3.one,_localRotation * Vector3.up)));
		}

		[ContextMenu("SwapAnchors")]
		public void SwapPositions()
		{
			_localPosition = Vector3.Scale(_mirror,_localPosition);
			_localRotation = Quaternion.LookRotation(Vector3.Scale(_mirror, _localRotation * Vector3.forward), Vector3.Scale(_mirror, _localRotation * Vector3.up));
		}

		VRTrigger _overrideGrabTrigger;
		VRTrigger _grabTrigger;
		bool _useOverride = false;

		public void SetOverrideTrigger(VRTrigger trigger)
		{
			_useOverride = true;
			_overrideGrabTrigger = trigger;
		}

		Transform _handRigidBody;
		public Transform HandRigidBody => _handRigidBody;
		protected HandAnimationController _hand;
		protected HandStateController _handState;
		public HandAnimationController Hand { get => _hand; }

		bool _grabbed = false;
		public bool Grabbed
		{
			get => _grabbed;
			private set
			{
				if (_grabbed!=value)
				{
					_grabbed = value;
					if (_grabbed)
					{
						OnGrab?.Invoke();
					}
					if (!_grabbed)
					{
						OnDrop?.Invoke();
					}
				}
			}
		}
		public event Action OnGrab;
		public event Action OnDrop;

		public void Init(HandAnimationController hand, VRTrigger grab)
		{
			// Assumes the hand's parent is the physics-driven body that snaps to the pose; the
			// hand is later reparented back to it with zero local offset.
			_handRigidBody = hand.transform.parent;
			_hand = hand;
			_handState = _hand.GetComponent<HandStateController>();
			_handState.pointer.gameObject.SetActive(false);
			_grabTrigger = grab;
			enabled = true;
			_trigger.enabled = false;
			_hand.StartInteract(tryGrabPose,grabPose,actionPose);
		}

		void Awake()
		{
			if (_trigger == null)
			{
				_trigger = GetComponent<SphereCollider>();
			}
			enabled = false;
			_grabTransition.OnValueChanged += OnTransitionChanged;
		}

		void Update()
		{
			// Reach is radius times lossyScale magnitude: with unit scale that magnitude is about
			// 1.73, so a radius of 0.1 reaches about 0.173.
			if ((_hand.transform.position - transform.TransformPoint(_trigger.center)).magnitude > _trigger.radius*transform.lossyScale.magnitude)
			{
				enabled = false;
				return;
			}
			if (!_grabbed)
			{
				// Requires an enabled hand state, a pressed trigger (or no trigger), and no snap
				// already running, so the transition is started only once.
				if (_handState.enabled && (Trigger == null || Trigger.Value > .5f) && _snapTransitionState != 1)
				{
					_snapTransitionState = 1;
					_grabTransition.Value = 1.0f;
				}

			}
			else
			{
				// With a dampening of 0.1, the remaining offset shrinks to 90 percent each frame.
				_handRigidBody.localPosition = Vector3.Lerp(_handRigidBody.localPosition, Vector3.zero, snapOutDampening);
				_handRigidBody.localRotation = Quaternion.Slerp(_handRigidBody.localRotation, Quaternion.identity, snapOutDampening);

				// With no trigger, the grab is not released here; only Ungrab clears it.
				if (Trigger != null && (Trigger.Value < 0.1f || (_handState.enabled == false)))
				{
					_snapTransitionState = 0;
					_grabTransition.Value = 0.0f;
					Grabbed = false;
					_hand.transform.parent = _handRigidBody;
					_hand.transform.localPosition = Vector3.zero;
					_hand.transform.localRotation = Quaternion.identity;
				}
			}

		}

		public void Ungrab()
		{
			_trigger.enabled = true;
			if (_hand)
			{
				_handState.pointer.gameObject.SetActive(true);
				_hand.StopInteract(tryGrabPose);
				_hand.transform.parent = _handRigidBody;
				_hand.transform.localPosition = Vector3.zero;
				_hand.transform.localRotation = Quaternion.identity;
			}

			Grabbed = false;
		}

		void OnDisable()
		{
			Ungrab();
		}

		void OnTransitionChanged(float value)
		{
			// Each change lerps from the current pose by the animated value, so the body closes in
			// on the target as the value approaches 1.
			if (_snapTransitionState == 1)
			{
				_handRigidBody.position = Vector3.Lerp(_handRigidBody.position, Position, value);
				_handRigidBody.rotation = Quaternion.Slerp(_handRigidBody.rotation, Rotation, value);

				if (value == 1.0f)
				{
					Grabbed = true;
					_hand.transform.parent = this.transform;
					_snapTransitionState = 0;
					// The state is reset before the value, so this change back to 0 is ignored by
					// the check above.
					_grabTransition.Value = 0;
				}
			}
		}

		void SnapIntoPosition()
		{
			_grabTransition = new PropertyControllerAnimatedFloat(0.0f, 0.2f);
			// Alternative per-call snap that moves a fixed fraction each time and finishes once
			// within finalizeSnapDistance.
			_handRigidBody.position = Vector3.Lerp(_handRigidBody.position, Position, snapInDampening);
			_handRigidBody.rotation = Quaternion.Slerp(_handRigidBody.rotation, Rotation,snapInDampening);
			if ((_handRigidBody.position - Position).magnitude < finalizeSnapDistance)
			{
				_handRigidBody.position = Position;
				_handRigidBody.rotation = Rotation;
				Grabbed = true;
				_hand.transform.parent = this.transform;
			}
		}

		public void SaveHandPosition(HandAnimationController hand)
		{
			// Reads the hand's local pose, so the hand should be parented under this handle when
			// it is captured.
			_localPosition = hand.transform.localPosition;
			_localRotation = hand.transform.localRotation;
			if (hand.handType == HandType.left)
			{
				SwapPositions();
			}
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(Position, 0.01f);
		}
	}
}
