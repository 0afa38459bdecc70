/*
 * Holds references to a button's title, description, image and coming-soon marker, with no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
	public class UIButtonPlaceHolders : MonoBehaviour
	{
		public Meltetor.UI.LocalizedText title;
		public Meltetor.UI.LocalizedText desc;
		public RawImage img;
		public GameObject comingSoon;
	}
}
