// Stand-in for UnityEngine.RuntimeAnimatorController and AnimatorOverrideController (Unity engine),
// written for this project: plain, they hold their clips; an override controller swaps clips by the
// original clip's name as the engine's does.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_Clips = new AnimationClip[0];

        protected RuntimeAnimatorController() { }

        /// <summary>
        /// Internal here, while Unity's RuntimeAnimatorController.animationClips is a public
        /// property.
        /// </summary>
        internal virtual AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private List<AnimationClip> m_OriginalClips = new List<AnimationClip>();
        [SerializeField] private List<AnimationClip> m_OverrideClips = new List<AnimationClip>();

        public AnimatorOverrideController() { }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        /// <summary>
        /// Internal here; Unity's AnimatorOverrideController exposes runtimeAnimatorController
        /// publicly.
        /// </summary>
        internal RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_OriginalClips.Clear();
                m_OverrideClips.Clear();
            }
        }

        private AnimationClip[] Originals
        {
            get { return m_Controller == null ? new AnimationClip[0] : m_Controller.animationClips; }
        }

        /// <summary>The override of the original clip of that name (null: none).</summary>
        public AnimationClip this[string name]
        {
            get
            {
                foreach (AnimationClip c in Originals)
                {
                    if (c != null && c.name == name) return this[c];
                }
                return null;
            }
            set
            {
                foreach (AnimationClip c in Originals)
                {
                    if (c != null && c.name == name) this[c] = value;
                }
            }
        }

        /// <summary>
        /// Internal here; in Unity this clip-keyed indexer is public.
        /// </summary>
        internal AnimationClip this[AnimationClip clip]
        {
            get
            {
                int i = m_OriginalClips.IndexOf(clip);
                return i < 0 ? null : m_OverrideClips[i];
            }
            set
            {
                if (clip == null) return;
                int i = m_OriginalClips.IndexOf(clip);
                if (i < 0)
                {
                    m_OriginalClips.Add(clip);
                    m_OverrideClips.Add(value);
                }
                else
                {
                    m_OverrideClips[i] = value;
                }
            }
        }

        /// <summary>The controller's clips with their overrides in place.</summary>
        internal override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] clips = Originals;
                for (int i = 0; i < clips.Length; i++)
                {
                    AnimationClip o = this[clips[i]];
                    if (o != null) clips[i] = o;
                }
                return clips;
            }
        }
    }
}
