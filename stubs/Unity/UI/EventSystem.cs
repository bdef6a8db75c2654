// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, EventSystem, event data, raycaster and input module bases).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveVector = Vector2.zero; moveDir = MoveDirection.None; }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    /// <summary>
    /// RaycastResult. Holds only the hit object and the raycaster, unlike Unity's RaycastResult,
    /// which also carries distance, depth, sorting and world and screen position data.
    /// </summary>
    public struct RaycastResult
    {
        private GameObject m_GameObject;
        public BaseRaycaster module;

        public GameObject gameObject { get { return m_GameObject; } set { m_GameObject = value; } }
        public bool isValid => module != null && gameObject != null;

        public override string ToString() => isValid ? "Name: " + gameObject + "\nmodule: " + module : string.Empty;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        private GameObject m_PointerPress;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            eligibleForClick = false;
            pointerId = -1;
            position = Vector2.zero;
            delta = Vector2.zero;
            pressPosition = Vector2.zero;
            clickTime = 0f;
            clickCount = 0;
            scrollDelta = Vector2.zero;
            useDragThreshold = true;
            dragging = false;
            button = InputButton.Left;
        }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        public Camera enterEventCamera => pointerCurrentRaycast.module == null ? null : pointerCurrentRaycast.module.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera;

        public GameObject pointerPress
        {
            get { return m_PointerPress; }
            set
            {
                if (m_PointerPress == value) return;
                lastPress = m_PointerPress;
                m_PointerPress = value;
            }
        }

        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
    }

    /// <summary>
    /// BaseRaycaster. Declares no Raycast method, unlike Unity's BaseRaycaster, whose abstract
    /// Raycast appends hits for a pointer to a list of RaycastResult.
    /// </summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        private static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }

        protected override void OnEnable() { base.OnEnable(); if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this); }
        protected override void OnDisable() { s_Raycasters.Remove(this); base.OnDisable(); }
        public override string ToString() => "Name: " + gameObject + "\neventCamera: " + eventCamera;
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        private BaseEventData m_BaseEventData;

        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }
    }

    /// <summary>
    /// Keeps the selected object; the first enabled EventSystem is current. Each Update lets the first active input
    /// module on the same object process input.
    /// </summary>
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        protected EventSystem() { }

        public static EventSystem current
        {
            get
            {
                m_EventSystems.RemoveAll(e => e == null);
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index < 0) return;
                m_EventSystems.RemoveAt(index);
                m_EventSystems.Insert(0, value);
            }
        }

        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                    if (module.isActiveAndEnabled && module.IsModuleSupported()) return module;
                return null;
            }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_DummyData == null) m_DummyData = new BaseEventData(this);
            m_DummyData.Reset();
            SetSelectedGameObject(selected, m_DummyData);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this)) m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            if (m_CurrentSelected == null && !ReferenceEquals(m_CurrentSelected, null)) m_CurrentSelected = null;
            // Module selection. Only the first active, enabled and supported module on this object
            // is used: it alone gets UpdateModule, and it gets Process only if its
            // ShouldActivateModule is true, with no fallback to a later module; Unity ticks every
            // module, picks the first that is supported and wants to activate, and calls
            // DeactivateModule and ActivateModule when that choice changes.
            BaseInputModule module = currentInputModule;
            if (module == null) return;
            module.UpdateModule();
            if (module.ShouldActivateModule()) module.Process();
        }

        public override string ToString() => "Selected: " + currentSelectedGameObject;
    }
}
