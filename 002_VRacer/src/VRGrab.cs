/*
 * While the button is pressed, root is parented to the main VR controller; on release it is
 * detached to the scene root.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VRGrab : VRFillButton
{
	public Transform root;

	public override void OnPointerDown(PointerEventData data)
	{
		root.SetParent(VRController.Main.transform as Transform);
		base.OnPointerDown(data);
	}

	public override void OnPointerUp(PointerEventData data)
	{
		root.SetParent(null);
		base.OnPointerUp(data);
	}
}
