// Stand-in for UnityEngine.AnimationClip and AnimationEvent (Unity engine), written for this
// project: plain, holds its curves and events; its length is where its last curve ends. Sampling
// applies nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;

        public AnimationEvent() { }
    }

    public sealed class AnimationClip : Object
    {
        [Serializable]
        internal class Binding
        {
            public string path;
            public string typeName;
            public string propertyName;
            public AnimationCurve curve;
        }

        [SerializeField] private float m_FrameRate = 60f;
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] private bool m_Legacy;
        [SerializeField] private bool m_Loop;
        [SerializeField] private Bounds m_LocalBounds;
        [SerializeField] private List<AnimationEvent> m_Events = new List<AnimationEvent>();
        [SerializeField] private List<Binding> m_Bindings = new List<Binding>();

        public AnimationClip() { }

        /// <summary>In seconds: the end of the longest curve.</summary>
        public float length
        {
            get
            {
                float end = 0f;
                foreach (Binding b in m_Bindings)
                {
                    if (b.curve != null && b.curve.length > 0) end = Mathf.Max(end, b.curve[b.curve.length - 1].time);
                }
                return end;
            }
        }

        public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }

        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }

        public bool isLooping { get { return m_Loop || m_WrapMode == WrapMode.Loop; } }

        public bool empty { get { return m_Bindings.Count == 0; } }

        public bool humanMotion { get { return false; } }

        public Bounds localBounds { get { return m_LocalBounds; } set { m_LocalBounds = value; } }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set
            {
                m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]);
                m_Events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException("evt");
            m_Events.Add(evt);
            m_Events.Sort((a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>Sets (or with a null curve removes) the curve of a property; the clip's length follows its curves.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            string typeName = type == null ? "" : type.FullName;
            m_Bindings.RemoveAll(b => b.path == relativePath && b.typeName == typeName && b.propertyName == propertyName);
            if (curve != null) m_Bindings.Add(new Binding { path = relativePath, typeName = typeName, propertyName = propertyName, curve = curve });
        }

        public void ClearCurves() { m_Bindings.Clear(); }

        public void EnsureQuaternionContinuity() { }

        public void SampleAnimation(GameObject go, float time) { }
    }
}
