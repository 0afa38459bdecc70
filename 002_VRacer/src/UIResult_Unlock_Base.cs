/*
 * Base for unlock result panels. It holds the unlockable, the label, a rotating pivot and the
 * root, and builds a localized message keyed by the unlockable's type. It turns the rotater around
 * y at rotationSpeed degrees per second.
 */
using UnityEngine;
using TMPro;
using Meltetor.UI;

public class UIResult_Unlock_Base : MonoBehaviour
{
	protected string Localized { get { return JMonoSingleton<LocalizationManager>.Instance.Get( "messages.new unlock " + unlockable.type.ToString() ); } }

	public VRacer.DataModel.Unlocked unlockable;
	public TextMeshProUGUI label;
	public Transform rotater;
	public Transform root;
	public float rotationSpeed = 90f;

	void FixedUpdate()
    {
		rotater.Rotate( 0, rotationSpeed * Time.deltaTime, 0 );
	}
}
