/// <summary>
/// A VRFillButton subclass that adds no members, so it behaves exactly like its base.
/// </summary>
public class VRButtonSelectTrack : VRFillButton
{
}
