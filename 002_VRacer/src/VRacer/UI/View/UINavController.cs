using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using VRacer.DataModel;

namespace VRacer.UI.View
{
    [System.Serializable]
    public struct ButtonDefinition
    {
        public enum ArcadeFilter
        {
            Always,
            ArcadeOnly,
            NotInArcade
        }

        // In arcade mode, some functionality are not available so hide them from the player
        private bool ArcadeTest()
        {
            if (arcadeCondition != ArcadeFilter.Always)
            {
                // Only ArcadeOnly and NotInArcade reach here; each rejects the opposite mode, so
                // Always passes in either mode.
                if (JMonoSingleton<ArcadeManager>.Instance.IsArcade && arcadeCondition == ArcadeFilter.NotInArcade)
                    return false;
                if (!JMonoSingleton<ArcadeManager>.Instance.IsArcade && arcadeCondition == ArcadeFilter.ArcadeOnly)
                    return false;
            }

            return true;
        }

        public enum DisplayState
        {
            Always,                     // always available
            OnlyWhenGamesparkOn,        // Show only when gamespark is on (duh!)
            OnlyWhenPhotonOn,           // Show only when photon is on (hence gamespark too so we check here as well)
            Beginner,                   //	Player is beginner
            NonBeginner,                //	Do not show if player is beginner
            EditorOnly,                 //	useful only in editor
            DebugMode,                  //	Show only if debug mode is active
            ComingSoon,                  // Something cool is coming here. Keep it for later somebody!
            Never
        }

        /// <summary>
        /// Checked once per button when the panel is enabled, so a change in connection, xp or
        /// arcade mode shows only after the next enable.
        /// </summary>
        public bool     ShouldDisplay
        {
            get
            {
                switch (displayCondition)
                {
                    case DisplayState.Always:       return true;
                    // Online entries also require xp above zero, so a new player never sees them
                    // even when connected.
                    case DisplayState.OnlyWhenGamesparkOn: return ArcadeTest() && Globals.Profile.raceHistory.xp>0 && JMonoSingleton<ServerManager>.Instance.ConnectionState == ServerManager.OnlineState.Online;
                    // Photon must be ready and the server state Online; either alone hides the
                    // button.
                    case DisplayState.OnlyWhenPhotonOn:    return ArcadeTest() && Globals.Profile.raceHistory.xp > 0 && Photon.Pun.PhotonNetwork.IsConnectedAndReady && JMonoSingleton<ServerManager>.Instance.ConnectionState == ServerManager.OnlineState.Online;
                    // Beginner buttons stay visible in arcade mode whatever the xp, and they skip
                    // the arcade filter.
                    case DisplayState.Beginner:     return Globals.Profile.raceHistory.xp == 0 || JMonoSingleton<ArcadeManager>.Instance.IsArcade;
                    // ComingSoon shows for experienced players outside arcade and ignores
                    // arcadeCondition.
                    case DisplayState.ComingSoon:   return Globals.Profile.raceHistory.xp > 0 && !JMonoSingleton<ArcadeManager>.Instance.IsArcade;
                    case DisplayState.NonBeginner:  return ArcadeTest() && Globals.Profile.raceHistory.xp > 0;
                    case DisplayState.EditorOnly:   return Application.isEditor;
                    case DisplayState.DebugMode:    return JMonoSingleton<DebugManager>.Instance.PressedDEB;
                    case DisplayState.Never:        return false;
                }

                // Reached only by values outside the enum, which then display.
                return true;        // default
            }
        }

        public string label;
        public string state;
        public Texture2D img;
        public DisplayState displayCondition;
        public ArcadeFilter arcadeCondition;
    }

    //
    //  A controller to generate buttons to navigate to states according to constraints on player level, connectivity and state, or arcade mode.
    //  Using a simple data structure here to speed up work. Page is usually referenced in another state machine hence,
    //  it has to be manually referenced.
    //
    public class UINavController : MonoBehaviour
    {
        public Transform                    buttonTemplate;
        /// <summary>
        /// Buttons are added in list order, so the list order is the on-screen order.
        /// </summary>
        [TooltipAttribute("Each item is the name followed by the state to push, with |")]public List<ButtonDefinition> buttons;
        public UIInstructions instructionsLabel;

        public bool resetToQuickRace;

        void OnEnable()
        {
            // Clears the shared main panel before rebuilding, so buttons from a previous enable do
            // not pile up.
            JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();

            // Set before the buttons are built so every state pushed from this page starts from a
            // quick free-for-all race.
            if( resetToQuickRace )
            {
                Globals.GameContext.gameMode    = GameMode.FreeForAll;
                Globals.GameType                = GameType.QuickRace;
            }

            // loop to display according to context.
            foreach (var b in buttons)
            {
                if (b.ShouldDisplay)
                {
                    var btn = JMonoSingleton<UICoreController>.Instance.mainPanel.AddNavButton(b, buttonTemplate);
                    LockByRank rk = btn.GetComponentInChildren<LockByRank>();
                    // The unlock rank is looked up by the button's state name, so that name must
                    // match what the unlock manager knows.
                    if (rk) rk.Init(JMonoSingleton<UnlockManager>.Instance.GetModeUnlockRank(b.state));

                    // Hover listeners are attached only when a label exists; OnEnter and OnExit
                    // assume it is set.
                    if (instructionsLabel)
                    {
                        var listener = btn.GetComponent<Meltetor.UI.UIEvents>();
                        listener.onPointerEnter.AddListener(() => OnEnter(btn));
                        listener.onPointerExit.AddListener(() => OnExit(btn));
                    }
                }
            }
        }

        void OnDisable()
        {
            if (instructionsLabel)
                instructionsLabel.gameObject.SetActive(false);
        }

        void OnEnter(Transform t)
        {
            var sc = t.GetComponent<UIStateController>();
            // Reads the state from the spawned button's UIStateController, which must be on the
            // template's root.
            instructionsLabel.state = sc.stateToPush;
            instructionsLabel.gameObject.SetActive(true);
        }

        void OnExit(Transform t)
        {
            instructionsLabel.gameObject.SetActive(false);
        }
    }
}
