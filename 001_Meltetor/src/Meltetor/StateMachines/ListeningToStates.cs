using System;
using System.Collections.Generic;

namespace Meltetor.StateMachines
{
    /// <summary>
    /// The states a listener reacts to: a comma-separated list of state ids (bare, full or the
    /// end of a full id), searched in the hierarchy as searchPattern says. "all" matches every
    /// state.
    /// </summary>
    [Serializable]
    public class ListeningToStates
    {
        public string states = "";
        public StateSearchPattern searchPattern;

        [NonSerialized]
        private List<string> _patterns;

        /// <summary>
        /// Parses states again; IsValid parses on first use when this was never called.
        /// </summary>
        public void RefreshStatePattern()
        {
            _patterns = new List<string>();
            foreach (string s in (states ?? "").Split(','))
            {
                string p = s.Trim().ToLower();
                if (p.Length > 0)
                {
                    _patterns.Add(p);
                }
            }
        }

        private List<string> Patterns
        {
            get
            {
                if (_patterns == null)
                {
                    RefreshStatePattern();
                }
                return _patterns;
            }
        }

        public bool IsValid(SingleState state)
        {
            if (state == null)
            {
                return false;
            }
            if (searchPattern == StateSearchPattern.AllButThisState)
            {
                foreach (string p in Patterns)
                {
                    if (p == "all" || Is(state, p)) return false;
                }
                return true;
            }
            foreach (string p in Patterns)
            {
                if (p == "all" || Matches(state, p)) return true;
            }
            return false;
        }

        private static bool Is(SingleState state, string p)
        {
            return state.Id == p || state.FullId == p || state.FullId.EndsWith("." + p);
        }

        private bool Matches(SingleState state, string p)
        {
            switch (searchPattern)
            {
                case StateSearchPattern.OnlyThisState:
                    return Is(state, p);
                case StateSearchPattern.StateAndChildren:
                    for (SingleState s = state; s != null; s = s.Parent)
                    {
                        if (Is(s, p)) return true;
                    }
                    return false;
                case StateSearchPattern.DirectChildrenAndDown:
                    for (SingleState s = state.Parent; s != null; s = s.Parent)
                    {
                        if (Is(s, p)) return true;
                    }
                    return false;
                case StateSearchPattern.DirectChildrenOnly:
                    return state.Parent != null && Is(state.Parent, p);
                default:
                    // the ids may sit anywhere in the path, "menu.settings" matches
                    // "main.menu.settings.audio"
                    return ("." + state.FullId + ".").Contains("." + p + ".");
            }
        }

        /// <summary>
        /// True when every listed state exists in the machine.
        /// </summary>
        public bool CheckStateExistence(StateMachine stateMachine)
        {
            foreach (string p in Patterns)
            {
                if (p != "all" && !stateMachine.StateExists(p))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
