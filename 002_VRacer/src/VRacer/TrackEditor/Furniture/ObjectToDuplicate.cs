/*
 * Pairs a template transform with a serialized list of placement matrices.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VRacer.TrackEditor.Furniture
{
    [System.Serializable]
    public class ObjectToDuplicate
    {
        public Transform template;
        public List<Matrix4x4> positions = new List<Matrix4x4>();
    }
}
