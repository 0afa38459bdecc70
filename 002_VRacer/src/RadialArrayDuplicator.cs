/*
 * Arranges copies of a prefab on a circular arc around this transform. Refresh matches the child
 * count to count, puts each child at radius along local forward, and turns it around the parent's
 * up axis. The children are spread evenly from startAngle to endAngle. ForceRefresh destroys all
 * children first, so they are rebuilt.
 */
using UnityEngine;

public class RadialArrayDuplicator : MonoBehaviour
{
    public float radius = 1;
    public float startAngle = 0;
    public float endAngle = 90;
    public int count = 2;
    public Vector3 rotation;
    public Transform item;
    public bool localRotation = true;

    public void ForceRefresh()
    {
        while (transform.childCount > 0)
        {
            var t = transform.GetChild(0);
            t.SetParent(null);
            DestroyImmediate(t.gameObject);
        }
        Refresh();
    }

    public void Refresh()
    {
        if (item == null)
            return;

        while (transform.childCount < count)
        {
            Instantiate(item, transform);
        }
        while (transform.childCount > count)
        {
            var t = transform.GetChild(transform.childCount - 1);
            t.SetParent(null);
            DestroyImmediate(t.gameObject);
        }

        // With one or zero items nothing is placed, since the step would divide by zero; a single
        // child keeps its previous pose.
        if (count > 1)
        {
            // Example: 0 to 90 degrees with 4 items gives a 30-degree step, so the angles are 0,
            // 30, 60 and 90.
            var offset = (endAngle - startAngle) / (count - 1);

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                child.localRotation = Quaternion.identity;
                child.localPosition = radius * Vector3.forward;
                // The pivot and axis are in world space, so the arc follows the parent's current
                // position and orientation.
                child.RotateAround(
                    transform.position, 
                    transform.up, 
                    startAngle + i * offset);

                // With localRotation set, the extra rotation is added on top of the arc
                // orientation; otherwise the local angles are overwritten, which discards the arc
                // turn.
                if (localRotation)
                    child.Rotate(rotation, Space.Self);
                else
                    child.localEulerAngles = rotation;
            }
        }
    }
}
