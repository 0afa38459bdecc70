/*
 * Runs queued fade callbacks during its next Update, then disables itself until LaunchCallback
 * enables it again.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class FadesHelper : MonoBehaviour
{
    private Queue<TweenCallback> _list = new Queue<TweenCallback>();

    public void LaunchCallback(List<TweenCallback> list)
    {
        foreach (var c in list)
        {
            _list.Enqueue(c);
        }
        this.enabled = true;
    }

    private void Update()
    {
        while (_list.Count > 0)
        {
            // Callbacks queued while the queue is draining run in the same pass.
            _list.Dequeue().Invoke();
        }
        this.enabled = false;
    }
}
