/*
 * Spawns a bike from a template with a chosen skin and render-texture sizes, then after ten frames
 * copies the body material's base map onto a display renderer. A second display shows the decal
 * renderer's debug image every frame. Three input callbacks cycle the selected livery, the texture
 * size or the debug decal index, then respawn the bike.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public class UnitTestLiveryLoader : MonoBehaviour
{
	public BikeFade template;
	public VRacer.DataModel.BikeSkin skin;
	public Renderer liveryDisplay;
	public Renderer decalDisplay;
	public int[] rtSize = new int[] {1024, 1024, 512};
	private BikeFade _instance;


	[ContextMenu("Create")]
	private void Create()
	{
		if (_instance != null) Destroy(_instance.gameObject);
		_instance = Instantiate<BikeFade>(template, transform);
		_instance.skin = skin;
		_instance.GetComponent<Livery.BikeLiveryGenerator>().rtSize = rtSize;
		StartCoroutine(DisplayLivery());
	}

	IEnumerator DisplayLivery()
	{
		// Waits ten frame ends before it reads the generated body texture.
		for (int i = 0; i < 10; i++) yield return new WaitForEndOfFrame();
		if (_instance != null)
		{
			foreach(var r in _instance.GetComponentsInChildren<Renderer>())
			{
				// Only the first renderer whose material name contains "Body" is used.
				if (r.sharedMaterial.name.Contains("Body"))
				{
					liveryDisplay.sharedMaterial.mainTexture = r.sharedMaterial.GetTexture("_BaseMap");
					break;
				}
			}
		}
	}

	void Start()
	{
		// The display materials are cloned so that assigning textures leaves the shared assets
		// unchanged.
		liveryDisplay.sharedMaterial = Instantiate(liveryDisplay.sharedMaterial);
		decalDisplay.sharedMaterial = Instantiate(decalDisplay.sharedMaterial);
		Create();
	}

	void Update()
	{
		Globals.Camera.enabled = true;
		decalDisplay.sharedMaterial.mainTexture = JMonoSingleton<Livery.DecalRendering>.Instance.debugDecalImage;
	}

	public void OnFire(InputValue value)
	{
		if (value.isPressed)
		{
			var type = skin.selectedLiveries[0];
			// Cycles through 7 types, so for example 6 becomes 0; slots holding a negative value
			// are left unchanged.
			type = (type + 1) % 7;
			for(int i = 0; i < 3; i++)
				if (skin.selectedLiveries[i] >= 0) skin.selectedLiveries[i] = type;
			Create();
		}
	}

	public void OnEnergy(InputValue value)
	{
		if (value.isPressed)
		{
			var size = rtSize[0] * 2;
			// The first two sizes double and wrap to 512 past 4096, and the third is half of them:
			// 1024 becomes 2048, 2048 and 1024, while 4096 becomes 512, 512 and 256.
			if (size > 4096) size = 512;
			rtSize[0] = size;
			rtSize[1] = size;
			rtSize[2] = size / 2;
			Create();
		}
	}

	public void OnPause(InputValue value)
	{
		if (value.isPressed)
		{
			JMonoSingleton<Livery.DecalRendering>.Instance.debugDecalIndex++;
			Create();
		}
	}
}
