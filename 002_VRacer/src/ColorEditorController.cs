/*
 * Drives a colour-picker panel that edits a shared colour property through a hue slider, a
 * saturation/value picker and an alpha slider, plus a row of preset buttons built from a list of
 * used colours. The first Init clones the picker material, builds the hue gradient and wires the
 * slider listeners; every Init records the starting colour so Cancel can put it back. Slider
 * changes rebuild the colour from HSV and write it to the property. ForceColor pushes a colour
 * into the sliders with those writes suppressed. Validate and Cancel run their callbacks and then
 * destroy the panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.VR;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ColorEditorController : MonoBehaviour
{
	public int maxPresetCount = 12;
	public Button colorPresetTemplate;
	public Slider hueSlider;
	public Slider aSlider;
	public Image colorImage;
	public Image colorimageReset;
	public VRImagePicker svImage;

	private Graphic _svImage;
	private Material _svMaterial;
	private List<Color> _usedColorsFullList;
	private List<Color> _usedColors = new List<Color>();

	private Texture2D _hue;

	private PropertyController<Color> _editColor;
	private bool _modifyColor = true;
	private Color _originalValue;
	private List<GameObject> _garbage = new List<GameObject>();
	private List<GameObject> _presetButtons = new List<GameObject>();

	private Action _onValidate;
	private Action _onCancel;

	public event System.Action OnWillDestroy;

	public void Init(PropertyController<Color> color, List<Color> usedColors, Action onValidate = null, Action onCancel = null)
	{
		_onValidate = onValidate;
		_onCancel = onCancel;
		_usedColorsFullList = usedColors;
		// A non-null _editColor means an earlier Init already ran, so only the old handler is
		// detached; the one-time setup runs on the first call alone.
		if (_editColor != null)
		{
			_editColor.OnValueChanged -= OnColorValueChanged;
		}
		else
		{
			FirstInit();
		}
		_editColor = color;
		_originalValue = _editColor.Value;
		ResetColor();
		_editColor.OnValueChanged += OnColorValueChanged;
		colorImage.color = color.Value;
		colorimageReset.color = color.Value;
		RefreshPresets();
	}

	public void RefreshPresets()
	{

		// This is the caller's list itself, so trimming it to maxPresetCount removes the oldest
		// entries from the caller's own list.
		var colors = _usedColorsFullList;
		if (colors == null) return;
		while (colors.Count > maxPresetCount) colors.RemoveAt(0);
		// The rebuild is skipped when the count and every colour in order match the presets
		// already shown.
		bool equal = colors.Count == _usedColors.Count;
		if (equal)
		{
			for (int i = 0; i < colors.Count; i++)
			{
				if (colors[i] != _usedColors[i]) equal = false;
			}
		}
		if (equal) return;
		_usedColors = colors;

		// Old buttons are unparented before Destroy because Destroy only takes effect at the end
		// of the frame, and they would otherwise stay in the layout until then.
		foreach (var g in _garbage)
		{
			g.transform.SetParent(null);
			GameObject.Destroy(g);
		}
		_garbage.Clear();
		foreach (var c in colors)
		{
			var b = GameObject.Instantiate<Button>(colorPresetTemplate, colorPresetTemplate.transform.parent);
			b.transform.GetChild(0).GetComponent<Image>().color = c;
			b.onClick.AddListener(() =>
			{
				// The click reads the colour back from the button's child image rather than from
				// the loop variable.
				ForceColor(b.transform.GetChild(0).GetComponent<Image>().color);
			});
			_garbage.Add(b.gameObject);
			b.gameObject.SetActive(true);
		}
	}

	public void Validate()
	{
		_onValidate?.Invoke();
		Destroy(gameObject);
	}

	public void Cancel()
	{
		// Cancel restores the value recorded in Init before its callback runs, while Validate
		// keeps the edited value.
		ResetColor();
		_onCancel?.Invoke();
		Destroy(gameObject);
	}

	public void ResetColor()
	{
		ForceColor(_originalValue);
	}

	private void OnEnable()
	{
		// The template stays hidden; each clone is activated individually once its colour is set.
		colorPresetTemplate.gameObject.SetActive(false);
		RefreshPresets();
	}

	private void OnDestroy()
	{
		OnWillDestroy?.Invoke();
		if (_hue != null) Destroy(_hue);
		Destroy(_svMaterial);
		_editColor.OnValueChanged -= OnColorValueChanged;
	}

	private void FirstInit()
	{
		_svImage = svImage.gameObject.GetComponent<Graphic>();
		// The material is cloned so that setting _H affects only this panel's picker; OnDestroy
		// destroys the clone.
		_svMaterial = Instantiate(_svImage.material);
		_svImage.material = _svMaterial;

		CreateHue();

		hueSlider.onValueChanged.AddListener((float x) => ModifyColor());
		svImage.valueX.OnValueChanged += (float x) => ModifyColor();
		svImage.valueY.OnValueChanged += (float x) => ModifyColor();
		aSlider.onValueChanged.AddListener((float x) => ModifyColor());
	}

	private void OnColorValueChanged(Color x)
	{
		colorImage.color = x;
		RefreshHSV();
	}

	private void ForceColor(Color c)
	{
		// Clearing _modifyColor stops each slider's change listener from rebuilding the colour out
		// of partly updated HSV values. For example, pure red (1,0,0) sets hue 0, saturation 1 and
		// value 1.
		_modifyColor = false;
		_editColor.Value = c;
		Color.RGBToHSV(c, out float h, out float s, out float v);
		hueSlider.value = h;
		svImage.valueX.Value = s;
		svImage.valueY.Value = v;
		aSlider.value = c.a;
		RefreshHSV();
		_modifyColor = true;
	}

	private void ModifyColor()
	{
		if (_modifyColor)
		{
			// Every HSV component is in 0..1; for example, hue 0.5 with s 1 and v 1 gives cyan
			// (0,1,1).
			Color c = Color.HSVToRGB(hueSlider.value, svImage.valueX.Value, svImage.valueY.Value);
			c.a = aSlider.value;
			_editColor.Value = c;
		}
	}

	private void CreateHue()
	{
		int size = 64;
		_hue = new Texture2D(size, 1);
		for (int i = 0; i < _hue.width; i++)
		{
			// Pixel i gets hue i/64 at full saturation and value, so pixel 32 is cyan and the
			// strip ends just short of wrapping back to red.
			_hue.SetPixel(i, 0, Color.HSVToRGB((i * 1f / _hue.width), 1, 1));
		}
		_hue.Apply();
		_hue.wrapMode = TextureWrapMode.Repeat;
		hueSlider.gameObject.AddComponent<RawImage>().texture = _hue;
	}

	void RefreshHSV()
	{
		_svMaterial.SetFloat("_H", hueSlider.value);
	}
}
