using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Meltetor.VR
{
    /// <summary>
    /// One input of an animation mixer: SetAnimation plays a clip on that input, in place of the
    /// one it played before.
    /// </summary>
    public class AnimationNode
    {
        private readonly PlayableGraph _graph;
        private readonly AnimationMixerPlayable _mixer;
        private readonly int _input;

        public AnimationNode(PlayableGraph graph, AnimationMixerPlayable mixer, int input)
        {
            _graph = graph;
            _mixer = mixer;
            _input = input;
        }

        public void SetAnimation(AnimationClip clip)
        {
            _graph.Disconnect(_mixer, _input);
            _graph.Connect(AnimationClipPlayable.Create(_graph, clip), 0, _mixer, _input);
        }
    }
}
