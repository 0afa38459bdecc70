/*
 * Asset listing composite-root templates; Refresh refreshes the root of every template in list
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FurnitureLibrary", menuName = "VRacer/FurnitureLibrary", order = 1)]
public class FurnitureLegacyLibrary : ScriptableObject {
	[System.Serializable]
	public class Template{
		public CompositeRoot root;
	}
	public List<Template>library;

	public void Refresh()
	{
		foreach( var it in library )
		{
			it.root.Refresh();
		}
	}
}
