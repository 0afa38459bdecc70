namespace Meltetor
{
    /// <summary>
    /// Graphics quality names, compared with IPerformanceManager.CurrentLevel: each Level is the
    /// performance level of the same quality.
    /// </summary>
    public static class GraphicsSetting
    {
        public static class Level
        {
            public const PerformanceManager.PerformanceLevel Medium = PerformanceManager.PerformanceLevel.Medium;
        }
    }
}
