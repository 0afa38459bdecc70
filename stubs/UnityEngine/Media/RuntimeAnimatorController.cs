// Stand-in for UnityEngine.RuntimeAnimatorController, AnimatorOverrideController and Avatar (Unity
// engine), written for this project: plain, they hold their clips; an override controller swaps
// clips by the original clip's name as the engine's does.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_Clips = new AnimationClip[0];

        /// <summary>A controller whose states are the given clips, each state named as its clip.</summary>
        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            m_Clips = clips == null ? new AnimationClip[0] : (AnimationClip[])clips.Clone();
        }

        protected RuntimeAnimatorController() { }

        public virtual AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }

        /// <summary>The clip a state plays: by the state's name, else by its hash.</summary>
        internal AnimationClip FindClip(string stateName, int stateHash)
        {
            foreach (AnimationClip c in animationClips)
            {
                if (c == null) continue;
                if (stateName != null ? c.name == stateName : Animator.StringToHash(c.name) == stateHash) return c;
            }
            return null;
        }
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

        public RuntimeAnimatorController runtimeAnimatorController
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

        public AnimationClip this[AnimationClip clip]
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

        public int overridesCount { get { return Originals.Length; } }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip c in Originals) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, this[c]));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides) this[pair.Key] = pair.Value;
        }

        /// <summary>The controller's clips with their overrides in place.</summary>
        public override AnimationClip[] animationClips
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

    public class Avatar : Object
    {
        [SerializeField] private bool m_IsHuman;
        [SerializeField] private bool m_IsValid = true;

        public Avatar(bool isHuman)
        {
            m_IsHuman = isHuman;
        }

        private Avatar() { }

        public bool isHuman { get { return m_IsHuman; } }

        public bool isValid { get { return m_IsValid; } }
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftShoulder = 11,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftToes = 19,
        RightToes = 20,
        LeftEye = 21,
        RightEye = 22,
        Jaw = 23,
        LeftThumbProximal = 24,
        LeftThumbIntermediate = 25,
        LeftThumbDistal = 26,
        LeftIndexProximal = 27,
        LeftIndexIntermediate = 28,
        LeftIndexDistal = 29,
        LeftMiddleProximal = 30,
        LeftMiddleIntermediate = 31,
        LeftMiddleDistal = 32,
        LeftRingProximal = 33,
        LeftRingIntermediate = 34,
        LeftRingDistal = 35,
        LeftLittleProximal = 36,
        LeftLittleIntermediate = 37,
        LeftLittleDistal = 38,
        RightThumbProximal = 39,
        RightThumbIntermediate = 40,
        RightThumbDistal = 41,
        RightIndexProximal = 42,
        RightIndexIntermediate = 43,
        RightIndexDistal = 44,
        RightMiddleProximal = 45,
        RightMiddleIntermediate = 46,
        RightMiddleDistal = 47,
        RightRingProximal = 48,
        RightRingIntermediate = 49,
        RightRingDistal = 50,
        RightLittleProximal = 51,
        RightLittleIntermediate = 52,
        RightLittleDistal = 53,
        UpperChest = 54,
        LastBone = 55
    }
}
