/*
 * Keeps a 16-entry colour palette as a 16x1 texture, one pixel per layer index, and converts it to
 * and from a string stored on a decal composition. Each entry is written as "r,g,b,a" with
 * channels from 0 to 255, and entries are joined by "|". A fully transparent entry is written as
 * "0". Refresh decodes only when the composition's string differs from the last one seen.
 */
using System;
using UnityEngine;

namespace Livery
{
    [Serializable]
    public class LiveryPalette
    {
        /// <summary>
        /// Sets both the texture width and the number of entries PrepareSerialize writes.
        /// </summary>
        private static int SIZE = 16;

        private Texture2D _replacePalette;

        public string json;

        public LiveryPalette()
        {
        }

        private void Init()
        {
            if (_replacePalette == null)
            {
                // Point filtering keeps each pixel's colour exact when sampled, with no blending
                // between neighbouring layers.
                _replacePalette = new Texture2D(SIZE, 1, TextureFormat.ARGB32, false);
                _replacePalette.filterMode = FilterMode.Point;
            }
        }

        public void Clear()
        {
            Init();
            for (int i = 0; i < 16; i++)
            {
                _replacePalette.SetPixel(i, 0, new Color(0, 0, 0, 0));
            }

            _replacePalette.Apply();
        }

        public void SetValue(int layerIndex, Color c)
        {
            Init();
            _replacePalette.SetPixel(layerIndex, 0, c);
            // Every call uploads the whole texture again.
            _replacePalette.Apply();
        }

        public Texture2D GetTexture()
        {
            Init();
            return _replacePalette;
        }

        public void Refresh(DecalComposition cmp)
        {
            if (cmp.palette != json)
            {
                json = cmp.palette;
                Deserialize();
            }
        }

        public void PrepareSerialize()
        {
            Init();
            // An opaque red entry followed by a transparent one gives "255,0,0,255|0|...", with
            // sixteen entries in all.
            json = "";
            for (int i = 0; i < SIZE; i++)
            {
                Color c = _replacePalette.GetPixel(i, 0);
                if (!String.IsNullOrEmpty(json)) json += "|";
                json += ColorToString(c);
            }
        }

        public void Deserialize()
        {
            // Clearing first leaves any entry beyond the decoded ones transparent.
            Clear();
            if (String.IsNullOrEmpty(json)) return;

            string[] split = json.Split('|');
            for (int i = 0; i < split.Length; i++)
            {
                _replacePalette.SetPixel(i, 0, StringToColor(split[i]));
            }

            _replacePalette.Apply();
        }

        private string ColorToString(Color c)
        {
            // Any colour with zero alpha collapses to "0", and its rgb values are lost.
            if (c.a == 0) return "0";
            return Mathf.RoundToInt(c.r * 255) + "," + Mathf.RoundToInt(c.g * 255) + "," + Mathf.RoundToInt(c.b * 255) +
                   "," + Mathf.RoundToInt(c.a * 255);
        }

        private Color StringToColor(string tmp)
        {
            if (tmp == "0") return new Color(0, 0, 0, 0);
            string[] split = tmp.Split(',');
            return new Color(int.Parse(split[0]) / 255f, int.Parse(split[1]) / 255f, int.Parse(split[2]) / 255f,
                int.Parse(split[3]) / 255f);
        }
    }
}
