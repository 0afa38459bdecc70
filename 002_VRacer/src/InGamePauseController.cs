using System;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

/// <summary>
/// Follows the bike during a race and holds the in-race windows (uiAnchor) and the pause window.
/// The pause input (the input proxy's pause when the rider's input sets one, else the menu button
/// of the controllers, or Escape) toggles the pause while EnablePause is set, in a race (the game
/// states from the start line to the finish): time stops, the pause window shows and OnPause
/// fires. Abort leaves the race through the game state machine's abort state, then restarts it or
/// goes back to the menu (a training, not finished, back to its race or its start).
/// </summary>
public class InGamePauseController : JMonoBehaviour
{
    public Transform uiAnchor;
    public GameObject pauseWindow;
    public string abortState = "abortrace";

    public bool EnablePause { get; set; } = true;
    public bool Paused { get; private set; }

    public event Action OnPause;

    private static readonly string[] RaceStates = { "startline", "startrace", "racing" };

    private bool _pauseHeld;

    private void OnEnable()
    {
        if (pauseWindow)
        {
            pauseWindow.SetActive(false);
        }
    }

    private void OnDisable()
    {
        if (Paused)
        {
            TogglePause();
        }
    }

    private void Update()
    {
        bool held = InputProxy.Exists && InputProxy.Instance.PressPause != null ? InputProxy.Instance.PressPause() : VRInput.GetTrigger(VRInput.Button.Start)?.IsDown() == true;
        held |= Input.GetKey(KeyCode.Escape);
        if (EnablePause && held && !_pauseHeld && Array.IndexOf(RaceStates, JMonoSingleton<StateManager>.Instance.GetStateMachine("game").CurrentStateId) >= 0)
        {
            TogglePause();
        }
        _pauseHeld = held;
    }

    private void LateUpdate()
    {
        if (Globals.MainBike != null)
        {
            transform.SetPositionAndRotation(Globals.MainBike.transform.position, Globals.MainBike.transform.rotation);
        }
    }

    public void TogglePause()
    {
        Paused = !Paused;
        Time.timeScale = Paused ? 0f : 1f;
        AudioListener.pause = Paused;
        if (pauseWindow)
        {
            pauseWindow.SetActive(Paused);
        }
        if (Paused)
        {
            OnPause?.Invoke();
        }
    }

    public void Abort(bool restart)
    {
        if (Paused)
        {
            TogglePause();
        }
        Globals.restart = restart;
        // a training left this way is not finished: it starts again, from its race (restart) or
        // from its first lesson (quit)
        StateMachine training = JMonoSingleton<StateManager>.Instance.GetStateMachine("training");
        if (training.CurrentStateId != "none")
        {
            training.PushState(restart ? "beginrace" : "none");
        }
        JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState(abortState);
    }
}
