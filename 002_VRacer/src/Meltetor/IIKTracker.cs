/*
 * Clears tracking data or fills it from a remote player's state.
 */
namespace Meltetor {

public interface IIKTracker {
	void Clear ();
	void Fill (PlayerRemoteState remoteState);
}

}
