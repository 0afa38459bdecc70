using System.Collections.Generic;
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace VRacerStart
{
    /// <summary>
    /// Mine attack (the quick race's neon mode), beside the main bike: the race state that spawns
    /// the gates, walls and mines ahead of the bike, counts down the time the gates and checkpoints
    /// extend, scores the combos and upgrades the bike (MineAttackRaceState, its tuning in
    /// Settings/MineAttack.json), and its HUD in place of the race's laps and places. It follows
    /// the bike with the in-race windows, from the start of the race to its end.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The gear settings of a league above the 250cc (the weekly challenge's leagues, mine
        /// attack's bike upgrade from the 250 to the 600): the 250cc's, with the fields its file
        /// changes.
        /// </summary>
        private static GearSettingsData League(string path)
        {
            GearSettingsData gears = Object.Instantiate(Load<GearSettingsData>("Settings/GearSettings"));
            JsonUtility.FromJsonOverwrite(Load<TextAsset>(path).text, gears);
            return gears;
        }

        private static void BuildMineAttack()
        {
            Transform anchor = Object.FindObjectOfType<InGamePauseController>().uiAnchor;
            GameObject go = New("MineAttack", anchor);
            Add<StateActivated>(go, s =>
            {
                s.stateMachine = "game";
                s.statePattern = new ListeningToStates { states = "racing,endofrace", searchPattern = StateSearchPattern.OnlyThisState };
                // on through the race's end: not switched off and on as the game passes from one state to the next
                s.activateOnLateUpdate = true;
            });
            MineAttackSettings settings = Load<MineAttackSettings>("Settings/MineAttack");
            settings.pickupRow = EngineHost.Asset(() => Add<PickupRow>(New("GateRow"), r => r.data = new PickupNodeData { pickupType = new List<Pickup>() }).gameObject).GetComponent<PickupRow>();
            // the replays spawn the rows the run recorded from the same template
            Object.FindObjectOfType<PickupManager>().pickupRow = settings.pickupRow;
            MineAttackRaceState state = Add<MineAttackRaceState>(go, m =>
            {
                m.settings = settings;
                m.checkpointTemplate = EngineHost.Asset(() => New("Checkpoint")).transform;
                m.greenGateFx = EngineHost.Asset(() => New("GreenGateFx")).transform;
                m.redGateFx = EngineHost.Asset(() => New("RedGateFx")).transform;
                // the placeholder ring's radius: the gates may stand on all of it
                m.minRadiusForSpawning = RingRadius - RoadHalfWidth;
            });

            GameObject hud = NewUI("HUD", go.transform);
            Add<Canvas>(hud);
            Transform dashboard = anchor.Find("Dashboard");
            Add<MineAttackHUD>(hud, h =>
            {
                h.controller = state;
                h.countdownTimer = Add<Image>(NewUI("Countdown", hud.transform));
                h.timer = HudText(hud.transform, "Time");
                h.totalScore = HudText(hud.transform, "Score");
                h.targetScore = HudText(hud.transform, "Target");
                h.targetMedal = Add<Image>(NewUI("TargetMedal", hud.transform));
                h.medals = new Sprite[3];
                h.gateCombo = HudText(hud.transform, "GateCombo");
                h.mineCombo = HudText(hud.transform, "MineCombo");
                h.powerBar = Add<Image>(NewUI("Power", hud.transform));
                h.extraTimeContainer = HudPopups(hud.transform, "ExtraTime");
                h.extraScoreContainer = HudPopups(hud.transform, "ExtraScore");
                h.lowTimeColor = Color.yellow;
                h.criticalTimeColor = Color.red;
                // the laps, places and race time say nothing in a run against the clock
                h.toHideInMineAttack = new[] { dashboard.Find("Lap").gameObject, dashboard.Find("Position").gameObject, dashboard.Find("Racers").gameObject, dashboard.Find("Time").gameObject };
                h.toShowInMineAttack = new GameObject[0];
            });
        }

        private static Text HudText(Transform parent, string name)
        {
            return Add<Text>(NewUI(name, parent));
        }

        /// <summary>The time or points just won, rising and fading: a template the HUD copies.</summary>
        private static Transform HudPopups(Transform parent, string name)
        {
            GameObject go = NewUI(name, parent);
            GameObject popup = NewUI("Popup", go.transform);
            Add<Text>(popup);
            Add<CanvasGroup>(popup);
            Add<UINeonPoints>(popup);
            return go.transform;
        }
    }
}
