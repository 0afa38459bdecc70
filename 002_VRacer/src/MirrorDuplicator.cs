/*
 * Builds mirrored copies of this object's children under new "mirror" roots with negative scale,
 * one for each enabled axis and for each combination of enabled axes. Refresh destroys the
 * previous mirror roots before creating new ones. The roots list is what tells copies apart from
 * originals.
 */
using System.Collections.Generic;
using UnityEngine;

public class MirrorDuplicator : MonoBehaviour
{
    [HideInInspector]
    public List<GameObject> roots = new List<GameObject>();

    public bool x;
    public bool y;
    public bool z;

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        for (int i = 0; i < roots.Count; i++)
        {
            roots[i].transform.SetParent(null);
            DestroyImmediate(roots[i]);
        }
        roots.Clear();

        // With x and y set, this makes three copies: flipped on x, on y, and on both.
        if (x)
            CreateCopy(new Vector3(-1, 1, 1));
        if (y)
            CreateCopy(new Vector3(1, -1, 1));
        if (z)
            CreateCopy(new Vector3(1, 1, -1));
        if (x && y)
            CreateCopy(new Vector3(-1, -1, 1));
        if (x && z)
            CreateCopy(new Vector3(-1, 1, -1));
        if (z && y)
            CreateCopy(new Vector3(1, -1, -1));
        if (x && y && z)
            CreateCopy(new Vector3(-1, -1, -1));
    }

    /// <summary>
    /// Copies every child except the mirror roots, including the last one just added, then flips the copy
    /// with a negative scale.
    /// </summary>
    private Transform CreateCopy(Vector3 scale)
    {
        var root = new GameObject("mirror").transform;
        root.SetParent(transform);
        root.localPosition = Vector3.zero;
        root.localRotation = Quaternion.identity;
        root.localScale = Vector3.one;
        // The last child is the root created above, so stopping one short keeps it out; earlier
        // mirror roots are skipped through the roots list.
        for (int i = 0; i < transform.childCount - 1; i++)
        {
            if (roots.Contains(transform.GetChild(i).gameObject))
                continue;
            Instantiate(transform.GetChild(i), transform).SetParent(root);
        }

        roots.Add(root.gameObject);
        // Scale is applied only after copying, so the copies keep their own local transforms and
        // only the root flips.
        root.localScale = scale;

        return root;
    }
}
