/*
 * On enable, hides its own object when the filter doesn't match the current arcade mode, or when
 * the current server type is listed in excludeFrom.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIArcade : MonoBehaviour 
{
	public enum ArcadeFilter
	{
		ArcadeOnly,
		NotInArcade
	}

	public ArcadeFilter condition;
	
	public List<ServerType> excludeFrom = new List<ServerType>();
	
	private void OnEnable()
	{
		if( (JMonoSingleton<ArcadeManager>.Instance.IsArcade && condition == ArcadeFilter.NotInArcade)
			|| (!JMonoSingleton<ArcadeManager>.Instance.IsArcade && condition == ArcadeFilter.ArcadeOnly))
		{
			gameObject.SetActive( false );
			return;
		}

		if ( excludeFrom.Contains( Globals.ServerType ) ) {
			gameObject.SetActive( false );
		}
	}
}
