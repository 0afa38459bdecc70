/*
 * Lays out copies of a prefab as a centered 3D grid under this transform. Refresh first makes the
 * child count match count.x*y*z. When there are fewer children than cells, it then shrinks the
 * grid dimensions, and it places each child by its flat index. ForceRefresh destroys every child
 * first, so all copies are rebuilt from the prefab.
 */
using UnityEngine;

public class ArrayDuplicator : MonoBehaviour
{
    public Vector3Int count = Vector3Int.one;
    public Vector3 rotation;
    public Vector3 spacing = Vector3.one;
    public Transform item;
    private int TotalCount
    {
        get
        {
            // Outside play mode the total is at least 1, so a zero or negative count still keeps
            // one child in the editor; in play mode it can be 0.
            return Mathf.Max(Application.isPlaying ? 0 : 1, count.x * count.y * count.z);
        }
    }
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

    public void Refresh(bool clearOld = false)
    {
        // Children are only added or removed when item is set; without it, the existing children
        // are just arranged.
        if (item != null)
        {
            if (clearOld)
            {
                while (transform.childCount > 0)
                {
                    var t = transform.GetChild(transform.childCount - 1);
                    t.SetParent(null);
                    DestroyImmediate(t.gameObject);
                }
            }
            while (transform.childCount < TotalCount)
            {
                Instantiate(item, transform);
            }
            while (transform.childCount > TotalCount)
            {
                var t = transform.GetChild(transform.childCount - 1);
                t.SetParent(null);
                DestroyImmediate(t.gameObject);
            }
        }
        if (TotalCount < 1)
            return;

        // When there are fewer children than grid cells, z, then y, then x is reduced while the
        // smaller grid still holds every child. Example: count (2,2,3) with 5 children; z drops to
        // 2 because 2*2*2=8 is at least 5, and nothing else shrinks because 4 is less than 5.
        // Cells from index 5 up are skipped below.
        var _count = count;
        if (transform.childCount < TotalCount)
            while (_count.z > 1 && _count.x * _count.y * (_count.z - 1) >= transform.childCount)
                _count.z--;
        if (transform.childCount < TotalCount)
            while (_count.y > 1 && _count.x * _count.z * (_count.y - 1) >= transform.childCount)
                _count.y--;
        if (transform.childCount < TotalCount)
            while (_count.x > 1 && _count.y * _count.z * (_count.x - 1) >= transform.childCount)
                _count.x--;

        for (var ix = 0; ix < _count.x; ix++)
        {
            for (var iy = 0; iy < _count.y; iy++)
            {
                for (var iz = 0; iz < _count.z; iz++)
                {
                    // The flat index is x-major, then y, then z, so with _count (2,2,2) cell
                    // (1,0,1) maps to child 1*4+0*2+1=5.
                    var i = ix * _count.y * _count.z + iy * _count.z + iz;

                    if (i < transform.childCount)
                    {
                        var child = transform.GetChild(i);

                        // Each axis is centered on the parent: with 3 items and spacing 2, the
                        // positions are -2, 0 and 2.
                        child.localPosition = Vector3.Scale(spacing,new Vector3(
                            ix - (_count.x - 1) / 2f,
                            iy - (_count.y - 1) / 2f,
                            iz - (_count.z - 1) / 2f));

                        child.localRotation = Quaternion.identity;
                        child.localEulerAngles = rotation;
                    }
                }
            }
        }
    }
}
