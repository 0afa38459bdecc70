/*
 * Photo-mode effect panels that share a base with an Init step and an OnChanged callback. Each
 * panel wraps PropertyControllers bound to sliders: it subscribes the setters first, applies the
 * current values once, and then binds the sliders. Colour grading writes into ColorAdjustments and
 * WhiteBalance taken from its own Volume and can copy values from the scene's volumes. Chromatic
 * aberration forwards a scaled intensity through an event. The depth-of-field setters only raise
 * OnChanged.
 */
using Meltetor.UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

using Object = UnityEngine.Object;


public class PhotoFxBase : JMonoBehaviour
{
	/// <summary>
	/// Raised by subclasses after each value change.
	/// </summary>
	public System.Action OnChanged;
	
	public virtual void Init() {}
}

public class PhotoFxDOF : PhotoFxBase
{
	private PropertyController<float> _dofAperture = new PropertyController<float>(0);
	private PropertyController<float> _dofFocalLength = new PropertyController<float>(0);

	public Slider dofAperture;
	public Slider dofFocalLength;
	public AnimationCurve dofApertureCurve;
	public AnimationCurve dofFocalLengthCurve;
	public LayerMask dofRaycastMask;
	
	public Camera renderView;
	
	private PhotoCamera _photoCamera;
	public VRImagePicker dofPicker;
	
	/// <summary>
	/// The focus picker is shown only while this panel is enabled.
	/// </summary>
	private void OnEnable()
	{
		dofPicker.gameObject.SetActive(true);
	}
	
	private void OnDisable()
	{
		dofPicker.gameObject.SetActive(false);
	}

	public override void Init()
	{
		_photoCamera = FindObjectOfType<PhotoCamera>();
		
		_dofAperture.OnValueChanged += SetDOFAperture;
		_dofFocalLength.OnValueChanged += SetDOFFocalLength;
	
		SetDOFAperture(_dofAperture.Value);
		SetDOFFocalLength(_dofFocalLength.Value);
	
		SliderBinder.Bind(dofAperture.gameObject, _dofAperture);
		SliderBinder.Bind(dofFocalLength.gameObject, _dofFocalLength);
	
		dofPicker.valueX.OnValueChanged += RefreshDOFDistance;
		dofPicker.valueY.OnValueChanged += RefreshDOFDistance;
	}

	private void RefreshDOFDistance(float x)
	{
		SetDOFFocusDistance(dofPicker.valueX.Value, dofPicker.valueY.Value);
	}

	private void SetDOFAperture(float value)
	{
		OnChanged();
	}

	/// <summary>
	/// Normalises the value to 0..1 within the slider range, reshapes it with the curve, and maps
	/// it back. With range 0..10 and value 5, t=0.5; if the curve returns 0.25, the result is 2.5.
	/// </summary>
	private float ApplyCurve(float value, Slider slider, AnimationCurve curve)
	{
		var t = Mathf.Clamp01((value - slider.minValue) / (slider.maxValue - slider.minValue));
		t = curve.Evaluate(t);
		return Mathf.Lerp(slider.minValue, slider.maxValue, t);
	}

	private void SetDOFFocalLength(float value)
	{
		OnChanged();
	}

	private void SetDOFFocusDistance(float vx, float vy)
	{
		OnChanged();
	}
}

public class PhotoFxColorGrading : PhotoFxBase
{
	private PropertyController<float> _colorExposure = new PropertyController<float>(0);
	private PropertyController<float> _colorTemperature = new PropertyController<float>(0);
	private PropertyController<float> _colorContrast = new PropertyController<float>(0);
	private PropertyController<float> _colorSaturation = new PropertyController<float>(0);
	
	[SerializeField] private Volume volume;
	private WhiteBalance _whiteBalance;
	private ColorAdjustments _colorAdjustments;

	public Slider colorExposure;
	public Slider colorTemperature;
	public Slider colorContrast;
	public Slider colorSaturation;

	public override void Init()
	{
		// The setters later write straight into these components, so they must exist in the
		// volume's profile.
		volume.profile.TryGet(out _colorAdjustments);
		volume.profile.TryGet(out _whiteBalance);

		_colorTemperature.OnValueChanged += SetTemperature;
		_colorExposure.OnValueChanged += SetExposure;
		_colorContrast.OnValueChanged += SetContrast;
		_colorSaturation.OnValueChanged += SetSaturation;

		SetTemperature(_colorTemperature.Value);
		SetExposure(_colorExposure.Value);
		SetContrast(_colorContrast.Value);
		SetSaturation(_colorSaturation.Value);
		
		SliderBinder.Bind(colorSaturation.gameObject, _colorSaturation);
		SliderBinder.Bind(colorTemperature.gameObject, _colorTemperature);
		SliderBinder.Bind(colorContrast.gameObject, _colorContrast);
		SliderBinder.Bind(colorExposure.gameObject, _colorExposure);
	}

	/// <summary>
	/// Every other volume that is global, or whose box contains the main camera, overwrites the
	/// controllers in turn. The last match in the FindObjectsOfType array wins.
	/// </summary>
	public void MatchCurrent()
	{
		var volumes = Object.FindObjectsOfType<Volume>();
		ColorAdjustments colorAdjustments = null;
		WhiteBalance whiteBalance = null;
		
		foreach (var v in volumes)
        {
			if (v == volume)
            {
				continue;
            }

			if (!v.isGlobal)
			{
				var box = v.GetComponent<BoxCollider>();
				// Scales the camera's offset by the box half-size, so the camera is inside when
				// every axis is below 1. For example, a size.x of 10 and an offset of 4 give 0.8.
				// A non-global volume must have a BoxCollider.
				var relative = box.transform.InverseTransformPoint(Globals.Camera.transform.position) - box.center;
				relative.x = 2 * Mathf.Abs(relative.x / box.size.x);
				relative.y = 2 * Mathf.Abs(relative.y / box.size.y);
				relative.z = 2 * Mathf.Abs(relative.z / box.size.z);
				if (!(Mathf.Max(relative.x, relative.y, relative.z) < 1))
				{
					continue;
				}		
			}

			v.profile.TryGet(out colorAdjustments);
			if (colorAdjustments != null)
            {
				_colorSaturation.Value = colorAdjustments.saturation.value;
				_colorExposure.Value = colorAdjustments.postExposure.value;
				_colorContrast.Value = colorAdjustments.contrast.value;
            }

			v.profile.TryGet(out whiteBalance);
			if (whiteBalance != null)
			{
				_colorTemperature.Value = whiteBalance.temperature.value;
			}
		}
	}

	/// <summary>
	/// Sets the sliders rather than the controllers, so the filter's values go through the slider
	/// bindings.
	/// </summary>
	public void Apply(PhotoModeFilters.Filter f)
	{
		colorSaturation.value = f.saturation;
		colorTemperature.value = f.temperature;
		colorExposure.value = f.exposure;
		colorContrast.value = f.contrast;
	}

	private void SetTemperature(float value)
	{
		_whiteBalance.temperature.value = value;
		OnChanged?.Invoke();
	}

	private void SetExposure(float value)
	{
		_colorAdjustments.postExposure.value = value;
		OnChanged?.Invoke();
	}

	private void SetContrast(float value)
	{
		_colorAdjustments.contrast.value = value;
		OnChanged?.Invoke();
	}

	private void SetSaturation(float value)
	{
		_colorAdjustments.saturation.value = value;
		OnChanged?.Invoke();
	}
}

public class PhotoFxChromatic : PhotoFxBase
{
	public Slider intensity;
	private PropertyController<float> _intensity = new PropertyController<float>(.3f);
	
	public event System.Action<float> onChromatic;

	public override void Init()
	{
		_intensity.OnValueChanged += SetIntensity;
		SetIntensity(_intensity.Value);
		SliderBinder.Bind(intensity.gameObject, _intensity);
	}

	private void SetIntensity(float value)
	{
		// Scales the value by 0.03, so the default 0.3 is sent as 0.009.
		onChromatic?.Invoke(value * .03f);
		OnChanged();
	}
}
