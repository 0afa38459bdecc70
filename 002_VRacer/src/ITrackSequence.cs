/*
 * Describes a whole track that turns a distance along it plus an offset into a world position, or
 * places a transform there. Optional arguments default to a side of 2, zero height and false
 * flags, so callers pass them only to change height or up-axis handling.
 */
using UnityEngine;

public interface ITrackSequence {
	float Length { get; }
	float FurnitureWallColliderSpacing {
		get;
	}
	float TrackHeight { get; }
	Vector3 WorldPosition (float lengthOnTrack, Vector3 offset, float side = 2f);
	Vector3 WorldPosition (float lengthOnTrack, Vector3 offset, Vector3 worldUpOffset, bool absoluteHeight = false, float height = 0f, float side = 2f);
	void PositionAndOrientationFromBuiltTrack (Transform tr, float t, Vector3 offset, bool worldUp = false, bool absoluteHeight = false, float height = 0, float side = 2f);
}
