/*
 * Each frame this records the current XR eye texture scale and height, then rescales the eye
 * texture toward a height of 1600 × √factor pixels.
 */
using UnityEngine;
using UnityEngine.XR;

public class UnitTestSuperSampling : MonoBehaviour
{
	public float factor = 1f;

	public float scale;

	public int res;

	public bool pUpdate = true;

	private void Update()
	{
		scale = XRSettings.eyeTextureResolutionScale;
		res = XRSettings.eyeTextureHeight;
		// factor 1 gives 1600 and factor 2 gives round(2262.7) = 2263.
		float targetHeight = Mathf.RoundToInt(1600f * Mathf.Sqrt(factor));
		// At scale 1, height 1200 and target 1600, the new scale is 1.333.
		XRSettings.eyeTextureResolutionScale = XRSettings.eyeTextureResolutionScale * targetHeight / XRSettings.eyeTextureHeight;
	}
}
