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
        [SerializeField] public bool m_OverrideState;

        public bool overrideState
        {
            get { return m_OverrideState; }
            set { m_OverrideState = value; }
        }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] public T m_Value;

        public VolumeParameter() { }

        public VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public void Override(T x)
        {
            m_OverrideState = true;
            value = x;
        }

        public static implicit operator T(VolumeParameter<T> prop) { return prop.m_Value; }

        public override string ToString() { return m_Value + " (override: " + m_OverrideState + ")"; }
    }

    [Serializable]
    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter() { }
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class IntParameter : VolumeParameter<int>
    {
        public IntParameter() { }
        public IntParameter(int value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter() { }
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        [SerializeField] public float min;

        public MinFloatParameter() { }

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
        }

        public override float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Max(value, min); }
        }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        [SerializeField] public float min;
        [SerializeField] public float max;

        public ClampedFloatParameter() { }

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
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

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter() { }
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter() { }
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject
    {
        [SerializeField] public bool active = true;

        public string displayName { get; protected set; } = "";

        public void SetAllOverridesTo(bool state)
        {
            foreach (System.Reflection.FieldInfo f in GetType().GetFields())
            {
                VolumeParameter p = f.GetValue(this) as VolumeParameter;
                if (p != null) p.overrideState = state;
            }
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        [SerializeField] public List<VolumeComponent> components = new List<VolumeComponent>();
        [NonSerialized] public bool isDirty = true;

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            return (T)Add(typeof(T), overrides);
        }

        public VolumeComponent Add(Type type, bool overrides = false)
        {
            if (Has(type)) throw new InvalidOperationException("Component already exists in the volume");
            VolumeComponent c = (VolumeComponent)CreateInstance(type);
            c.name = type.Name;
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            isDirty = true;
            return c;
        }

        public void Remove<T>() where T : VolumeComponent { Remove(typeof(T)); }

        public void Remove(Type type)
        {
            components.RemoveAll(c => c != null && c.GetType() == type);
            isDirty = true;
        }

        public bool Has<T>() where T : VolumeComponent { return Has(typeof(T)); }

        public bool Has(Type type)
        {
            foreach (VolumeComponent c in components)
            {
                if (c != null && c.GetType() == type) return true;
            }
            return false;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            return TryGet(typeof(T), out component);
        }

        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c != null && c.GetType() == type)
                {
                    component = (T)c;
                    return true;
                }
            }
            component = null;
            return false;
        }

        public void Reset() { isDirty = true; }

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
        [SerializeField] public float priority;
        [SerializeField] public float blendDistance;
        [SerializeField] public float weight = 1f;
        [SerializeField] public VolumeProfile sharedProfile;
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

        public bool HasInstantiatedProfile() { return m_InternalProfile != null; }
    }
}
