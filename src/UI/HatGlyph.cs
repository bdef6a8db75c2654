using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// Flat hat icon for the atelier's hat buttons, drawn in the graphic's colour. Style is the
    /// hat option index; 0 (no hat) draws a bare brim line.
    /// </summary>
    public sealed class HatGlyph : MaskableGraphic
    {
        // Per style, as fractions of the icon's smaller side: crown bottom width, crown top width,
        // crown height, brim width, brim height.
        static readonly float[,] Shapes =
        {
            { 0f, 0f, 0f, 0.7f, 0.05f },
            { 0.52f, 0.4f, 0.34f, 0.92f, 0.08f },
            { 0.62f, 0.46f, 0.4f, 0.7f, 0.06f },
            { 0.46f, 0.4f, 0.26f, 1f, 0.07f },
            { 0.44f, 0.44f, 0.5f, 0.72f, 0.07f },
            { 0.6f, 0.36f, 0.3f, 0.66f, 0.05f },
        };

        int _style;

        public int Style
        {
            get { return _style; }
            set { _style = value; SetVerticesDirty(); }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            float unit = Mathf.Min(r.width, r.height);
            if (unit <= 0f) return;
            int style = Mathf.Clamp(_style, 0, Shapes.GetLength(0) - 1);
            float crownBottom = Shapes[style, 0] * unit * 0.5f, crownTop = Shapes[style, 1] * unit * 0.5f;
            float crownHeight = Shapes[style, 2] * unit, brim = Shapes[style, 3] * unit * 0.5f;
            float brimHeight = Shapes[style, 4] * unit;
            float x = r.center.x;
            // The whole hat is centred vertically in the icon.
            float y = r.center.y - (brimHeight + crownHeight) * 0.5f;
            Color ink = style == 0 ? new Color(color.r, color.g, color.b, color.a * 0.4f) : color;
            DecoSurface.AddQuad(vh, new Vector2(x - brim, y), new Vector2(x - brim, y + brimHeight),
                new Vector2(x + brim, y + brimHeight), new Vector2(x + brim, y), ink, ink);
            if (crownHeight <= 0f) return;
            float top = y + brimHeight + crownHeight;
            DecoSurface.AddQuad(vh, new Vector2(x - crownBottom, y + brimHeight), new Vector2(x - crownTop, top),
                new Vector2(x + crownTop, top), new Vector2(x + crownBottom, y + brimHeight), ink, ink);
        }
    }
}
