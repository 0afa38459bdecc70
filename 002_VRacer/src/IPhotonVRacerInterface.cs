/// <summary>
/// Holds flags for spectating a race and spectating while waiting.
/// </summary>
public interface IPhotonVRacerInterface {
	bool Spectator {get; set;}
	bool SpectacteWhileWaiting { get; set; }
}
