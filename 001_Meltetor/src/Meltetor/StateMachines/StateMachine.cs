using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace  Meltetor.StateMachines
{
    /// <summary>
    /// This ScriptableObject represents an asset for a hierarchical StateMachine.  It also holds the
    /// current state.
    /// 
    /// This object should not be on your scene.  Another object which will manage the transition rules,
    /// such as shared live streaming state and mennal state should build on top of this.
    /// </summary>
    [CreateAssetMenu(fileName = "StateMachine", menuName = "Meltetor/StateMachine", order = 1)]
    public class StateMachine : ScriptableObject
    {
        /// <summary>
        /// Snapshot taken by PinState: the full id of the state that was current, and the back
        /// stack as Stack.ToArray gives it, top entry first.
        /// </summary>
        public class StateToPin
        {
            public string state;
            public SingleState[] pinned;
        }

        public string id;
        public List<string> sceneStates;

        public System.Action<System.Action> OnCrossFade;

        /// <summary>
        /// standalone flag
        /// </summary>
        public bool pushStateOnStart = true;
        /// <summary>
        /// Initial states
        /// </summary>
        public string[] initialStates;

        /// <summary>
        /// Holds all the states and their relationships
        /// </summary>
        private SingleState _root;

        /// <summary>
        /// The first state of the architecture, always exists
        /// </summary>
        public SingleState Root { get { return _root; }}

        /// <summary>
        /// Counts PushInternal calls, including recursive ones. At 100 an exception is thrown.
        /// StateManager resets it every LateUpdate, so under a manager the limit applies per frame.
        /// </summary>
        private int _safeguard;
        /// <summary>
        /// To be used by StateManager
        /// </summary>
        public void ResetSafeGuard() { _safeguard = 0; }

        /// <summary>
        /// To be used by StateManager
        /// </summary>
        public int SafeGuard { get { return _safeguard; } }

        /// <summary>
        /// Registered listeners
        /// </summary>
        private List<IStateListener> _listeners = new List<IStateListener>();

        /// <summary>
        /// The current state
        /// </summary>
        private SingleState _currentState;

        /// <summary>
        /// The current state
        /// </summary>
        public SingleState CurrentState { get {return _currentState; }}

        /// <summary>
        /// reference to SingleState the state to be pused on PushState
        /// </summary>
        private string _requestedState = "main";
        /// <summary>
        /// Id of the last requested state. PushState records it even when the push is skipped, and
        /// the step and parent calls set it to null when they find no target.
        /// </summary>
        public string RequestedState {get { return _requestedState; }}

        [SerializeField]
        /// <summary>
        /// For debug purpose in inspector
        /// </summary>
        private string _debugCurrentState;

        /// <summary>
        /// for debug purpose in inspector
        /// </summary>
        private string[] _pushInternalDebug = new string[10];

        /// <summary>
        /// pinned states that can be Pushed with PushPinnedState
        /// </summary>
        private Stack<StateToPin> _pinnedState = new Stack<StateToPin>();
        /// <summary>
        /// Reads as the stack depth plus the top pin's full id, e.g. "(2) main.lobby". Empty when
        /// nothing is pinned.
        /// </summary>
        public string PinnedState { get { return _pinnedState.Count > 0 ? "(" + _pinnedState.Count + ") " + _pinnedState.Peek().state : ""; } }


        public System.Action<string> Log;
        public System.Action<string> LogWarning;

        private string _currentScene;
        private string _targetScene;

        /// <summary>
        /// Stack to remeber the states (eg: on Previous after SetNextScene)
        /// </summary>
        private Stack<SingleState> _stack = new Stack<SingleState>();

        public string CurrentStateFullId { get { return CurrentState.FullId; } }
        public string CurrentStateId { get { return CurrentState.Id; } }
        public string CurrentParentStateId { get { return CurrentState.Parent.Id; } }

        /// <summary>
        /// call it to restart
        /// </summary>
        public void Init(System.Action<string> jlog, System.Action<string> jlogwarning)
        {
            // Resets the scene bookkeeping. CrossFade compares targets against "main" until the
            // first switch.
            _targetScene = null;
            _currentScene = "main";
            Log = jlog;
            LogWarning = jlogwarning;
            JLog("init state machine: " + this.id);

            // Listeners are dropped here too, so anything registered before Init must register
            // again.
            _pinnedState.Clear();
            _stack.Clear();
            _listeners.Clear();

            _root = new SingleState("root", null);
            // Root becomes current and stays at the bottom of the back stack, so PopState has an
            // entry to return to.
            SetCurrentState(_root, true);
            _stack.Push(_root);

            for (int i = 0; i < initialStates.Length; i++)
            {
                // Lowercased in place because PushState lowercases ids before lookup.
                // RegisterState does not lowercase, so ids registered elsewhere must already be
                // lowercase.
                initialStates[i] = initialStates[i].ToLower();
            }

            // build the state tree
            foreach (string s in initialStates)
            {
                RegisterState(s);
            }

        }

        /// <summary>
        /// Sets the current state and notifies listeners about the state change
        /// </summary>
        /// <param name="s">the current state we are setting to be active</param>
        private void SetCurrentState(SingleState s, bool notify = true)
        {
            // Setting the same instance again does nothing, so listeners are never told about a
            // state they are already in.
            if(_currentState != s) //avoid un-necessary changes
            {
                JLog(this.id + " SetCurrentState=" + s);
                _currentState = s;
                _debugCurrentState = _currentState.Id;

                if (notify)
                {
                    //notify listeners
                    for (int i=0; i<_listeners.Count; i++)
                    {
                        // The cast is only for the log line. Listeners that aren't MonoBehaviours
                        // are logged as "null" and still notified.
                        MonoBehaviour mb = _listeners[i] as MonoBehaviour;
                        GameObject go = mb != null ? mb.gameObject : null;
                        JLog("---notify:" + _listeners[i] + " (gameobject=" + (go != null ? go.name : "null") + ")");
                        _listeners[i].OnEnterState(CurrentState);
                    }
                }
            }            
        }

        /// <summary>
        /// the fullId is the full route of the states jump to the state
        /// every state has a parent and can jump to a sibling state or move to an immediate child-state
        /// </summary>
        public void RegisterState(string fullId)
        {
            // Walks "a.b.c" one segment at a time from root and creates every missing segment
            // under the last match. With "main.menu" registered, "main.menu.settings" adds only
            // "settings".
            string[] states = fullId.Split('.');

            int currentIndex = 0;  
            SingleState lastState = _root;
            bool added = false;

            while(currentIndex < states.Length)
            {
                //find the state among the children
                bool found = false;
                foreach(SingleState child in lastState.Children)
                {
                    if (child.Id == states[currentIndex])
                    {
                        found = true;
                        lastState = child;
                        currentIndex++;
                        break;
                    }
                }

                if(!found)
                {
                    // The new node has no children yet, so every later segment is created as well.
                    // The constructor call is relied on to attach the child to its parent.
                    lastState = new SingleState(states[currentIndex], lastState);
                    currentIndex++;
                    added = true;
                }
            }

            // Warns only when every segment already existed. Nothing is changed in that case.
            if (!added)
            {
                UnityEngine.Debug.LogWarning("state already exists, it won't be duplicated: " + fullId);
            }
        }

        public void RegisterChildStateIfAbsent(string state)
        {
            if (CurrentState.GetChildState(state) != null) //already exists
            {
                return;
            }
            // Relies on the constructor to attach the new state under CurrentState. The returned
            // object is not kept.
            new SingleState(state, CurrentState);
        }

        /// <summary>
        /// listen for changes on this state machine
        /// </summary>
        public void AddListener(IStateListener listener)
        {
            // Adding the same listener twice keeps one entry, so it is notified once per change.
            if(!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
           }
        }

        /// <summary>
        /// stop listening
        /// </summary>
        public void RemoveListener(IStateListener listener)
        {
            _listeners.Remove(listener);
        }

        /// <summary>
        /// Use this to detect if a state exists in the hierarchy, you can use the full id
        /// </summary>
        public bool StateExists(string stateId)
        {
            List<SingleState> states = new List<SingleState>();
            Root.FindInHierarchy(stateId, states);

            // Counts matches across the whole tree from Root, so a bare id that sits in two
            // branches is still true.
            return states.Count >= 1;
        }

        /// <summary>
        /// Use this to detect if you created a duplicated states, 'main.mynewstate.internetissue' should not work because only 
        /// 'main.internetissue' is supported, so we can have better validations.
        /// </summary>
        public bool CheckDuplicateState(string stateId)
        {
            List<SingleState> states = new List<SingleState>();
            Root.FindInHierarchy(stateId, states);

            Debug.Log("State '" + stateId + "' count=" + states.Count);

            // True only for two or more matches. One match is the expected case.
            return states.Count> 1;
        }

        /// <summary>
        /// change to next state
        /// </summary>
        public void SetNextState()
        {
            //clears
            _requestedState = null;
            // The current state goes onto the back stack even when there is no next state. A
            // following PopState then returns to the same state.
            _stack.Push(CurrentState);

            //move to the next state without Popping
            SingleState nextState = CurrentState.Next;
            if (nextState != null)
            {
                _requestedState = nextState.Id;
                JLog(this.id + ":" + CurrentState.Id + "-->" + nextState.Id);
                SetCurrentState(nextState);
            }
            else
            {
                JLog("no next state for: " + CurrentState.FullId);
            }

        }

        /// <summary>
        /// change to previous state
        /// </summary>
        public void SetPreviousState()
        {
            _requestedState = null;
            // As in SetNextState, the push happens whether or not a previous sibling exists.
            _stack.Push(CurrentState);

            SingleState previous = CurrentState.Previous;

            if (previous != null)
            {
                _requestedState = previous.Id;
                JLog(this.id + ":" + CurrentState.Id + "-->" + previous.Id);
                SetCurrentState(previous);
            }
            else
            {
                JLog("no previous state for: " + CurrentState.FullId);
            }            
        }

        public void PushParentState()
        {
            //clears
            _requestedState = null;

            // When the parent is root, nothing goes onto the back stack. After any scene fade, the
            // most recent pin is restored. With no pin, PushPinnedState only logs an error.
            if (CurrentState.Parent.Id == "root") {
                CrossFade(CurrentState.Parent.Id, PushPinnedState);
               return;
            }


            _stack.Push(CurrentState);

            //move to the next state
            if (CurrentState.Parent != null)
            {
                _requestedState = CurrentState.Parent.Id;
                JLog(this.id + ":" + CurrentState?.ToString() + "-->" + CurrentState.Parent?.ToString());
            }

            // The move is deferred to the callback, so CurrentState changes only once a scene fade
            // finishes, or at once when no fade is needed.
            CrossFade(_requestedState, ParentStateInternal);
        }

        private void CrossFade(string checkState, Action callback)
        {
            // The whole check runs only when OnCrossFade has a subscriber. Without one, the
            // callback is never invoked and the state does not change. StateManager always
            // subscribes.
            if (OnCrossFade != null) {
                foreach (var scenario in sceneStates)
                {
                    // Substring match against the lowercased id, and the first listed scene wins.
                    // With sceneStates {"main","join"}, "main.lobby" targets "main". Entries must
                    // be lowercase to match.
                    if (checkState.ToLower().Contains(scenario)) {
                        
                        _targetScene = scenario;
                        JLog("Target scene:" + _targetScene);
                        break;
                    }
                }

                // Fallbacks used when no listed scene matched. These compare the id exactly and
                // are case-sensitive.
                if (_targetScene == null) {
                    if (_currentScene == "none" && checkState != "none") {
                        _targetScene = "main";
                    }

                    if (checkState == "multiplayer") {
                        _targetScene = "main";
                    }

                    if (checkState == "spectator") {
                        _targetScene = "join";
                    }
                }

                // _currentScene is updated before the fade starts. The handler must invoke the
                // callback to finish the state change. An unchanged or empty target runs it at
                // once.
                if (!string.IsNullOrEmpty(_targetScene) && _targetScene != _currentScene) {
                    _currentScene = _targetScene;
                    Debug.Log("Switching to scene: " + _currentScene);
                    OnCrossFade?.Invoke(callback);
                }  else {
                    callback.Invoke();
                }

                // Cleared so the next call starts unresolved. The null check above depends on
                // this.
                _targetScene = null;
            }
        }

        public string CurrentScene { get { return _currentScene; } }

        public void PopState()
        {
            // Stack.Pop throws on an empty stack. Only the popped Id is used, and it is resolved
            // again relative to the current state rather than by instance.
            SingleState nextState = _stack.Pop();
            _requestedState = nextState.Id;
            JLog(this.id + ":" + CurrentState.Id + "-->" + nextState.Id);

            CrossFade(nextState.Id, () => { PushInternal(nextState.Id); });

            
        }

        /// <summary>
        /// push a state - create a new state if not exists
        /// </summary>
        public void PushState(string newStateId)
        {
            _requestedState = newStateId;

            // Compared lowercased, so "Menu" equals "menu". Only a bare id can short-circuit here,
            // and dotted paths go on to PushInternal.
            if(CurrentState.Id == newStateId.ToLower())
            {
                return;
            }

            _stack.Push(CurrentState);
            JLog(this.id + ":" + CurrentState.Id + "-->" + newStateId);

            // The scene check sees the id as given. The lookup uses it lowercased.
            CrossFade(newStateId, () => { PushInternal(newStateId.ToLower()); });

            
        }

        /// <summary>
        /// push the first child
        /// </summary>
        public void PushFirstChildState()
        {
            _requestedState = null;
            
            // With no children this is a no-op that leaves RequestedState null. There is no scene
            // check on this path.
            if(CurrentState.Children.Count > 0)
            {
                _requestedState = CurrentState.Children[0].Id;
                JLog(this.id + ":" + CurrentState.Id + "-->" + CurrentState.Children[0].Id);
                _stack.Push(CurrentState);
                SetCurrentState(CurrentState.Children[0]);
            }
        }

        /// <summary>
        /// push the next sibling-state
        /// </summary>
        public void PushNextSiblingState()
        {
            // Sibling moves don't touch the back stack, so PopState skips over them.
            if(CurrentState.Next != null)
            {
                SetCurrentState(CurrentState.Next);
            }
        }

        /// <summary>
        /// push the previous sibling-state
        /// </summary>
        public void PushPreviousSiblingState()
        {
            if(CurrentState.Previous != null)
            {
                SetCurrentState(CurrentState.Previous);
            }
        }

        public void PinAndPushState(string newStateId)
        {
            // Pinning first records the state being left and the stack as it was, before PushState
            // adds to it.
            PinState();
            PushState(newStateId);
        }

        public void PinState()
        {
            StateToPin p = new StateToPin();
            p.state = this.CurrentState.FullId;
            p.pinned = _stack.ToArray();
            _pinnedState.Push(p);
            JLog("Pinned: " + p.state);
        }

        public void PushPinnedState()
        {
            if (_pinnedState.Count == 0) {
                Debug.LogError("No pinned state on " + this.id);
                return;
            }

            StateToPin pinned = _pinnedState.Pop();
            JLog("Push Pinned: " + pinned.state);
            // PushState pushes the current state, then the stack is replaced at once, before any
            // deferred fade completes.
            PushState(pinned.state);

            _stack.Clear();
            // ToArray stored the top entry first, so pushing in reverse rebuilds the original
            // order.
            for (int i=pinned.pinned.Length-1; i>=0; i--)
            {
                _stack.Push(pinned.pinned[i]);
            }
        }

        public string DebugStateTree()
        {
            string log = "StateTree:";
            DebugStateTree(_root, ref log);
            return log; 
        }

        private void JLog(string msg)
        {
            if(Log != null)
            {
                Log(msg);
            }
        }

        private void ParentStateInternal()
        {
            //move to the next state
            if (CurrentState.Parent != null)
            {
                SetCurrentState(CurrentState.Parent);
            }
            else
            {
                // Only a state without a parent reaches this branch. CurrentState is left
                // unchanged.
                Debug.LogError("Can't pop root state");
            }
        }

        private void PushInternal(string stateId)
        {
            _safeguard++;
            // Ring buffer of the last 10 ids, indexed by the counter. The 13th call writes slot 3.
            _pushInternalDebug[_safeguard % _pushInternalDebug.Length] = stateId;

            if (_safeguard >= 100)
            {
                string error= "StateMachine Infinite Loop:" + name + " requested state=" + _requestedState + " current=" + CurrentStateFullId;
                error += "\nPinned states: ";
                foreach(var p in this._pinnedState)
                {
                    error += p.state + ",";
                }
                error += "\nPushInternal: ";
                foreach (var p in this._pushInternalDebug)
                {
                    error += p + ",";
                }
                Debug.LogError(error);

                throw new System.Exception("StateMachine Infinite Loop");
            }

            //if multiple states, run it one by one
            if (stateId.Contains("."))
            {
               // Each segment is resolved from wherever the previous one landed, e.g. "main.menu"
               // runs PushInternal("main") then PushInternal("menu"). Every segment counts toward
               // the safeguard.
               string[] states = stateId.Split('.');
                foreach(string s in states)
                {
                    PushInternal(s);
                }
                return;
            }

            if (CurrentState.Id == stateId)
            {
                return;
            }

            //search for a child state with the given name, if found, just move to this state
            SingleState nextState = CurrentState.GetChildState(stateId);
            if(nextState != null)
            {                
                SetCurrentState(nextState);
                return;
            }
            
            {
                //another route, let's look for it our in the hierarchy, to find a direct sibling to jump into
                List<SingleState> states = new List<SingleState>();
                CurrentState.FindInHierarchy(stateId, states);

                // With no match below, it climbs one parent and retries. Each retry adds to the
                // safeguard. At Root it stops without changing state.
                if(states.Count == 0)
                {
                    //not found anywhere, can't fix unless we go to the right branch

                    //this heuristics will help going to the parent, but as it might find the wrong branch again it may be safer
                    //for developers to always reset to root before push particular states.
                    if(CurrentState != Root)
                    {
                        ParentStateInternal();
                        PushInternal(stateId);
                    }
                    return;
                }
                else if(states.Count == 1)
                {
                    //push it to the top of the branch
                    SingleState found = states[0];
                    // Climbs from the match to its ancestor directly under CurrentState. The
                    // recursion then descends one level per call until the id is reached.
                    while(found.Parent != CurrentState)
                    {
                        found = found.Parent;
                    }

                    SetCurrentState(found);

                    PushInternal(stateId);
                }
                else
                {
                    //no way to pin point, multiple states or multiple branches will match
                    Debug.LogError("Multiple states found: " + stateId);
                }
            }
        }

        private SingleState FindState(string fullId)
        {
            // Exact walk by segment from root, with no lowercasing. Returns null as soon as a
            // segment is missing.
            SingleState current = _root;

            string[] states = fullId.Split('.');

            int currentIndex = 0;
            
            while (currentIndex < states.Length)
            {
                //find the state among the children
                bool found = false;
                foreach (SingleState child in current.Children)
                {
                    if (child.Id == states[currentIndex])
                    {
                        current = child;
                        currentIndex++;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    //state is not registered
                    Debug.LogWarning(fullId + " state was not found, search stopped at " + current.FullId);
                    return null;
                }
            }

            return current;
        }

        private void DebugStateTree(SingleState state, ref string log)
        {
            // Depth-first, one FullId per line, parents before their children.
            log += "\n" + state.FullId;

            foreach(SingleState s in state.Children)
            {
                DebugStateTree(s, ref log);
            }
        }
    }
}
