// Stand-in for the Unity engine's coroutines and yield instructions, written for this project:
// a coroutine runs to its first yield at once, then resumes in the frame loop as its yield says.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;
        internal float m_ResumeAt;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntil = -1f;

        internal float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_WaitUntil) return true;
                m_WaitUntil = -1f;
                return false;
            }
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Clear() { s_Running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == owner) routine.m_Done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running)
            {
                if (ReferenceEquals(c.m_Owner, owner)) c.m_Done = true;
            }
        }

        /// <summary>Advances the coroutine until it yields something that makes it wait.</summary>
        private static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    c.m_Done = true;
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    c.m_Done = true;
                    return;
                }
                if (!more)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction)
                {
                    c.m_Stack.Push((IEnumerator)y);
                    c.m_Waiting = y;
                    return;
                }
                if (y is IEnumerator)
                {
                    c.m_Stack.Push((IEnumerator)y);
                    continue;
                }
                c.m_Waiting = y;
                if (y is WaitForSeconds) c.m_ResumeAt = Time.time + ((WaitForSeconds)y).m_Seconds;
                return;
            }
        }

        private static bool Alive(Coroutine c)
        {
            if (c.m_Done) return false;
            if (Object.IsNull(c.m_Owner) || c.m_Owner.m_GameObject == null || !c.m_Owner.m_GameObject.activeInHierarchy)
            {
                c.m_Done = true;
                return false;
            }
            return true;
        }

        internal enum Phase
        {
            Update,
            EndOfFrame
        }

        private static bool Ready(Coroutine c, Phase phase)
        {
            object w = c.m_Waiting;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Update) return false;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= c.m_ResumeAt;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            return true;
        }

        /// <summary>Resumes every coroutine whose wait ends in this phase of the frame.</summary>
        internal static void Resume(Phase phase)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (!Alive(c)) continue;
                if (!Ready(c, phase)) continue;
                if (c.m_Waiting is CustomYieldInstruction) c.m_Stack.Pop();
                c.m_Waiting = null;
                Step(c);
            }
            s_Running.RemoveAll(x => x.m_Done);
        }
    }
}
