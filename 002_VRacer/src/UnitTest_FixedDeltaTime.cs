/*
 * Each fire press moves to the next entry in rate, wrapping to the start, and sets the physics
 * step from that rate.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitTest_FixedDeltaTime : MonoBehaviour
{
	public List<int> rate;

	public int index;

	public int currentRate;

	private void Update()
	{
		if (JMonoSingleton<InputProxy>.Instance.PressFire())
		{
			index++;
			index %= rate.Count;
			currentRate = rate[index];
			// A rate of 50 gives a fixedDeltaTime of 0.02 s.
			Time.fixedDeltaTime = 1f / (float)rate[index];
		}
	}
}
