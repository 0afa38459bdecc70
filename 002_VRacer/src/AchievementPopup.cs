/*
 * Attaches to a GameObject, and its Start and Update hooks run no code.
 */
using UnityEngine;

public class AchievementPopup : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
