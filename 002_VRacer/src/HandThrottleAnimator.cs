/*
 * Renders a hand animation into a sprite sheet and then plays it back. Start sets up a manually
 * updated playable graph that blends a released clip and a pressed clip. It poses the hand at
 * imageCount press values, first for the trigger row and then for the throttle row, rendering each
 * pose into its own cell of one RenderTexture. It then copies the sheet to a Texture2D, writes it
 * as a PNG, and loops forever, moving a RawImage's UV rect across the cells at fps.
 */
using System;
using System.Collections;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.UI;

public class HandThrottleAnimator : MonoBehaviour
{
	public AnimationClip released;

	public AnimationClip pressed;

	public Vector3 releasedRotation;

	public Vector3 pressedRotation;

	public Vector3 throttleRotation0;

	public Vector3 throttleRotation1;

	public Vector3 throttlePosition;

	public Transform trigger;

	public Transform root;

	public Camera renderView;

	[Range(0f, 1f)]
	public float press;

	private AnimationNode _grabNode;

	private AnimationNode _grabActionNode;

	private PlayableGraph graph;

	private AnimationMixerPlayable grabbedPoseMixer;

	public bool throttle;

	[SerializeField]
	private RenderTexture _rt;

	public float time = 0.5f;

	public float triggerFov = 24f;

	public float throttleFov = 26f;

	private DateTime _startTime = DateTime.Now;

	public int width = 512;

	public int height = 256;

	public int imageCount = 8;

	public int fps = 16;

	public RawImage result;

	public Texture2D resultTexture;

	private int _last;

	private int _renderIndex;

	/// <summary>
	/// Created on first use at width × height with a 24-bit depth buffer, unless one is assigned in
	/// the inspector. OnDestroy destroys it in either case.
	/// </summary>
	public RenderTexture Texture
	{
		get
		{
			if (_rt == null)
			{
				_rt = new RenderTexture(width, height, 24);
			}
			_rt.name = "VRacer_HandThrottle";
			return _rt;
		}
	}

	/// <summary>
	/// Normalized cell rect with imageCount columns and two rows. The throttle row is in the top
	/// half (y = 0.5) and the trigger row is at the bottom.
	/// </summary>
	public Rect Rect(int index)
	{
		return new Rect(new Vector2((float)GetIndex(index) * 1f / (float)imageCount, throttle ? 0.5f : 0f), new Vector2(1f / (float)imageCount, 0.5f));
	}

	/// <summary>
	/// Ping-pongs over 2 × imageCount steps. With imageCount = 8, indices 0 to 7 stay the same, 8
	/// gives 7, 15 gives 0, and 16 wraps to 0.
	/// </summary>
	private int GetIndex(int index)
	{
		int frame = index % (2 * imageCount);
		frame = ((frame < imageCount) ? frame : (2 * imageCount - frame - 1));
		return frame;
	}

	/// <summary>
	/// Renders the whole trigger row immediately, without the end-of-frame waits that Start places
	/// between poses.
	/// </summary>
	private void RenderAll()
	{
		for (int i = 0; i < imageCount; i++)
		{
			press = (float)i * 1f / (float)(imageCount - 1);
			throttle = false;
			Refresh();
			RenderToTexture(i);
		}
	}

	private IEnumerator Start()
	{
		SetUpAnimation();
		throttle = false;
		int i;
		for (i = 0; i < imageCount; i++)
		{
			press = (float)i * 1f / (float)(imageCount - 1);
			Refresh();
			// The waits place posing, capture and the next pose in separate frames.
			yield return Globals.waitForEndOfFrame;
			RenderToTexture(i);
			yield return Globals.waitForEndOfFrame;
		}
		throttle = true;
		for (i = 0; i < imageCount; i++)
		{
			press = (float)i * 1f / (float)(imageCount - 1);
			Refresh();
			yield return Globals.waitForEndOfFrame;
			RenderToTexture(i);
			yield return Globals.waitForEndOfFrame;
		}
		// ReadPixels copies from the active render texture, so _rt is made active first. The read
		// covers width × height from the lower-left corner.
		RenderTexture.active = _rt;
		resultTexture = new Texture2D(_rt.width, _rt.height);
		resultTexture.ReadPixels(new UnityEngine.Rect(0f, 0f, width, height), 0, 0);
		resultTexture.Apply();
		try
		{
			System.IO.File.WriteAllBytes("d:/handThrottle.png", resultTexture.EncodeToPNG());
		}
		catch (Exception ex)
		{
			Debug.LogWarning(ex.Message);
		}
		yield return new WaitForSeconds(0.5f);
		while (true)
		{
			if ((bool)result)
			{
				result.texture = _rt;
				// Rounds the elapsed seconds since this instance was created, multiplied by fps,
				// to a step number. Rect then turns that step into a ping-pong cell.
				result.uvRect = Rect(Mathf.RoundToInt((float)DateTime.Now.Subtract(_startTime).TotalSeconds * (float)fps));
			}
			Refresh();
			yield return Globals.waitForEndOfFrame;
		}
	}

	private void SetUpAnimation()
	{
		graph = PlayableGraph.Create("Hand Animation Controller graph");
		grabbedPoseMixer = AnimationMixerPlayable.Create(graph, 2);
		AnimationPlayableOutput output = AnimationPlayableOutput.Create(graph, "Hand Controller", GetComponentInChildren<Animator>());
		_grabNode = new AnimationNode(graph, grabbedPoseMixer, 0);
		_grabNode.SetAnimation(released);
		_grabActionNode = new AnimationNode(graph, grabbedPoseMixer, 1);
		_grabActionNode.SetAnimation(pressed);
		output.SetSourcePlayable(grabbedPoseMixer);
		// In manual mode the graph only changes when Refresh calls Evaluate.
		graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
		graph.Play();
	}

	private void RenderToTexture(int index)
	{
		renderView.fieldOfView = (throttle ? throttleFov : triggerFov);
		renderView.rect = Rect(index);
		renderView.targetTexture = Texture;
		renderView.Render();
		renderView.targetTexture = null;
	}

	/// <summary>
	/// In the throttle pose, the mixer stays fully on the released clip while root rolls between
	/// the two throttle rotations by press. In the trigger pose, press blends released into
	/// pressed. The trigger bone follows press in both poses.
	/// </summary>
	private void Refresh()
	{
		root.localPosition = (throttle ? throttlePosition : Vector3.zero);
		if (throttle)
		{
			root.localRotation = Quaternion.Slerp(Quaternion.Euler(throttleRotation0), Quaternion.Euler(throttleRotation1), press);
			grabbedPoseMixer.SetInputWeight(0, 1f);
			grabbedPoseMixer.SetInputWeight(1, 0f);
		}
		else
		{
			root.localRotation = Quaternion.identity;
			grabbedPoseMixer.SetInputWeight(0, 1f - press);
			grabbedPoseMixer.SetInputWeight(1, press);
		}
		// Advances the manual graph by 0.1 s and applies the new weights to the Animator.
		graph.Evaluate(0.1f);
		trigger.localRotation = Quaternion.Slerp(Quaternion.Euler(releasedRotation), Quaternion.Euler(pressedRotation), press);
	}

	private void OnDestroy()
	{
		if (_rt != null)
		{
			UnityEngine.Object.Destroy(_rt);
		}
	}

	private void OnGUI()
	{
		// Always draws the sheet at the screen's top-left at 512 × 256 pixels, whatever width and
		// height are set to.
		GUI.DrawTexture(new Rect(0f, 0f, 512f, 256f), _rt);
	}
}
