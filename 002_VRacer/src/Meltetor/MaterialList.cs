using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor
{
    /// <summary>
    /// A list of materials paired with their neon-look counterparts.
    /// </summary>
    public class MaterialList : ScriptableObject
    {
        public List<NormalNeonPair> pairs = new List<NormalNeonPair>();

        [Serializable]
        public class NormalNeonPair
        {
            public Material normal;
            public Material neon;
        }
    }
}
