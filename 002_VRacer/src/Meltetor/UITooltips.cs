using System.Collections.Generic;
using UnityEngine;

namespace Meltetor {

/// <summary>
/// Asset holding tooltip images keyed by id; Get scans the list in order and returns the first
/// match, or null when none matches.
/// </summary>
[CreateAssetMenu(fileName = "Tooltips", menuName = "VRacer/Tooltips")]public class UITooltips : ScriptableObject {
	[System.Serializable]
	public class Tooltip {
		public string id;
		public Texture2D image;
	}

	public List <Tooltip> list;

	public Tooltip Get (string id) {
		foreach (var t in list) {
			if (t.id == id)
				return t;
		}
		return null;
	}
}

}
