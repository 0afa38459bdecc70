/*
 * Shows a newly unlocked track. It looks the track up by the unlockable's first data entry, puts
 * the track name in place of "$" in the message and sets up the toggle. If the track has a
 * minimap, it builds that under root and disposes of it on destroy.
 */
using UnityEngine;
using VRacer.UI.View;

public class UIResult_Unlock_Track : UIResult_Unlock_Base {

	public UITrackToggle toggle;
	VRacer.UI.View.TrackMinimap _minimap;

	void Start() {
		var trackData = Globals.TrackDescData.GetTrackById( unlockable.data[ 0 ].ToString() );
		
		label.text = Localized.Replace( "$", trackData.name );

		toggle.Init( trackData, true, "" );

		if ( trackData.minimap != null ) {
			var minimapInstance =  Instantiate( trackData.minimap );
			_minimap = minimapInstance.GetComponent<VRacer.UI.View.TrackMinimap>();
			_minimap.Init( root, trackData.reverse );
		}
	}

    private void OnDestroy()
    {
        // The bool cast uses Unity's object check, so a destroyed minimap is skipped.
        if((bool)_minimap)
        {
			_minimap.Dispose();
        }
    }
}
