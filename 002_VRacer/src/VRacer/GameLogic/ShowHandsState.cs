using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

namespace VRacer.GameLogic
{
	/// <summary>
	/// Show the controller objects when entering this state
	/// </summary>
	[RequireComponent(typeof(StateActivated))]
	public class ShowHandsState : MonoBehaviour 
	{
		void OnEnable()
		{
			// Hands appear only in VR.
			if (VRInput.isVR)
				JMonoSingleton<VRHandedInputSelector>.Instance.ShowHands = true;
		}
	}
}
