/// <summary>
/// A replay record for a pickup row that copies the row's data during recording and writes it back
/// onto the row during replay.
/// </summary>
public class PickupRowReplayPickupItem : ReplayPickupItem
{
	public PickupNodeData data;

	public PickupRowReplayPickupItem(UnityEngine.Transform t, Pickup type)
		: base(t, type)
	{
	}

	public void PrepareForRecording(PickupRow m)
	{
		data = m.data;
	}

	public void PrepareForReplay(PickupRow m)
	{
		m.data = data;
	}
}
