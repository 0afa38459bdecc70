/*
 * Describes a director view that picks a Cinemachine virtual camera through Refresh and carries
 * post-effect settings.
 */
using Cinemachine;

public interface IDirectorView {
	CinemachineVirtualCamera Refresh (int nearest);
	CinemachineVirtualCamera Current { get; }
	bool EnablePostFx {get; set; }
	VCamPostFx PostInfo { get; }
	bool inRace { get; }
	string Name { get; set; }
}
