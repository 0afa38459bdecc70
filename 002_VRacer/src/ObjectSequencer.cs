/*
 * Cycles through a list of objects, showing one at a time for its own duration and then moving to
 * the next, wrapping after the last. Each enable hides them all and restarts from the first entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectSequencer : MonoBehaviour
{
    public List<Entry> list = new List<Entry>();

    int _index;

    void OnEnable()
    {
        // Cancels a pending Next so that re-enabling does not start a second timer chain.
        CancelInvoke("Next");
        foreach (var entry in list)
        {
            if (entry.gameObject != null)
            {
                entry.gameObject.SetActive(false);
            }
        }
        // Starting at the last index makes the first Next wrap to entry 0.
        _index = list.Count - 1;
        Next();
    }

    public void Next()
    {
        if (list[_index].gameObject != null)
        {
            list[_index].gameObject.SetActive(false);
        }

        _index = (_index + 1) % list.Count;

        if (list[_index].gameObject != null)
        {
            list[_index].gameObject.SetActive(true);
        }

        // The entry just shown stays visible for its own time before the next one takes over.
        Invoke("Next", list[_index].time);
    }

    [System.Serializable]
    public class Entry
    {
        public GameObject gameObject;
        public float time;
    }
}
