// Part of the stand-in for the Unity engine, written for this project: the main thread's
// synchronization context, which brings async continuations back into the frame loop as the
// engine's own context does.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThread : SynchronizationContext
    {
        private static readonly MainThread s_Context = new MainThread();
        private static readonly ConcurrentQueue<(SendOrPostCallback, object)> s_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private static int s_ThreadId = -1;

        /// <summary>Makes the calling thread the main thread, where posted work runs.</summary>
        internal static void Install()
        {
            if (s_ThreadId != Thread.CurrentThread.ManagedThreadId || SynchronizationContext.Current != s_Context)
            {
                s_ThreadId = Thread.CurrentThread.ManagedThreadId;
                SynchronizationContext.SetSynchronizationContext(s_Context);
            }
        }

        internal static bool IsMainThread { get { return s_ThreadId == Thread.CurrentThread.ManagedThreadId; } }

        internal static void Clear()
        {
            (SendOrPostCallback, object) item;
            while (s_Queue.TryDequeue(out item)) { }
        }

        public override void Post(SendOrPostCallback d, object state) { s_Queue.Enqueue((d, state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Post(s => { d(s); done.Set(); }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }

        /// <summary>Runs what was posted before this call; work posted meanwhile waits for the next frame.</summary>
        internal static void RunPending()
        {
            int count = s_Queue.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback, object) item;
                if (!s_Queue.TryDequeue(out item)) break;
                try
                {
                    item.Item1(item.Item2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
