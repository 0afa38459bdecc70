// Stand-in for UnityEngine.WrapMode (Unity engine), written for this project.
namespace UnityEngine
{
    /// <summary>
    /// What happens past the ends of an animation or curve. Once and Clamp share a value.
    /// </summary>
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }
}
