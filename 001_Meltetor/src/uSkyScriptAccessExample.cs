using UnityEngine;

[AddComponentMenu("uSkyPro/Other/uSkyPro Script Access Example (C#)")]
[ExecuteInEditMode]

public class uSkyScriptAccessExample : MonoBehaviour {
	public float MyExposure = 1.0f;
	
	// Use this for initialization
	private uSkyPro uSP;
	void Start () {
		// Fetched once; if no instance exists at Start, exposure is never applied.
		uSP = uSkyPro.instance;
	}
	
	// Update is called once per frame
	void Update () {
		if (uSP != null) {
			uSP.Exposure = MyExposure;
		}
	}
}
