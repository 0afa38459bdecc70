// Stand-in for UnityEngine.AnimationCurve (Unity engine), written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Curve through keys sorted by time, cubic Hermite between neighbouring keys using their
    /// tangents. Before the first and after the last key the wrap modes apply (clamping by default).
    /// JSON holds keys, preWrapMode and postWrapMode.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationCurve
    {
        [SerializeField]
        [JsonProperty("keys", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<Keyframe> m_Keys = new List<Keyframe>();

        [SerializeField]
        [JsonProperty("preWrapMode")]
        private WrapMode m_PreWrapMode = WrapMode.ClampForever;

        [SerializeField]
        [JsonProperty("postWrapMode")]
        private WrapMode m_PostWrapMode = WrapMode.ClampForever;

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys, sorted by time. Setting replaces all keys.</summary>
        public Keyframe[] keys
        {
            get { return KeyList.ToArray(); }
            set
            {
                KeyList.Clear();
                if (value != null)
                {
                    KeyList.AddRange(value);
                }
                SortKeys();
            }
        }

        public int length
        {
            get { return KeyList.Count; }
        }

        internal WrapMode preWrapMode
        {
            get { return m_PreWrapMode; }
            set { m_PreWrapMode = value; }
        }

        internal WrapMode postWrapMode
        {
            get { return m_PostWrapMode; }
            set { m_PostWrapMode = value; }
        }

        /// <summary>The key list, never null (a deserialised curve may have had none).</summary>
        private List<Keyframe> KeyList
        {
            get
            {
                if (m_Keys == null)
                {
                    m_Keys = new List<Keyframe>();
                }
                return m_Keys;
            }
        }

        /// <summary>Inserts the key in time order and returns its index; -1 if a key already has that time.</summary>
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < KeyList.Count && KeyList[index].time < key.time)
            {
                index++;
            }
            if (index < KeyList.Count && KeyList[index].time == key.time)
            {
                return -1;
            }
            KeyList.Insert(index, key);
            return index;
        }

        /// <summary>
        /// Adds a key whose tangents follow the slope of the curve through its neighbours; returns its
        /// index, or -1 if a key already has that time.
        /// </summary>
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index >= 0)
            {
                SmoothTangents(index, 0f);
            }
            return index;
        }

        /// <summary>
        /// Gives the key at index equal in and out tangents: the slope between its neighbours
        /// (the one-sided slope at an end), scaled by (1 - weight) for weight in [0, 1].
        /// </summary>
        internal void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= KeyList.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            Keyframe key = KeyList[index];
            float slope = 0f;
            if (KeyList.Count > 1)
            {
                Keyframe prev = KeyList[Math.Max(0, index - 1)];
                Keyframe next = KeyList[Math.Min(KeyList.Count - 1, index + 1)];
                float dt = next.time - prev.time;
                if (dt != 0f)
                {
                    slope = (next.value - prev.value) / dt;
                }
            }
            slope *= 1f - Mathf.Clamp01(weight);
            key.inTangent = slope;
            key.outTangent = slope;
            KeyList[index] = key;
        }

        /// <summary>Value of the curve at time; 0 with no keys.</summary>
        public float Evaluate(float time)
        {
            List<Keyframe> list = KeyList;
            int count = list.Count;
            if (count == 0)
            {
                return 0f;
            }
            if (count == 1)
            {
                return list[0].value;
            }
            float start = list[0].time;
            float end = list[count - 1].time;
            float span = end - start;
            if (time < start)
            {
                time = Wrap(time, start, span, preWrapMode);
            }
            else if (time > end)
            {
                time = Wrap(time, start, span, postWrapMode);
            }
            if (time <= start)
            {
                return list[0].value;
            }
            if (time >= end)
            {
                return list[count - 1].value;
            }

            // Binary search for the segment [lo, lo + 1] holding time.
            int lo = 0;
            int hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (list[mid].time <= time)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            return EvaluateSegment(list[lo], list[hi], time);
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f)
            {
                return start;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return time;
            }
        }

        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k0.value;
            }
            // An infinite tangent makes the segment a step holding the left key's value.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            SortKeys();
        }

        private void SortKeys()
        {
            // Stable sort by time.
            List<Keyframe> list = KeyList;
            var sorted = new List<Keyframe>(list.Count);
            foreach (Keyframe k in list)
            {
                int i = sorted.Count;
                while (i > 0 && sorted[i - 1].time > k.time)
                {
                    i--;
                }
                sorted.Insert(i, k);
            }
            list.Clear();
            list.AddRange(sorted);
        }

        /// <summary>Straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, slope),
                new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
