// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text), VertexHelper/UIVertex,
// masks, mesh effects (Shadow, Outline) and GraphicRaycaster. Graphics keep their data; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;
    }
}

namespace UnityEngine.UI
{
    /// <summary>The vertex and index lists a Graphic fills in OnPopulateMesh.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector4> m_Uv0S = new List<Vector4>();
        private readonly List<Vector4> m_Uv1S = new List<Vector4>();
        private readonly List<Vector4> m_Uv2S = new List<Vector4>();
        private readonly List<Vector4> m_Uv3S = new List<Vector4>();
        private readonly List<Vector3> m_Normals = new List<Vector3>();
        private readonly List<Vector4> m_Tangents = new List<Vector4>();
        private readonly List<int> m_Indices = new List<int>();

        private static readonly Vector4 s_DefaultTangent = new Vector4(1f, 0f, 0f, -1f);
        private static readonly Vector3 s_DefaultNormal = Vector3.back;

        public VertexHelper() { }

        public void Dispose() => Clear();

        public void Clear()
        {
            m_Positions.Clear(); m_Colors.Clear(); m_Uv0S.Clear(); m_Uv1S.Clear(); m_Uv2S.Clear(); m_Uv3S.Clear();
            m_Normals.Clear(); m_Tangents.Clear(); m_Indices.Clear();
        }

        public int currentVertCount => m_Positions.Count;

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = m_Positions[i];
            vertex.color = m_Colors[i];
            vertex.uv0 = m_Uv0S[i];
            vertex.uv1 = m_Uv1S[i];
            vertex.uv2 = m_Uv2S[i];
            vertex.uv3 = m_Uv3S[i];
            vertex.normal = m_Normals[i];
            vertex.tangent = m_Tangents[i];
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0S.Add(uv0);
            m_Uv1S.Add(uv1);
            m_Uv2S.Add(uv2);
            m_Uv3S.Add(uv3);
            m_Normals.Add(normal);
            m_Tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent) =>
            AddVert(position, color, uv0, uv1, default(Vector4), default(Vector4), normal, tangent);

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) =>
            AddVert(position, color, uv0, default(Vector4), s_DefaultNormal, s_DefaultTangent);

        public void AddVert(UIVertex v) => AddVert(v.position, v.color, v.uv0, v.uv1, v.uv2, v.uv3, v.normal, v.tangent);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = currentVertCount;
            foreach (UIVertex v in verts) AddVert(v);
            for (int i = 0; i + 2 < verts.Count; i += 3) AddTriangle(start + i, start + i + 1, start + i + 2);
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            stream.Clear();
            foreach (int index in m_Indices)
            {
                var v = new UIVertex();
                PopulateUIVertex(ref v, index);
                stream.Add(v);
            }
        }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>
    /// Base of every UI graphic. Keeps colour, raycast target, material and texture; the dirty calls do
    /// nothing, since nothing is drawn. Adding a Graphic gives its object a RectTransform, as in Unity.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;

        protected Graphic() { }

        internal override void OnEngineAttach()
        {
            base.OnEngineAttach();
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }

        /// <summary>
        /// Only stores the flag; in Unity, changing it also adds the graphic to, or removes it
        /// from, the registry of raycastable graphics that the GraphicRaycaster searches.
        /// </summary>
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }

        /// <summary>A quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f, 0f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { base.OnDisable(); }

        /// <summary>
        /// Returns the plain rect even on a pixel-perfect canvas, where Unity snaps it to whole
        /// pixels; with no RectTransform it gives an empty rect.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default(Rect);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// Has no mesh code of its own, so its mesh would be Graphic's plain quad; Unity's Image builds
    /// its mesh from the sprite and its image type (simple, sliced, tiled or filled).
    /// </summary>
    public class Image : MaskableGraphic
    {
        private Sprite m_Sprite;

        protected Image() { }

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
    }

    /// <summary>
    /// Also keeps Graphic's quad with uvs from 0 to 1, whatever uvRect holds; Unity's RawImage maps
    /// uvRect onto its quad.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        protected RawImage() { }

        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>The legacy UGUI text; keeps its text and settings.</summary>
    public class Text : MaskableGraphic
    {
        protected Text() { }

        /// <summary>
        /// Stores null as given; Unity's Text turns a null text into an empty string.
        /// </summary>
        public virtual string text { get; set; } = string.Empty;
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        protected Mask() { }

        public bool showMaskGraphic { get; set; } = true;
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        protected RectMask2D() { }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected BaseMeshEffect() { }

        protected Graphic graphic => GetComponent<Graphic>();

        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        protected Shadow() { }

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -600f, 600f), Mathf.Clamp(value.y, -600f, 600f));
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        public bool useGraphicAlpha { get; set; } = true;

        /// <summary>Copies verts[start..end) offset by (x, y) in the effect colour; the copies draw first.</summary>
        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; ++i)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);
                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                Color c = color;
                if (useGraphicAlpha) c.a *= ((Color)verts[i].color).a;
                vt.color = c;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y) =>
            ApplyShadowZeroAlloc(verts, color, start, end, x, y);

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadow(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }

    public class Outline : Shadow
    {
        protected Outline() { }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int start = 0, end = verts.Count;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, -effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, effectDistance.y);
            start = end;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, -effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    /// <summary>The canvas's raycaster. There is no laid-out geometry to hit, so Raycast finds nothing.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected GraphicRaycaster() { }

        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
                    || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null))
                    return null;
                return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }
    }
}
