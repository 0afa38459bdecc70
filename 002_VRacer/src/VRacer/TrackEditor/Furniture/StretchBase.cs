/*
 * Base for furniture stretch pieces. It holds the piece's placement type, a cache of collider
 * materials keyed by layer, and a cached lookup of the nearest ancestor Furniture component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
public class StretchBase : ZRange
{
    public enum Type
    {
        Start, CenterRepeat, CenterOnce, End
    }

    public Type type;

    /// <summary>
    /// The cache is static and shared by all stretches: one URP Lit material per layer, made on
    /// first request.
    /// </summary>
    private static Dictionary<int,Material> _colliderMaterial;
    public static Material ColliderMaterial(int layer)
    {
        if (_colliderMaterial == null)
        {
            _colliderMaterial = new Dictionary<int, Material>();
        }
        Material mat;
        if (_colliderMaterial.TryGetValue (layer, out mat))
        {
            return mat;
        }

        var newMaterial = new Material (Shader.Find("Universal Render Pipeline/Lit"));
        newMaterial.name = "Collider_" + layer.ToString();
        _colliderMaterial[layer] = newMaterial;
        return newMaterial;
    }

    protected Furniture _root;
    /// <summary>
    /// The search starts at the parent, not this object. It stops at the first Furniture found; if
    /// none is found it stays null and the search runs again on the next access.
    /// </summary>
    protected Furniture Root
    {
        get
        {
            if (_root == null)
            {
                var t = transform;
                while (t.parent != null)
                {
                    t = t.parent;
                    _root = t.GetComponent<Furniture> ();
                    if (_root != null)
                        break;
                }
            }
            return _root;
        }
    }

    public void OnValidate()
    {
    }
}
}
