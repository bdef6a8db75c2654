/*
 * Turns a horizontal ScrollRect into a pager that moves at most one poster per drag gesture or
 * wheel event. Configure takes the poster rects and the change callback. RefreshLayout positions
 * the posters whenever the viewport width changes; it runs every LateUpdate. Drag ends and scroll
 * events go through GoTo, which updates CurrentIndex and notifies only on a real change.
 * LateUpdate then eases the content toward the current page, and RefreshInteraction enables only
 * the current poster once it has settled.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// A native paged image surface. It keeps pointer, touch and keyboard-free wheel
    /// gestures together as one deliberate pager movement and never shows a second poster.
    /// </summary>
    public sealed class CasePosterCarousel : ScrollRect
    {
        public int CurrentIndex { get; private set; }
        public int Count => _posters.Length;

        private RectTransform[] _posters = Array.Empty<RectTransform>();
        private CanvasGroup[] _groups = Array.Empty<CanvasGroup>();
        private Action<int> _changed;
        private float _width;
        private float _step;
        private float _dragStart;
        private float _dragTime;
        private int _dragIndex;
        private bool _dragging;

        public void Configure(RectTransform[] posters, int initialIndex, Action<int> changed)
        {
            horizontal = true;
            vertical = false;
            inertia = false;
            movementType = MovementType.Clamped;
            _posters = posters;
            _groups = new CanvasGroup[Count];
            for (int i = 0; i < Count; i++)
            {
                _groups[i] = posters[i].gameObject.AddComponent<CanvasGroup>();
            }
            _changed = changed;
            // With no posters Count is 0, so the index becomes 0; the callback then fires once
            // with the starting index.
            CurrentIndex = Mathf.Clamp(initialIndex, 0, Mathf.Max(0, Count - 1));
            RefreshLayout();
            _changed?.Invoke(CurrentIndex);
        }

        public void RefreshLayout()
        {
            if (viewport == null || content == null) return;
            float width = viewport.rect.width;
            // An unchanged width returns early, which keeps the per-frame call from LateUpdate
            // cheap; a zero width waits until the layout exists.
            if (width <= 0f || Mathf.Approximately(width, _width)) return;
            _width = width;
            // A 400-wide viewport gives cells of 352 and a step of 364, so poster i sits at 24 + i
            // × 364 and the content is 400 + 364 × (Count − 1) wide.
            float cellWidth = Mathf.Max(1f, width - 48f);
            _step = cellWidth + 12f;
            content.anchorMin = Vector2.zero;
            content.anchorMax = new Vector2(0f, 1f);
            content.pivot = new Vector2(0f, 0.5f);
            content.sizeDelta = new Vector2(width + _step * Mathf.Max(0, Count - 1), 0f);
            for (int i = 0; i < Count; i++)
            {
                RectTransform poster = _posters[i];
                poster.anchorMin = Vector2.zero;
                poster.anchorMax = new Vector2(0f, 1f);
                poster.pivot = new Vector2(0f, 0.5f);
                poster.sizeDelta = new Vector2(cellWidth, -8f);
                poster.anchoredPosition = new Vector2(24f + i * _step, 0f);
            }
            // A resize cancels any drag and snaps straight to the current page so the new step is
            // applied without easing.
            _dragging = false;
            StopMovement();
            content.anchoredPosition = new Vector2(-CurrentIndex * _step, 0f);
            RefreshInteraction();
        }

        public void GoTo(int index, bool immediate = false)
        {
            if (Count == 0) return;
            int clamped = Mathf.Clamp(index, 0, Count - 1);
            bool changed = CurrentIndex != clamped;
            CurrentIndex = clamped;
            _dragging = false;
            StopMovement();
            // Without immediate, the content stays where it is and LateUpdate eases it toward the
            // new page.
            if (immediate) content.anchoredPosition = new Vector2(-CurrentIndex * _step, 0f);
            RefreshInteraction();
            if (changed) _changed?.Invoke(CurrentIndex);
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // Only left-button drags with two or more posters start paging; other drags leave
            // _dragging false, so OnEndDrag ignores them.
            if (eventData.button != PointerEventData.InputButton.Left || Count < 2) return;
            base.OnBeginDrag(eventData); _dragging = true; _dragIndex = CurrentIndex;
            _dragStart = content.anchoredPosition.x; _dragTime = Time.unscaledTime; RefreshInteraction();
        }
        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            if (!_dragging) return;
            float delta = content.anchoredPosition.x - _dragStart;
            // A flick counts if it moves more than 20 px within 0.3 s; otherwise it must pass 16%
            // of a step, about 58 px for a 364 step.
            bool fast = Mathf.Abs(delta) > 20f && Time.unscaledTime - _dragTime < 0.3f;
            bool far = Mathf.Abs(delta) > _step * 0.16f;
            // A negative delta moves the content left and advances one page; GoTo clamps the
            // result at both ends.
            GoTo(_dragIndex + (fast || far ? (delta < 0f ? 1 : -1) : 0));
        }
        public override void OnScroll(PointerEventData eventData)
        {
            // Uses whichever wheel axis moved more; the horizontal value is negated so both axes
            // page the same way, and base.OnScroll is never called, so the wheel cannot scroll the
            // content directly.
            float primary = Mathf.Abs(eventData.scrollDelta.x) > Mathf.Abs(eventData.scrollDelta.y)
                ? -eventData.scrollDelta.x : eventData.scrollDelta.y;
            if (Mathf.Abs(primary) > 0.01f) GoTo(CurrentIndex + (primary < 0f ? 1 : -1));
        }
        protected override void LateUpdate()
        {
            RefreshLayout(); base.LateUpdate();
            if (content == null || _dragging) return;
            float target = -CurrentIndex * _step;
            // The blend is frame-rate independent: at 60 fps it is 1 − e^(−0.3), about 0.26 of the
            // remaining distance per frame.
            float next = Mathf.Lerp(content.anchoredPosition.x, target, 1f - Mathf.Exp(-18f * Time.unscaledDeltaTime));
            // Snaps once it is within 0.2 px so the easing ends exactly on the page.
            if (Mathf.Abs(next - target) < 0.2f) next = target;
            content.anchoredPosition = new Vector2(next, 0f); RefreshInteraction();
        }
        private void RefreshInteraction()
        {
            for (int i = 0; i < _groups.Length; i++)
            {
                // A poster is interactable only when it is the current one, no drag is active and
                // the content is within 1 px of its resting position.
                _groups[i].interactable = !_dragging && i == CurrentIndex && Mathf.Abs(content.anchoredPosition.x + CurrentIndex * _step) < 1f;
            }
        }
    }
}
