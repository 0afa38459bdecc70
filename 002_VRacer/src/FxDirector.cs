/*
 * Holds a timeline stopped until Unfold plays it. After delay seconds, it pushes stateToPush onto
 * the "ui" state machine and disables the director.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Playables;

/// <summary>
/// Use to play a timeline inside a state and return to another one
/// </summary>
public class FxDirector : MonoBehaviour 
{
    public PlayableDirector director;
    public float delay = 1f;
    public string stateToPush = "main.selectMode";
    
    void Awake()
    {
        if (director == null)
            director = GetComponent<PlayableDirector>();
    }

    void Start()
    {        
        // The graph is evaluated once before stopping. The component then disables itself until
        // Unfold turns it back on.
        director.playableGraph.Evaluate();
        director.Stop();
        enabled = false;
    }

    public void Unfold()
    {
        enabled = true;
        StartCoroutine(DoUnfold());
    }

    IEnumerator DoUnfold()
    {
        director.Play();
        yield return new WaitForSeconds(delay);
        // With an empty state name no state is pushed, but the director is still disabled.
        if (!string.IsNullOrEmpty(stateToPush))
            JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").PushState(stateToPush);
        director.enabled = false;
    }
}
