/*
 * Drives an in-game photo preview: the ReviewPhoto setter switches between framing mode (photo
 * frame shown, controls enabled after a one-second delay) and review mode (preview canvas and
 * photo shown), and swaps the controller helper prompts. TunePhoto reads sticks past a dead zone
 * and adjusts four RangeValue sliders. Their change callbacks only set a refresh flag, and
 * RefreshNow re-renders the view into the photo's RenderTexture at preview size, throttled by
 * refreshDelay. Render draws the camera, can copy depth, can overlay the logo in a second UI-only
 * pass, and always finishes with the fillAlpha pass. MoveUp and MoveDown change the altitude, and
 * RaycastFloor snaps _newRoot onto the track.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGamePhotoPreview : MonoBehaviour
{
	public Camera view;
	public RawImage photo;
	
	public float scale = 0.0002f;
	public float moveToPhotoTakerTime = 0.5f;


	public float fieldOfView = 60f;
	public float zoomSpeed = 5f;
	public float dofSpeed = 1f;
	public float exposureSpeed = 1f;
	public float moveSpeed = 5f;
	public float rotateSpeed = 30f;
	[SerializeField]
	private int WIDTH = 1920;
	[SerializeField]
	private int HEIGHT = 1080;
	[SerializeField]
	private int PREVIEW_WIDTH = 1280;
	[SerializeField]
	private int PREVIEW_HEIGHT = 720;
	public float deadZone = 0.2f;
	public GameObject photoContainer;
	public GameObject photoControls;
	public GameObject helpText;
	public Transform photoFrame;
	private Transform _photoFrame;
	public float frameBorderScale = 1f;

	private const float PHOTOFRAMEHALFHEIGHT = 360f;

	/// <summary>
	/// Width over height, for example 1920 / 1080 ≈ 1.778; a non-positive HEIGHT yields 1 instead
	/// of dividing by zero.
	/// </summary>
	public float ASPECTRATIO => HEIGHT > 0 ? (((float)WIDTH) * 1f / HEIGHT) : 1f;
	public float maxDepthFor3DPhotos = 100f;
	public Canvas canvas;
	private Canvas _logoCanvas;
	private RectTransform _photoFrameImage;

	public string zoomStickY;
	public string zoomStickX;
	public string moveStickX;
	public string moveStickY;

	public string rotateRightTrigger;
	public string rotateLeftTrigger;

	[Header("FOV")]
	[Range(0.00001f, 0.1f)]
	public float aperture = 0.001f;
	[Range(0.1f, 20f)]
	public float length = 2f;
	[Range(0.1f, 100f)]
	public float distance = 2f;

	Vector3 _initialPosition;
	Quaternion _initialRotation;
	Transform _initialParent;

	protected bool ReviewPhoto
	{
		get
		{
			return _reviewPhoto;
		}
		set
		{
			_reviewPhoto = value;
			if (_reviewPhoto)
			{
				canvas.enabled = true;
				helpText.SetActive(false);
				photo.enabled = true;
				// The preview keeps the full export aspect from WIDTH and HEIGHT, not the PREVIEW_
				// sizes.
				photo.GetComponent<AspectRatioFitter>().aspectRatio = ASPECTRATIO;
				_photoFrame.gameObject.SetActive(false);
				photoContainer.SetActive(true);
				photoControls.SetActive(false);
				// Pops the None and Photo helper sets before pushing PhotoTweak, so only the tweak
				// prompts stay on top of the helper stack.
				VRControllerInput.Instance.PopHelpers(VRControllerInput.HelpType.None);
				VRControllerInput.Instance.PopHelpers(VRControllerInput.HelpType.Photo);
				VRControllerInput.Instance.PushHelpers(VRControllerInput.HelpType.PhotoTweak);
			}
			else
			{
				canvas.enabled = false;
				if (canvas.GetComponent<Collider>() != null)
				{
					canvas.GetComponent<Collider>().enabled = false;
				}
				_photoFrame.gameObject.SetActive(true);
				VRControllerInput.Instance.PopHelpers(VRControllerInput.HelpType.None);
				VRControllerInput.Instance.PopHelpers(VRControllerInput.HelpType.PhotoTweak);
				VRControllerInput.Instance.PushHelpers(VRControllerInput.HelpType.Photo);
				// Controls come back only after DelayActivateControls has waited one real-time
				// second.
				StartCoroutine(DelayActivateControls());
			}
		}
	}
	bool _reviewPhoto;
	bool _activateControls;

	IEnumerator DelayActivateControls()
	{
		_activateControls = false;
		// Realtime wait, so the delay still ends while Time.timeScale is 0.
		yield return new WaitForSecondsRealtime(1f); // delay controls for multiplayer consistency
		_activateControls = true;
	}

	float _altitude = 0;
	/// <summary>
	/// Altitude moves in 0.5 steps within this range (see MoveUp and MoveDown).
	/// </summary>
	Vector2 _altitudeRange = new Vector2(-1.5f, 5f);

	private Vector3 _safePosition;
		
	private Transform _root;
	private Transform _newRoot;
	
	private Vector3 _renderPosition;
	private Quaternion _renderRotation;

	HUDFader _hudeFader;
	Meltetor.VR.VRRecenter _headRecenter;

	private Vector2 debugStick;
	
	private void Update()
	{
	}

	void InitSliders()
	{
		// Each Init first applies the default value and then registers the refresh callback, so
		// applying the default does not trigger a refresh through this callback.
		apertureProp.Init(RefreshPreviewWithFOV);
		lengthProp.Init(RefreshPreviewWithFOV);
		distanceProp.Init(RefreshPreviewWithFOV);
		additionalExposureProp.Init(RefreshPreviewWithFOV);

		// Sliders are instantiated under sliderContainer in this order, and each is bound to the
		// normalized prop of its RangeValue.
		VRSliderBinder.Bind(Instantiate(sliderTemplate, sliderContainer), apertureProp.prop, Localized(apertureProp.label));
		VRSliderBinder.Bind(Instantiate(sliderTemplate, sliderContainer), lengthProp.prop, Localized(lengthProp.label));
		VRSliderBinder.Bind(Instantiate(sliderTemplate, sliderContainer), distanceProp.prop, Localized(distanceProp.label));
		VRSliderBinder.Bind(Instantiate(sliderTemplate, sliderContainer), additionalExposureProp.prop, Localized(additionalExposureProp.label));
	}

	/// <summary>
	/// Prefixes the key with the OldLocalizedSpace space and a dot when that component is present:
	/// space "photo" with label "aperture" looks up "photo.aperture".
	/// </summary>
	protected string Localized(string tmp)
	{
		OldLocalizedSpace s = GetComponent<OldLocalizedSpace>();
		return Meltetor.UI.LocalizationManager.Instance.Get((s != null ? s.space + "." : "") + tmp);
	}
	
	void TunePhoto()
	{
		if (IsMoved(zoomStickY))
		{
			// Aperture, length and distance scale multiplicatively: with dofSpeed 1, a 0.02 s
			// frame and full stick, each frame multiplies the value by 1.02. SetValue then clamps
			// it to its range.
			apertureProp.SetValue(apertureProp.GetValue() * (1 + dofSpeed * Time.unscaledDeltaTime * Input.GetAxis(zoomStickY)));
		}
		if (IsMoved(zoomStickX))
		{
			lengthProp.SetValue(lengthProp.GetValue() * (1 + dofSpeed * Time.unscaledDeltaTime * Input.GetAxis(zoomStickX)));
		}
		if (IsMoved(moveStickY))
		{
			distanceProp.SetValue(distanceProp.GetValue() * (1 + dofSpeed * Time.unscaledDeltaTime * Input.GetAxis(moveStickY)));
		}
		if (IsMoved(moveStickX))
		{
			// Exposure changes additively instead, by exposureSpeed per second at full stick.
			additionalExposureProp.SetValue(additionalExposureProp.GetValue() + exposureSpeed * Time.unscaledDeltaTime * Input.GetAxis(moveStickX));
		}
	}

	bool IsMoved(string stick)
	{
		// A stick counts as moved once the absolute axis value reaches deadZone (0.2 by default).
		return Mathf.Abs(Input.GetAxis(stick)) >= deadZone;
	}

	/// <summary>
	/// Only marks the preview as stale. Rendering happens in RefreshNow.
	/// </summary>
	public void RefreshPreviewWithFOV()
	{
		_previewNeedsRefresh = true;
	}

	bool _previewNeedsRefresh;

	[Range(-10, 10)]
	public float additionalExposure;

	[Serializable]
	public class RangeValue
	{
		public string label;
		public float defaultValue;
		public Vector2 range;
		/// <summary>
		/// Holds the slider position normalized to 0..1. The real value comes from mapping it into
		/// range.
		/// </summary>
		public PropertyController<float> prop = new PropertyController<float>();
		public void Init(Action callback)
		{
			SetValue(defaultValue);
			prop.OnValueChanged += (x => callback());
		}

		public float GetValue()
		{
			// Maps 0..1 back into the range: with range (0.1, 20) and prop 0.5, the value is
			// 10.05.
			return Mathf.Lerp(range.x, range.y, prop.Value);
		}

		public void SetValue(float v)
		{
			// Inverse of GetValue, clamped: with range (0.1, 20), a value of 2 stores about 0.095,
			// and values outside the range pin to 0 or 1.
			prop.Value = Mathf.Clamp01((v - range.x) / (range.y - range.x));
		}
	}

	public RangeValue apertureProp;
	public RangeValue lengthProp;
	public RangeValue distanceProp;
	public RangeValue additionalExposureProp;

	private DateTime _lastRefresh;

	private void RefreshNow()
	{
		// Calls that arrive sooner than refreshDelay after the last render return early, leaving
		// _previewNeedsRefresh set.
		if (DateTime.Now.Subtract(_lastRefresh).TotalSeconds < refreshDelay) return;
		_lastRefresh = DateTime.Now;
		
		_previewNeedsRefresh = false;
		// Renders at preview size with no logo and no supersampling. Expects photo.texture to be a
		// RenderTexture.
		RenderSuperSize(view, PREVIEW_WIDTH, PREVIEW_HEIGHT, photo.texture as RenderTexture, false, 1);
	}

	void MoveUp()
	{
		if (ReviewPhoto) return;
		_altitude = Mathf.Clamp(_altitude + 0.5f, _altitudeRange.x, _altitudeRange.y);
		RaycastFloor();
	}
	
	void MoveDown()
	{
		if (ReviewPhoto) return;
		_altitude = Mathf.Clamp(_altitude - 0.5f, _altitudeRange.x, _altitudeRange.y);
		RaycastFloor();
	}

	public Collider _debugCollider;

	// ๊ณต์ค๋ฅผ ์ง๋ฉด์ ๋์์ ๋ ์ ๋ต์ ๋ฌด์์ธ๊ฐ?
	bool RaycastFloor()
	{
		RaycastHit hit;
		// Because _newRoot sits _altitude above the last floor hit, the ray starts about one unit
		// above that floor point and searches 3 units down on the track and border layers.
		if (Physics.Raycast(_newRoot.position +  (1 - _altitude)*_newRoot.up, -_newRoot.up, out hit,
			    3f, Track.TrackAndBorderMask))
		{
			_debugCollider = hit.collider;
			// The root is placed _altitude above the hit.
			_newRoot.position = hit.point + _altitude*_newRoot.up;
			
			// Expects the hit collider to carry PhysicsMeshWithSmoothNormals. The smoothed normal
			// becomes the new up, and forward is right × normal, so the root keeps its sideways
			// axis.
			Vector3 norm = hit.collider.GetComponent<PhysicsMeshWithSmoothNormals>().SmoothedNormal(hit);
			_newRoot.LookAt(_newRoot.position + Vector3.Cross(_newRoot.right, norm), norm);

			return true;
		}

		// On a miss the root falls back to _safePosition and the method reports false.
		_newRoot.position = _safePosition;

		return false;
	}

	public Shader depthShader;
	protected Material _depthMaterial;

	// Expecting Rendertexture
	private RenderTexture RenderSuperSize(Camera renderView, int w, int h, RenderTexture rt, bool logo, int superScaling = 4, RenderTexture depthRt = null)
	{
		// A new 24-bit-depth target is allocated only when none is passed.
		if (rt == null)
		{
			rt = new RenderTexture(w, h, 24);
		}
		rt.name = "VRacer_RenderSuperSize";

		if (superScaling > 1)
		{
			// Renders at superScaling times the size, for example 1920×1080 at 4 becomes
			// 7680×4320, with mipmaps, then blits down into rt. The large texture is destroyed
			// right after.
			RenderTexture renderTexture = new RenderTexture(w * superScaling, h * superScaling, 24);
			renderTexture.useMipMap = true;
			Render(renderView, renderTexture, logo, depthRt);

			Graphics.Blit(renderTexture, rt);

			Destroy(renderTexture);
		}
		else
		{
			Render(renderView, rt, logo, depthRt);
		}

		return rt;
	}

	private void Render(Camera renderView, RenderTexture rt, bool logo = false, RenderTexture depthRt = null)
	{
		renderView.targetTexture = rt;
		renderView.depthTextureMode |= DepthTextureMode.Depth;

		_logoCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, WIDTH);
		_logoCanvas.transform.localPosition = Vector3.forward;
		// Scale tan(fov/2)/(HEIGHT/2) makes HEIGHT canvas units span the full vertical view,
		// 2·tan(fov/2), at one unit in front. At 60° and 1080 this is about 0.00107.
		_logoCanvas.transform.localScale = Mathf.Tan(renderView.fieldOfView * 0.5f * Mathf.Deg2Rad) / (HEIGHT / 2) * Vector3.one;
		
		renderView.Render();

		if (depthRt != null)
		{
			// Depth is produced by blitting the colour result through a material built lazily from
			// the shader found by name.
			if (_depthMaterial == null) _depthMaterial = new Material(Shader.Find("VRacer/DepthShader"));
			Graphics.Blit(rt, depthRt, _depthMaterial);
		}
		
		if (logo)
		{
			_logoCanvas.gameObject.SetActive(true);
			var mask = renderView.cullingMask;
			// The second pass draws only layer 5 (UI) and clears depth alone, so the logo is laid
			// over the finished image.
			renderView.cullingMask = 1 << 5; // UI
			renderView.clearFlags = CameraClearFlags.Depth;
			renderView.Render();
			// The clear flags are set back to Skybox, not to the value they had before this pass.
			renderView.clearFlags = CameraClearFlags.Skybox;
			renderView.cullingMask = mask;
			_logoCanvas.gameObject.SetActive(false);
		}
		
		// This final pass runs after the logo so the whole image gets its alpha through fillAlpha,
		// by way of a temporary buffer.
		var fillRt = RenderTexture.GetTemporary(rt.width, rt.height, 0, rt.format);
		Graphics.Blit(rt, fillRt, fillAlpha);
		Graphics.Blit(fillRt, rt);
		RenderTexture.ReleaseTemporary(fillRt);
	}

	public Material fillAlpha;

	Texture2D BlitBack(RenderTexture rt)
	{
		// RGB24 without mipmaps, so alpha is dropped when reading back.
		Texture2D texture = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);

		// Set the supplied RenderTexture as the active one
		RenderTexture.active = rt;
		
		// Read the RenderTexture image into the texture
		texture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
		
		// Apply uploads the pixels read on the CPU back to the GPU copy of the texture.
		texture.Apply();
		RenderTexture.active = null;

		return texture;
	}

	IEnumerator PhotoMoveToPreview()
	{
		// The preview goes in front of the eye when VR is off, a gamepad is in use, or fewer than
		// two controllers are active. Otherwise MatchTransform keeps it attached.
		bool moveToHand = !VRMeltetorHelper.Instance.IsVREnabled ||
		                  JMonoSingleton<LocalSettingsManager>.Instance.Settings.IsGamePad ||
		                  VRController.ActiveControllerCount < 2;
		
		GetComponent<MatchTransform>().enabled = !moveToHand;

		if (moveToHand)
		{
			Vector3 eyeForward = Globals.Camera.transform.forward;
			var matchTransform = _newRoot.up;
			var direction = Vector3.Cross(eyeForward, _newRoot.up);
			// up × (forward × up) is the eye forward with its _newRoot.up component removed,
			// giving a level viewing direction.
			direction = Vector3.Cross(matchTransform, direction.normalized);
			var cross = direction.normalized;

			// Placed reviewDistanceFromView.z along that direction and .y along up. The defaults
			// put it 0.5 ahead and 0.5 below the eye.
			transform.position = Globals.Camera.transform.position + reviewDistanceFromView.z * cross + reviewDistanceFromView.y * _newRoot.up;
			transform.LookAt(transform.position + cross, _newRoot.up);
		}

		photo.enabled = false;
		yield return Globals.waitForEndOfFrame;
		yield return Globals.waitForEndOfFrame;
		photo.enabled = true;

		Transform frame = _photoFrame.GetChild(0).GetComponent<Transform>();
		
		float time = 0f;
		while (time < 1f)
		{
			// The start pose is read from the frame on every step and blends toward the photo's
			// parent. time grows at 1/moveToPhotoTakerTime per unscaled second, so the move takes
			// 0.5 s by default.
			Vector3 position = Vector3.Lerp(frame.position, photo.transform.parent.position, time);
			Quaternion rotation = Quaternion.Slerp(frame.rotation, photo.transform.parent.rotation, time);
			// Starts at the frame's scale divided by scale, which is 5000 times at 0.0002, and
			// shrinks to unit scale.
			Vector3 scale = Vector3.Lerp((1 / this.scale) * frame.localScale, Vector3.one, time);
			photo.transform.position = position;
			photo.transform.rotation = rotation;
			photo.transform.localScale = scale;
			time += Time.unscaledDeltaTime/ moveToPhotoTakerTime;
			yield return Globals.waitForEndOfFrame;
		}
		
		// Snaps to the exact end pose, because the loop stops before time reaches 1.
		photo.transform.localPosition = Vector3.zero;
		photo.transform.localRotation = Quaternion.identity;
		photo.transform.localScale = Vector3.one;

		photoControls.SetActive(true);
		
		if (canvas.GetComponent<Collider>() != null)
		{
			// Re-enables the canvas collider that leaving review mode disabled.
			canvas.GetComponent<Collider>().enabled = true;
		}
	}

	public float refreshDelay = 0.1f;

	public Vector3 reviewDistanceFromView = new Vector3(0f, -0.5f, 0.5f);

	public Transform sliderContainer;
	public GameObject sliderTemplate;

	private bool enableDepthExport;
}
