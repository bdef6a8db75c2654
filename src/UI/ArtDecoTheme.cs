using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// The Art-Deco look shared by every screen: the palette, and the treatments for text, cards,
    /// panels, buttons, inputs and the modal backdrop. Controls get a DecoSurface frame that
    /// DecoControlFeedback lights up on focus and press.
    /// </summary>
    public static class ArtDecoTheme
    {
        public static readonly Color Backdrop = new Color(0.013f, 0.023f, 0.027f, 0.97f);
        public static readonly Color Lacquer = new Color(0.043f, 0.068f, 0.077f, 0.97f);
        public static readonly Color LacquerRaised = new Color(0.078f, 0.112f, 0.122f, 1f);
        public static readonly Color Card = new Color(0.058f, 0.088f, 0.098f, 1f);
        public static readonly Color CardSelected = new Color(0.13f, 0.21f, 0.2f, 1f);
        public static readonly Color Teal = new Color(0.07f, 0.4f, 0.41f, 1f);
        public static readonly Color Gold = new Color(0.79f, 0.64f, 0.35f, 1f);
        public static readonly Color GoldBright = new Color(0.96f, 0.81f, 0.46f, 1f);
        public static readonly Color Ink = new Color(0.02f, 0.03f, 0.04f, 1f);
        public static readonly Color Ivory = new Color(0.93f, 0.9f, 0.82f, 1f);
        public static readonly Color MutedIvory = new Color(0.66f, 0.64f, 0.58f, 1f);
        public static readonly Color Jade = new Color(0.15f, 0.49f, 0.37f, 1f);
        public static readonly Color Oxblood = new Color(0.5f, 0.12f, 0.12f, 1f);
        public static readonly Color SuccessText = new Color(0.45f, 0.86f, 0.63f, 1f);
        public static readonly Color WarningText = new Color(0.96f, 0.64f, 0.55f, 1f);

        public static Image CreateImage(string name, Transform parent, Color color)
        {
            var image = new GameObject(name, typeof(RectTransform)).AddComponent<Image>();
            image.transform.SetParent(parent, false);
            image.color = color;
            return image;
        }

        /// <summary>Headline lettering: roman and lightly tracked.</summary>
        public static void Display(TMP_Text text)
        {
            text.fontStyle = FontStyles.Normal;
            text.characterSpacing = 0.5f;
        }

        /// <summary>Reading text: untracked.</summary>
        public static void Body(TMP_Text text)
        {
            text.characterSpacing = 0f;
        }

        /// <summary>
        /// Default lettering for labels, nameplates and signs. Spacing a caller already set wider
        /// is kept.
        /// </summary>
        public static void StyleText(TMP_Text text)
        {
            text.characterSpacing = Mathf.Max(text.characterSpacing, 0.4f);
        }

        public static void StyleCard(Image image, bool raised = false)
        {
            Surface(image, DecoSurface.Treatment.Card);
            if (raised) Lift(image.gameObject);
        }

        public static void StylePanel(Image image, bool flat = false)
        {
            Surface(image, DecoSurface.Treatment.Card);
            if (!flat) Lift(image.gameObject);
        }

        /// <summary>
        /// Colours the button's own Image and frames it with a surface that follows hover, focus
        /// and press. The label is left alone even when it is the target graphic.
        /// </summary>
        public static void StyleButton(Button button, Color color, bool prominent = false)
        {
            var colors = button.colors;
            colors.highlightedColor = new Color(1.12f, 1.12f, 1.12f, 1f);
            colors.selectedColor = colors.highlightedColor;
            button.colors = colors;
            var image = button.GetComponent<Image>();
            if (image != null) image.color = color;
            Graphic graphic = image != null ? image : button.targetGraphic;
            if (graphic == null) return;
            Bind(button, Surface(graphic, DecoSurface.Treatment.Card));
            if (prominent) Lift(button.gameObject);
        }

        public static void StyleInput(TMP_InputField input, bool compact)
        {
            input.caretColor = GoldBright;
            input.selectionColor = new Color(Teal.r, Teal.g, Teal.b, 0.65f);
            var image = input.GetComponent<Image>();
            Graphic graphic = image != null ? image : input.targetGraphic;
            if (graphic == null) return;
            Bind(input, Surface(graphic, DecoSurface.Treatment.Card));
            if (!compact) Lift(input.gameObject);
        }

        public static void StyleBackdrop(Image image)
        {
            Surface(image, DecoSurface.Treatment.Card);
        }

        /// <summary>
        /// Gives the graphic a full-size child named "DecoSurface" with the treatment, reusing the
        /// one already there. The surface takes no clicks and no place in a layout.
        /// </summary>
        public static DecoSurface Surface(Graphic target, DecoSurface.Treatment treatment)
        {
            var existing = target.transform.Find("DecoSurface");
            var surface = existing != null ? existing.GetComponent<DecoSurface>() : null;
            if (surface == null)
            {
                surface = new GameObject("DecoSurface", typeof(RectTransform)).AddComponent<DecoSurface>();
                surface.transform.SetParent(target.transform, false);
                surface.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                surface.raycastTarget = false;
                var rect = surface.rectTransform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }
            surface.Kind = treatment;
            return surface;
        }

        static void Bind(Selectable control, DecoSurface surface)
        {
            var feedback = control.GetComponent<DecoControlFeedback>();
            if (feedback == null) feedback = control.gameObject.AddComponent<DecoControlFeedback>();
            feedback.Bind(control, surface);
        }

        /// <summary>A soft drop shadow, unless the object already carries a shadow or outline.</summary>
        static void Lift(GameObject target)
        {
            if (target.GetComponent<Shadow>() != null) return;
            var shadow = target.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.45f);
            shadow.effectDistance = new Vector2(0f, -4f);
        }
    }

    /// <summary>
    /// Procedural Deco treatment drawn over a card, control or artwork: a gold frame that brightens
    /// with focus and tightens with pressure, or a dark shade rising from the bottom of artwork.
    /// </summary>
    public class DecoSurface : MaskableGraphic
    {
        public enum Treatment { Card, ArtworkCard, ArtworkShade }

        Treatment _kind;
        float _focus, _pressure;
        bool _available = true;

        public Treatment Kind
        {
            get { return _kind; }
            set { _kind = value; SetVerticesDirty(); }
        }

        public void SetState(float focus, float pressure, bool available)
        {
            if (Mathf.Abs(focus - _focus) < 0.001f && Mathf.Abs(pressure - _pressure) < 0.001f
                && available == _available) return;
            _focus = focus;
            _pressure = pressure;
            _available = available;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            if (_kind == Treatment.ArtworkShade)
            {
                AddQuad(vh, new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax),
                    new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin),
                    Tint(ArtDecoTheme.Ink, 0.94f), Tint(ArtDecoTheme.Ink, 0f));
                return;
            }
            float glow = Mathf.Lerp(0.38f, 0.95f, _focus) * (_available ? 1f : 0.45f);
            float inset = 4f + 2f * _pressure;
            Frame(vh, r, inset, 1.5f, Tint(ArtDecoTheme.Gold, glow));
            // Artwork cards carry a second, finer rule inside the first.
            if (_kind == Treatment.ArtworkCard)
                Frame(vh, r, inset + 4f, 1f, Tint(ArtDecoTheme.Gold, glow * 0.6f));
        }

        Color Tint(Color c, float alpha)
        {
            return new Color(c.r * color.r, c.g * color.g, c.b * color.b, alpha * color.a);
        }

        static void Frame(VertexHelper vh, Rect r, float inset, float width, Color c)
        {
            float x0 = r.xMin + inset, x1 = r.xMax - inset, y0 = r.yMin + inset, y1 = r.yMax - inset;
            if (x1 - x0 < 2f * width || y1 - y0 < 2f * width) return;
            Box(vh, x0, y0, x1, y0 + width, c);
            Box(vh, x0, y1 - width, x1, y1, c);
            Box(vh, x0, y0 + width, x0 + width, y1 - width, c);
            Box(vh, x1 - width, y0 + width, x1, y1 - width, c);
        }

        static void Box(VertexHelper vh, float x0, float y0, float x1, float y1, Color c)
        {
            AddQuad(vh, new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0), c, c);
        }

        /// <summary>One quad, coloured from its bottom edge to its top edge.</summary>
        internal static void AddQuad(VertexHelper vh, Vector2 bottomLeft, Vector2 topLeft, Vector2 topRight,
            Vector2 bottomRight, Color bottom, Color top)
        {
            int first = vh.currentVertCount;
            vh.AddVert(bottomLeft, bottom, Vector4.zero);
            vh.AddVert(topLeft, top, Vector4.zero);
            vh.AddVert(topRight, top, Vector4.zero);
            vh.AddVert(bottomRight, bottom, Vector4.zero);
            vh.AddTriangle(first, first + 1, first + 2);
            vh.AddTriangle(first + 2, first + 3, first);
        }
    }
}
