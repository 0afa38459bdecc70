// Stand-in for UnityEngine.Events.UnityEvent and UnityEventBase (Unity engine), written for this
// project: runtime listeners called in the order they were added; listeners added or removed while
// the event runs take effect from the next Invoke; a listener whose target object was destroyed is
// skipped. Runtime listeners are not serialized, so a copy made by Instantiate starts without them,
// as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;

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
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
