/*
 * Takes the StateMachine assets listed in initialStateMachines, initializes each one in Awake, and
 * forwards their cross-fade requests to its own OnCrossFade hook. AddListener, RemoveListener and
 * WhenReady calls made before setup finishes are queued in _onReadyCallback and replayed in order
 * afterwards, so an early listener still receives the current state. Every LateUpdate resets each
 * machine's SafeGuard, so StateMachine's loop guard counts PushInternal calls per frame. The
 * manager also listens to its own machines and mirrors their current full ids into debugStates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor.StateMachines
{
    /// <summary>
    /// this is the class that manages the StateMachines. It will be a singleton as it may grow larger then the current behavior.
    /// </summary>
    public class StateManager : JMonoSingleton<StateManager>, IStateListener
    {
        /// <summary>
        /// When false, Awake hands each machine a null logger, so StateMachine's JLog messages are
        /// dropped while warnings are still routed.
        /// </summary>
        public bool log = true;

        /// <summary>
        /// externally configure initial state machies at runtime
        /// </summary>
        public  List<StateMachine> initialStateMachines = new List<StateMachine>();
        /// <summary>
        /// Filled from initialStateMachines in Awake; index i here matches slot i in debugStates.
        /// </summary>
        private List<StateMachine> _stateMachines = new List<StateMachine>();

        /// <summary>
        /// Receives each machine's cross-fade request together with the callback that completes the
        /// transition.
        /// </summary>
        public System.Action<System.Action> OnCrossFade;

        /// <summary>
        /// Linear search by id, so the first match wins if ids repeat; logs an error and returns
        /// null when nothing matches.
        /// </summary>
        public StateMachine GetStateMachine(string id)
        {
            foreach(StateMachine sm in _stateMachines)
            {
                if(sm.id == id)
                {
                    return sm;
                }
            }

            Debug.LogError("State Machine not found: " + id);
            return null;
        }

        /// <summary>
        /// Registers the listener and then calls its OnEnterState with the machine's current state,
        /// so it starts in sync without waiting for a change; before setup both steps are queued
        /// together.
        /// </summary>
        public void AddListener(string stateMachine, IStateListener listener)
        {
            if(_ready)
            {
                GetStateMachine(stateMachine).AddListener(listener);
                listener.OnEnterState(GetStateMachine(stateMachine).CurrentState);
            }
            else
            {
                _onReadyCallback.Enqueue(() =>
                {
                    GetStateMachine(stateMachine).AddListener(listener);
                    listener.OnEnterState(GetStateMachine(stateMachine).CurrentState);
                });
            }            
        }

        public void RemoveListener(string stateMachine, IStateListener listener)
        {
            // Before ready the removal is queued, so it runs after any earlier queued AddListener.
            if(_ready)
            {
                GetStateMachine(stateMachine).RemoveListener(listener);
            }
            else
            {
                _onReadyCallback.Enqueue(() => GetStateMachine(stateMachine).RemoveListener(listener));
            }
        }

        //for debug purpose
        public List<string> debugStates = new List<string>();

        /// <summary>
        /// Set at the end of Awake; until then AddListener, RemoveListener and WhenReady enqueue
        /// work instead of running it.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// FIFO, so queued actions replay in the order they were requested.
        /// </summary>
        private Queue<System.Action> _onReadyCallback = new Queue<Action>();

        /// <summary>
        /// Runs the callback at once if setup is done; otherwise it runs when Awake drains the
        /// queue.
        /// </summary>
        public void WhenReady(System.Action callback)
        {
            if (_ready)
            {
                callback.Invoke();
            }
            else
            {
                _onReadyCallback.Enqueue(callback);
            }
        }

        /// <summary>
        /// Initializes the configured state machines
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            foreach (StateMachine sm in initialStateMachines)
            {
                // Clears the loop counter so this machine's first pushes start from zero.
                sm.ResetSafeGuard();

                _stateMachines.Add(sm);
                // Keeps debugStates index-aligned with _stateMachines for OnEnterState.
                debugStates.Add(""); //reserving a slot

                sm.OnCrossFade += OnCrossFadeHandler; 

                // Init rebuilds the state tree from initialStates and clears the machine's
                // listeners, stack and pinned states, so listeners must be registered after this
                // call.
                sm.Init(log ? JLog : (System.Action<string>)null, JLogWarning);

                // After Init the current state is Root, so a pushStateOnStart machine moves into
                // Root's first child, the first segment of the first initial state; with no
                // children nothing happens.
                if (sm.pushStateOnStart && sm.CurrentState == sm.Root)
                {
                    sm.PushFirstChildState();
                }

                // _ready is still false, so this self-registration is queued behind any actions
                // requested before this Awake ran.
                AddListener(sm.id, this);
            }

            _ready = true;

            while (_onReadyCallback.Count > 0)
            {
                // Queued actions that call AddListener or WhenReady again run immediately, because
                // _ready is already true.
                _onReadyCallback.Dequeue().Invoke();
            }
        }

        /// <summary>
        /// Per-frame reset, so StateMachine's 100-push limit applies within one frame rather than
        /// across the session.
        /// </summary>
        private void LateUpdate()
        {
            ResetSafeGuard();
        }

        [SerializeField]
        private string _debugStateMachine;

        [SerializeField]
        private string _debugState;

        [ContextMenu("TestPushState")]
        private void TestPushState()
        {
            // Context-menu test helpers act on the machine named in _debugStateMachine.
            GetStateMachine(_debugStateMachine).PushState(_debugState);
        }

        [ContextMenu("ResetSafeGuard")]
        private void ResetSafeGuard()
        {
            foreach(StateMachine sm in _stateMachines)
            {
                sm.ResetSafeGuard();
            }
        }

        [ContextMenu("TestPopState")]
        private void TestPopState()
        {
            GetStateMachine(_debugStateMachine).PopState();
        }

        [ContextMenu("GetCurrentStates")]
        private void GetCurrentStates()
        {
            foreach(StateMachine sm in _stateMachines)
            {
                Debug.Log(sm.id + " = " + sm.CurrentState.Id);
            }
        }

        /// <summary>
        /// updated for debug
        /// </summary>
        public void OnEnterState(SingleState state)
        {
            // Ignores which state changed and refreshes every slot from each machine's
            // CurrentStateFullId.
            for(int i=0; i<_stateMachines.Count; i++)
            {
                debugStates[i] = _stateMachines[i].CurrentStateFullId;
            }
        }

        void OnCrossFadeHandler (Action callback) {
            // A subscriber must eventually invoke the callback, because the machine only completes
            // the transition from it; with no subscriber the transition completes immediately.
            if (OnCrossFade != null) {
                OnCrossFade(callback);
            }  else {
                callback?.Invoke();
            }
        }
    }
}
