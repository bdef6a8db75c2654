// Stand-in for the Unity engine: UnityEngine.UI layout components (kept as plain data: no layout pass runs) and CanvasScaler
// (real scale factor for the root canvas).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        protected LayoutGroup() { }

        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup() { }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        private int m_ConstraintCount = 2;

        protected GridLayoutGroup() { }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public Constraint constraint { get; set; } = Constraint.Flexible;
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        protected LayoutElement() { }

        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        protected ContentSizeFitter() { }

        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;
    }

    /// <summary>
    /// Sets the root canvas's scaleFactor from the screen size, as Unity (checked when enabled, on every Update and
    /// when a setting changes).
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        private float m_ScaleFactor = 1f;
        private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        private float m_MatchWidthOrHeight;
        private Unit m_PhysicalUnit = Unit.Points;
        private float m_FallbackScreenDPI = 96f;

        protected CanvasScaler() { }

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; Handle(); } }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set
            {
                const float minimumResolution = 0.00001f;
                m_ReferenceResolution = new Vector2(Mathf.Max(value.x, minimumResolution), Mathf.Max(value.y, minimumResolution));
                Handle();
            }
        }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = Mathf.Clamp01(value); Handle(); } }

        protected override void OnEnable() { base.OnEnable(); Handle(); }

        protected override void OnDisable()
        {
            Canvas canvas = GetComponent<Canvas>();
            // Only the scale factor goes back to 1 here; Unity also resets the canvas's reference
            // pixels per unit to 100.
            if (canvas != null) canvas.scaleFactor = 1f;
            base.OnDisable();
        }

        protected virtual void Update() => Handle();

        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || !isActiveAndEnabled) return;
            // A world-space canvas is left untouched here; Unity instead sets its scale factor to
            // the scaler's dynamic pixels per unit and also sets its reference pixels per unit.
            if (canvas.renderMode == RenderMode.WorldSpace) return;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: canvas.scaleFactor = m_ScaleFactor; break;
                case ScaleMode.ScaleWithScreenSize: canvas.scaleFactor = ScreenSizeScale(); break;
                case ScaleMode.ConstantPhysicalSize: canvas.scaleFactor = PhysicalScale(); break;
            }
            // The plain value is set in every mode here; in constant physical size mode, Unity
            // scales it by the target DPI over the default sprite DPI of 96.
            canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        }

        private float ScreenSizeScale()
        {
            float width = Screen.width, height = Screen.height;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(width / m_ReferenceResolution.x, height / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(width / m_ReferenceResolution.x, height / m_ReferenceResolution.y);
                default:
                    float logWidth = (float)Math.Log(width / m_ReferenceResolution.x, 2);
                    float logHeight = (float)Math.Log(height / m_ReferenceResolution.y, 2);
                    float logWeighted = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    return Mathf.Pow(2f, logWeighted);
            }
        }

        private float PhysicalScale()
        {
            float dpi = Screen.dpi;
            float screenDpi = dpi == 0 ? m_FallbackScreenDPI : dpi;
            float targetDpi = 1f;
            switch (m_PhysicalUnit)
            {
                case Unit.Centimeters: targetDpi = 2.54f; break;
                case Unit.Millimeters: targetDpi = 25.4f; break;
                case Unit.Inches: targetDpi = 1f; break;
                case Unit.Points: targetDpi = 72f; break;
                case Unit.Picas: targetDpi = 6f; break;
            }
            return screenDpi / targetDpi;
        }
    }
}
