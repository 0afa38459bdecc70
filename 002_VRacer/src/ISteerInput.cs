/*
 * Exposes a steering value, a settable current value, and its range as a Vector2.
 */
using UnityEngine;

public interface ISteerInput {
	float Steer {
		get;
	}

	float CurrentValue {
		get;
		set;
	}

	Vector2 Range { get; }
}
