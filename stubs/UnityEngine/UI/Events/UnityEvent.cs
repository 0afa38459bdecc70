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

        protected void AddDelegate(Delegate call)
        {
            if (call == null) return;
            Listeners.Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            if (call == null) return;
            Listeners.RemoveAll(d => Equals(d.Target, call.Target) && d.Method == call.Method);
        }

        public void RemoveAllListeners() { Listeners.Clear(); }

        /// <summary>A serialized call: a method of a target object, given the event's arguments
        /// (dynamic), none, or one fixed argument.</summary>
        [Serializable]
        internal class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
            public bool m_Dynamic;
            public bool m_HasArgument;
            public Object m_ObjectArgument;
            public string m_StringArgument;
            public int m_IntArgument;
            public float m_FloatArgument;
            public bool m_BoolArgument;
            public string m_ArgumentType;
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

        public int GetPersistentEventCount() { return PersistentCalls.Count; }

        public Object GetPersistentTarget(int index) { return PersistentCalls[index].m_Target; }

        public string GetPersistentMethodName(int index) { return PersistentCalls[index].m_MethodName; }

        /// <summary>Adds a persistent call (the host's part: what a scene file would hold).</summary>
        internal void AddPersistent(Object target, string methodName, bool dynamic, bool hasArgument, object argument)
        {
            PersistentCall c = new PersistentCall { m_Target = target, m_MethodName = methodName, m_Dynamic = dynamic, m_HasArgument = hasArgument };
            if (hasArgument)
            {
                if (argument is Object) { c.m_ObjectArgument = (Object)argument; c.m_ArgumentType = "object"; }
                else if (argument is string) { c.m_StringArgument = (string)argument; c.m_ArgumentType = "string"; }
                else if (argument is int) { c.m_IntArgument = (int)argument; c.m_ArgumentType = "int"; }
                else if (argument is float) { c.m_FloatArgument = (float)argument; c.m_ArgumentType = "float"; }
                else if (argument is bool) { c.m_BoolArgument = (bool)argument; c.m_ArgumentType = "bool"; }
                else if (argument == null) { c.m_ArgumentType = "object"; }
                else throw new ArgumentException("A persistent call takes an Object, string, int, float or bool argument, not " + argument.GetType().Name);
            }
            PersistentCalls.Add(c);
        }

        private static object ArgumentOf(PersistentCall c)
        {
            switch (c.m_ArgumentType)
            {
                case "string": return c.m_StringArgument;
                case "int": return c.m_IntArgument;
                case "float": return c.m_FloatArgument;
                case "bool": return c.m_BoolArgument;
                default: return c.m_ObjectArgument;
            }
        }

        /// <summary>Runs the persistent calls whose target is alive, with the event's arguments.</summary>
        protected void InvokePersistent(params object[] eventArgs)
        {
            foreach (PersistentCall c in PersistentCalls.ToArray())
            {
                if (c.m_Target == null || string.IsNullOrEmpty(c.m_MethodName)) continue;
                object[] args = c.m_Dynamic ? eventArgs : c.m_HasArgument ? new[] { ArgumentOf(c) } : new object[0];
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
        protected Delegate[] Snapshot()
        {
            return Listeners.Where(d => !(d.Target is Object) || (Object)d.Target != null).ToArray();
        }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }

        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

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

        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(arg0, arg1, arg2);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistent(arg0, arg1, arg2, arg3);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
