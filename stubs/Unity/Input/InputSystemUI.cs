// Stand-in for the Unity engine: UnityEngine.InputSystem.UI (InputSystemUIInputModule, ExtendedPointerEventData, UIPointerType).
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public enum UIPointerType { None, MouseOrPen, Touch, Tracked }

    public class ExtendedPointerEventData : PointerEventData
    {
        public ExtendedPointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public UIPointerType pointerType { get; set; }
    }

    /// <summary>
    /// The UI input module with the default UI actions for keys and gamepad: each frame the selected object gets an
    /// update-selected event; unless that used it, Enter (or the gamepad's south button) submits to it and Escape (or
    /// east) cancels. Pointer input to the UI goes through the host's UI driver instead.
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        protected InputSystemUIInputModule() { }

        public void AssignDefaultActions() { }

        public override void Process()
        {
            EventSystem events = eventSystem;
            GameObject selected = events != null ? events.currentSelectedGameObject : null;
            if (selected == null) return;
            BaseEventData data = GetBaseEventData();
            ExecuteEvents.Execute(selected, data, ExecuteEvents.updateSelectedHandler);
            if (data.used || !events.sendNavigationEvents) return;
            Keyboard keyboard = Keyboard.current;
            Gamepad gamepad = Gamepad.current;
            bool submit = (keyboard != null && (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame))
                || (gamepad != null && gamepad.buttonSouth.wasPressedThisFrame);
            bool cancel = (keyboard != null && keyboard.escapeKey.wasPressedThisFrame)
                || (gamepad != null && gamepad.buttonEast.wasPressedThisFrame);
            data = GetBaseEventData();
            if (submit) ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
            else if (cancel) ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
        }
    }
}
