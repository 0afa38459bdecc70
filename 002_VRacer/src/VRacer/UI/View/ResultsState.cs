/*
 * When the results state is disabled, stops the race replay unless the next requested ui state's
 * name is found in keepReplayAliveNextStateList. The check is a substring test on one string.
 */
using Meltetor;
using Meltetor.StateMachines;
using UnityEngine;

namespace VRacer.UI.View
{
	[RequireComponent(typeof(StateActivated))]
	public class ResultsState : MonoBehaviour
	{
		bool _replayStarted;
		public string keepReplayAliveNextStateList;
		public void OnDisable()
		{
			StateMachine ui = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui");
			string state = ui.RequestedState;
			if (!keepReplayAliveNextStateList.Contains(state))
			{
				JServices.Get<IRaceReplayManager>().StopReplay();
			}
		}
	}
}
