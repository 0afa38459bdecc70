/*
 * Switches between the in-game camera and the UI camera as its state turns on and off, starting
 * with the in-game camera off. The same switch sets the VR rendering FFR level and mirrors UI
 * visibility into the local graphics settings.
 */
using Meltetor.StateMachines;
using UnityEngine;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
	public class CameraState : JMonoBehaviour
	{
		private void Awake()
		{
			// disable main camera at startup
			SetInGameCamera(false);
		}

		private void OnEnable()
		{
			SetInGameCamera(true);
		}

		private void OnDisable()
		{
			SetInGameCamera(false);
		}

		private void SetInGameCamera(bool state)
		{
            var renderingManager = JServices.Get<Meltetor.VR.IVRRendering>();
            var performanceManager = JServices.Get<Meltetor.IPerformanceManager>();
			// The value is 4 while in game; out of game it is 4 with no dynamic lights, otherwise
			// 2.
			renderingManager.FFR = state ? 4 : (performanceManager.NoDynamicLights ? 4 : 2);

            // Multiplayer spectators, including players spectating while they wait, never get the
            // in-game camera, so the UI camera stays on.
            var b = Globals.GameType == GameType.MultiPlayer && (Globals.photon.Spectator || Globals.photon.SpectacteWhileWaiting) ? false : state;
            Globals.EnableCamera (Globals.Camera, b);
			Globals.EnableCamera(Globals.UICamera, !b);

			// The settings flag is only written once the settings manager exists and has loaded
			// its settings.
			if (JMonoSingleton<LocalSettingsManager>.Exists && JMonoSingleton<LocalSettingsManager>.Instance.Settings != null)
			{
				JMonoSingleton<LocalSettingsManager>.Instance.Settings.graphics.UI = !b;
			}
		}
	}
}
