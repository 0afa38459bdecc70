/*
 * Spawns a photo camera in front of the VR headset once this state is active, and pops the "ui"
 * state machine as soon as that camera object is gone. OnEnable starts Init, which waits for the
 * end of the frame before it sets _ready and creates the camera. Update checks for the destroyed
 * camera only after _ready is set, and OnDisable clears the flag so the next enable starts over.
 */
using System.Collections;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

namespace VRacer.UI.View
{
	[RequireComponent(typeof(StateActivated))]
	public class GarageCaptureState : MonoBehaviour
	{
		public GameObject photoCamera;
		GameObject _photoCamera;
		public LayerMask photoCullingMask;
		public Vector3 photoCameraInitialRelativePosition;
		bool _ready;
		void OnEnable()
		{
			StartCoroutine(Init());
		}

		IEnumerator Init()
		{
			yield return Globals.waitForEndOfFrame;
			_ready = true;
			_photoCamera = Instantiate(photoCamera);
			_photoCamera.GetComponent<PhotoCamera>().cullingMask = photoCullingMask;
			VRViewRotateWithControllers rotate = _photoCamera.GetComponentInChildren<VRViewRotateWithControllers>();
			if (rotate)
			{
				Destroy(rotate.gameObject);
			}

			Transform root = Globals.Camera.transform.parent;
			// n is the headset's forward direction with its part along root.up removed, which
			// flattens it onto the rig's horizontal plane; the y offset is applied along root.up
			// and the z offset along n.
			Vector3 n = Globals.Camera.transform.forward - (Vector3.Dot(root.up, Globals.Camera.transform.forward) * root.up);
			_photoCamera.transform.position = Globals.Camera.transform.position + photoCameraInitialRelativePosition.y * root.up + photoCameraInitialRelativePosition.z * n.normalized;
			// The look target is the headset position mirrored through the photo camera, so the
			// camera faces away from the viewer.
			_photoCamera.transform.LookAt(2 * _photoCamera.transform.position - Globals.Camera.transform.position, root.up);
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
			_ready = false;
		}
	}
}
