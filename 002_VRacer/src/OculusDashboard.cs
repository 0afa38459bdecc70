using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Meltetor.VR;

/// <summary>
/// Implements behavior that temporarily shuts down application behavior when an
/// interruption, such as the Oculus Dashboard appears or the HMD is taken off.
///
/// This specifically does the following:
/// - Pauses the game when the headset is taken off
/// - Resumes the game when the headset is put back on.  Note that it waits until
///   the system returns focus to the app.  This means that if the user resumes
///   the app through some other mechanism while still wearing the headset, we
///   pause anyway.
/// </summary>
public class OculusDashboard : JMonoBehaviour {

	public bool inEditorFocus = true;
	[SerializeField]
	private bool _hasFocus = true;
	private bool _isPresent = true;

	protected bool IsPresent
	{
		get { return _isPresent; }
		set {
			_isPresent = value;
		}
	}

	protected bool HasFocus
	{
		get {
			// Off Oculus, focus is the inspector flag inEditorFocus, which keeps the editor and
			// other headsets playable.
			if (!VRMeltetorHelper.Instance.IsOculus)
				return inEditorFocus;
			
			return OVRPlugin.hasInputFocus && OVRPlugin.userPresent;
		}
	}

	IEnumerator Pause()
	{
		JLog("Try pause, focus = " + HasFocus + " IsOculus=" + VRMeltetorHelper.Instance.IsOculus + " hasInputFocus="+OVRPlugin.hasInputFocus + " hasInputFocus="+OVRPlugin.hasInputFocus +" userPresent=" + OVRPlugin.userPresent);
		JLog("VRHandedInputSelector.Instance="+VRHandedInputSelector.Instance?.ToString());

		// The hands' visibility before pausing is recorded so it can be restored. If the pause
		// menu gets opened here, hands are forced visible on resume.
		bool controllersVisible = VRHandedInputSelector.Instance.ShowHands;

		AudioListener.pause = true;

		var pauseController = FindObjectOfType<InGamePauseController>();
		if (pauseController != null && pauseController.EnablePause)
		{
			if (!pauseController.Paused)
			{
				controllersVisible = true;
				pauseController.TogglePause();
			}
		}
		else
		{
			// Time scale is zeroed only when no pause menu handles the pause, and it is restored
			// under the same condition.
			Time.timeScale = 0.0f;
		}


		// make sure to turn off the cameras
		List<Camera> cam = new List<Camera>();
		if (Globals.Camera != null && Globals.Camera.enabled)
		{
			cam.Add(Globals.Camera);
		}
		if (Globals.UICamera != null && Globals.UICamera.enabled)
		{
			cam.Add(Globals.UICamera);
		}
		if (Globals.HUDCamera != null && Globals.HUDCamera.enabled)
		{
			cam.Add(Globals.HUDCamera);
		}
		// Canvases are hidden after the end of the frame so the current frame still finishes
		// drawing with them.
		yield return new WaitForEndOfFrame();
		Canvas[] canvs = FindObjectsOfType<Canvas>();
		List<Canvas> disabled = new List<Canvas>();
		foreach (var c in canvs)
		{
			if (c.enabled)
			{
				// Only canvases that were enabled are recorded, so ones hidden beforehand stay
				// hidden on resume.
				disabled.Add(c);
				c.enabled = false;
			}
		}

		// Cameras follow user presence while focus is lost. This keeps rendering when the headset
		// is on but the dashboard has focus, and stops it when the headset is off.
		while (!HasFocus)
		{
			foreach (Camera a in cam) {
				a.enabled = OVRPlugin.userPresent;
			}
			CheckForQuitOrRecenter();
			VRHandedInputSelector.Instance.ShowHands = false;
			yield return Globals.waitForEndOfFrame;
		}

		// Set here as well as in Update so the next focus loss is detected as a change.
		_hasFocus = true;
		AudioListener.pause = false;
		foreach (Camera c in cam)
		{
			c.enabled = true;
		}
		
		foreach (var c in disabled)
		{
			c.enabled = true;
		}

		VRHandedInputSelector.Instance.ShowHands = controllersVisible;
		
		if (pauseController == null || !pauseController.EnablePause)
		{
			Time.timeScale = 1.0f;
		}
	}

	private void CheckForQuitOrRecenter()
	{
		if (OVRPlugin.shouldQuit)
		{
			Debug.Log( "Oculus Dashboard shouldQuit received" );
			Application.Quit();
		}
	}
	
	void Update()
	{
		// A coroutine starts only on the transition to no focus, so a pause is not started again
		// every frame.
		if ( HasFocus != _hasFocus )
		{
			_hasFocus = HasFocus;
			if (!HasFocus)
			{
				StartCoroutine(Pause());
			}
		}

		CheckForQuitOrRecenter();

		// present is a separate signal, and could potentially be used to initiate
		// different behavior than focus loss
		IsPresent = OVRPlugin.userPresent;
	}
}
