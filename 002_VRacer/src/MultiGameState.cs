/// <summary>
/// Lists stages of a multiplayer game, from lobby through loading, start line and race.
/// </summary>
public enum MultiGameState {
	Disconnected,
	Lobby,
	Loading,
	StartLine,
	Race,
	Finished
}
