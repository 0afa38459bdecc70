/*
 * Asset holding track editor materials and the presets for width and height. Each profile index
 * gets its own tinted copy of the editor or border material, made on first request and cached in
 * one dictionary shared by both getters.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TrackEditorSettings", menuName = "VRacer/CustomTracks/Settings")]
public class TrackEditorSettings : ScriptableObject
{
    public Material trackPreviewMaterial;
    public Material trackThumbnailMaterial;
    public Material trackEditorMaterial;
    public Material trackEditorBorderMaterial;
    public List<float> borderWidthList = new List<float>() { 1, 4.5f, 8 };
    public List<float> trackWidthList = new List<float>() { 10, 13, 16, 19, 22 };
    public float trackHeight = 5;

    /// <summary>
    /// This cache is private and is not saved with the asset, so copies are rebuilt for each loaded
    /// instance.
    /// </summary>
    private Dictionary<int, Material> _materials;

    public Material GetEditorMaterial(int profileIndex)
    {
        if(_materials == null) _materials = new Dictionary<int, Material>();

        if (!_materials.ContainsKey(profileIndex))
        {
            Material m = Instantiate(trackEditorMaterial);
            m.name = trackEditorMaterial.name + "_" + profileIndex.ToString();
            // Grey rises toward 0.9 with the index: a base red of 0.5 at index 5 gives Lerp(0.5,
            // 0.9, 0.5) = 0.7. From index 10 upward, Lerp clamps and the result stays at 0.9.
            float a = Mathf.Lerp(m.color.r, 0.9f, (float)profileIndex / (float)10);
            m.color = new Color(a, a, a, m.color.a);
            _materials[profileIndex] = m;
        }
        return _materials[profileIndex];
    }

    public Material GetEditorBorderMaterial(int profileIndex)
    {
        if (_materials == null) _materials = new Dictionary<int, Material>();

        // Border entries sit at index + 1000 in the same dictionary, so they stay apart from
        // editor entries only while indices are below 1000.
        if (!_materials.ContainsKey(profileIndex + 1000))
        {
            Material m = Instantiate(trackEditorBorderMaterial);
            m.name = trackEditorBorderMaterial.name + "_" + profileIndex.ToString();
            float a = Mathf.Lerp(m.color.r, 1, (float)profileIndex / (float)10);
            m.color = new Color(a, a, a, m.color.a);
            _materials[profileIndex + 1000] = m;
        }
        return _materials[profileIndex + 1000];
    }
}
