// Stand-in for UnityEngine.Animator (Unity engine), written for this project: plain, no state
// machine runs and no bone moves, but the parameters are kept (Get returns what Set stored) and the
// state that Play or CrossFade entered keeps its time, which advances with the frames at speed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal int m_Tag;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int nameHash { get { return m_FullPath; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }

        /// <summary>By the state's name or its "Layer.State" path.</summary>
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }

        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
    }

    public class Animator : Behaviour
    {
        private class Layer
        {
            public string name;
            public float weight;
            public int stateHash;
            public int pathHash;
            public float time;
            public float length;
            public bool loop;
        }

        private static readonly List<Animator> s_All = new List<Animator>();

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private Avatar m_Avatar;
        [SerializeField] private bool m_ApplyRootMotion;
        [SerializeField] private AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;
        [SerializeField] private AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;
        [SerializeField] private bool m_KeepStateOnDisable;
        [SerializeField] private bool m_FireEvents = true;
        private float m_Speed = 1f;
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private readonly List<Layer> m_Layers = new List<Layer>();

        public Animator()
        {
            lock (s_All) s_All.Add(this);
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xffffffffu;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xffffffffu);
        }

        // ---- settings ----

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_Layers.Clear();
            }
        }

        public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
        public bool isHuman { get { return m_Avatar != null && m_Avatar.isHuman; } }
        public bool hasBoundPlayables { get { return false; } }
        public bool isInitialized { get { return m_Controller != null; } }
        public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }
        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }
        public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }
        public bool keepAnimatorStateOnDisable { get { return m_KeepStateOnDisable; } set { m_KeepStateOnDisable = value; } }
        public bool keepAnimatorControllerStateOnDisable { get { return m_KeepStateOnDisable; } set { m_KeepStateOnDisable = value; } }
        public bool fireEvents { get { return m_FireEvents; } set { m_FireEvents = value; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

        // ---- parameters ----

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }

        /// <summary>Moves the value toward value as the engine's damping does over deltaTime.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            float t = dampTime <= 0f ? 1f : Mathf.Clamp01(deltaTime / (dampTime + deltaTime));
            m_Floats[id] = Mathf.Lerp(current, value, t);
        }

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Triggers.Contains(id) || (m_Bools.TryGetValue(id, out v) && v); }

        /// <summary>Stays set until reset: there are no transitions here to use it up.</summary>
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        // ---- layers and states ----

        private Layer LayerAt(int index)
        {
            if (index < 0) index = 0;
            while (m_Layers.Count <= index)
            {
                m_Layers.Add(new Layer { name = m_Layers.Count == 0 ? "Base Layer" : "Layer " + m_Layers.Count, weight = m_Layers.Count == 0 ? 1f : 0f });
            }
            return m_Layers[index];
        }

        public int layerCount { get { return Mathf.Max(1, m_Layers.Count); } }

        public string GetLayerName(int layerIndex) { return LayerAt(layerIndex).name; }

        public int GetLayerIndex(string layerName)
        {
            for (int i = 0; i < m_Layers.Count; i++)
            {
                if (m_Layers[i].name == layerName) return i;
            }
            return layerName == "Base Layer" ? 0 : -1;
        }

        public float GetLayerWeight(int layerIndex) { return LayerAt(layerIndex).weight; }

        public void SetLayerWeight(int layerIndex, float weight) { LayerAt(layerIndex).weight = weight; }

        private void Enter(int layerIndex, int stateHash, float normalizedTime, string stateName)
        {
            Layer l = LayerAt(layerIndex);
            l.stateHash = stateHash;
            l.pathHash = stateName != null ? StringToHash(l.name + "." + stateName) : stateHash;
            AnimationClip clip = m_Controller == null ? null : m_Controller.FindClip(stateName, stateHash);
            l.length = clip != null ? clip.length : 1f;
            l.loop = clip != null && clip.isLooping;
            l.time = (float.IsInfinity(normalizedTime) || normalizedTime < 0f ? 0f : normalizedTime) * l.length;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Enter(layer, StringToHash(stateName), normalizedTime, stateName); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Enter(layer, stateNameHash, normalizedTime, null); }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f)
        {
            Enter(layer, StringToHash(stateName), 0f, stateName);
            LayerAt(layer).time = fixedTime;
        }

        /// <summary>Enters the state at once (no blending here).</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { CrossFade(stateName, normalizedTransitionDuration, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { PlayInFixedTime(stateName, layer, fixedTimeOffset); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = LayerAt(layerIndex);
            float n = l.length > 0f ? l.time / l.length : 0f;
            return new AnimatorStateInfo
            {
                m_FullPath = l.pathHash,
                m_Name = l.stateHash,
                m_NormalizedTime = n,
                m_Length = l.length,
                m_Speed = 1f,
                m_Loop = l.loop
            };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }

        public bool IsInTransition(int layerIndex) { return false; }

        /// <summary>Advances the states by deltaTime at speed.</summary>
        public void Update(float deltaTime)
        {
            foreach (Layer l in m_Layers)
            {
                if (l.stateHash == 0 && l.pathHash == 0) continue;
                l.time += deltaTime * m_Speed;
                if (!l.loop && l.length > 0f && l.time > l.length) l.time = Mathf.Max(l.time, l.length);
            }
        }

        /// <summary>Forgets the states and parameters, as rebinding to the controller's defaults does.</summary>
        public void Rebind()
        {
            m_Floats.Clear();
            m_Ints.Clear();
            m_Bools.Clear();
            m_Triggers.Clear();
            m_Layers.Clear();
        }

        public void WriteDefaultValues() { }

        public void StopPlayback() { }

        // ---- the frames ----

        internal static void AdvanceAll()
        {
            Animator[] all;
            lock (s_All)
            {
                s_All.RemoveAll(a => a.m_Destroyed || (a.m_GameObject != null && a.m_GameObject.m_Destroyed));
                all = s_All.ToArray();
            }
            foreach (Animator a in all)
            {
                if (a.m_GameObject == null || a.m_GameObject.m_IsAsset || !a.isActiveAndEnabled) continue;
                a.Update(a.m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        internal static void ResetAll()
        {
            lock (s_All) s_All.RemoveAll(a => a.m_Destroyed || (a.m_GameObject != null && a.m_GameObject.m_Destroyed));
        }
    }
}
