/*
 * Two float properties, smoothness starting at 0.2 and intensity at 0, are bound to the sliders in
 * Init, and each change to either re-sends both values through onVignette and then raises
 * OnChanged.
 */
using Meltetor.UI;
using UnityEngine.UI;

/// <summary>
/// Vignette settings: its sliders send the smoothness and the intensity to the preview.
/// </summary>
public class PhotoFxVignette : PhotoFxBase
{
	public Slider smoothness;
	public Slider intensity;
	private PropertyController<float> _smoothness = new PropertyController<float>(.2f);
	private PropertyController<float> _intensity = new PropertyController<float>(0f);

	public event System.Action<float, float> onVignette;

	public override void Init()
	{
		_smoothness.OnValueChanged += x => Refresh();
		_intensity.OnValueChanged += x => Refresh();
		// Sends the starting pair (0.2, 0) once, so listeners get values before any slider is
		// moved.
		Refresh();
		SliderBinder.Bind(smoothness.gameObject, _smoothness);
		SliderBinder.Bind(intensity.gameObject, _intensity);
	}

	private void Refresh()
	{
		onVignette?.Invoke(_smoothness.Value, _intensity.Value);
		OnChanged?.Invoke();
	}
}
