/// <summary>
/// Chooses whether leaning input comes from the chest, the sticks, or both.
/// </summary>
public enum ChestLeaningSticks
{
    ChestAndSticks,
    ChestOnly,
    SticksOnly,
}
