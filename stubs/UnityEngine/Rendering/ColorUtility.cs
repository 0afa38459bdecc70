// Stand-in for UnityEngine.ColorUtility (Unity engine), written for this project: converts colors
// to and from HTML color strings for real.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        private static string Hex(float v)
        {
            return Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255).ToString("X2");
        }

        public static string ToHtmlStringRGB(Color color) { return Hex(color.r) + Hex(color.g) + Hex(color.b); }

        public static string ToHtmlStringRGBA(Color color) { return Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a); }

        /// <summary>Reads #RGB, #RRGGBB, #RGBA, #RRGGBBAA and the engine's color names.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (s[0] != '#')
            {
                switch (s.ToLowerInvariant())
                {
                    case "red": color = Color.red; return true;
                    case "cyan": color = Color.cyan; return true;
                    case "blue": color = Color.blue; return true;
                    case "darkblue": color = new Color(0f, 0f, 0.627f, 1f); return true;
                    case "lightblue": color = new Color(0.678f, 0.847f, 0.902f, 1f); return true;
                    case "purple": color = new Color(0.502f, 0f, 0.502f, 1f); return true;
                    case "yellow": color = new Color(1f, 1f, 0f, 1f); return true;
                    case "lime": color = new Color(0f, 1f, 0f, 1f); return true;
                    case "fuchsia":
                    case "magenta": color = Color.magenta; return true;
                    case "white": color = Color.white; return true;
                    case "silver": color = new Color(0.753f, 0.753f, 0.753f, 1f); return true;
                    case "grey":
                    case "gray": color = new Color(0.502f, 0.502f, 0.502f, 1f); return true;
                    case "black": color = Color.black; return true;
                    case "orange": color = new Color(1f, 0.647f, 0f, 1f); return true;
                    case "brown": color = new Color(0.647f, 0.165f, 0.165f, 1f); return true;
                    case "maroon": color = new Color(0.502f, 0f, 0f, 1f); return true;
                    case "green": color = new Color(0f, 0.502f, 0f, 1f); return true;
                    case "olive": color = new Color(0.502f, 0.502f, 0f, 1f); return true;
                    case "navy": color = new Color(0f, 0f, 0.502f, 1f); return true;
                    case "teal": color = new Color(0f, 0.502f, 0.502f, 1f); return true;
                    case "aqua": color = Color.cyan; return true;
                    default: return false;
                }
            }
            string hex = s.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char c in hex) wide += new string(c, 2);
                hex = wide;
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            uint v;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xff;
            color = new Color(((v >> 24) & 0xff) / 255f, ((v >> 16) & 0xff) / 255f, ((v >> 8) & 0xff) / 255f, (v & 0xff) / 255f);
            return true;
        }
    }
}
