// Stand-in for the Unity engine: Canvas, CanvasGroup and their enums (kept as data; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    /// <summary>
    /// A UI root. A root screen-space canvas drives its RectTransform to the screen (see RectTransform). Every
    /// live canvas is listed in <see cref="All"/>, in the order they were added, for the UI driver.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        private static readonly List<Canvas> s_All = new List<Canvas>();
        private float _scaleFactor = 1f;

        internal Canvas() { }

        internal static IReadOnlyList<Canvas> All
        {
            get { s_All.RemoveAll(c => c == null); return s_All; }
        }

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;

        public float scaleFactor
        {
            get { return isRootCanvas ? _scaleFactor : rootCanvas.scaleFactor; }
            set { _scaleFactor = value > 0f ? value : 1f; }
        }

        public bool isRootCanvas => ParentCanvas() == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Canvas up = ParentCanvas(); up != null; up = up.ParentCanvas()) root = up;
                return root;
            }
        }

        /// <summary>The nearest enabled Canvas on an ancestor, or null.</summary>
        private Canvas ParentCanvas()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                var rect = t as RectTransform;
                Canvas canvas = rect != null ? rect.canvasComponent : null;
                if (canvas != null && canvas.enabled) return canvas;
            }
            return null;
        }

        /// <summary>Brings every canvas's rectangles up to date (there is no geometry to rebuild).</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas canvas in All)
                (canvas.transform as RectTransform)?.Sync();
        }

        internal override void OnEngineAttach()
        {
            base.OnEngineAttach();
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
            ((RectTransform)transform).canvasComponent = this;
            s_All.Add(this);
        }

        internal override void OnEngineDetach()
        {
            var rect = transform as RectTransform;
            if (rect != null && ReferenceEquals(rect.canvasComponent, this)) rect.canvasComponent = null;
            s_All.Remove(this);
            base.OnEngineDetach();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        internal CanvasGroup() { }

        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
