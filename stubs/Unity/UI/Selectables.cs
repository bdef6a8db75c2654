// Stand-in for the Unity engine: UnityEngine.UI selectables (Selectable, ColorBlock, Navigation, Button, Toggle, ToggleGroup,
// Scrollbar) and ScrollRect (real content/viewport bounds, normalized positions, scroll/drag, clamping, inertia).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };

        public bool Equals(ColorBlock other) =>
            normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
            && selectedColor == other.selectedColor && disabledColor == other.disabledColor
            && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;

        public override bool Equals(object obj) => obj is ColorBlock other && Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public static bool operator ==(ColorBlock a, ColorBlock b) => a.Equals(b);
        public static bool operator !=(ColorBlock a, ColorBlock b) => !a.Equals(b);
    }

    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic, wrapAround = false };

        public bool Equals(Navigation other) =>
            mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
            && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
    }

    /// <summary>
    /// Base of the interactive controls: interactable (also off when a parent CanvasGroup says so), selection through
    /// the EventSystem on pointer down, and the pointer/selection state. Transitions keep their settings only.
    /// </summary>
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private bool m_Interactable = true;

        protected Selectable() { }

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                EventSystem events = EventSystem.current;
                if (!m_Interactable && events != null && events.currentSelectedGameObject == gameObject)
                    events.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        /// <summary>Own interactable flag and every enabled CanvasGroup above (up to one that ignores its parents).</summary>
        public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();

        private bool GroupsAllowInteraction()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                    if (group.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        protected virtual void OnSetProperty() => DoStateTransition(currentSelectionState, false);
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
        protected virtual void InstantClearState() { isPointerInside = false; isPointerDown = false; hasSelection = false; }

        /// <summary>
        /// Only Explicit mode yields a neighbour. For Automatic, Horizontal and Vertical modes this
        /// stub returns null, whereas Unity searches the other active selectables for the nearest
        /// one in that direction.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnLeft : null;
        public virtual Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnRight : null;
        public virtual Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnUp : null;
        public virtual Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnDown : null;

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            EventSystem events = EventSystem.current;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && events != null)
                events.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; DoStateTransition(currentSelectionState, false); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; DoStateTransition(currentSelectionState, false); }

        /// <summary>
        /// There is no OnEnable override here. Unity's Selectable.OnEnable sets hasSelection when
        /// the EventSystem already has this object selected, and clears isPointerDown. Here a
        /// re-enabled selectable starts with all three flags false.
        /// </summary>
        protected override void OnDisable()
        {
            InstantClearState();
            base.OnDisable();
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        protected Button() { }

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        /// <summary>
        /// On submit, Unity's Button also shows the pressed state and fades back after
        /// colors.fadeDuration. Here only onClick fires.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>
        /// Within this class m_Group is written only by SetToggleGroup with setMemberValue true,
        /// and no call here passes true. Unity exposes a group property that assigns it and
        /// registers the toggle.
        /// </summary>
        private ToggleGroup m_Group;
        private bool m_IsOn;

        protected Toggle() { }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        protected ToggleGroup() { }

        public bool allowSwitchOff { get; set; }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // This stub does not check that toggle belongs to the group. Unity throws an
            // ArgumentException when the toggle is null or not registered.
            foreach (Toggle other in m_Toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public bool AnyTogglesOn() => m_Toggles.Exists(t => t.isOn);
    }

    /// <summary>
    /// Unlike Unity's Scrollbar, this one handles no drag or click on its handle or track, and no
    /// move events that step the value. The value changes only through value, SetValueWithoutNotify
    /// or a ScrollRect.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        private float m_Value;
        private float m_Size = 0.2f;
        private RectTransform m_HandleRect;
        private Direction m_Direction = Direction.LeftToRight;

        protected Scrollbar() { }

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public int numberOfSteps { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get
            {
                float v = m_Value;
                if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
                return v;
            }
            set { Set(value, true); }
        }

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float current = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (current == m_Value) return;
            UpdateVisuals();
            if (sendCallback) onValueChanged.Invoke(value);
        }

        private void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            float movement = Mathf.Clamp01(value) * (1f - size);
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float min = reverse ? 1f - movement - size : movement;
            float max = reverse ? 1f - movement : movement + size;
            m_HandleRect.anchorMin = vertical ? new Vector2(0f, min) : new Vector2(min, 0f);
            m_HandleRect.anchorMax = vertical ? new Vector2(1f, max) : new Vector2(max, 1f);
        }
    }

    /// <summary>
    /// Scrolls content inside a viewport, as Unity: bounds of the content in viewport space (grown to the viewport
    /// when smaller), normalized positions, wheel and drag movement, Clamped/Elastic limits and inertia in LateUpdate.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private RectTransform m_Content;
        private RectTransform m_Viewport;
        private Scrollbar m_VerticalScrollbar;
        private Vector2 m_Velocity;
        private bool m_Dragging;
        private bool m_Scrolling;
        private Vector2 m_PointerStartLocalCursor;
        private Vector2 m_ContentStartPosition;
        private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
        private Vector2 m_PrevPosition, m_PrevViewMin, m_PrevViewMax, m_PrevContentMin, m_PrevContentMax;
        private readonly Vector3[] m_Corners = new Vector3[4];

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar && vertical) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                float contentSize = m_ContentMax.x - m_ContentMin.x, viewSize = m_ViewMax.x - m_ViewMin.x;
                if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return m_ViewMin.x > m_ContentMin.x ? 1f : 0f;
                return (m_ViewMin.x - m_ContentMin.x) / (contentSize - viewSize);
            }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                float contentSize = m_ContentMax.y - m_ContentMin.y, viewSize = m_ViewMax.y - m_ViewMin.y;
                if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return m_ViewMin.y > m_ContentMin.y ? 1f : 0f;
                return (m_ViewMin.y - m_ContentMin.y) / (contentSize - viewSize);
            }
            set { SetNormalizedPosition(value, 1); }
        }

        private void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float contentMin = axis == 0 ? m_ContentMin.x : m_ContentMin.y;
            float hidden = axis == 0 ? (m_ContentMax.x - m_ContentMin.x) - (m_ViewMax.x - m_ViewMin.x)
                                     : (m_ContentMax.y - m_ContentMin.y) - (m_ViewMax.y - m_ViewMin.y);
            float viewMin = axis == 0 ? m_ViewMin.x : m_ViewMin.y;
            float contentBoundsMinPosition = viewMin - value * hidden;
            Vector2 anchored = m_Content.anchoredPosition;
            float current = axis == 0 ? anchored.x : anchored.y;
            float next = current + contentBoundsMinPosition - contentMin;
            if (Mathf.Abs(current - next) > 0.01f)
            {
                m_Content.anchoredPosition = axis == 0 ? new Vector2(next, anchored.y) : new Vector2(anchored.x, next);
                m_Velocity = axis == 0 ? new Vector2(0f, m_Velocity.y) : new Vector2(m_Velocity.x, 0f);
                UpdateBounds();
            }
        }

        public override bool IsActive() => base.IsActive() && m_Content != null;

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            UpdateBounds();
            float dx = data.scrollDelta.x, dy = -data.scrollDelta.y;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(dx) > Mathf.Abs(dy)) dy = dx;
                dx = 0f;
            }
            if (horizontal && !vertical)
            {
                if (Mathf.Abs(dy) > Mathf.Abs(dx)) dx = dy;
                dy = 0f;
            }
            if (data.IsScrolling()) m_Scrolling = true;
            Vector2 anchored = m_Content.anchoredPosition;
            var position = new Vector2(anchored.x + dx * scrollSensitivity, anchored.y + dy * scrollSensitivity);
            if (movementType == MovementType.Clamped)
            {
                Vector2 offset = CalculateOffset(new Vector2(position.x - anchored.x, position.y - anchored.y));
                position = new Vector2(position.x + offset.x, position.y + offset.y);
            }
            SetContentAnchoredPosition(position);
            UpdateBounds();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            UpdateBounds();
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 localCursor))
                return;
            UpdateBounds();
            var position = new Vector2(m_ContentStartPosition.x + localCursor.x - m_PointerStartLocalCursor.x,
                m_ContentStartPosition.y + localCursor.y - m_PointerStartLocalCursor.y);
            Vector2 anchored = m_Content.anchoredPosition;
            Vector2 offset = CalculateOffset(new Vector2(position.x - anchored.x, position.y - anchored.y));
            position = new Vector2(position.x + offset.x, position.y + offset.y);
            if (movementType == MovementType.Elastic)
            {
                float viewW = m_ViewMax.x - m_ViewMin.x, viewH = m_ViewMax.y - m_ViewMin.y;
                if (offset.x != 0) position = new Vector2(position.x - RubberDelta(offset.x, viewW), position.y);
                if (offset.y != 0) position = new Vector2(position.x, position.y - RubberDelta(offset.y, viewH));
            }
            SetContentAnchoredPosition(position);
        }

        private static float RubberDelta(float overStretching, float viewSize) =>
            (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 anchored = m_Content.anchoredPosition;
            if (!horizontal) position = new Vector2(anchored.x, position.y);
            if (!vertical) position = new Vector2(position.x, anchored.y);
            if (position.x != anchored.x || position.y != anchored.y)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        protected virtual void LateUpdate()
        {
            if (!m_Content) return;
            UpdateBounds();
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (deltaTime > 0f)
            {
                if (!m_Dragging && (offset.x != 0 || offset.y != 0 || m_Velocity.x != 0 || m_Velocity.y != 0))
                {
                    Vector2 position = m_Content.anchoredPosition;
                    float px = position.x, py = position.y, vx = m_Velocity.x, vy = m_Velocity.y;
                    Move(ref px, ref vx, offset.x, deltaTime);
                    Move(ref py, ref vy, offset.y, deltaTime);
                    m_Velocity = new Vector2(vx, vy);
                    position = new Vector2(px, py);
                    if (movementType == MovementType.Clamped)
                    {
                        Vector2 anchored = m_Content.anchoredPosition;
                        offset = CalculateOffset(new Vector2(position.x - anchored.x, position.y - anchored.y));
                        position = new Vector2(position.x + offset.x, position.y + offset.y);
                    }
                    SetContentAnchoredPosition(position);
                }
                if (m_Dragging && inertia)
                {
                    Vector2 anchored = m_Content.anchoredPosition;
                    var newVelocity = new Vector2((anchored.x - m_PrevPosition.x) / deltaTime, (anchored.y - m_PrevPosition.y) / deltaTime);
                    float t = Mathf.Clamp01(deltaTime * 10f);
                    m_Velocity = new Vector2(Mathf.Lerp(m_Velocity.x, newVelocity.x, t), Mathf.Lerp(m_Velocity.y, newVelocity.y, t));
                }
            }
            Vector2 now = m_Content.anchoredPosition;
            // This compares exactly, whereas Unity compares bounds and positions with its
            // approximate Vector equality. Float changes too small for Unity to notice still call
            // UpdateScrollbars and raise onValueChanged here.
            if (!Same(m_ViewMin, m_PrevViewMin) || !Same(m_ViewMax, m_PrevViewMax) || !Same(m_ContentMin, m_PrevContentMin)
                || !Same(m_ContentMax, m_PrevContentMax) || !Same(now, m_PrevPosition))
            {
                UpdateScrollbars(offset);
                onValueChanged.Invoke(normalizedPosition);
                UpdatePrevData();
            }
            m_Scrolling = false;
        }

        private void Move(ref float position, ref float speed, float offset, float deltaTime)
        {
            if (movementType == MovementType.Elastic && offset != 0)
            {
                float smoothTime = m_Scrolling ? elasticity * 3f : elasticity;
                position = Mathf.SmoothDamp(position, position + offset, ref speed, smoothTime, float.PositiveInfinity, deltaTime);
                if (Mathf.Abs(speed) < 1) speed = 0;
            }
            else if (inertia)
            {
                speed *= Mathf.Pow(decelerationRate, deltaTime);
                if (Mathf.Abs(speed) < 1) speed = 0;
                position += speed * deltaTime;
            }
            else speed = 0;
        }

        private static bool Same(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;

        protected void UpdatePrevData()
        {
            m_PrevPosition = m_Content != null ? m_Content.anchoredPosition : Vector2.zero;
            m_PrevViewMin = m_ViewMin; m_PrevViewMax = m_ViewMax;
            m_PrevContentMin = m_ContentMin; m_PrevContentMax = m_ContentMax;
        }

        private void UpdateScrollbars(Vector2 offset)
        {
            float contentH = m_ContentMax.y - m_ContentMin.y;
            float viewH = m_ViewMax.y - m_ViewMin.y;
            if (m_VerticalScrollbar)
            {
                m_VerticalScrollbar.size = contentH > 0 ? Mathf.Clamp01((viewH - Mathf.Abs(offset.y)) / contentH) : 1f;
                m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
            }
        }

        /// <summary>View rect and content corners in the view's local space; content smaller than the view grows to it.</summary>
        protected void UpdateBounds()
        {
            RectTransform view = viewRect;
            Rect v = view.rect;
            m_ViewMin = new Vector2(v.xMin, v.yMin);
            m_ViewMax = new Vector2(v.xMax, v.yMax);
            if (m_Content == null)
            {
                m_ContentMin = m_ContentMax = Vector2.zero;
                return;
            }
            view.Sync();
            m_Content.GetWorldCorners(m_Corners);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = view.InverseTransformPoint(m_Corners[i]);
                minX = Mathf.Min(minX, p.x); minY = Mathf.Min(minY, p.y);
                maxX = Mathf.Max(maxX, p.x); maxY = Mathf.Max(maxY, p.y);
            }
            float sizeX = maxX - minX, sizeY = maxY - minY;
            float centerX = (minX + maxX) * 0.5f, centerY = (minY + maxY) * 0.5f;
            Vector2 pivot = m_Content.pivot;
            float excessX = (m_ViewMax.x - m_ViewMin.x) - sizeX, excessY = (m_ViewMax.y - m_ViewMin.y) - sizeY;
            if (excessX > 0) { centerX -= excessX * (pivot.x - 0.5f); sizeX = m_ViewMax.x - m_ViewMin.x; }
            if (excessY > 0) { centerY -= excessY * (pivot.y - 0.5f); sizeY = m_ViewMax.y - m_ViewMin.y; }
            // With Clamped movement, Unity's UpdateBounds also moves the content back at once when
            // it has shrunk and left a gap inside the view. This stub does not, so such a gap
            // closes only later, through CalculateOffset in LateUpdate, scroll or drag.
            m_ContentMin = new Vector2(centerX - sizeX * 0.5f, centerY - sizeY * 0.5f);
            m_ContentMax = new Vector2(centerX + sizeX * 0.5f, centerY + sizeY * 0.5f);
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            float ox = 0f, oy = 0f;
            if (movementType == MovementType.Unrestricted) return Vector2.zero;
            if (horizontal)
            {
                float min = m_ContentMin.x + delta.x, max = m_ContentMax.x + delta.x;
                float minOffset = m_ViewMin.x - min, maxOffset = m_ViewMax.x - max;
                if (minOffset < -0.001f) ox = minOffset;
                else if (maxOffset > 0.001f) ox = maxOffset;
            }
            if (vertical)
            {
                float min = m_ContentMin.y + delta.y, max = m_ContentMax.y + delta.y;
                float maxOffset = m_ViewMax.y - max, minOffset = m_ViewMin.y - min;
                if (maxOffset > 0.001f) oy = maxOffset;
                else if (minOffset < -0.001f) oy = minOffset;
            }
            return new Vector2(ox, oy);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_VerticalScrollbar && vertical) { m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition); m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition); }
        }

        protected override void OnDisable()
        {
            if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Dragging = false;
            m_Scrolling = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}
