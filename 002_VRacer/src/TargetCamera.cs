/*
 * Base for cameras that follow a BikeEngine. When targetIndex changes, it picks that bike with
 * modulo wrapping, so index 7 among 5 bikes picks all[2], and then calls RefreshTarget.
 */
using UnityEngine;

public class TargetCamera : MonoBehaviour
{
    public int targetIndex;
    public BikeEngine _ai;

    int _previous = -1;

    public virtual void Update()
    {
        if (_previous != targetIndex)
        {
            var all = FindObjectsOfType<BikeEngine>();
            if (all.Length == 0)
                return;
            var ai = all[targetIndex % all.Length];
            if (ai != null)
                _ai = ai;
            _previous = targetIndex;
            RefreshTarget();
        }
    }

    protected virtual void RefreshTarget()
    {
    }
}
