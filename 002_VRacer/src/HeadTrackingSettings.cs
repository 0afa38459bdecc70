/*
 * Head-tracking tuning values in two forms: a serializable class to embed in other objects, and an
 * asset. The asset adds trackingRange and sideRangeReduction, and some of its defaults differ,
 * such as forwardLeaningRange and a zero dead zone.
 */
using System;
using UnityEngine;


[Serializable]
public class HeadTrackingSettings
{
    public float sideWaysInputDeadZone = .1f;
    public float sideWaysVrRange = .3f;
    public float forwardLeaningHeadAngle = 20f;
    public float forwardLeaningDamp = .9f;
    public float forwardLeaningRange = .3f;
}


[CreateAssetMenu(fileName = "HeadTrackingSettings", menuName = "VRacer/HeadTrackingSettingsData", order = 1)]
public class HeadTrackingSettingsData : ScriptableObject
{
    public float sideWaysInputDeadZone;
    public Vector2[] trackingRange;

    public float sideWaysVrRange = .3f;
    public float forwardLeaningHeadAngle = 20f;
	public float forwardLeaningDamp = .9f;
    public float forwardLeaningRange = .4f;


    public float sideRangeReduction = .3f;
};
