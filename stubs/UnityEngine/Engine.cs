// Part of the stand-in for the Unity engine, written for this project: the object registry, the
// engine messages in the engine's order, and the frame loop (FixedUpdate, Start, Update, coroutines,
// main-thread continuations, LateUpdate, deferred Destroy, end of frame).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        private static int s_Order;
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static bool s_BehavioursSorted = true;
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
        private static int s_DeferDepth;
        private static readonly List<(float at, Action action)> s_Timers = new List<(float, Action)>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static float s_FixedAccumulator;

        internal static bool BuildingAsset;

        /// <summary>Called by the host after each phase of a frame, for the package stand-ins (tweens, UI).</summary>
        internal static event Action OnUpdate;
        internal static event Action OnLateUpdate;
        internal static event Action OnReset;

        private class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float at;
        }

        internal static int NextOrder() { return ++s_Order; }

        internal static void Reset()
        {
            // the last run quits as the engine quits: every object is disabled and destroyed
            foreach (GameObject go in s_GameObjects.Where(g => !g.m_Destroyed && !g.m_IsAsset && g.transform.parent == null).ToList())
            {
                DestroyGameObject(go);
            }
            foreach (GameObject go in s_GameObjects.ToList())
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            foreach (MonoBehaviour b in s_Behaviours) b.m_Destroyed = true;
            foreach (ScriptableObject so in s_Scriptables) so.m_Destroyed = true;
            s_GameObjects.Clear();
            s_Scriptables.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
            s_Deferred.Clear();
            s_DeferDepth = 0;
            s_Timers.Clear();
            s_Invokes.Clear();
            s_FixedAccumulator = 0f;
            BuildingAsset = false;
            Coroutines.Clear();
            Time.Reset();
            if (OnReset != null) OnReset();
        }

        // ---- registry ----

        internal static void Register(GameObject go) { s_GameObjects.Add(go); }

        internal static void Register(ScriptableObject so) { s_Scriptables.Add(so); }

        internal static void Forget(Object o)
        {
            if (o is ScriptableObject) s_Scriptables.Remove((ScriptableObject)o);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return s_GameObjects.Where(g => !g.m_Destroyed && !g.m_IsAsset).ToList();
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return s_Scriptables.Where(s => !s.m_Destroyed && type.IsInstanceOfType(s)).Cast<Object>().ToList();
            if (type == typeof(GameObject))
                return LiveGameObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<Object>().ToList();
            List<Object> result = new List<Object>();
            foreach (GameObject go in s_GameObjects.ToList())
            {
                if (go.m_Destroyed || go.m_IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
                }
            }
            return result;
        }

        // ---- messages on creation and activation ----

        /// <summary>Objects made inside Defer get Awake and OnEnable only when it ends, as a loaded
        /// scene or an instantiated copy does once its serialized fields are set.</summary>
        internal static void Defer(Action build)
        {
            s_DeferDepth++;
            try
            {
                build();
            }
            finally
            {
                s_DeferDepth--;
            }
            if (s_DeferDepth == 0) FlushDeferred();
        }

        internal static T Defer<T>(Func<T> build)
        {
            T result = default(T);
            Defer(() => { result = build(); });
            return result;
        }

        private static void FlushDeferred()
        {
            List<MonoBehaviour> list = s_Deferred.OrderBy(b => Messages.ExecutionOrder(b.GetType())).ThenBy(b => b.m_Order).ToList();
            s_Deferred.Clear();
            // as the engine's serializer does for a loaded scene, no serialized field stays null
            foreach (MonoBehaviour b in list) Cloner.FillNulls(b, 0);
            foreach (MonoBehaviour b in list) Awaken(b);
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null) return;
            s_Behaviours.Add(b);
            s_BehavioursSorted = false;
            if (s_DeferDepth > 0)
            {
                s_Deferred.Add(b);
                return;
            }
            Awaken(b);
        }

        private static void Awaken(MonoBehaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject.m_IsAsset || !b.m_GameObject.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Messages.Call(b, "Awake");
            }
            if (b.m_Enabled && !b.m_OnEnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy) CallOnEnable(b);
        }

        private static void CallOnEnable(MonoBehaviour b)
        {
            b.m_OnEnableCalled = true;
            if (!b.m_Started && !s_PendingStart.Contains(b)) s_PendingStart.Add(b);
            Messages.Call(b, "OnEnable");
        }

        private static void CallOnDisable(MonoBehaviour b)
        {
            if (!b.m_OnEnableCalled) return;
            b.m_OnEnableCalled = false;
            Messages.Call(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || b.m_GameObject == null || b.m_GameObject.m_IsAsset || !b.m_GameObject.activeInHierarchy) return;
            if (s_DeferDepth > 0 && s_Deferred.Contains(b)) return;
            if (b.m_Enabled)
            {
                if (!b.m_Awoken) Awaken(b);
                else if (!b.m_OnEnableCalled) CallOnEnable(b);
            }
            else
            {
                CallOnDisable(b);
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || go.m_IsAsset) return;
            List<MonoBehaviour> affected = new List<MonoBehaviour>();
            CollectActive(go, affected, true);
            if (now)
            {
                if (s_DeferDepth > 0)
                {
                    foreach (MonoBehaviour b in affected) if (!s_Deferred.Contains(b)) s_Deferred.Add(b);
                    return;
                }
                foreach (MonoBehaviour b in affected) Awaken(b);
            }
            else
            {
                // deactivating an object stops the coroutines of its behaviours at once
                foreach (MonoBehaviour b in affected)
                {
                    Coroutines.StopAll(b);
                    CallOnDisable(b);
                }
            }
        }

        /// <summary>The behaviours of go and of its children that follow go's activation.</summary>
        private static void CollectActive(GameObject go, List<MonoBehaviour> result, bool switched = false)
        {
            if (!go.m_ActiveSelf && !switched) return;
            foreach (Component c in go.m_Components.ToList())
            {
                if (c is MonoBehaviour && !c.m_Destroyed) result.Add((MonoBehaviour)c);
            }
            foreach (Transform child in go.transform.m_Children.ToList()) CollectActive(child.gameObject, result);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o) { s_PendingDestroy.Add(o); }

        private static void FlushDestroy()
        {
            while (s_PendingDestroy.Count > 0)
            {
                List<Object> list = s_PendingDestroy.ToList();
                s_PendingDestroy.Clear();
                // what the frame destroys is all disabled before any of it is destroyed
                foreach (GameObject go in list.OfType<GameObject>()) if (!go.m_Destroyed && go.activeInHierarchy) DisableHierarchy(go);
                foreach (Object o in list)
                {
                    if (!o.m_Destroyed) o.DestroyNow();
                }
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            // as in the engine, the whole hierarchy is disabled, parent first, before any of it is destroyed
            if (go.activeInHierarchy) DisableHierarchy(go);
            foreach (Transform child in go.transform.m_Children.ToList()) DestroyGameObject(child.gameObject);
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_Components.ToList())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.m_Destroyed)
                {
                    if (active) CallOnDisable(b);
                    if (b.m_Awoken) Messages.Call(b, "OnDestroy");
                }
            }
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
            Transform t = go.transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            s_GameObjects.Remove(go);
            s_Behaviours.RemoveAll(b => b.m_GameObject == go);
            s_PendingStart.RemoveAll(b => b.m_GameObject == go);
        }

        private static void DisableHierarchy(GameObject go)
        {
            foreach (MonoBehaviour b in go.m_Components.OfType<MonoBehaviour>().ToList()) CallOnDisable(b);
            foreach (Transform child in go.transform.m_Children.ToList()) DisableHierarchy(child.gameObject);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
                return;
            }
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.m_GameObject.activeInHierarchy) CallOnDisable(b);
                if (b.m_Awoken) Messages.Call(b, "OnDestroy");
                s_Behaviours.Remove(b);
                s_PendingStart.Remove(b);
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
        }

        // ---- timers and Invoke ----

        internal static void After(float seconds, Action action) { s_Timers.Add((Time.time + seconds, action)); }

        internal static void AddInvoke(MonoBehaviour target, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { target = target, method = method, at = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(i => ReferenceEquals(i.target, target) && i.method == method);
        }

        private static void RunTimers()
        {
            foreach (var timer in s_Timers.Where(t => t.at <= Time.time).ToList())
            {
                s_Timers.Remove(timer);
                timer.action();
            }
            foreach (InvokeEntry i in s_Invokes.Where(x => x.at <= Time.time).ToList())
            {
                // one cancelled earlier in this frame is no longer listed
                if (!s_Invokes.Remove(i) || Object.IsNull(i.target)) continue;
                Messages.Call(i.target, i.method);
            }
        }

        // ---- the frame ----

        private static List<MonoBehaviour> Running()
        {
            if (!s_BehavioursSorted)
            {
                List<MonoBehaviour> sorted = s_Behaviours.OrderBy(b => Messages.ExecutionOrder(b.GetType())).ThenBy(b => b.m_Order).ToList();
                s_Behaviours.Clear();
                s_Behaviours.AddRange(sorted);
                s_BehavioursSorted = true;
            }
            return s_Behaviours.ToList();
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Running())
            {
                if (b.m_Started && b.isActiveAndEnabled && !b.m_GameObject.m_IsAsset) Messages.Call(b, message);
            }
        }

        internal static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                List<MonoBehaviour> list = s_PendingStart.OrderBy(b => Messages.ExecutionOrder(b.GetType())).ThenBy(b => b.m_Order).ToList();
                s_PendingStart.Clear();
                foreach (MonoBehaviour b in list)
                {
                    if (b.m_Started || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    object r = Messages.Call(b, "Start");
                    if (r is System.Collections.IEnumerator) b.StartCoroutine((System.Collections.IEnumerator)r);
                }
            }
        }

        /// <summary>One frame of deltaTime seconds (unscaled).</summary>
        internal static void Frame(float deltaTime)
        {
            MainThread.Install();
            Time.BeginFrame(deltaTime);
            RunStarts();

            s_FixedAccumulator += Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.EndFixedStep();
            }

            Input.BeginFrame();
            RunStarts();
            Broadcast("Update");
            SceneManager.Tick();
            RunTimers();
            Coroutines.Resume(Coroutines.Phase.Update);
            MainThread.RunPending();
            if (OnUpdate != null) OnUpdate();
            // behaviours enabled during Update start before their first LateUpdate, as the engine's do
            RunStarts();
            Broadcast("LateUpdate");
            if (OnLateUpdate != null) OnLateUpdate();
            FlushDestroy();
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            SceneManager.FlushSceneLoads();
        }
    }
}
