/*
 * On each enable, activates every listed object if the current GameType is in types, and
 * deactivates them all otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class DashBoardGameTypeDependent : MonoBehaviour
{
	public List<GameType> types;
	public List<GameObject> toShow;

	void OnEnable()
	{
		var b = types.Contains(Globals.GameType);
		foreach (var v in toShow)
		{
			v.SetActive(b);
		}
	}
}
