/*
 * Gives buttons access to a named state machine (by default "ui") from the StateManager; each
 * public method makes one move on it. Push, pop, parent and first-child moves first call PinState
 * on the stateMachineToPin machine, if that name is set. Pinned-state and sibling moves don't pin.
 */
using System;
using UnityEngine;
using Meltetor.StateMachines;

public class UIStateController : MonoBehaviour
{
    public string stateMachine = "ui";
    public string stateToPush;
	public string stateMachineToPin;

    private void Awake()
    {
      // Lowercased once here, so the pushed id is always lower case. An empty value stays empty,
      // and PushState catches it.
      stateToPush = stateToPush.ToLower();
    }

    void Pin() {
    	if ( !string.IsNullOrEmpty( stateMachineToPin ) )
    		JMonoSingleton<StateManager>.Instance.GetStateMachine( stateMachineToPin ).PinState();
	}

    public void PushState()
    {
        if( string.IsNullOrEmpty( stateToPush ) ) {
            Debug.LogWarning( "Button doesn't have a state to push: " + name + " parent=" + transform.parent.name );
            return;
        }

		Pin();
        JMonoSingleton<StateManager>.Instance.GetStateMachine(stateMachine).PushState( stateToPush );
    }

    public void PopState()
    {
		Pin();
		JMonoSingleton<StateManager>.Instance.GetStateMachine(stateMachine).PopState();
    }

	public void PushPinnedState()
    {
		JMonoSingleton<StateManager>.Instance.GetStateMachine(stateMachine).PushPinnedState();
	}
	
	public void PushParentState()
    {
		Pin();
		JMonoSingleton<StateManager>.Instance.GetStateMachine(stateMachine).PushParentState();
	}

    public void PushFirstChildState()
    {
		Pin();
		JMonoSingleton<StateManager>.Instance.GetStateMachine(stateMachine).PushFirstChildState();
	}

    public void PushNextSiblingState()
    {
		JMonoSingleton<StateManager>.Instance.GetStateMachine(stateMachine).PushNextSiblingState();
	}

    public void PushPreviousSiblingState()
    {
		JMonoSingleton<StateManager>.Instance.GetStateMachine(stateMachine).PushPreviousSiblingState();
	}
    
}
