// Stand-in for the Unity engine: ColorUtility, HTML hex strings to and from colours.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }

        /// <summary>Parses #RGB, #RGBA, #RRGGBB, #RRGGBBAA or one of Unity's colour names.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') return TryNamed(htmlString.ToLowerInvariant(), out color);
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = new System.Text.StringBuilder();
                foreach (char ch in hex) expanded.Append(ch).Append(ch);
                hex = expanded.ToString();
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value)) return false;
            if (hex.Length == 6) value = (value << 8) | 0xFF;
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }

        private static bool TryNamed(string name, out Color color)
        {
            string hex;
            switch (name)
            {
                case "red": hex = "#FF0000FF"; break;
                case "cyan": hex = "#00FFFFFF"; break;
                case "blue": hex = "#0000FFFF"; break;
                case "darkblue": hex = "#0000A0FF"; break;
                case "lightblue": hex = "#ADD8E6FF"; break;
                case "purple": hex = "#800080FF"; break;
                case "yellow": hex = "#FFFF00FF"; break;
                case "lime": hex = "#00FF00FF"; break;
                case "fuchsia": hex = "#FF00FFFF"; break;
                case "white": hex = "#FFFFFFFF"; break;
                case "silver": hex = "#C0C0C0FF"; break;
                case "grey": hex = "#808080FF"; break;
                case "black": hex = "#000000FF"; break;
                case "orange": hex = "#FFA500FF"; break;
                case "brown": hex = "#A52A2AFF"; break;
                case "maroon": hex = "#800000FF"; break;
                case "green": hex = "#008000FF"; break;
                case "olive": hex = "#808000FF"; break;
                case "navy": hex = "#000080FF"; break;
                case "teal": hex = "#008080FF"; break;
                case "aqua": hex = "#00FFFFFF"; break;
                case "magenta": hex = "#FF00FFFF"; break;
                default: color = new Color(0f, 0f, 0f, 1f); return false;
            }
            return TryParseHtmlString(hex, out color);
        }
    }
}
