/*
 * Shows the unfinished achievements while this object is enabled. Enabling clears the main panel,
 * adds one entry per unfinished achievement under the container, and shows the list. Disabling
 * hides the list and destroys every entry.
 */
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

public class AchievementState : MonoBehaviour {

	public GameObject verticalList;
	public AchievementLevelDisplay level;
	public Transform container;
	public AchievementController template;

	void OnEnable() {
		level.gameObject.SetActive( true );
		JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();

		foreach ( var a in JMonoSingleton<AchievementManager>.Instance.Unfinished ) {
			Instantiate( template, container ).Init( a );
		}

		verticalList.SetActive( true );
	}

	void OnDisable() {
		level.gameObject.SetActive( false );
		verticalList.SetActive( false );

		// Destroy only takes effect at the end of the frame, so each child is detached first to
		// lower childCount right away; without that, this loop would never end.
		while ( container.childCount > 0 ) {
			var c = container.GetChild( 0 );
			c.SetParent( null );
			Destroy( c.gameObject );
		}
	}
}
