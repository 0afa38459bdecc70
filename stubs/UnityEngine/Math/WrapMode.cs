// Stand-in for UnityEngine.WrapMode (Unity engine), written for this project.
namespace UnityEngine
{
    /// <summary>
    /// What happens past the ends of an animation or curve.
    /// </summary>
    internal enum WrapMode
    {
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }
}
