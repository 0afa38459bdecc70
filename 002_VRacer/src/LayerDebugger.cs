/*
 * Editor helper that rebuilds mask from the layers of all MeshRenderers found in loaded scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LayerDebugger : MonoBehaviour
{
    public LayerMask mask;

    [ContextMenu("Get Layers")]
    void GetLayers()
    {
        mask = 0;
        List<int> layers = new List<int>();
        foreach (var mr in FindObjectsOfType<MeshRenderer>())
        {
            if (!layers.Contains(mr.gameObject.layer))
            {
                // For example, renderers on layers 0 and 13 give mask 1 | 8192 = 8193.
                mask |= 1 << mr.gameObject.layer;
                layers.Add(mr.gameObject.layer);
            }
        }
    }
}
