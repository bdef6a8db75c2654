// Stand-in for the Unity engine: TMPro.TMP_InputField (text with validation and characterLimit, focus, events, label update,
// Enter/Escape handling while focused).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Holds the text and mirrors it into textComponent (masked for passwords) and the placeholder. Selecting it
    /// through the EventSystem focuses it (onSelect), deselecting ends the edit (onEndEdit, onDeselect). While it is
    /// focused and selected, Enter submits (onSubmit, then onEndEdit) and Escape cancels.
    /// </summary>
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;
        private string m_OriginalText = string.Empty;
        private bool m_AllowInput;
        private bool m_WasCanceled;
        private TMP_Text m_TextComponent;
        private Graphic m_Placeholder;
        private ContentType m_ContentType = ContentType.Standard;
        private int m_CharacterLimit;

        protected TMP_InputField() { }

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }

        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        public char asteriskChar { get; set; } = '*';
        public bool readOnly { get; set; }
        public bool onFocusSelectAll { get; set; } = true;
        public bool resetOnDeActivation { get; set; } = true;
        public bool restoreOriginalTextOnEscape { get; set; } = true;
        public bool shouldActivateOnSelect { get; set; } = true;
        public LineType lineType { get; set; } = LineType.SingleLine;
        public InputType inputType { get; set; } = InputType.Standard;
        public CharacterValidation characterValidation { get; set; } = CharacterValidation.None;
        public bool isFocused => m_AllowInput;
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); UpdateLabel(); }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; EnforceContentType(); }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected virtual void SetText(string value, bool sendCallback = true)
        {
            if (text == value) return;
            if (value == null) value = string.Empty;
            value = value.Replace("\0", string.Empty);
            if (lineType == LineType.SingleLine) value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
            if (onValidateInput != null || characterValidation != CharacterValidation.None)
            {
                var builder = new StringBuilder();
                int count = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
                for (int i = 0; i < count; i++)
                {
                    char c = onValidateInput != null ? onValidateInput(builder.ToString(), builder.Length, value[i]) : Validate(builder.ToString(), builder.Length, value[i]);
                    if (c != 0) builder.Append(c);
                }
                m_Text = builder.ToString();
            }
            else
            {
                m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            }
            caretPosition = selectionAnchorPosition = selectionFocusPosition = m_Text.Length;
            if (sendCallback) onValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        /// <summary>Unity's per-character check for the built-in validations; 0 rejects the character.</summary>
        protected char Validate(string text, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.None:
                    return ch;
                case CharacterValidation.Digit:
                    return ch >= '0' && ch <= '9' ? ch : '\0';
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && text.IndexOf('-') < 0) return ch;
                    if (characterValidation == CharacterValidation.Decimal && (ch == '.' || ch == ',') && text.IndexOf('.') < 0 && text.IndexOf(',') < 0) return ch;
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
                    if ((ch == ' ' || ch == '\'') && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return ch;
                    return '\0';
                case CharacterValidation.EmailAddress:
                    if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) != -1) return ch;
                    if (ch == '.' && pos > 0 && text[pos - 1] != '.') return ch;
                    return '\0';
                default:
                    return ch;
            }
        }

        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: inputType = InputType.Standard; characterValidation = CharacterValidation.None; break;
                case ContentType.Autocorrected: inputType = InputType.AutoCorrect; characterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.EmailAddress; break;
                case ContentType.Password: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.None; break;
                case ContentType.Pin: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.Digit; break;
            }
            UpdateLabel();
        }

        /// <summary>What the text component shows: the text, or asterisks for a password.</summary>
        internal string DisplayedText => inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;

        protected void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = DisplayedText;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            if (m_TextComponent == null || !isActiveAndEnabled || !IsInteractable() || m_AllowInput) return;
            // Focus takes effect at once in this stub, so isFocused is true as soon as this
            // returns; TMP instead only flags the field here and activates it during its next
            // LateUpdate.
            m_AllowInput = true;
            m_WasCanceled = false;
            m_OriginalText = m_Text;
            caretPosition = m_Text.Length;
            if (onFocusSelectAll) { selectionAnchorPosition = 0; selectionFocusPosition = m_Text.Length; }
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_WasCanceled && restoreOriginalTextOnEscape) text = m_OriginalText;
            if (resetOnDeActivation) caretPosition = selectionAnchorPosition = selectionFocusPosition = 0;
            onEndEdit.Invoke(m_Text);
            if (clearSelection)
            {
                EventSystem events = EventSystem.current;
                if (events != null && events.currentSelectedGameObject == gameObject) events.SetSelectedGameObject(null);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            if (shouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField();
        }

        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused) return;
            // Only Escape, Enter and Backspace are read in this stub, and typed characters are
            // never inserted; TMP processes every key event while focused, inserting characters at
            // the caret and moving the caret with the arrow keys.
            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                if (keyboard.escapeKey.wasPressedThisFrame)
                {
                    m_WasCanceled = true;
                    DeactivateInputField();
                }
                else if ((keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame)
                    && lineType != LineType.MultiLineNewline)
                {
                    if (!readOnly) onSubmit.Invoke(m_Text);
                    DeactivateInputField();
                }
                else if (keyboard.backspaceKey.wasPressedThisFrame && !readOnly && m_Text.Length > 0)
                {
                    // This stub always drops the last character, whatever the caret or selection.
                    // TMP deletes the selected range, or the character before the caret.
                    text = m_Text.Substring(0, m_Text.Length - 1);
                }
            }
            eventData.Use();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null) m_Text = string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
