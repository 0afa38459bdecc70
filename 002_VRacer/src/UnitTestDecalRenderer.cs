/*
 * Renders one default livery into a render texture for viewing. Start fetches the composition by
 * type, variation and index from the livery service and creates the texture. Update renders it and
 * stores its JSON, once only unless renderOnce is off, and OnGUI draws the texture at 1024x1024 in
 * the top-left of the screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitTestDecalRenderer : MonoBehaviour
{
	public RawImage result;
	public int size = 1024;
	public RenderTexture rt;
	public int type;
	public int variation;
	public int liveryIndex;
	public Livery.DecalComposition cmp;
	public string cmpJson;
	public bool renderOnce = true;
	[SerializeField]
	private bool _rendered = false;

	private IEnumerator Start()
	{
		cmp = JServices.Get<Livery.ILiveryService>().Library.GetDefaultLiveries(type, variation)[liveryIndex];
		rt = JMonoSingleton<Livery.DecalRendering>.Instance.CreateRenderTexture(size);
		yield return Globals.waitForEndOfFrame;
	}

	void Update()
	{
		if (renderOnce && _rendered) return;
		// The flag is set before rendering, so with renderOnce only the first Update renders.
		_rendered = true;
		
		Globals.Camera.enabled = true;
		cmpJson = cmp.ToJSON();
		JMonoSingleton<Livery.DecalRendering>.Instance.RenderLivery(cmp, rt, false);
		if (result != null)
		{
			result.texture = rt;
		}
	}

	private void OnGUI()
	{
		GUI.DrawTexture(new Rect(0, 0, 1024, 1024), rt);
	}
}
