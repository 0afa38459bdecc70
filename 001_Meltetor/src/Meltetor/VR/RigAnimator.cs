/*
 * Base rig component recording the first animated transform, save flags and a key frame; SwapHand
 * mirrors this transform by negating X of its local position and scale.
 */
using UnityEngine;

namespace Meltetor.VR
{
	public class RigAnimator : MonoBehaviour 
	{
		[HeaderAttribute("First animated object")]
		[HideInInspector]public Transform root;
		[HideInInspector]public bool saveRotation = true;
		[HideInInspector]public bool saveTranslation = false;
		public int keyFrame = 0;

		public void SwapHand()
		{
			transform.localPosition = Vector3.Scale(new Vector3(-1,1,1),transform.localPosition);
			transform.localScale = Vector3.Scale(new Vector3(-1, 1, 1), transform.localScale);
		}
	}
}
