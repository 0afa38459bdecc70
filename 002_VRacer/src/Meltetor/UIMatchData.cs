/*
 * Copies text, a raw image texture or a sprite onto this element from a source element with the
 * same type and object name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Meltetor {

public class UIMatchData : JMonoBehaviour {

	public enum Type {
		Text,
		RawImage,
		Image
	}

	public Type type = Type.Text;

	public void MatchFromSource (UIMatchData[] src) {
		foreach (var c in src) {
			if (c.type == type && c.name == name) {
				switch (type) {
					case Type.Text:
						GetComponent<TextMeshProUGUI> ().text = c.GetComponent<TextMeshProUGUI> ().text;
						break;

					case Type.RawImage:
						GetComponent<RawImage> ().texture = c.GetComponent<RawImage> ().texture;
						break;

					// Image is the only case left, so it takes the default branch.
					default:
						GetComponent<Image> ().sprite = c.GetComponent<Image> ().sprite;
						break;
				}

				// Stops at the first match, so later entries with the same name are ignored; with
				// no match this element is unchanged.
				return;
			}
		}
	}
}

}
