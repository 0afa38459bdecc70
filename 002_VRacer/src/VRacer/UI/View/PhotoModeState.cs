/*
 * Runs photo mode over a replay. After the frame ends, Init freezes Timer.animationSpeed, places
 * the camera rig beside the tracked bike on the track surface, switches from the UI camera to the
 * main camera, spawns the photo camera under the rig and turns off replay rendering. OnDisable
 * undoes these steps only when Init has finished: it restores the rig transform, the cameras, the
 * animation speed and replay rendering, and sets Time.timeScale to 1. The "ui" state is popped
 * when the photo camera's controller exits or when the camera object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Meltetor;
using Meltetor.StateMachines;
using UnityEngine;

namespace VRacer.UI.View
{
	[RequireComponent(typeof(StateActivated))]
	public class PhotoModeState : MonoBehaviour
	{
		float altitude = 1.65f;
		public PhotoCamera photoCamera;
		PhotoCamera _photoCamera;
		public Vector3 photoCameraInitialRelativePosition;
		bool _ready;
		StoredTransform _storedRoot;
		Transform _root;
		CineMachineReplayManagerBase _replay;

		float _timeAnimationSpeed;
		void OnEnable()
		{
			StartCoroutine(Init());
		}

		IEnumerator Init()
		{
			yield return Globals.waitForEndOfFrame;
			// Saved so that OnDisable can put back the speed that was in use before photo mode.
			_timeAnimationSpeed = Timer.animationSpeed;
			Timer.animationSpeed = 0f;
			altitude = 1.65f;
			_ready = true;
			_root = Globals.Camera.transform.parent;
			_storedRoot = new StoredTransform(_root);
			Globals.EnableCamera(Globals.Camera, true);
			Globals.EnableCamera(Globals.UICamera, false);
			DisplayReplay display = FindObjectOfType<DisplayReplay>();
			BikeEngine bike = display.ReplayManager.TrackedObject;
			Debug.Log("Setting  " + display.name + "  " + display.ReplayManager.name + " " + display.ReplayManager.TrackedObject);
			if (bike == null)
			{
				// Used when the replay manager tracks no bike: the first replay opponent's bike
				// takes its place.
				bike = JServices.Get<IRaceReplayManager>().ReplayOpponents[0].bike;
			}

			_root.rotation = bike.transform.rotation;
			// The rig copies the bike's rotation and moves 1 unit along its own right vector, and
			// MoveTo then snaps it onto the track below.
			Vector3 positionAtTrack = bike.transform.position + 1f * _root.right;
			_root.position = positionAtTrack;
			MoveTo(_root.position, _root.up);
			_photoCamera = Instantiate(photoCamera, _root);
			_photoCamera.controller.OnExit += () =>
			{
				JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PopState();
			};
			Vector3 n = Globals.Camera.transform.forward - (Vector3.Dot(_root.up, Globals.Camera.transform.forward) * _root.up);
			_photoCamera.transform.position = Globals.Camera.transform.position + photoCameraInitialRelativePosition.y * _root.up + photoCameraInitialRelativePosition.z * n.normalized;
			_photoCamera.transform.LookAt(2 * _photoCamera.transform.position - Globals.Camera.transform.position, _root.up);
			_replay = FindObjectOfType<CineMachineReplayManagerBase>();
			if (_replay)
			{
				_replay.EnableRender(false);
			}
		}
		void Update()
		{
			if (_ready && _photoCamera == null)
			{
				JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PopState();
			}
		}
		void OnDisable()
		{
			// _ready guards the restore. If the state is disabled before Init runs, _storedRoot
			// and _timeAnimationSpeed have not been set yet.
			if (_ready)
			{
				if (_photoCamera)
				{
					Destroy(_photoCamera.gameObject);
				}
				Globals.EnableCamera(Globals.Camera, false);
				Globals.EnableCamera(Globals.UICamera, true);
				_storedRoot.Restore();
				Time.timeScale = 1;
				Timer.animationSpeed = _timeAnimationSpeed;
				if (_replay)
				{
					_replay.EnableRender(true);
				}
			}
			_ready = false;
		}
		/// <summary>
		/// Casts a ray from one unit above position down along -up for up to 3 units against track
		/// and border layers. On a hit, it tilts the rig to the smoothed surface normal while
		/// keeping its right axis, then sets the rig position so the headset sits altitude (1.65)
		/// above the hit point, taking the headset's local offset into account. When nothing is
		/// hit, the rig stays where it is.
		/// </summary>
		void MoveTo(Vector3 position, Vector3 up)
		{
			RaycastHit h;
			if (Physics.Raycast(position + up, -up, out h, 3f, Track.TrackAndBorderMask))
			{
				Vector3 normal = h.collider.GetComponent<PhysicsMeshWithSmoothNormals>().SmoothedNormal(h);
				_root.LookAt(_root.position + Vector3.Cross(_root.right, normal), normal);
				_root.position = h.point + altitude * up - Globals.Camera.transform.localPosition;
			}
		}
	}
}
