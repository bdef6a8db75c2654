// Stand-in for the Unity engine: TextMesh Pro text components (TMP_Text, TextMeshPro, TextMeshProUGUI), font asset and enums.
// Text keeps its content and settings; sizes are estimated (a glyph is half the font size wide).
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10,
        SmallCaps = 0x20, Strikethrough = 0x40, Superscript = 0x80, Subscript = 0x100, Highlight = 0x200
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        private static TMP_FontAsset s_Default;

        /// <summary>TMP's default font (LiberationSans SDF) with its distance-field material, as every text starts with.</summary>
        internal static TMP_FontAsset Default
        {
            get
            {
                if (s_Default == null)
                {
                    s_Default = CreateInstance<TMP_FontAsset>();
                    s_Default.name = "LiberationSans SDF";
                    s_Default.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "LiberationSans SDF Material" };
                }
                return s_Default;
            }
        }
    }

    /// <summary>
    /// Base of the TextMesh Pro components. Keeps text and every setting; preferred sizes are estimates:
    /// a glyph is 0.5 em wide (plus characterSpacing), a line 1.2 em tall, wrapped by words when wrapping is on.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tags = new Regex("<[^<>]*>", RegexOptions.Compiled);

        protected string m_text = string.Empty;

        protected TMP_Text() { }

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        private TMP_FontAsset m_fontAsset;
        private Material m_sharedMaterial;

        public TMP_FontAsset font
        {
            get { return m_fontAsset != null ? m_fontAsset : TMP_FontAsset.Default; }
            set { m_fontAsset = value; m_sharedMaterial = null; }
        }

        /// <summary>The material shared with every text of the font (the font's own material unless one was set).</summary>
        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : font.material; }
            set { m_sharedMaterial = value; }
        }

        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        /// <summary>
        /// This stub only stores the flag, and fontSize never moves between fontSizeMin and
        /// fontSizeMax. TMP with auto sizing picks the rendered size within that range so the text
        /// fits its rect.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public Vector4 margin { get; set; }
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Color32 outlineColor { get; set; } = Color.black;
        public float outlineWidth { get; set; }

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; color = new Color(c.r, c.g, c.b, value); }
        }

        private string Parse(string source)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;
            if (!richText) return source;
            string s = Regex.Replace(source, "<br>", "\n", RegexOptions.IgnoreCase);
            // Every angle-bracket span is removed here, whatever is inside it; TMP only removes
            // tags it recognises and shows unknown ones as literal text.
            return s_Tags.Replace(s, string.Empty);
        }

        /// <summary>What the player would read: parsed text with the case styles applied.</summary>
        internal string DisplayedText()
        {
            string s = Parse(m_text);
            if ((fontStyle & FontStyles.UpperCase) != 0 || (fontStyle & FontStyles.SmallCaps) != 0) s = s.ToUpperInvariant();
            else if ((fontStyle & FontStyles.LowerCase) != 0) s = s.ToLowerInvariant();
            return s;
        }

        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string plain = Parse(text);
            if (plain.Length == 0) return Vector2.zero;
            float em = fontSize;
            float glyph = Math.Max(0.01f, em * (0.5f + characterSpacing * 0.01f));
            float lineHeight = em * (1.2f + lineSpacing * 0.01f);
            Vector4 m = margin;
            float inner = width - m.x - m.z;
            bool wrap = (textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace)
                && !float.IsInfinity(inner) && inner > 0f;
            int maxChars = wrap ? Math.Max(1, (int)Math.Floor(inner / glyph)) : int.MaxValue;
            int lines = 0, widest = 0;
            foreach (string paragraph in plain.Replace("\r", string.Empty).Split('\n'))
            {
                if (!wrap || paragraph.Length <= maxChars)
                {
                    lines++;
                    widest = Math.Max(widest, paragraph.Length);
                    continue;
                }
                int current = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    int length = word.Length;
                    int needed = current == 0 ? length : current + 1 + length;
                    if (current > 0 && needed > maxChars)
                    {
                        lines++;
                        widest = Math.Max(widest, current);
                        current = 0;
                        needed = length;
                    }
                    while (needed > maxChars)
                    {
                        lines++;
                        widest = maxChars;
                        needed -= maxChars;
                    }
                    current = needed;
                }
                lines++;
                widest = Math.Max(widest, current);
            }
            float paragraphs = plain.Split('\n').Length - 1;
            return new Vector2(widest * glyph + m.x + m.z,
                lines * lineHeight + paragraphs * paragraphSpacing * 0.01f * em + m.y + m.w);
        }
    }

    /// <summary>World-space TextMesh Pro text.</summary>
    public class TextMeshPro : TMP_Text
    {
        protected TextMeshPro() { }
    }

    /// <summary>TextMesh Pro text on a Canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
        protected TextMeshProUGUI() { }
    }
}
