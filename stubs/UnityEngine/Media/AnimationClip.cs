// Stand-in for UnityEngine.AnimationClip (Unity engine), written for this project: plain, holds
// nothing but its name; nothing is animated.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }
    }
}
