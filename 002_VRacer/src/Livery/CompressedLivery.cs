/*
 * Holds one livery as a name, an id and a compressed JSON string, and decodes it into a
 * DecalComposition the first time Decompressed is read, caching the result. Recompress writes the
 * cached composition's data and name back, so Decompressed must have been read before calling it.
 */
using System;
using UnityEngine;

namespace Livery
{
    [Serializable]
    [CreateAssetMenu(fileName = "DecalModels", menuName = "VRacer/DecalModels", order = 1)]
    public class CompressedLivery
    {
        public int id;
        public string name;
        [TextArea] public string data;

        [NonSerialized] private DecalComposition _decompressed;

        public CompressedLivery(string n, string d, int i = 0)
        {
            id = i;
            name = n;
            data = d;
        }
        
        public void Recompress()
        {
            data = _decompressed.Zipped();
            name = _decompressed.name;
        }
        
        public DecalComposition Decompressed
        {
            get
            {
                if (_decompressed == null)
                {
                    _decompressed = DecalComposition.FromZipped(data);
                    _decompressed.name = name;
                }

                return _decompressed;
            }
        }
    }
}
