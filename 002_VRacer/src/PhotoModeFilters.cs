/*
 * A ScriptableObject asset, made from the asset menu, that holds a list of named photo-mode
 * filters, each a set of saturation, temperature, exposure and contrast values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colour filters offered in photo mode.
/// </summary>
[CreateAssetMenu(fileName = "PhotoModeFilters", menuName = "VRacer/PhotoModeFilters", order = 1)]
public class PhotoModeFilters : ScriptableObject
{
    [Serializable]
    public class Filter
    {
        public string name;
        public float saturation;
        public float temperature;
        public float exposure;
        public float contrast;
    }

    public List<Filter> filters = new List<Filter>();
}
