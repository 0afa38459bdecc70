/// <summary>
/// Lists the server or platform backends the game can run against.
/// </summary>
public enum ServerType {
	Local,
	Steam,
	OculusPCVR,
	ZMVR,
	PSVR,
	Quest,
	QuestPC,
	Poc,
	ZENTEFEN
}
