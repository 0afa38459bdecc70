/*
 * Moves this object so its anchor lands on root's position and rotation, then parents it to root.
 * The anchor is the pivot or the floor, falling back to the object itself.
 */
using UnityEngine;

namespace Meltetor
{

    public class AssetPlayModeBehaviour : JMonoBehaviour
    {
        public Transform floor;
        public Transform pivot;

        public void SetPosition(Transform root, bool usePivot = false)
        {
            Transform anchor = usePivot ? pivot : floor;
            if (anchor == null)
                anchor = transform;

            // A temporary helper placed at the anchor's pose carries this object along as a child
            // when the helper is moved onto root.
            Transform helper = new GameObject("Helper").transform;
            helper.position = anchor.position;
            helper.rotation = anchor.rotation;
            transform.parent = helper;

            helper.position = root.position;
            helper.rotation = root.rotation;
            // Resetting the helper scale keeps this object's scale unchanged by the move.
            helper.localScale = Vector3.one;
            transform.parent = root;

            Destroy(helper.gameObject);
        }
    }

}
