/*
 * Drives a HUD fade overlay from the global cross-fade opacity. Start registers this as the static
 * instance, gives the renderer its own material copy, subscribes to changes and applies the
 * current value. Each change runs the value through the fade curve and writes it to the material,
 * hiding the object when the result is not positive. Below the high performance level, LateUpdate
 * keeps the object on a layer the active camera renders and, outside VR, at that camera's
 * position.
 */
using Meltetor.VR;
using UnityEngine;

public class HUDFader : MonoBehaviour
{
	public AnimationCurve fade;

	private Meltetor.IPerformanceManager _perf;

	private static HUDFader _hudFader;

	private Material _mat;

	private IVRRendering _rendering;

	/// <summary>
	/// The static helpers do nothing until Start has registered an instance.
	/// </summary>
	public static void SetLayer(int layer)
	{
		if ((bool)_hudFader)
		{
			_hudFader.gameObject.layer = layer;
		}
	}

	public static void SetActive(bool state)
	{
		if ((bool)_hudFader)
		{
			_hudFader.gameObject.SetActive(state);
		}
	}

	private void Start()
	{
		_perf = JServices.Get<Meltetor.IPerformanceManager>();
		_rendering = JServices.Get<IVRRendering>();
		_hudFader = this;
		Fades.CrossFadeOpacity.OnValueChanged += OnFadeChanged;
		Renderer fadeRenderer = GetComponent<Renderer>();
		_mat = UnityEngine.Object.Instantiate(fadeRenderer.sharedMaterial);
		fadeRenderer.sharedMaterial = _mat;
		OnFadeChanged(Fades.CrossFadeOpacity.Value);
	}

	private void OnDestroy()
	{
		Fades.CrossFadeOpacity.OnValueChanged -= OnFadeChanged;
		UnityEngine.Object.Destroy(_mat);
	}

	private void OnFadeChanged(float x)
	{
		x = fade.Evaluate(x);
		base.gameObject.SetActive(x > 0f);
		_mat.SetFloat("_GlobalOpacity", x);
		// Uses queue 2900 while UI is displayed and 3100 otherwise, which is just before or after
		// the default transparent queue of 3000.
		_mat.renderQueue = ((!Fades.displayUI) ? 3100 : 2900);
	}

	private void LateUpdate()
	{
		if (_perf.CurrentLevel == Meltetor.PerformanceManager.PerformanceLevel.High)
		{
			return;
		}
		Camera camera = (Globals.Camera.enabled ? Globals.HUDCamera : Globals.UICamera);
		// If the current layer is culled, it takes the first rendered layer from 1 upward. The
		// scan stops at 30 even if no layer matches.
		if ((camera.cullingMask & (1 << base.gameObject.layer)) == 0)
		{
			int layer;
			for (layer = 1; (camera.cullingMask & (1 << layer)) == 0 && layer < 30; layer++)
			{
			}
			base.gameObject.layer = layer;
		}
		if (!_rendering.IsVR)
		{
			base.transform.position = camera.transform.position;
		}
	}
}
