using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// Desktop keyboard use of the account form: Tab and Shift+Tab move between its fields, Enter
    /// presses its first button (Sign In or Create Account).
    /// </summary>
    public sealed class AccountFormNavigation : MonoBehaviour
    {
        void Update()
        {
            var keyboard = Keyboard.current;
            if (keyboard == null) return;
            if (keyboard.tabKey.wasPressedThisFrame) Move(keyboard.shiftKey.isPressed ? -1 : 1);
            else if (keyboard.enterKey.wasPressedThisFrame) Submit();
        }

        void Move(int direction)
        {
            var fields = GetComponentsInChildren<TMP_InputField>();
            if (fields.Length == 0) return;
            var events = EventSystem.current;
            var selected = events != null ? events.currentSelectedGameObject : null;
            int current = Array.FindIndex(fields, f => f.isFocused || f.gameObject == selected);
            // With no field focused, Tab starts at the first field and Shift+Tab at the last.
            int next = current < 0
                ? (direction > 0 ? 0 : fields.Length - 1)
                : (current + direction + fields.Length) % fields.Length;
            if (events != null) events.SetSelectedGameObject(fields[next].gameObject);
            fields[next].ActivateInputField();
        }

        void Submit()
        {
            // A selected button is pressed by the UI input module itself, so Enter is left to it.
            var events = EventSystem.current;
            var selected = events != null ? events.currentSelectedGameObject : null;
            if (selected != null && selected.GetComponent<Button>() != null) return;
            var submit = GetComponentInChildren<Button>();
            if (submit != null && submit.IsInteractable()) submit.onClick.Invoke();
        }
    }
}
