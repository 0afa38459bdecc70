using System.Collections;
using UnityEngine;
using VRacer.UI.View;

namespace VRacer.GameLogic
{
	/// <summary>
	/// Handle specific multiplayer end of race sequence
	/// </summary>
	public class MultiplayerEndOfRaceState : JMonoBehaviour 
	{
        public InGamePauseController motoFollower;
        public Transform endLineUi;

        public static float endRaceSequenceTime = 3f;

        Transform _endLineUi;

        void OnEnable()
        {
            // Only multiplayer uses this end sequence; other modes switch the object off.
            if (Globals.GameType != GameType.MultiPlayer)
            {
                gameObject.SetActive(false);
                return;
            }

            JMonoSingleton<MultiPlayerStateController>.Instance.Arrive();
            StartCoroutine(Decelerate());
        }

		// stop the bike after the designed end line
		IEnumerator Decelerate()
        {
            _endLineUi = GameObject.Instantiate(endLineUi, motoFollower.uiAnchor);

            // The bike slows to zero over endRaceSequenceTime seconds, then deceleration is
            // reapplied every frame until the state is disabled.
            float timer = endRaceSequenceTime;
            Globals.MainBike.Gears.Decelerate(timer, 0f);
            yield return new WaitForSeconds(timer);

            // Hint that the racer has finished the race (only useful for VR players - otherwise the screen should turn off)
            if(Meltetor.VR.VRInput.isVR)
                JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.ShowHands = true;

            while (true)
            {
                Globals.MainBike.Gears.KeepDeceleratingEndOfRace();
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Disabling stops the endless deceleration loop and removes the end-line UI.
        /// </summary>
        void OnDisable()
        {
            // if we get out of race, at least save profile.
            if (Globals.GameType == GameType.MultiPlayer)
            {
                Globals.Profile.Save(false);
            }
            StopAllCoroutines();

            if (_endLineUi != null)
                Destroy(_endLineUi.gameObject);

            // Fade out game sfx if ended normally
            if (Globals.GameType == GameType.MultiPlayer)
                JServices.Get<IMusicManager>().FadeSFX(false);
        }
    }
}
