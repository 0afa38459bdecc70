/*
 * Sends the "ui" state machine back to its pinned state whenever this state is activated.
 */
using Meltetor.StateMachines;
using UnityEngine;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
	public class BackToMenuState : MonoBehaviour
	{
		private void OnEnable()
		{
			JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushPinnedState();
		}
	}
}
