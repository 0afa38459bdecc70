/*
 * Drives a bike's thruster emission and a matching glow mesh. The emission material is the last
 * shared material on this renderer whose name contains "mech", unless ForceEmissionMaterial sets
 * another. SetEmission writes a grey emission colour to that material, then RefreshGlow builds the
 * glow once from glowShapes under the grandparent transform and scales its opacity. OnDestroy
 * frees the glow object, mesh and material it created.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BikeFxEmission : MonoBehaviour
{
    public List<GlowShape> glowShapes;
    public Material glowMaterial;

    private Material _glowMaterial;
    private MeshRenderer _glow;
    private Mesh _glowMesh;
    
    private Material _material;
    
    public Material GetEmissionMaterial()
    {
        if (_material == null)
        {
            // The shared materials are searched once and the result is cached; a missing match is
            // logged and retried on the next call.
            var sss = GetComponent<Renderer>().sharedMaterials;
            foreach (var ss in sss)
            {
                if (ss.name.ToLower().Contains("mech"))
                {
                    _material = ss;
                }
            }

            if (_material == null)
            {
                Debug.LogError("Can't find material containing 'mech' on Bike. It is needed for thruster emission");
            }
        }
        
        return _material;
    }

    public void ForceEmissionMaterial(Material mat)
    {
        _material = mat;
    }

    public void SetEmission(float emissionValue, float emissionNormalized)
    {
        // Writing to a shared material changes every renderer that uses it, unless a clone was
        // passed to ForceEmissionMaterial.
        GetEmissionMaterial().SetColor("_EmissionColor", new Color(emissionValue, emissionValue, emissionValue, 1));
        RefreshGlow(emissionValue, emissionNormalized);
    }

    private void RefreshGlow(float emissionValue, float emissionNormalized)
    {
        if (_glow == null)
        {
            // Needs a grandparent transform; the glow object is built and parented there with an
            // identity local pose.
            var parent = transform.parent.parent;
            
            var builder = new GlowBuilder();
            foreach (var glow in glowShapes)
            {
                builder.AddSurface(glow, parent);
            }

            _glowMesh = builder.BuildMesh();

            _glow = new GameObject("Glow").AddComponent<MeshRenderer>();
            _glow.transform.SetParent(parent);
            _glow.transform.localPosition = Vector3.zero;
            _glow.transform.localRotation = Quaternion.identity;
            _glow.transform.localScale = Vector3.one;
            _glow.gameObject.AddComponent<MeshFilter>().sharedMesh = _glowMesh;
            // The glow uses its own copy of the template so opacity changes never touch the
            // template asset.
            _glowMaterial = Instantiate(glowMaterial);
            _glow.sharedMaterial = _glowMaterial;
        }

        // Opacity is read from the template, not the copy, so it never builds up over calls: a
        // template value of 0.8 and a normalized emission of 0.5 give 0.4.
        _glowMaterial.SetFloat("_Opacity", emissionNormalized * glowMaterial.GetFloat("_Opacity"));
    }

    private void OnDestroy()
    {
        if (_glow != null)
        {
            Destroy(_glow.gameObject);
            Destroy(_glowMesh);
            Destroy(_glowMaterial);
        }
    }
}
