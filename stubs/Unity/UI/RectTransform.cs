// Stand-in for the Unity engine: RectTransform (anchors, offsets, pivot -> rect and corners) and RectTransformUtility.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A Transform with a rectangle. anchorMin/anchorMax/pivot/sizeDelta/anchoredPosition are the state, as in Unity;
    /// localPosition.xy follows from them and the parent's rect. Core's Transform keeps localPosition, so this class
    /// writes it when its own rect changes and, lazily (Sync), when the parent's rect changed. A localPosition set from
    /// outside (or kept by SetParent(p, true)) is taken over into anchoredPosition. The root of a screen-space Canvas is
    /// driven: screen size / scaleFactor, centred on the screen, scaled by scaleFactor.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _anchored;
        private Vector2 _lastLocal;
        private bool _init;
        internal Canvas canvasComponent;

        internal RectTransform() { }

        internal override void OnEngineAttach()
        {
            base.OnEngineAttach();
            Sync();
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                Vector2 pivot = DrivenRoot() ? new Vector2(0.5f, 0.5f) : _pivot;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchorMin
        {
            get { return DrivenRoot() ? Vector2.zero : _anchorMin; }
            set { Sync(); _anchorMin = value; Push(); }
        }

        public Vector2 anchorMax
        {
            get { return DrivenRoot() ? Vector2.zero : _anchorMax; }
            set { Sync(); _anchorMax = value; Push(); }
        }

        public Vector2 pivot
        {
            get { return DrivenRoot() ? new Vector2(0.5f, 0.5f) : _pivot; }
            set { Sync(); _pivot = value; Push(); }
        }

        public Vector2 sizeDelta
        {
            get { return DrivenRoot() ? Size() : _sizeDelta; }
            set { Sync(); _sizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { Sync(); return _anchored; }
            set { Sync(); _anchored = value; Push(); }
        }

        public Vector2 offsetMin
        {
            get { Sync(); return new Vector2(_anchored.x - _sizeDelta.x * _pivot.x, _anchored.y - _sizeDelta.y * _pivot.y); }
            set
            {
                Sync();
                Vector2 current = new Vector2(_anchored.x - _sizeDelta.x * _pivot.x, _anchored.y - _sizeDelta.y * _pivot.y);
                Vector2 offset = new Vector2(value.x - current.x, value.y - current.y);
                _sizeDelta = new Vector2(_sizeDelta.x - offset.x, _sizeDelta.y - offset.y);
                _anchored = new Vector2(_anchored.x + offset.x * (1f - _pivot.x), _anchored.y + offset.y * (1f - _pivot.y));
                Push();
            }
        }

        public Vector2 offsetMax
        {
            get { Sync(); return new Vector2(_anchored.x + _sizeDelta.x * (1f - _pivot.x), _anchored.y + _sizeDelta.y * (1f - _pivot.y)); }
            set
            {
                Sync();
                Vector2 current = new Vector2(_anchored.x + _sizeDelta.x * (1f - _pivot.x), _anchored.y + _sizeDelta.y * (1f - _pivot.y));
                Vector2 offset = new Vector2(value.x - current.x, value.y - current.y);
                _sizeDelta = new Vector2(_sizeDelta.x + offset.x, _sizeDelta.y + offset.y);
                _anchored = new Vector2(_anchored.x + offset.x * _pivot.x, _anchored.y + offset.y * _pivot.y);
                Push();
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Sync();
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        // ---- engine side ----

        /// <summary>True for the RectTransform of an active root Canvas that is not world space (its rect is driven).</summary>
        private bool DrivenRoot()
        {
            Canvas canvas = canvasComponent;
            return !ReferenceEquals(canvas, null) && canvas != null && canvas.renderMode != RenderMode.WorldSpace && canvas.isRootCanvas;
        }

        private Vector2 Size()
        {
            if (DrivenRoot())
            {
                float scale = canvasComponent.scaleFactor;
                if (scale <= 0f) scale = 1f;
                return new Vector2(UnityEngine.Screen.width / scale, UnityEngine.Screen.height / scale);
            }
            Vector2 parentSize = ParentSize();
            return new Vector2((_anchorMax.x - _anchorMin.x) * parentSize.x + _sizeDelta.x,
                (_anchorMax.y - _anchorMin.y) * parentSize.y + _sizeDelta.y);
        }

        private Vector2 ParentSize()
        {
            var parentRect = parent as RectTransform;
            return parentRect != null ? parentRect.Size() : Vector2.zero;
        }

        /// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
        private Vector2 AnchorReference()
        {
            var parentRect = parent as RectTransform;
            if (parentRect == null) return Vector2.zero;
            Rect p = parentRect.rect;
            float ax = _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x;
            float ay = _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y;
            return new Vector2(p.x + ax * p.width, p.y + ay * p.height);
        }

        private static bool Same(float a, float b)
        {
            return Math.Abs(a - b) <= 1e-5f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        /// <summary>Brings localPosition and anchoredPosition in line (parents first).</summary>
        internal void Sync()
        {
            (parent as RectTransform)?.Sync();
            // Every render mode other than WorldSpace is placed here the way Unity places a
            // ScreenSpaceOverlay canvas: centred on the screen in pixels and scaled by
            // scaleFactor. Unity instead puts a ScreenSpaceCamera canvas that has a camera in
            // front of that camera, at its plane distance.
            if (DrivenRoot())
            {
                float scale = canvasComponent.scaleFactor;
                if (scale <= 0f) scale = 1f;
                var centre = new Vector3(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f, 0f);
                if (position != centre) position = centre;
                if (rotation != Quaternion.identity) rotation = Quaternion.identity;
                var scale3 = new Vector3(scale, scale, scale);
                if (localScale != scale3) localScale = scale3;
                _anchored = Vector2.zero;
                Vector3 l = localPosition;
                _lastLocal = new Vector2(l.x, l.y);
                _init = true;
                return;
            }
            Vector3 local = localPosition;
            Vector2 reference = AnchorReference();
            if (!_init || !Same(local.x, _lastLocal.x) || !Same(local.y, _lastLocal.y))
            {
                // First sight, or localPosition was set from outside: anchoredPosition follows it.
                _init = true;
                _anchored = new Vector2(local.x - reference.x, local.y - reference.y);
                _lastLocal = new Vector2(local.x, local.y);
                return;
            }
            Push(reference);
        }

        private void Push() => Push(AnchorReference());

        private void Push(Vector2 reference)
        {
            if (DrivenRoot()) return;
            var target = new Vector2(reference.x + _anchored.x, reference.y + _anchored.y);
            Vector3 local = localPosition;
            if (local.x != target.x || local.y != target.y) localPosition = new Vector3(target.x, target.y, local.z);
            Vector3 stored = localPosition;
            _lastLocal = new Vector2(stored.x, stored.y);
            _init = true;
        }
    }

    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            var origin = new Vector3(screenPos.x, screenPos.y, -100f);
            return new Ray(origin, Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            rect.Sync();
            Ray ray = ScreenPointToRay(cam, screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float distance)) return false;
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
