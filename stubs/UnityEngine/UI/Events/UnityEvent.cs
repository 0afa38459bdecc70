// Stand-in for UnityEngine.Events.UnityEvent and UnityEventBase (Unity engine), written for this
// project: persistent listeners (the serialized calls a scene sets, made by the host) run first,
// then runtime listeners in the order they were added; listeners added or removed while the event
// runs take effect from the next Invoke; a listener whose target object was destroyed is skipped.
// Runtime listeners are not serialized, so a copy made by Instantiate starts without them, as in
// the engine; persistent ones are copied, pointing at the copied objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Listeners = new List<Delegate>();

        private List<Delegate> Listeners
        {
            get
            {
                if (m_Listeners == null) m_Listeners = new List<Delegate>();
                return m_Listeners;
            }
        }

        internal void AddDelegate(Delegate call)
        {
            if (call == null) return;
            Listeners.Add(call);
        }

        public void RemoveAllListeners() { Listeners.Clear(); }

        /// <summary>A serialized call: a method of a target object, given the event's arguments.</summary>
        [Serializable]
        internal class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
            /// <summary>A bool or int argument set in the scene, given in place of the event's own.</summary>
            public bool m_HasBoolArgument;
            public bool m_BoolArgument;
            public bool m_HasIntArgument;
            public int m_IntArgument;
        }

        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        private List<PersistentCall> PersistentCalls
        {
            get
            {
                if (m_PersistentCalls == null) m_PersistentCalls = new List<PersistentCall>();
                return m_PersistentCalls;
            }
        }

        /// <summary>Adds a persistent call (the host's part: what a scene file would hold).</summary>
        internal void AddPersistent(Object target, string methodName)
        {
            PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName });
        }

        internal void AddPersistent(Object target, string methodName, bool argument)
        {
            PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasBoolArgument = true, m_BoolArgument = argument });
        }

        internal void AddPersistent(Object target, string methodName, int argument)
        {
            PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasIntArgument = true, m_IntArgument = argument });
        }

        /// <summary>Runs the persistent calls whose target is alive, with the event's arguments.</summary>
        internal void InvokePersistent(params object[] eventArgs)
        {
            foreach (PersistentCall c in PersistentCalls.ToArray())
            {
                if (c.m_Target == null || string.IsNullOrEmpty(c.m_MethodName)) continue;
                object[] args = c.m_HasBoolArgument ? new object[] { c.m_BoolArgument } : c.m_HasIntArgument ? new object[] { c.m_IntArgument } : eventArgs;
                MethodInfo m = FindMethod(c.m_Target.GetType(), c.m_MethodName, args);
                if (m == null)
                {
                    Debug.LogError("Invalid persistent call: no method " + c.m_MethodName + " taking " + args.Length + " argument(s) on " + c.m_Target.GetType().Name);
                    continue;
                }
                try
                {
                    m.Invoke(c.m_Target, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    bool fits = true;
                    for (int i = 0; i < ps.Length && fits; i++)
                    {
                        fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    }
                    if (fits) return m;
                }
            }
            return null;
        }

        /// <summary>The listeners as they are when Invoke starts, without those whose target object was destroyed.</summary>
        internal Delegate[] Snapshot()
        {
            return Listeners.Where(d => !(d.Target is Object) || (Object)d.Target != null).ToArray();
        }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }

        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
