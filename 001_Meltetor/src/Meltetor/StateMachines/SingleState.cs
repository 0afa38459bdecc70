using System.Collections.Generic;

namespace Meltetor.StateMachines
{
    /// <summary>
    /// A node of a StateMachine's state tree. A new state attaches itself to its parent.
    /// </summary>
    public class SingleState
    {
        private string _id;
        private SingleState _parent;
        private List<SingleState> _children = new List<SingleState>();

        public SingleState(string id, SingleState parent)
        {
            _id = id;
            _parent = parent;
            if (_parent != null)
            {
                _parent._children.Add(this);
            }
        }

        public string Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The root id is left out, giving ids such as "main.menu" rather than "root.main.menu".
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

        public SingleState Parent
        {
            get { return _parent; }
        }

        public List<SingleState> Children
        {
            get { return _children; }
        }

        public SingleState Previous
        {
            get
            {
                if (_parent == null) return null;
                int i = _parent._children.IndexOf(this);
                return i > 0 ? _parent._children[i - 1] : null;
            }
        }

        public SingleState Next
        {
            get
            {
                if (_parent == null) return null;
                int i = _parent._children.IndexOf(this);
                return i + 1 < _parent._children.Count ? _parent._children[i + 1] : null;
            }
        }

        public SingleState GetChildState(string id)
        {
            foreach (SingleState child in _children)
            {
                if (child.Id == id)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// True when stateId names this state: its id, its full id, or the end of its full id
        /// ("menu.settings" names "main.menu.settings").
        /// </summary>
        private bool IsNamed(string stateId)
        {
            return _id == stateId || FullId == stateId || FullId.EndsWith("." + stateId);
        }

        /// <summary>
        /// Adds to found every state below this one that stateId names, depth first.
        /// </summary>
        public void FindInHierarchy(string stateId, List<SingleState> found)
        {
            foreach (SingleState child in _children)
            {
                if (child.IsNamed(stateId))
                {
                    found.Add(child);
                }
                child.FindInHierarchy(stateId, found);
            }
        }

        public override string ToString()
        {
            return FullId + " (parent=" + (_parent != null ? _parent._id : "null") + " children count=" + _children.Count + ")";
        }
    }
}
