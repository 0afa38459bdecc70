/// <summary>
/// Chooses how height is handled; WorldUpAxis and RelativeSurface alias WorldUp and FollowTrack.
/// </summary>
public enum TrackHeightMode {
	FollowTrack,
	WorldUp,
	AbsoluteHeight,
	WorldUpAxis = WorldUp,
	RelativeSurface = FollowTrack
}
