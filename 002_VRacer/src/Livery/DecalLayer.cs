/*
 * Groups an ordered list of decals with a name, a visibility flag and a geometry filter. It also
 * provides id allocation, deep cloning, reordering, and the serialization hooks that cascade to
 * each decal.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Livery
{
    [Serializable]
    public class DecalLayer
    {
        public int id;
        public string name;
        public bool visible = true;
        public List<DecalData> decals = new List<DecalData>();
        /// <summary>
        /// Bit mask that the composition's render lists pass to each decal of this layer; all bits
        /// are set by default.
        /// </summary>
        public UInt32 geometryFilter = UInt32.MaxValue;

        /// <summary>
        /// Keeps the same id, so a clone added to the same composition duplicates that id unless
        /// SetUniqueId is run again.
        /// </summary>
        public DecalLayer Clone()
        {
            DecalLayer clone = new DecalLayer();
            clone.id = id;
            clone.name = name;
            clone.visible = visible;
            clone.geometryFilter = geometryFilter;
            foreach (var decal in decals)
            {
                clone.decals.Add(decal.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Raises id from its current value until no layer in existing shares it; for example, ids
        /// 0, 1, 3 and a start of 0 give 2. Callers run it before adding the layer, since a layer
        /// already in the list would always match itself. An empty name then becomes "Layer
        /// &lt;id&gt;".
        /// </summary>
        public void SetUniqueId(List<DecalLayer> existing)
        {
            bool dupe;
            do
            {
                dupe = false;
                foreach (DecalLayer l in existing)
                {
                    if (l.id == id)
                        dupe = true;
                }

                if (dupe)
                {
                    id += 1;
                }
            } while (dupe);


            if (String.IsNullOrEmpty(name))
                name = $"Layer {id}";
        }
        
        public int GetDecalIndex(DecalData decal)
        {
            for (int i = 0; i < decals.Count; i++)
            {
                if (decals[i] == decal)
                    return i;
            }
            return -1;
        }

        [JsonIgnore]
        public DecalData LastDecal
        {
            get
            {
                return decals.Count > 0 ? decals[decals.Count - 1] : null;
            }
        }

        /// <summary>
        /// Moves the decal count steps toward the start without clamping; Insert throws when the
        /// target index is out of range.
        /// </summary>
        public void MoveDecal(DecalData decal, int count)
        {
            int index = GetDecalIndex(decal);
            decals.Remove(decal);
            decals.Insert(index - count, decal);
        }
        
        /// <summary>
        /// Returns true only when the decal actually moved one step toward the end of the list.
        /// </summary>
        public bool MoveDecalUp(DecalData decal)
        {
            int index = GetDecalIndex(decal);
            if (index < decals.Count - 1)
            {
                decals.Remove(decal);
                decals.Insert(index + 1, decal);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns false at index 0 or when the decal is not in this layer. Unlike layers, a decal
        /// may move into slot 0.
        /// </summary>
        public bool MoveDecalDown(DecalData decal)
        {
            int index = GetDecalIndex(decal);
            if (index >= 1)
            {
                decals.Remove(decal);
                decals.Insert(index - 1, decal);
                return true;
            }
            return false;
        }

        public void PrepareSerialization()
        {
            foreach(var decal in decals)
                decal.PrepareSerialization();
        }

        public void PostDeserialization()
        {
            foreach(var decal in decals)
                decal.PostDeserialization();
        }
    }
}
