/*
 * Describes one piece of track sampled by parameter t for position and direction vectors, with
 * roll and slope derivatives at its ends.
 */
using UnityEngine;

public interface ITrackSegment {
	Vector3 Position (float t);
	Vector3 Forward (float t);
	Vector3 Up (float t);
	Vector3 Right (float t);
	float Length { get; }

	float InRoll { get; set; }
	float OutRoll { get; set; }

	void SetSlopeInDerivative (float d);
	float SlopeOutDerivative { get; }

	float RollVerticalOffset (float t);
}
