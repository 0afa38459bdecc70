/*
 * Lets a replay camera process a given tracked transform.
 */
using UnityEngine;

public interface IReplayCamera {
	void Process(Transform trackedObject);
}
