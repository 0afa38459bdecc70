/*
 * Switches a bike's materials between standard and neon variants on every child renderer,
 * including inactive ones. The first neon switch makes private copies of the neon livery, mech and
 * extra materials. Later switches reuse those copies, and OnDestroy destroys them. Each switch
 * also tints the copies with an emission colour from NeonMaterialColors, chosen by the owning
 * player's ID.
 */
using System.Collections.Generic;
using UnityEngine;


public class NeonMaterial : MonoBehaviour
{
    [Header("Livery Material")]
    public Material neon;
    public Material standard;

    [Header("Mech Material")]
    public Material neonMech;
    /// <summary>
    /// This is not set in the inspector; it is read from BikeFxEmission when the mech neon copy is
    /// created. It serves as the slot to replace in neon mode and the material to restore in
    /// standard mode.
    /// </summary>
    private Material standardMech;

    [Header("Other")]
    public List<Material> neonOther;
    public List<Material> standardOther;
    /// <summary>
    /// These copies are in neonOther order. Swapping in either direction uses the same position in
    /// standardOther, so the two lists must line up entry by entry.
    /// </summary>
    List<Material> _otherInstance;

    public NeonMaterialColors colors;
    public int index;
    public NeonMaterialColors.Type type;


    Material _instance;
    Material _mechInstance;

    public void Clear()
    {
        RefreshNeon(false);
    }

    [ContextMenu("TestNeon")]
    public void TestNeon()
    {
        RefreshNeon(true);
    }

    [ContextMenu("TestStandard")]
    public void TestStandard()
    {
        RefreshNeon(false);
    }

    private void OnDestroy()
    {
        Destroy(_mechInstance);
        Destroy(_instance);
        if (_otherInstance != null)
        {
            for (int i = 0; i < _otherInstance.Count; i++)
            {
                Destroy(_otherInstance[i]);
            }
        }
        _otherInstance = null;
    }

    public Color GetCurrentColor()
    {
        // This returns a colour only after RefreshNeon(true) has created the livery copy from a
        // set neon material.
        return _instance.GetColor("_EmissionColor");
    }

    public void RefreshNeon(bool neonMode)
    {
        // No neon copies exist before the first neon switch, so a request for standard materials
        // has nothing to restore.
        if (neonMode == false && _instance == null)
            return;

        // The copies are made once and reused. Tinting them leaves the shared material assets
        // unchanged.
        if (_instance == null)
        {
            if (neon)
            {
                _instance = Instantiate(neon);
            }
            if (neonMech)
            {
                _mechInstance = Instantiate(neonMech);
                standardMech = GetComponentInChildren<BikeFxEmission>(true).GetEmissionMaterial();
            }
            _otherInstance = new List<Material>(neonOther.Count);
            foreach (var mat in neonOther)
            {
                _otherInstance.Add(Instantiate(mat));
            }
        }


        FindNeonColorIndex();

        var renderers = GetComponentsInChildren<Renderer>(true);
        foreach (var r in renderers)
        {
            // sharedMaterials returns a copy of the array, so the swaps below take effect only
            // when the array is assigned back.
            var mats = r.sharedMaterials;
            for (int i = 0; i < mats.Length; ++i)
            {
                if (neonMode)
                {
                    if (_instance && mats[i] == standard)
                    {
                        mats[i] = _instance;
                    }
                    if (_mechInstance && mats[i] == standardMech)
                    {
                        mats[i] = _mechInstance;
                    }

                    // The matching copy is found by the material's position in standardOther.
                    if (standardOther.Contains(mats[i]))
                    {
                        mats[i] = _otherInstance[standardOther.IndexOf(mats[i])];
                    }
                }
                else if (neonMode == false)
                {
                    if (_instance && mats[i] == _instance)
                    {
                        mats[i] = standard;
                    }
                    if (_mechInstance && mats[i] == _mechInstance)
                    {
                        mats[i] = standardMech;
                    }
                    if (_otherInstance != null && _otherInstance.Contains(mats[i]))
                    {
                        mats[i] = standardOther[_otherInstance.IndexOf(mats[i])];
                    }
                }
            }
            r.sharedMaterials = mats;
        }

        if (_mechInstance)
        {
            //if neon force material on Emission components
            GetComponentInChildren<BikeFxEmission>(true).ForceEmissionMaterial(neonMode ? _mechInstance : standardMech);
        }

        // This runs in both modes, so the copies keep the current player colour while they are
        // swapped out.
        SetNeonEmission();

    }

    void FindNeonColorIndex()
    {
        var tmp = transform;
        // Walks up from this transform through its parents to the first BikeEngine that has a
        // controller. If none is found, index keeps its inspector value.
        while (tmp != null)
        {
            var engine = tmp.GetComponent<BikeEngine>();
            if (engine && engine.Controller != null)
            {
                // With 4 bike colours, player 1 maps to 0, player 4 to 3, player 5 wraps to 0, and
                // player 0 maps to 3.
                index = (engine.Controller.playerdID - 1 + colors.bike.Length) % colors.bike.Length;
                return;
            }
            tmp = tmp.parent;
        }
    }
    void SetNeonEmission()
    {
        if (_instance)
        {
            // The livery and extra copies get the same colour; the mech copy is not tinted here.
            _instance.SetColor("_EmissionColor", colors.GetColor(index, type));
        }
        if (_otherInstance != null)
        {
            foreach (var mat in _otherInstance)
            {
                mat.SetColor("_EmissionColor", colors.GetColor(index, type));
            }
        }
    }
}
