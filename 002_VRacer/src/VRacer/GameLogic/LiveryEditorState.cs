/*
 * On enable, waits for the end of the frame, then unloads the current track; in the unload
 * callback it hides the garage's displayed livery, regenerates the main bike, spawns the livery
 * tools at the VR camera and starts editing the selected livery on the selected model. On disable
 * it undoes this: it clears the passthrough request, shows the garage livery again, stops editing
 * if the livery service exists and destroys the tools. _garage is set only in the unload callback,
 * so OnDisable may find it still null.
 */
using System;
using System.Collections;
using UnityEngine;

namespace VRacer.GameLogic
{
	public class LiveryEditorState : JMonoBehaviour 
	{
        public GameObject liveryTools;

        private GameObject _liveryTools;
        private GarageState _garage;

        void OnEnable()
		{
            StartCoroutine(Wait(Prepare));
        }

        /// <summary>
        /// Runs the callback one frame later, at end of frame.
        /// </summary>
        IEnumerator Wait(Action callback)
        {
            yield return new WaitForEndOfFrame();
            callback();
        }

        void Prepare()
        {
            JMonoSingleton<TrackManager>.Instance.Unload(() =>
            {
                _garage = GetComponentInParent<GarageState>();
                // Editing starts only when a livery is selected; otherwise _liveryTools stays null
                // and OnDisable skips the destroy.
                if(_garage.SelectedLivery != null)
                {
                    _garage.DisplaySelectedLivery(false);

                    Globals.MainBike.GetComponent<BikeFade>().GenerateMainBike();

                    _liveryTools = GameObject.Instantiate(liveryTools,
                        Meltetor.VR.VRMainCamera.Main.transform.position, Quaternion.identity);

                    // The projector is pointed at the selected model so decals land on it.
                    _liveryTools.GetComponentInChildren<Livery.DecalProjector>().target =
                        _garage.SelectedModel.transform;
                    JServices.Get<Livery.ILiveryService>().EditComposition
                        (_garage.SelectedModel, _garage.SelectedLivery);
                }
            });
        }

        void OnDisable()
		{
            JServices.Get<Meltetor.IPassthrough>().PassthroughWanted = false;
            if(_garage != null)
                _garage.DisplaySelectedLivery(true);

            if (JServices.Exists<Livery.ILiveryService>())
                JServices.Get<Livery.ILiveryService>().StopEditing();

            if (_liveryTools != null )
                Destroy(_liveryTools.gameObject);
        }
    }
}
