/*
 * Exit handler. It saves the profile at once, then opens a confirmation popup whose OK action
 * pushes the game machine's "exit" state.
 */
using UnityEngine;
using UnityEngine.UI;
using Meltetor.StateMachines;
using Meltetor.UI.Interface;

public class UIExitGameButton : MonoBehaviour
{
	public void ExitGame()
	{
		Globals.Profile.SaveNow();

		JMonoSingleton<LobbyManager>.Instance.DisplayPopup(
			new PopupContext( "EXIT GAME",
						JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.PreventFurtherLocalization("messages.exit game warning"),
						PopupContext.Mode.OkCancel, true, null,
						() => {
							JMonoSingleton<StateManager>.Instance.GetStateMachine( "game" ).PushState( "exit" );
						} ) );

		// Player data is posted when the popup opens, not after confirmation. It is posted only if
		// a node server is registered and connected.
		if ( JServices.Exists<VRacer.Server.INodeServer>() && JServices.Get<VRacer.Server.INodeServer>().Connected )
			JServices.Get<VRacer.Server.INodeServer>().PostPlayerData();
	}
}
