// Stand-in for UnityEngine.Keyframe (Unity engine), written for this project.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// One key of an AnimationCurve: a value at a time, with the slopes arriving (inTangent) and
    /// leaving (outTangent). JSON holds time, value, inTangent and outTangent.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Keyframe
    {
        [SerializeField]
        [JsonProperty("time")]
        private float m_Time;
        [SerializeField]
        [JsonProperty("value")]
        private float m_Value;
        [SerializeField]
        [JsonProperty("inTangent")]
        private float m_InTangent;
        [SerializeField]
        [JsonProperty("outTangent")]
        private float m_OutTangent;

        /// <summary>Key with flat (zero) tangents.</summary>
        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        internal Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public float inTangent
        {
            get { return m_InTangent; }
            set { m_InTangent = value; }
        }

        public float outTangent
        {
            get { return m_OutTangent; }
            set { m_OutTangent = value; }
        }
    }
}
