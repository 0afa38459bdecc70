/*
 * Makes a rigidbody follow the handles that grab it. Awake subscribes to each handle's grab and
 * drop events, and every change rebuilds the setup from the number of active handles. With one
 * hand, the body becomes non-kinematic and is fixed-jointed to a kinematic driver that rides the
 * hand's physics body. With two hands, the driver sits at the midpoint of both hand bodies, is
 * re-aimed each LateUpdate, and takes its roll from helpers carried by each hand. With none, the
 * original kinematic flag is restored and the driver is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor.VR
{
	[RequireComponent(typeof(Rigidbody))]
	public class PhysicsInteractor : MonoBehaviour 
	{
		public HandHandle[] handles;

		List<HandHandle> _activeHandles = new List<HandHandle>();

		FixedJoint _joint;
		Rigidbody _driver;
		List<Transform> _directionHelpers = new List<Transform>();
		/// <summary>
		/// The kinematic flag from Awake, restored when the last hand lets go.
		/// </summary>
		bool _isKinematic;

		void Awake()
		{
			_isKinematic = GetComponent<Rigidbody>().isKinematic;
			foreach (var h in handles)
			{
				// Since C# 5 each foreach iteration has its own variable, so each lambda captures
				// its own handle.
				h.OnGrab += () => GrabChanged(h,true);
				h.OnDrop += () => GrabChanged(h,false );
			}
		}

		private void LateUpdate()
		{
			// Only the two-hand case needs per-frame work; with one hand, parenting moves the
			// driver.
			if (_activeHandles.Count == 2)
			{
				UpdateDriverPosition();
			}
		}

		private void OnDestroy()
		{
			DestroyDirection();
			DestroyDriver();
			DestroyJoint();
		}

		void GrabChanged(HandHandle h,bool grab)
		{
			if (grab)
			{
				_activeHandles.Add(h);
			}
			else
			{
				_activeHandles.Remove(h);
			}
			// The joint is always rebuilt, so its anchor matches the driver's new placement.
			DestroyJoint();
			if (_activeHandles.Count == 0)
			{
				GetComponent<Rigidbody>().isKinematic = _isKinematic;
				DestroyDriver();
				DestroyDirection();
			}

			if (_activeHandles.Count == 1)
			{
				GetComponent<Rigidbody>().isKinematic = false;
				DestroyDirection();
				CreateDriver();
				// The driver is first placed at the handle so the joint anchors there. It is then
				// moved under the hand's body, and SetParent keeps its world pose.
				_driver.transform.SetParent(_activeHandles[0].transform);
				_driver.transform.localPosition = Vector3.zero;
				_driver.transform.localRotation = Quaternion.identity;
				CreateJoint();
				_driver.transform.SetParent(_activeHandles[0].HandRigidBody.GetComponent<HandRigidBody>().body.transform);
			}

			if (_activeHandles.Count == 2)
			{
				DestroyJoint();
				CreateDirection();
				_driver.transform.SetParent(null);
				_driver.transform.position = (_activeHandles[0].HandRigidBody.position +_activeHandles[1].HandRigidBody.position) / 2;
				_driver.transform.LookAt(_activeHandles[1].HandRigidBody.position,transform.up);

				// Both helpers start from the driver's rotation and then turn with their hands;
				// LateUpdate averages them into the up vector, so twisting both hands rolls the
				// object.
				_directionHelpers[0].rotation = _driver.transform.rotation;
				_directionHelpers[1].rotation = _driver.transform.rotation;
				_directionHelpers[0].position = _activeHandles[0].HandRigidBody.position;
				_directionHelpers[1].position = _activeHandles[1].HandRigidBody.position;

				_directionHelpers[0].parent = _activeHandles[0].HandRigidBody;
				_directionHelpers[1].parent = _activeHandles[1].HandRigidBody;
				CreateJoint();
			}
		}

		void CreateDriver()
		{
			if (_driver == null)
			{
				_driver = new GameObject("_JointDriver").AddComponent<Rigidbody>();
				_driver.isKinematic = true;
				_driver.useGravity = false;
			}
		}

		void DestroyDriver()
		{
			if (_driver)
			{
				// After DestroyImmediate, Unity's overloaded null check treats _driver as null, so
				// CreateDriver builds a new one.
				DestroyImmediate(_driver.gameObject);
			}
		}

		void CreateJoint()
		{
			_joint = gameObject.AddComponent<FixedJoint>();
			_joint.enableCollision = true;
			// The anchor is the driver's position in this object's local space.
			_joint.anchor = transform.InverseTransformPoint(_driver.transform.position);
			_joint.connectedBody = _driver;
		}

		void DestroyJoint()
		{
			if (_joint)
			{
				DestroyImmediate(_joint);
				_joint = null;
			}
		}

		void CreateDirection()
		{
			while (_directionHelpers.Count < _activeHandles.Count)
			{
				_directionHelpers.Add(new GameObject("_direction").transform);
			}
		}

		void DestroyDirection()
		{
			// Removes from the front until the helper count matches the number of active handles.
			while (_directionHelpers.Count>_activeHandles.Count)
			{
				Destroy(_directionHelpers[0].gameObject);
				_directionHelpers.RemoveAt(0);
			}
		}

		void UpdateDriverPosition()
		{
			_driver.transform.position = (_activeHandles[0].HandRigidBody.position + _activeHandles[1].HandRigidBody.position) / 2;
			_driver.transform.LookAt(_activeHandles[1].HandRigidBody.position, Quaternion.Slerp(_directionHelpers[0].rotation,_directionHelpers[1].rotation,0.5f)*Vector3.up);
		}
	}

}
