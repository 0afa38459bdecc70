/*
 * Pushes its help type onto VRControllerInput's helper stack when enabled and pops it when
 * disabled, so controller labels follow this object's active state.
 */
using UnityEngine;

public class VRControllerHelpDisplay : MonoBehaviour
{
	public VRControllerInput.HelpType helpType;

	private void OnEnable()
	{
		JMonoSingleton<VRControllerInput>.Instance.PushHelpers(helpType);
	}

	private void OnDisable()
	{
		JMonoSingleton<VRControllerInput>.Instance.PopHelpers(helpType);
	}
}
