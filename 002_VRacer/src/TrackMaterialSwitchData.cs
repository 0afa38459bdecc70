/*
 * ScriptableObject asset holding the neon skybox, an optional lighting prefab and a list of
 * material pairs, along with the MaterialMapping record that TrackMaterialSwitch keeps for each
 * renderer slot. MaterialDictionary turns the pairs into a lookup from source to neon material,
 * choosing the PC VR source variant when the hires setting is on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Track", menuName = "VRacer/TrackMaterialSwitchData", order = 1)]
public class TrackMaterialSwitchData : ScriptableObject
{
    public GameObject lightingPrefab;
    public Material skybox;
    
    [Header("NeonSky")]
    public Color    fogColor   = Color.black;
    public float    fogDensity = 0.0002f;
    
    public List<MaterialPair> materials;

    public Dictionary<Material,Material> MaterialDictionary()
    {    
        Dictionary<Material,Material> dict = new Dictionary<Material, Material>();

        bool pc = Globals.Settings.target.hires;
        foreach (var p in materials)
        {
            // A pair without src is skipped even if srcPCVR is set. A repeated source key keeps
            // the last pair's dest.
            if (p.src == null) continue;

            dict[GetSrc(p,pc)] = p.dest;
        }

        return dict;
    }

    Material GetSrc(MaterialPair pair, bool pc)
    {
        // Falls back to src when no PC VR variant is assigned.
        if (pc && pair.srcPCVR != null)
        {
            return pair.srcPCVR;
        }
        return pair.src;
    }

    [Serializable]
    public class MaterialPair
    {
        public Material    src;
        public Material    srcPCVR;
        public Material    dest;
    }

    [Serializable]
    public class MaterialMapping
    {
        public Renderer renderer;
        public int      materialIndex;
        public Material src;
        public Material dest;
        
        public MaterialMapping(Renderer renderer,int materialIndex, Material src, Material dest)
        {
            this.renderer = renderer;
            this.materialIndex = materialIndex;
            this.src = src;
            this.dest = dest;
        }
    }
    
    
}
