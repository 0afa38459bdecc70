/*
 * Shared loading sequence for the loading states. FadeOut cancels the lap timer, moves the ui
 * state machine to its parent state if the current ui state is listed, and fades out. Once the
 * fade completes it sets the view camera, lets the subclass fill the game context, pushes
 * uiStateToPush unless it is empty, and asks TrackManager to load the context's track with
 * OnTrackLoaded as callback. Subclasses call OnTrackLoaded through base: it starts asynchronous
 * light probe tetrahedralization, warms up the shader collections, builds track speeds from gear
 * settings, initializes start grid positions and applies shadow settings.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using VRacer.UI.View;
using Meltetor.VR;
using Meltetor.StateMachines;

namespace VRacer.GameLogic
{
    public class LoadingStateCommon : JMonoBehaviour
    {
        public List<string> uiStatesToLeaveBeforeLoading;
        public List<ShaderVariantCollection> shaderCollections;
        public string uiStateToPush = "none";

        protected void FadeOut()
        {
            Timer.animationSpeed = 1f;
            JMonoSingleton<TimeManager>.Instance.CancelLapTimer();

            string uiState = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").CurrentStateId;
            // Only the listed ui states are left before loading; any other ui state stays as it
            // is.
            if (uiStatesToLeaveBeforeLoading.Contains(uiState))
                JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushParentState();

            Fades.FadeOut(1f, () =>
            {
                RefreshWhenInView.mainView = Globals.Camera;
                FillGameContext();

                if(!string.IsNullOrEmpty(uiStateToPush))
                    JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState(uiStateToPush);

                // OnTrackLoaded runs only when TrackManager invokes it after the load.
                JMonoSingleton<TrackManager>.Instance.LoadTrack(Globals.GameContext.trackId, OnTrackLoaded);
            });
        }

        /// <summary>
        /// Called to initialize GameContext with values related to the game to be played
        /// </summary>
        protected virtual void FillGameContext()
        {
        }

        protected virtual void OnTrackLoaded()
        {
            LightProbes.TetrahedralizeAsync();

            var then = DateTime.Now;

            // init by priming variants
            int sv = 0;
            int vc = 0;
            foreach (var c in shaderCollections)
            {
                sv += c.warmedUpVariantCount;
                vc += c.variantCount;
                c.WarmUp();
            }

            Globals.Track.BuildSpeedFromGearSettings(Globals.CurrentGearSettings);
            // Subclasses call base before GetStartGridPosition, so the grid is initialized by the
            // time they place bikes.
            Globals.Track.InitStartGridPosition();
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.SetShadows();
        }
    }
}
