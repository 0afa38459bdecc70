/*
 * Serializable asset, created from the VRacer editor menu, that holds a list of float aspect
 * values and an array of label strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor
{
    [CreateAssetMenu(fileName = "AspectRatios", menuName = "VRacer/AspectRatios")]
    public class AspectRatios : ScriptableObject
    {
        public List<float> aspect;
        public string[] aspectLabels;
    }
}
