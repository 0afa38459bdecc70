/*
 * An asset, created from the editor menu, that holds the minimap's start and checkpoint
 * indicators, its track and environment materials, and the durations of its scale, fade, roll-in
 * and indicator animations.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MinimapSettings", menuName = "VRacer/MinimapSettings", order = 1)]
public class MinimapSettings : ScriptableObject
{
    public Transform startIndicator;
    public Transform checkpointIndicator;

    public Material trackMaterial;
    public Material environmentMaterial;

    public float scaleHorizontalTime = 0.5f;
    public float scaleVerticalTime = 0.5f;
    public float environmentFadeInTime = 3f;
    public float rollInTime = 1f;
    public float fadeOutTime = 0.25f;
    public float indicatorTime = 0.5f;
}
