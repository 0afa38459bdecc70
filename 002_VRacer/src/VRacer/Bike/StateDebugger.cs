/*
 * Keeps an in-memory list of recorded state snapshots that can be read by index, rewound from the
 * end or trimmed from the end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.Bike
{
    public class StateDebugger
    {
        private List<object> _stateLog = new List<object>();
        private int _index = -1;

        public int Count => _stateLog.Count;

        public object Get(int i)
        {
            return _stateLog[i];
        }

        public void Init()
        {
            _stateLog.Clear();
        }

        public void Record(object o)
        {
            _index = _stateLog.Count;
            _stateLog.Add(o);
        }

        public object Rewind(int step)
        {
            // A step of 1 returns the newest entry, and a step past the start clamps to the
            // oldest.
            int i = Mathf.Clamp(_stateLog.Count - step, 0, _stateLog.Count - 1);
            return _stateLog[i];
        }

        public void Remove(int count)
        {
            _stateLog.RemoveRange(_stateLog.Count - count, count);
        }
    }
}
