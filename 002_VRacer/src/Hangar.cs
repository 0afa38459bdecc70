/*
 * Shows the listed objects while passthrough is off and hides them while it is on, following the
 * service's activation event. Null entries are skipped, and nothing changes when no passthrough
 * service is registered.
 */
using Meltetor;
using UnityEngine;

public class Hangar : JMonoBehaviour
{
	public GameObject[] visibility;

	private void Start()
	{
		if (JServices.Exists<IPassthrough>())
		{
			JServices.Get<IPassthrough>().OnActivate += delegate(bool state)
			{
				SetVisibility(!state);
			};
			SetVisibility(!JServices.Get<IPassthrough>().PassthroughEnabled);
		}
	}

	private void SetVisibility(bool state)
	{
		foreach (GameObject target in visibility)
		{
			if (target != null)
			{
				target.SetActive(state);
			}
		}
	}
}
