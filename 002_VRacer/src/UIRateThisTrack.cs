/*
 * Lets the player rate a custom track with star buttons and submits any change when the panel
 * closes. On a built-in track the panel hides itself. On a custom track it loads the stored rating
 * and fills the image by rating over five.
 */
using UnityEngine;
using UnityEngine.UI;
using VRacer.Server;

public class UIRateThisTrack : MonoBehaviour 
{
	public Image rating;
	int _initialRating, _updatedRating;

	void Start() {
		var buttons = rating.GetComponentsInChildren<Button>();
		for ( int i = 0; i < buttons.Length; i++ ) {
			// The copy gives each closure its own value; the loop variable itself is shared by all
			// the closures. Button i rates i + 1 stars.
			int starCount = i + 1;
			buttons[ i ].onClick.AddListener( () => { Rate( starCount ); } );
		} 
	}

	void OnEnable() {
		if ( Globals.GameContext.IsCustomTrack == false ) {
			gameObject.SetActive( false );
			return;
		}

		_initialRating = Globals.Profile.GetRating( Globals.GameContext.trackId );
		_updatedRating = _initialRating;
		Refresh();	
	}

	void OnDisable() {
		if ( _initialRating != _updatedRating ) {
			Globals.Profile.Rate( Globals.GameContext.trackId, _updatedRating );
			// The server gets the difference, so going from 2 to 5 sends +3. It also gets a flag
			// for whether the initial rating was 0.
			JServices.Get<INodeServer>().RateCustomTrack( Globals.GameContext.trackId, _updatedRating - _initialRating, _initialRating == 0 );
		}
    }

	void Refresh() {
		rating.fillAmount = _updatedRating / 5f;
    }

	public void Rate( int starCount ) {
		_updatedRating = starCount;
		Refresh();
    }
}
