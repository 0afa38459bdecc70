namespace VRacer.DataModel
{
    /// <summary>
    /// The speed node types by name.
    /// </summary>
    public static class SpeedNodeType
    {
        public const SpeedNode.Type Preloader = SpeedNode.Type.Preloader;
    }
}
