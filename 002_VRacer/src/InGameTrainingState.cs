/*
 * Drives the in-race training tutorial from the "training" state machine. On enable, the component
 * switches itself off if that machine is in "none". Otherwise it spawns the training UI on the
 * bike's anchor, listens to the machine and moves it to the next sibling state. Each state it
 * enters reveals a localized message, sets which navigation buttons show, and starts game actions
 * for the calibrate, endrace and race states. While enabled, Update scales the AI transmission
 * with race progress. Disabling removes the UI and resets the transmission to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;

public class InGameTrainingState : MonoBehaviour, IStateListener {

	public InGamePauseController motoFollower;
	public Vector2 transmissionIncreaseRange = new Vector2( 0.5f, 1.5f );
	public Transform ui;
	Transform _ui;

	StateMachine _sm;

	public List<string> statesWhereNextIsHidden;

	TextRevealer _trainingMessage;
	Button _previous;
	Button _next;
	Calibration _cBox;

	void OnEnable() {
		_sm = JMonoSingleton<StateManager>.Instance.GetStateMachine( "training" );
		if ( _sm.CurrentStateId == "none" ) {
			gameObject.SetActive( false );
			return;
		}

		_cBox = Globals.MainBike.GetComponent<Calibration>();

		_ui = Instantiate( ui, motoFollower.uiAnchor );
		_trainingMessage = _ui.transform.GetComponentInChildren<TextRevealer>( true );
		var buttons = _ui.GetComponentsInChildren<Button>();
		// This assumes the spawned UI holds at least two Buttons, with Previous found first and
		// Next second.
		_previous = buttons[ 0 ];
		_next = buttons[ 1 ];

		_sm.AddListener( this );
		_sm.PushNextSiblingState();
	}

	void Update() {
		// Maps progress inside transmissionIncreaseRange to 0..1. With the default 0.5..1.5,
		// progress 1.0 gives p 0.5 and a transmission of 0.75. Progress below 0.5 gives 0.5, and
		// progress above 1.5 gives 1.
		float p = ( Mathf.Clamp( Globals.MainBike.progress.NormalizedProgress, transmissionIncreaseRange.x, transmissionIncreaseRange.y ) - transmissionIncreaseRange.x ) / ( transmissionIncreaseRange.y - transmissionIncreaseRange.x );

		Globals.MainBike.Gears.aiTransmission = Mathf.Lerp( 0.5f, 1f, p );
	}

	void OnDisable() {
		_sm.RemoveListener( this );
		if ( _ui != null )
			Destroy( _ui.gameObject );

		Globals.MainBike.Gears.aiTransmission = 1f;
	}

	public void OnEnterState( SingleState state ) {
		// Cancels a DelayedNext left over from a calibrate state, so it cannot show Next again
		// later.
		StopAllCoroutines();
		// Shown again after the race hid it, for the end of the race's message.
		_ui.gameObject.SetActive( true );
		_trainingMessage.gameObject.SetActive( true );


		_trainingMessage.Reveal( JMonoSingleton<LocalizationManager>.Instance.Get( "training." + state.Id ) );
		// Previous is hidden on the first state and on the state that directly follows beginrace.
		_previous.gameObject.SetActive( state.Previous != null && state.Previous.Id != "beginrace" );
		// Next is hidden only when the state is listed and the game runs in VR.
		_next.gameObject.SetActive( statesWhereNextIsHidden.Contains( state.Id ) == false || VRInput.isVR == false );

		// Force end race
		if ( _sm.CurrentStateId == "endrace" ) {
			JMonoSingleton<StateManager>.Instance.GetStateMachine( "game" ).PushState( "abortrace" );
		}

		if ( _sm.CurrentStateId == "calibrate" ) {
			_cBox.enabled = true;
			// Subscribing on calibrate and unsubscribing on any other state keeps OnDidCalibrate
			// from advancing the machine outside calibration.
			_cBox.OnDidCalibrate += OnDidCalibrate;
			StartCoroutine( DelayedNext() );
		} else {
			_cBox.OnDidCalibrate -= OnDidCalibrate;
		}

		if ( _sm.CurrentStateId == "race" ) {
			JMonoSingleton<StateManager>.Instance.GetStateMachine( "game" ).PushState( "startrace" );
			_ui.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Keeps Next hidden for the first five seconds of calibration, then shows it.
	/// </summary>
	IEnumerator DelayedNext() {
		_next.gameObject.SetActive( false );
		yield return new WaitForSeconds( 5f );
		_next.gameObject.SetActive( true );
	}

	void OnDidCalibrate() {
		StopAllCoroutines();

		// Advances only if calibration is still the current state.
		if ( _sm.CurrentStateId == "calibrate" ) {
			_sm.PushNextSiblingState();
		}
	}

	[ContextMenu( "SetNext" )]
	void SetNext() {
		_sm.PushNextSiblingState();
	}
}
