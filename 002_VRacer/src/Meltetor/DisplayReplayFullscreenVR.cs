/*
 * Shows a race replay full screen in VR by borrowing the texture of a DisplayReplay in the scene
 * and sizing a canvas to fill the camera view. Start puts the scene into replay viewing: it stops
 * film input, hides the UI camera and interaction, enlarges the replay render, subscribes to
 * button and ratio events, and starts playback. OnDestroy undoes those steps, and any button press
 * destroys this object, so a press ends the view. LateUpdate resizes the canvas every frame to the
 * current render size.
 */
using UnityEngine;
using UnityEngine.UI;
using Meltetor.VR;
using TMPro;
using UnityEngine.XR;

namespace Meltetor {
public class DisplayReplayFullscreenVR : JMonoBehaviour
{
	public float downScale = 1.59f;
	public AspectRatioFitter displayRatio;

	public float horizontalScale = 1.59f;
	public float verticalScale = 1.4f;

	public RawImage img;
	[SerializeField] private Canvas _canvas = default;

	public int renderWidth = 1920;
	public int renderHeight = 1080;
	DisplayReplay r;
	public TextMeshProUGUI debugLabel;
	public VRInput.Button rescale;
	public VRTrigger _trigger;
	Material _videoMaterial;

	void Start()
	{
		JServices.Get<IFilmController>().AcceptInput(false);
		// The material is copied so setting its colour leaves the shared asset untouched;
		// OnDestroy destroys this copy.
		_videoMaterial = Instantiate(img.material);
		img.material = _videoMaterial;
		_videoMaterial.SetColor("_Color", Color.white);

		_trigger = VRInput.GetTrigger(rescale);

		if (JMonoSingleton<Globals>.Exists)
		{
			Globals.UICamera.enabled = false;
		}

		// Without a DisplayReplay the image gets no texture and no button listener is added, so a
		// press won't close the view.
		r = FindObjectOfType<DisplayReplay>();
		if (r)
		{
			r.ForceLargeSize(renderWidth, renderHeight);
			img.texture = r.GetComponent<RawImage>().texture;
			JMonoSingleton<InputController>.Instance.OnAnyButton += OnAnyButton;
		}

		JServices.Get<IRaceReplayManager>().OnRatioChanged += OnRatioChanged;
		// Calls the handler once with the current ratio so layout and downScale are set before any
		// change event.
		OnRatioChanged(JServices.Get<IRaceReplayManager>().Ratio);

		JMonoSingleton<VRacer.UI.View.UICoreController>.Instance.EnableInteraction(false);

		var ctl = FindObjectOfType<DirectorTimelineController>();
		// With a timeline controller the replay restarts from its beginning; otherwise playback
		// speed is set to normal.
		if (ctl)
		{
			ctl.PlayFromStart();
		}
		else
		{
			JServices.Get<IRaceReplayManager>().Speed = 1;
		}
	}

	void OnDestroy()
	{
		JServices.Get<IFilmController>().AcceptInput(true);
		Destroy(_videoMaterial);
		JMonoSingleton<VRacer.UI.View.UICoreController>.Instance.EnableInteraction(true);

		if (r)
		{
			r.RestoreNormalSize();
		}
		// Like Start, this checks that Globals exists first.
		if (JMonoSingleton<Globals>.Exists)
		{
			Globals.UICamera.enabled = true;
		}
		JMonoSingleton<InputController>.Instance.OnAnyButton -= OnAnyButton;
		JServices.Get<IRaceReplayManager>().OnRatioChanged -= OnRatioChanged;
	}

	// Get the render target dimensions
	void LateUpdate()
	{
		var cam = GetComponent<Camera>();
		var x = UnityEngine.XR.XRSettings.eyeTextureWidth;
		var y = UnityEngine.XR.XRSettings.eyeTextureHeight;
		// A height of 0 means no eye texture size is reported, so the screen size is used instead.
		if (y == 0)
		{
			x = Screen.width;
			y = Screen.height;
		}

		_canvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
		_canvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
		// Half the vertical view spans tan(fov/2) units at distance 1, so dividing by half the
		// pixel height gives units per pixel, then shrunk by downScale. Example: fov 90 gives tan
		// 1, y 1080 gives 540, and downScale 1.59 yields about 0.00116. y/2 is integer division,
		// so 1081 also gives 540.
		_canvas.transform.localScale = (1 / downScale) * Mathf.Tan(cam.fieldOfView * .5f * Mathf.Deg2Rad) / (y / 2) * Vector3.one;

		if (debugLabel)
		{
			debugLabel.text = $"DownScale={downScale}, res={Screen.width},{Screen.height}\n and {XRSettings.eyeTextureWidth},{XRSettings.eyeTextureHeight}";
		}
	}

	void OnRatioChanged(float ratio)
	{
		displayRatio.aspectRatio = ratio;
		// Ratios above 1 use horizontalScale, others verticalScale; 16:9, about 1.78, picks
		// horizontalScale.
		downScale = (ratio > 1 ? horizontalScale : verticalScale);
		
	}

	/// <summary>
	/// Any button closes the fullscreen view, and OnDestroy then restores the previous state.
	/// </summary>
	void OnAnyButton()
	{
		Destroy(gameObject);
	}
}

}
