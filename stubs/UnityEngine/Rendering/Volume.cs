// Stand-in for UnityEngine.Rendering's volume framework (Volume, VolumeProfile, VolumeComponent and
// the parameter types) of the render pipeline package, written for this project: plain, holds the
// profiles and their values; nothing is post-processed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    [Serializable]
    public abstract class VolumeParameter
    {
        [SerializeField] internal bool m_OverrideState;
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] internal T m_Value;

        public VolumeParameter() { }

        internal VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public override string ToString() { return m_Value + " (override: " + m_OverrideState + ")"; }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter() { }
        internal FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        [SerializeField] public float min;
        [SerializeField] public float max;

        public ClampedFloatParameter() { }

        internal ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, min, max); }
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        [SerializeField] internal List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// Unlike the render pipeline package, where Add throws when the profile already holds a
        /// component of type T and an overrides of true marks every parameter as overridden, this
        /// stub ignores overrides and appends another component of the same type; TryGet then keeps
        /// returning the earlier one.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c != null && c.GetType() == typeof(T))
                {
                    component = (T)c;
                    return true;
                }
            }
            component = null;
            return false;
        }

        /// <summary>A copy with copies of the components, as the instance a Volume makes of its shared profile.</summary>
        internal VolumeProfile Copy()
        {
            VolumeProfile copy = CreateInstance<VolumeProfile>();
            copy.name = name + "(Clone)";
            foreach (VolumeComponent c in components)
            {
                copy.components.Add(c == null ? null : Instantiate(c));
            }
            return copy;
        }
    }

    public class Volume : MonoBehaviour
    {
        [SerializeField] public bool isGlobal = true;
        [SerializeField] public float weight = 1f;
        [SerializeField] internal VolumeProfile sharedProfile;
        [NonSerialized] private VolumeProfile m_InternalProfile;

        /// <summary>This volume's own copy of the shared profile, made on first use (or the one assigned).</summary>
        public VolumeProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = sharedProfile != null ? sharedProfile.Copy() : ScriptableObject.CreateInstance<VolumeProfile>();
                }
                return m_InternalProfile;
            }
            set { m_InternalProfile = value; }
        }
    }
}
