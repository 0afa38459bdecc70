/*
 * Reparents this object under the grabbing hand's transform when the handle reports a grab; only
 * grab events are subscribed here.
 */
using UnityEngine;

namespace Meltetor.VR
{
    public class BasicInteractor : MonoBehaviour
    {
        public HandHandle handle;

        private void Start()
        {
            handle.OnGrab += () => GrabChanged(handle,true);
        }

        void GrabChanged(HandHandle h, bool grab)
        {

            if (grab)
            {
                transform.SetParent(h.Hand.transform);
            }
        }
    }
}
