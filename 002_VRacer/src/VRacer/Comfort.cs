namespace VRacer
{
    /// <summary>
    /// The comfort settings (LocalSettings.comfort): with HighHeneral the view leans with the bike
    /// as much as comfortLeaning says.
    /// </summary>
    public enum Comfort
    {
        Heneral = 0,
        HighHeneral = 2
    }
}
