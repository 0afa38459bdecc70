/*
 * Each frame keeps children ordered by descending local z, so higher z comes first and lower z
 * draws on top.
 */
using UnityEngine;

public class SceneIconDepthSorting : MonoBehaviour
{
    private void LateUpdate()
    {
        if (base.transform.childCount <= 1)
        {
            return;
        }
        float z = base.transform.GetChild(0).localPosition.z;
        for (int i = 1; i < base.transform.childCount; i++)
        {
            float z2 = base.transform.GetChild(i).localPosition.z;
            if (!(z2 >= z))
            {
                break;
            }
            z = z2;
        }
        // Each pass does one bubble step per pair. Moved children keep moving down within the
        // pass, and the order settles over frames.
        for (int j = 0; j < base.transform.childCount - 1; j++)
        {
            if (base.transform.GetChild(j).localPosition.z < base.transform.GetChild(j + 1).localPosition.z)
            {
                base.transform.GetChild(j + 1).SetSiblingIndex(j);
            }
        }
    }
}
