/*
 * Serves the car livery lists and texture variations stored in a ScriptableObject asset, keyed by
 * car type and variation. GetFilteredLiveries is the core lookup; the default-livery helpers build
 * on its Store results. Premium and granted lookups also consult the player profile. Static
 * helpers pack and unpack a type, variation, livery type and index into one integer store ID using
 * decimal offsets.
 */
using System.Collections.Generic;
using static Livery.DecalModels;
using UnityEngine;

namespace Livery
{
    [CreateAssetMenu(fileName = "LiveryLibrary", menuName = "VRacer/LiveryLibrary", order = 1)]
    public class LiveryLibrary : ScriptableObject
    {
        [System.Serializable]
        public class TextureVariation
        {
            public Type type;
            public int variation;

            public Texture2D albedo;
            public Texture2D normalMask;
        }

        [SerializeField]
        List<DefaultLiveryEntry> defaultLiveries;

        [SerializeField]
        List<TextureVariation> textureVariations;

        [SerializeField]
        List<DefaultLiveryEntry> premiumLiveries;

        public List<CompressedLivery> GetFilteredLiveries(int type, int variation, LiveryType liveryType)
        {
            // Store reads the default list. Every other livery type reads the premium list.
            List<DefaultLiveryEntry> entries = liveryType == LiveryType.Store ? defaultLiveries : premiumLiveries;
            List<CompressedLivery> liveries = null;

            // Only the first entry matching both type and variation is used.
            foreach (DefaultLiveryEntry entry in entries)
            {
                if ((int)entry.type == type && entry.variation == variation)
                {
                    liveries = entry.list;
                    break;
                }
            }

            if (liveries == null)
            {
                return new List<CompressedLivery>();
            }

            // Premium and Granted keep only liveries whose id is in the profile's granted skins,
            // then append cloud-granted skins of the same type and variation. Any other non-Store
            // type returns the premium entry unfiltered.
            if (liveryType == LiveryType.Premium || liveryType == LiveryType.Granted)
            {
                List<CompressedLivery> filteredLiveries = new List<CompressedLivery>();

                for (int l = 0; l < liveries.Count; l++)
                {
                    if (Globals.Profile.grantedSkins.Contains(liveries[l].id))
                    {
                        filteredLiveries.Add(liveries[l]);
                    }
                }

                foreach (CompressedLivery granted in Globals.Profile.cloudGrantedSkins)
                {
                    if (granted.Decompressed.type == type && granted.Decompressed.variation == variation)
                    {
                        filteredLiveries.Add(granted);
                    }
                }

                return filteredLiveries;
            }

            // Store lookups return the entry's own list rather than a new one.
            return liveries;
        }

        public List<DecalComposition> GetDefaultLiveries(int type, int variation)
        {
            List<DecalComposition> liveries = new List<DecalComposition>();

            List<CompressedLivery> c = GetFilteredLiveries(type, variation, LiveryType.Store);

            foreach (CompressedLivery l in c)
            {
                liveries.Add(l.Decompressed);
            }

            return liveries;
        }

        public int GetRandomDefaultLivery(int type, int variation, int index, string skinName = null)
        {
            List<CompressedLivery> liveries = GetFilteredLiveries(type, variation, LiveryType.Store);

            // A name match takes priority over the index.
            if (!string.IsNullOrEmpty(skinName))
            {
                for (int i = 0; i < liveries.Count; i++)
                {
                    if (liveries[i].name == skinName)
                    {
                        return liveries[i].id;
                    }
                }
            }

            // The index wraps around the list. With 5 liveries, an index of 7 selects entry 2. An
            // empty list makes the modulo throw.
            return liveries[index % liveries.Count].id;
        }

        public int GetDefaultLiveryCount(int type, int variation)
        {
            return GetDefaultLiveries(type, variation).Count;
        }

        public List<TextureVariation> GetTextureVariations(int type, int variation)
        {
            List<TextureVariation> variations = new List<TextureVariation>();
            foreach (TextureVariation v in textureVariations)
            {
                if ((int)v.type == type && v.variation == variation)
                {
                    variations.Add(v);
                }
            }

            return variations;
        }

        private static int TYPE_OFFSET = 1000000;
        private static int VAR_OFFSET = 10000;
        private static int LIVERYTYPE_OFFSET = 1000;

        /// <summary>
        /// For type 3, variation 2, a livery type whose value is 1, and index 4, the ID is
        /// 3,000,000 + 20,000 + 1,000 + 5 = 3,021,005. The +1 keeps livery IDs distinct from the
        /// variation ID, whose lower digits are zero. The decode only round-trips while variation
        /// is under 100, the livery type value is under 10 and index + 1 is under 1000.
        /// </summary>
        public static int GetLiveryStoreId(LiveryType liveryType, int type, int variation, int liveryIndex = 0)
        {
            return type * TYPE_OFFSET + variation * VAR_OFFSET + (int)liveryType * LIVERYTYPE_OFFSET + (liveryIndex + 1);
        }

        public static int GetVariationStoreId(int type, int variation)
        {
            return type * TYPE_OFFSET + variation * VAR_OFFSET;
        }

        public static void DecodeStoreId(int id, out LiveryType liveryType, out int type, out int variation, out int liveryIndex)
        {
            // Integer division peels off each field in turn. 3,021,005 gives type 3 with 21,005
            // left, then variation 2 with 1,005 left, then livery type 1 with 5 left, then index
            // 4. A variation ID decodes to livery type 0 and index -1.
            type = id / TYPE_OFFSET;
            id = id - type * TYPE_OFFSET;

            variation = id / VAR_OFFSET;
            id = id - variation * VAR_OFFSET;

            liveryType = (LiveryType)(id / LIVERYTYPE_OFFSET);
            id = id - (int)liveryType * LIVERYTYPE_OFFSET;

            liveryIndex = id - 1;
        }
    }
}
