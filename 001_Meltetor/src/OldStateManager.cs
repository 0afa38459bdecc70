/*
 * Keeps a tree of named application states under a root and tracks one current state, notifying
 * registered listeners as states are entered and exited. States are created from dotted,
 * lowercased ids such as "game.level1". PushState looks for the requested id among the children of
 * the current state and then of each ancestor, exits back up to the ancestor that holds it, and
 * enters the child. Listeners match a state by its full id, its short id or "all", and the
 * parent's listeners also hear child enters and exits. Pushes requested while a push is running
 * are queued, and SafeGuard stops runaway chains within a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State management system
/// </summary>
public class OldStateManager : JMonoSingleton<OldStateManager>
{
    /// <summary>
    /// Tree node; a new node adds itself to its parent's children when constructed, so children
    /// keep registration order, which Next, Previous and PushFirstChildState depend on.
    /// </summary>
    class AppState
    {
        string _id;
        private AppState _parent;

        /// <summary>
        /// Children of this state
        /// </summary>
        List<AppState> _children = new List<AppState>();

        public AppState(string id, AppState parent)
        {
            _id = id;
            _parent = parent;
            if (_parent != null)
            {
                _parent.AddChild(this);
            }
        }

        public string Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Dotted path from the root that leaves out "root" itself. Example: for root → menu →
        /// options, menu gives "menu" because its parent's FullId is "root", and options gives
        /// "menu.options"; the root returns "root".
        /// </summary>
        public string FullId
        {
            get
            {
                if (_parent != null && _parent.FullId != "root")
                {
                    return _parent.FullId + "." + _id;
                }

                return _id;
            }
        }

        public List<AppState> Children
        {
            get { return _children; }
        }

        public AppState Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// The sibling registered just before this one, or null for the first child or for the
        /// root.
        /// </summary>
        public AppState Previous
        {
            get
            {
                if (_parent != null)
                {
                    AppState previous = null;
                    foreach (AppState sibling in _parent.Children)
                    {
                        if (sibling == this)
                        {
                            return previous;
                        }

                        previous = sibling;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The sibling registered just after this one, or null for the last child or for the root.
        /// </summary>
        public AppState Next
        {
            get
            {
                if (_parent != null)
                {
                    bool nextValid = false;
                    foreach (AppState sibling in _parent.Children)
                    {
                        if (nextValid)
                        {
                            return sibling;
                        }

                        if (sibling == this)
                        {
                            nextValid = true;
                        }
                    }
                }

                return null;
            }
        }

        public void AddChild(AppState child)
        {
            if (_children == null)
            {
                _children = new List<AppState>();
            }

            _children.Add(child);
        }

        public AppState GetChildState(string id)
        {
            foreach (AppState appState in _children)
            {
                if (appState.Id == id)
                {
                    return appState;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches this state's siblings, this state included; returns null for the root.
        /// </summary>
        public AppState GetBrotherState(string id)
        {
            if (_parent != null)
            {
                foreach (AppState appState in _parent.Children)
                {
                    if (appState.Id == id)
                    {
                        return appState;
                    }
                }
            }

            return null;
        }

        public override string ToString()
        {
            return FullId + " (parent=" + (_parent != null ? _parent._id : "null") + " children count=" +
                   (_children != null ? _children.Count : 0) + ")";
        }
    }

    private AppState _root;

    private AppState _currentState;

    /// <summary>
    /// Changing the state also copies its short id into _currentStateReadOnly so the inspector can
    /// show it.
    /// </summary>
    AppState CurrentState
    {
        get { return _currentState; }
        set
        {
            if (_currentState != value)
            {
                _currentState = value;
                _currentStateReadOnly = _currentState.Id;
            }
        }
    }

    public string CurrentStateFullId
    {
        get { return CurrentState.FullId; }
    }

    public string CurrentStateId
    {
        get { return CurrentState.Id; }
    }

    public string CurrentParentStateId
    {
        get { return CurrentState.Parent.Id; }
    }

    List<IOldStateListener> _listeners = new List<IOldStateListener>();

    public string[] initialStates;
    [SerializeField] string _currentStateReadOnly;
    public string manualStateToPush;
    public bool manualPushNow;
    public bool pushStateOnStart = true;
    /// <summary>
    /// Counts guarded calls in the current frame; LateUpdate resets it to zero.
    /// </summary>
    int _safeGuard;

    /// <summary>
    /// True while PushState is exiting states on its way up to the ancestor that owns the pushed
    /// id, so listeners can check in OnExitState whether an exit comes from such a rollback.
    /// </summary>
    public bool RollingBack
    {
        get { return _rollingBack; }
    }

    void Awake()
    {
        JLog("init state manager");

        _root = new AppState("root", null);
        CurrentState = _root;

        // Ids are lowercased in place because lookups compare lowercased ids.
        for (int i = 0; i < initialStates.Length; i++)
        {
            initialStates[i] = initialStates[i].ToLower();
        }

        foreach (string initialState in initialStates)
        {
            RegisterState(initialState);
        }
    }

    IEnumerator Start()
    {
        // Waiting until the end of the first frame lets Start methods that register listeners, as
        // OldStateListener does, run before the first child is entered; nothing is pushed if a
        // state has already been pushed.
        yield return new WaitForEndOfFrame();

        if (pushStateOnStart && CurrentState == _root)
        {
            PushFirstChildState();
        }
    }

    void Update()
    {
        // Inspector-driven push: setting the flag pushes manualStateToPush once and clears the
        // flag.
        if (manualPushNow)
        {
            manualPushNow = false;
            PushState(manualStateToPush);
        }
    }

    void LateUpdate()
    {
        _safeGuard = 0;
    }

    /// <summary>
    /// Convenience method that registers a state based on its full id.
    /// </summary>
    /// <param name="fullId"></param>
    public void RegisterState(string fullId)
    {
        // Walks the tokens from the root, reusing existing nodes and creating any missing one, and
        // each node becomes the parent for the next token. Example: with "game" registered,
        // "game.level1" reuses game and creates level1 under it.
        string[] tokens = fullId.ToLower().Split('.');
        int current = 0;
        AppState parent = _root;
        bool newState = false;
        for (; current < tokens.Length;)
        {
            bool found = false;
            foreach (AppState appState in parent.Children)
            {
                if (appState.Id == tokens[current])
                {
                    found = true;
                    parent = appState;
                    current++;
                    break;
                }
            }

            if (!found)
            {
                parent = new AppState(tokens[current], parent);
                newState = true;
                current++;
            }
        }

        // Warns only when every token already existed, in which case nothing was created.
        if (!newState)
        {
            Debug.LogWarning("state already exists, it won't be duplicated: " + fullId);
        }
    }

    public void RegisterChildStateIfAbsent(string state)
    {
        state = state.ToLower();
        // Adds the child under the current state only, not under the root.
        if (CurrentState.GetChildState(state) == null)
        {
            new AppState(state, CurrentState);
        }
    }

    #region Listeners

    public void AddListener(IOldStateListener listener)
    {
        // A listener is added only once, however many times it registers.
        if (!_listeners.Contains(listener))
        {
            _listeners.Add(listener);
        }
    }

    public void RemoveListener(IOldStateListener listener)
    {
        _listeners.Remove(listener);
    }

    #endregion


    #region State Changes

    public void SetNextState()
    {
        // Moves to the next sibling, exiting the current state and then entering the new one; at
        // the last sibling it only logs.
        AppState state = CurrentState.Next;
        if (state != null)
        {
            Exit(CurrentState);
            CurrentState = state;
            Enter(CurrentState);
        }
        else
        {
            JLog("no next state for: " + CurrentState.FullId);
        }
    }

    public void SetPreviousState()
    {
        AppState state = CurrentState.Previous;
        if (state != null)
        {
            Exit(CurrentState);
            CurrentState = state;
            Enter(CurrentState);
        }
        else
        {
            JLog("no previous state for: " + CurrentState.FullId);
        }
    }

    public void PopState()
    {
        JLog("PopState()");

        // Exits the current state and moves to its parent without calling Enter on the parent; at
        // the root nothing happens.
        AppState parentState = CurrentState.Parent;
        if (parentState != null)
        {
            Exit(CurrentState);
            CurrentState = parentState;
        }
    }

    Queue<string> _pushWaiting = new Queue<string>();
    bool _pushInProgress;

    public void PushState(string id)
    {
        // A push requested while another push is running, for example from a listener's
        // OnEnterState, is queued instead of nested.
        if (_pushInProgress)
        {
            JLog("enqueuing state:" + id);
            _pushWaiting.Enqueue(id);
            return;
        }

        _pushInProgress = true;
        PushState(id, false);

        // Queued ids are pushed in arrival order after the first push completes, and pushes queued
        // during these are also drained before the flag clears.
        while (_pushWaiting.Count > 0)
        {
            JLog("dequeuing state");
            PushState(_pushWaiting.Dequeue(), false);
        }

        _pushInProgress = false;
    }

    void PushState(string id, bool silently)
    {
        // Once SafeGuard refuses, the push is skipped with no log.
        if (SafeGuard())
        {
            JLog("PushState(" + id + ") from " + CurrentState);

            id = id.ToLower();

            // Searches the current state's children and then each ancestor's, so a sibling id or
            // any ancestor's child can be pushed. Example: from menu.options, pushing "game" (a
            // child of root) exits options, then menu, and enters game; pushing "menu" while in
            // menu exits menu and re-enters it.
            for (AppState appState = CurrentState; appState != null; appState = appState.Parent)
            {
                AppState child = appState.GetChildState(id);
                if (child != null)
                {
                    // Each exit runs while CurrentState is still the exiting state, because Exit
                    // reads CurrentState.FullId.
                    while (CurrentState != appState)
                    {
                        _rollingBack = true;
                        Exit(CurrentState);
                        CurrentState = CurrentState.Parent;
                    }

                    CurrentState = child;
                    _rollingBack = false;

                    if (!silently)
                    {
                        Enter(CurrentState);
                    }

                    return;
                }

                JLog("No child found, looking at parent...");
            }

            // If no ancestor has a child with this id, the current state stays unchanged.
            JLogWarning("Can not push state '" + id + "' from current state '" + CurrentState.FullId + "'");
        }
    }

    bool _rollingBack;

    /// <summary>
    /// Moves to the state as PushState does, but sends no Enter and skips the push queue; exits on
    /// the way up are still sent.
    /// </summary>
    public void PushStateSilently(string id)
    {
        PushState(id, true);
    }

    public void PushFirstChildState()
    {
        JLog("PushFirstChildState()");

        // Enters the first registered child without exiting the current state; does nothing when
        // there are no children.
        if (CurrentState.Children.Count > 0)
        {
            CurrentState = CurrentState.Children[0];
            Enter(CurrentState);
        }
    }

    #endregion


    #region Debug

    public string DebugStateTree()
    {
        string log = "StateTree:";
        DebugStateTree(_root, ref log);
        return log;
    }

    /// <summary>
    /// Resolves a dotted full id from the root, comparing ids as given without lowercasing; returns
    /// null with a warning at the first missing token.
    /// </summary>
    AppState FindState(string fullId)
    {
        AppState parent = _root;
        string[] tokens = fullId.Split('.');

        for (int current = 0; current < tokens.Length;)
        {
            bool found = false;
            foreach (AppState appState in parent.Children)
            {
                if (appState.Id == tokens[current])
                {
                    parent = appState;
                    current++;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Debug.LogWarning(fullId + " state was not found, search stopped at " + parent.FullId);
                return null;
            }
        }

        return parent;
    }

    /// <summary>
    /// Depth-first, one FullId per line, with each parent before its children.
    /// </summary>
    void DebugStateTree(AppState state, ref string log)
    {
        log += "\n" + state.FullId;
        foreach (AppState child in state.Children)
        {
            DebugStateTree(child, ref log);
        }
    }


    void Enter(AppState state)
    {
        if (SafeGuard())
        {
            // The parent's listeners hear OnEnterChildState before the state's own listeners hear
            // OnEnterState; Exit uses the reverse order.
            List<IOldStateListener> list = new List<IOldStateListener>();
            List<IOldStateListener> parentList = new List<IOldStateListener>();
            FindListeners(list, parentList, state);

            JLog("Entering:" + state + ", _currentState=" + CurrentState);
            foreach (IOldStateListener listener in parentList)
            {
                listener.OnEnterChildState(state.Parent.FullId, state.Id);
            }

            foreach (IOldStateListener listener in list)
            {
                // Reads CurrentState, which every caller sets to the entered state before calling
                // Enter.
                listener.OnEnterState(CurrentState.FullId);
            }
        }
    }

    void Exit(AppState state)
    {
        if (SafeGuard())
        {
            List<IOldStateListener> list = new List<IOldStateListener>();
            List<IOldStateListener> parentList = new List<IOldStateListener>();
            FindListeners(list, parentList, state);

            JLog("Exiting:" + state + ", _currentState=" + CurrentState);
            foreach (IOldStateListener listener in list)
            {
                // CurrentState here is still the exiting state, because every caller exits before
                // moving.
                listener.OnExitState(CurrentState.FullId);
            }

            foreach (IOldStateListener listener in parentList)
            {
                listener.OnExitChildState(state.Parent.FullId, state.Id);
            }
        }
    }

    /// <summary>
    /// Only the 30th guarded call in a frame is refused, and that call pauses the editor through
    /// Debug.Break; the counter keeps rising until LateUpdate resets it.
    /// </summary>
    bool SafeGuard()
    {
        _safeGuard++;
        if (_safeGuard == 30)
        {
            Debug.Break();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Fills list with the state's own listeners and parentList with its parent's listeners, and
    /// "all" lands in both. A listener is added once for each matching entry in ListeningToStates.
    /// Because short ids also match, a listener to "options" hears every state with that id in any
    /// branch.
    /// </summary>
    void FindListeners(List<IOldStateListener> list, List<IOldStateListener> parentList, AppState state)
    {
        foreach (IOldStateListener iListener in _listeners)
        {
            foreach (string listenerState in iListener.ListeningToStates())
            {
                // Listener strings are lowercased here, and state ids are already lowercase from
                // registration, so matching ignores case.
                if (listenerState.ToLower() == state.FullId || listenerState.ToLower() == state.Id ||
                    listenerState.ToLower() == "all")
                {
                    list.Add(iListener);
                }

                if ((CurrentState.Parent != null &&
                     (listenerState.ToLower() == state.Parent.FullId || listenerState.ToLower() == state.Parent.Id)) ||
                    listenerState.ToLower() == "all")
                {
                    parentList.Add(iListener);
                }
            }
        }
    }
    #endregion
}
