/*
 * Runs the queued list items' Process one at a time, with at least dequeueDelay seconds between
 * calls, so item setup is spread over frames instead of all landing in one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.UI.View
{
    public class LiveryListBase : MonoBehaviour
    {
        public float dequeueDelay = 0.02f;
        protected List<IListItemWithImage> _queue = new List<IListItemWithImage>();
        protected float _dequeueTimer = 0.2f;
        // Update is called once per frame
        protected virtual void Update()
        {
            if (_queue.Count > 0)
            {
                _dequeueTimer -= Time.deltaTime;
                if (_dequeueTimer < 0f)
                {
                    var preview = _queue[0];
                    _queue.RemoveAt(0);

                    preview.Process();
                    _dequeueTimer = dequeueDelay;
                }
            }
        }
        protected virtual void OnDisable()
        {
            _queue.Clear();
        }
    }
}
