/*
 * On Awake, sets the _SrcBlendAlpha float of every listed material to BlendMode.Zero.
 */
using UnityEngine;
using UnityEngine.Rendering;
public class FixParticleAlphaBlend : JMonoBehaviour
{
    public Material[] list;
    
    void Awake()
    {
        foreach (Material material in list)
        {
            material.SetFloat("_SrcBlendAlpha", (int)BlendMode.Zero); 
        }
    }
}
