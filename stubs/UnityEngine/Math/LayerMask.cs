// Stand-in for UnityEngine.LayerMask (Unity engine), written for this project.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Bit mask of the 32 layers, convertible to and from int. The layer names come from a static
    /// table holding Unity's built-in names (Default, TransparentFX, Ignore Raycast, Water, UI at
    /// 0, 1, 2, 4, 5); the others are empty. JSON holds the mask as value.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct LayerMask
    {
        private static readonly string[] LayerNames = CreateDefaultNames();

        [SerializeField]
        [JsonProperty("value")]
        private int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The project's layer names (its tag manager), by index; empty ones stay unnamed.</summary>
        internal static void SetNames(string[] names)
        {
            lock (LayerNames)
            {
                for (int i = 0; i < names.Length && i < LayerNames.Length; i++)
                {
                    if (!string.IsNullOrEmpty(names[i])) LayerNames[i] = names[i];
                }
            }
        }

        /// <summary>Index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (LayerNames)
            {
                for (int i = 0; i < LayerNames.Length; i++)
                {
                    if (LayerNames[i] == layerName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private static string[] CreateDefaultNames()
        {
            var names = new string[32];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = "";
            }
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }
}
