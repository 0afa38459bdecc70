/// <summary>
/// The comments on the values give each state's phase.
/// </summary>
public enum MultiPlayerState {
	Disconnected,
	InLobby, // bike choser
	LoadingAndRacing,
	Preparing, // race loading finished, receive ghosts info
	Ready, // received ghosts, hit ready
	Racing,
	Disqualified, // eliminator
	Arrived, // finished 
	LoadingAndSpectating,
}
