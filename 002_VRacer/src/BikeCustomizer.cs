/*
 * Builds per-bike livery materials and saves generated livery textures to disk. Customize asks the
 * root's BikeLiveryGenerator for livery render textures and normal maps, then clones each eligible
 * shared material under the root and swaps the clone into every renderer slot that used the
 * original. Clones whose names match the body, helmet or suit substrings get the matching texture
 * and become the standard material of the nearest NeonMaterial above their renderer. The returned
 * original-to-clone map hands ownership of the clones to the caller. DumpCurrentLiveryTextures
 * reads the main bike's render textures back into numbered PNG files.
 */
using System.Collections.Generic;
using UnityEngine;
using Livery;
using System.IO;


public class BikeCustomizer : JMonoSingleton<BikeCustomizer>
{
    public void DumpCurrentLiveryTextures()
    {
        // Each texture is written under the first free number, starting at 1: if livery_1 and
        // livery_2 already exist, the next goes to livery_3.
        var dir = "d:/temp/vracer_livery/";
        var templatePath = dir + "livery_*.png";
        Directory.CreateDirectory(dir);
        var renderers = Globals.MainBike.GetComponent<BikeLiveryGenerator>().rt;
        foreach (var r in renderers)
        {
            var tex = new Texture2D(r.width, r.height, TextureFormat.RGB24, false);
            // ReadPixels copies from RenderTexture.active, so the target has to be made active
            // first and reset afterwards.
            RenderTexture.active = r;
            tex.ReadPixels(new Rect(0, 0, r.width, r.height), 0, 0);
            tex.Apply();
            RenderTexture.active = null;
            var index = 1;
            while(File.Exists(templatePath.Replace("*",index.ToString())))
              index++;
            File.WriteAllBytes(templatePath.Replace("*",index.ToString()), tex.EncodeToPNG());
            Debug.Log("Dumping livery in "+templatePath.Replace("*",index.ToString()));
            // The readback texture exists only to encode the PNG and is freed straight away.
            Destroy(tex);
        }
    }
    /// <summary>
    /// Shader property names that Assign writes the livery and normal/mask textures into.
    /// </summary>
    public static string albedoProp = "_BaseMap";
    public static string normalMaskProp = "_MaskNormalMap";
    
    /// <summary>
    /// Substrings matched case-insensitively against material names to choose livery slot 0 (body),
    /// 2 (helmet) or 1 (suit).
    /// </summary>
    public string albedoMaterial = "Moto_Body";
    public string helmetMaterial = "Casque";
    public string suitMaterial = "Body_Albedo";

    /// <summary>
    /// Only materials that have this float set to 1 are cloned.
    /// </summary>
    private static string mode = "_ZWrite";

    /// <summary>
    /// A material whose name matches more than one substring gets each assignment in the order
    /// body, helmet, suit, so the last match wins.
    /// </summary>
    public Dictionary<Material, Material> Customize(Transform root, VRacer.DataModel.BikeSkin skin, string name, bool delayed = false)
    {
        var liveryRenderTextures = root.GetComponent<BikeLiveryGenerator>().Generate(skin, name, out var normals, delayed);
        
        var res = new Dictionary<Material, Material>();

        var rr = root.GetComponentsInChildren<Renderer>(true);

        var cc = 0;
        foreach (var render in rr)
        {
            for (var index = 0; index < render.sharedMaterials.Length; index++)
            {
                var mat = render.sharedMaterials[index];
                
                // The ContainsKey test clones a material shared by several renderers only once,
                // and the block below puts that same clone into every slot that used it.
                if (mat != null && !res.ContainsKey(mat) && !mat.name.ToLower().Contains("eyes") && !mat.name.ToLower().Contains("mouth") && mat.HasProperty(mode) && mat.GetFloat(mode)==1)
                {
                    var material = Instantiate(mat);
                    res[mat] = material;
                    if (mat.name.ToLower().Contains("motor") == false)
                    {
                        // Each Count check guards the index it reads: with two textures the body
                        // and suit get theirs and the helmet keeps the cloned original's textures.
                        // normals is indexed in step with the textures.
                        if (liveryRenderTextures.Count > 0 && mat.name.ToLower().Contains(albedoMaterial.ToLower()))
                        {
                            cc++;
                            AssignToNeon(render, material);
                            Assign(material, liveryRenderTextures[0], normals[0] );
                        }

                        if (liveryRenderTextures.Count > 2 && mat.name.ToLower().Contains(helmetMaterial.ToLower()))
                        {
                            cc++;
                            AssignToNeon(render, material);
                            Assign(material, liveryRenderTextures[2],  normals[2]);
                        }

                        if (liveryRenderTextures.Count > 1 && mat.name.ToLower().Contains(suitMaterial.ToLower()))
                        {
                            cc++;
                            AssignToNeon(render, material);
                            Assign(material, liveryRenderTextures[1], normals[1]);
                        }
                    }
                }

                if (mat != null && res.ContainsKey(mat))
                {
                    // The sharedMaterials getter returns a copy, so the changed array must go back
                    // through the setter for the swap to take effect.
                    var newMats = render.sharedMaterials;
                    newMats[index] = res[mat];
                    render.sharedMaterials = newMats;
                }
            }
        }
        
        
        return res;
    }

    /// <summary>
    /// A null normal map leaves the clone with the normal/mask texture it copied from the original.
    /// </summary>
    private void Assign(Material m, Texture t, Texture n)
    {
        m.SetTexture(albedoProp,t);
        m.mainTexture = t;
        if (n != null)
        {
            m.SetTexture(normalMaskProp,n);
        }
    }

    /// <summary>
    /// Walks from the renderer up to the scene root and stops at the first NeonMaterial found; when
    /// none is found, nothing changes.
    /// </summary>
    private void AssignToNeon(Renderer r, Material m)
    {
        for (var p = r.transform; p != null; p = p.parent)
        {
            var n = p.GetComponent<NeonMaterial>();
            if (n)
            {
                n.standard = m;
                return;
            }
        }
    }
}
