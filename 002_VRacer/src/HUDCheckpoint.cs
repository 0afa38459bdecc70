/*
 * While enabled, shows the time split against a ghost bike every two seconds. The two static
 * fields must be set before enabling, and they are reset on disable, so each showing needs them
 * set again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HUDCheckpoint : MonoBehaviour
{
	public Text checkPointTime;
	public static string timeSplitOpponentName = "";
	public static BikeAnimationController ghostForTimeSplits;
	void OnEnable()
	{
		checkPointTime.text = "";
		if (ghostForTimeSplits != null) StartCoroutine(DisplaySplits());
        if (!string.IsNullOrEmpty(timeSplitOpponentName))
        {
			// The name gets its ': ' separator once per enable, and the reset in OnDisable keeps
			// separators from piling up.
			timeSplitOpponentName += ": ";
        }
	}

	private void OnDisable()
	{
		ghostForTimeSplits = null;
		timeSplitOpponentName = "";
	}

	IEnumerator DisplaySplits()
	{
		checkPointTime.text = "";
		while (true)
		{
			yield return new WaitForSeconds(2);
			var dt = ghostForTimeSplits.GetTimeSplit(TimeManager.Instance.CurrentRaceTime, Globals.MainBike.progress.CurrentSegmentIncludingLap);
			// A positive split shows red, and zero or negative shows green; the loop ends when
			// disabling the object stops the coroutine.
			checkPointTime.color = dt > 0 ? Color.red : Color.green;
			checkPointTime.text = timeSplitOpponentName + Timer.DisplayDeltaTime(dt);
		}
	}
}
