/*
 * Immediate-mode debug menu where a tester types a track id, lap count and opponent count and
 * picks a game mode, redrawn on every GUI pass. Pressing Start fades out; the fade callback then
 * copies the counts into the global game context and refreshes the UI controller. It then pushes
 * the loading state on the "game" machine and an empty "none" state on the "ui" machine.
 */
using DG.Tweening;
using UnityEngine;
using Meltetor.StateMachines;
using VRacer.UI.View;

[RequireComponent(typeof(StateActivated))]
public class DummyGameSelectState : MonoBehaviour
{
    public int lapCount = 1;
    public int opponentCount = 5;

    void OnGUI()
    {
        GUILayout.Label("TrackId");
        JMonoSingleton<UICoreController>.Instance.selectedTrack.Value =  GUILayout.TextField(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string);
        GUILayout.Label("Laps");
        // Each pass parses the field text back with int.Parse, which throws on any text that is
        // not an integer.
        lapCount = int.Parse(GUILayout.TextField(lapCount.ToString()));
        GUILayout.Label("Opponents");
        opponentCount =  int.Parse(GUILayout.TextField(opponentCount.ToString()));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("TimeTrial"))
        {
            Globals.GameMode = GameMode.TimeTrial;
        }
        if (GUILayout.Button("Combat"))
        {
            Globals.GameMode = GameMode.Combat;
        }
        if (GUILayout.Button("FreeRide"))
        {
            Globals.GameMode = GameMode.FreeForAll;
        }
        GUILayout.EndHorizontal();
        GUILayout.Label("GameMode=" + Globals.GameMode);

        if (GUILayout.Button("Start"))
        {
            // The context is written only after the one-second fade finishes, not when the button
            // is pressed.
            Fades.FadeOut(1, () =>
            {
                Globals.GameContext.lapCount = lapCount;
                Globals.GameContext.aiCount = opponentCount;
                JMonoSingleton<UICoreController>.Instance.RefreshGameContext();

                JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("loading");
                JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("none");
            }, false);
            // The menu hides itself at once, before the fade callback runs.
            gameObject.SetActive(false);
        } 
    }
}
