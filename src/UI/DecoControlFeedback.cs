/*
 * Tracks hover, selection, press and submit events for one control and turns them each frame into
 * eased focus and pressure values for a DecoSurface. Bind must supply both objects first; until
 * then Update does nothing. Labels are dimmed whenever the control is not interactable, and
 * disabling resets everything to a neutral state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace MurderMystery.UI
{
    /// <summary>Converts native focus and pointer signals into smoothed DECO surface state.</summary>
    public sealed class DecoControlFeedback : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        private Selectable _control;
        private DecoSurface _surface;
        private bool _hovered, _selected, _pressed;
        private TMP_Text[] _labels;
        private float[] _labelAlpha;
        private bool? _wasAvailable;
        private float _focus, _pressure, _submitUntil;

        private void Start()
        {
            // Records each label's starting alpha so dimming is always applied to the baseline
            // value and never builds up.
            _labels = GetComponentsInChildren<TMP_Text>(true);
            _labelAlpha = new float[_labels.Length];
            for (int i = 0; i < _labels.Length; i++) _labelAlpha[i] = _labels[i].alpha;
        }

        public void Bind(Selectable control, DecoSurface surface) { _control = control; _surface = surface; }
        public void OnPointerEnter(PointerEventData e) { _hovered = true; }
        public void OnPointerExit(PointerEventData e) { _hovered = false; _pressed = false; }
        public void OnPointerDown(PointerEventData e)
        { if (e.button == PointerEventData.InputButton.Left) _pressed = true; }
        public void OnPointerUp(PointerEventData e) { _pressed = false; }
        public void OnSelect(BaseEventData e) { _selected = true; }
        public void OnDeselect(BaseEventData e) { _selected = false; _pressed = false; }
        /// <summary>
        /// A submit has no release event, so it holds pressure for 0.12 s of unscaled time.
        /// </summary>
        public void OnSubmit(BaseEventData e) { _submitUntil = Time.unscaledTime + 0.12f; }

        private void Update()
        {
            if (_control == null || _surface == null) return;
            bool available = _control.IsInteractable();
            // _wasAvailable starts null, so the first Update always sets the label alphas; after
            // that they change only when availability flips.
            if (_wasAvailable != available && _labels != null)
            {
                for (int i = 0; i < _labels.Length; i++)
                    if (_labels[i] != null) _labels[i].alpha = _labelAlpha[i] * (available ? 1f : 0.42f);
                _wasAvailable = available;
            }
            // Keeps a focused input field lit while the user types, even when it is neither
            // hovered nor selected.
            bool typing = !_hovered && !_selected && _control is TMP_InputField input && input.isFocused;
            bool active = available && (_hovered || _selected || typing);
            float blend = 1f - Mathf.Exp(-18f * Time.unscaledDeltaTime);
            _focus = Mathf.Lerp(_focus, active ? 1f : 0f, blend);
            // Pressure rises only on an available control, so presses on a disabled control do not
            // animate it.
            _pressure = Mathf.Lerp(_pressure, available && (_pressed || Time.unscaledTime < _submitUntil) ? 1f : 0f, blend);
            _surface.SetState(_focus, _pressure, available);
        }

        private void OnDisable()
        {
            _hovered = _selected = _pressed = false;
            _focus = _pressure = _submitUntil = 0f;
            // Leaves the surface at zero focus and pressure and marked available, so a re-enabled
            // control starts from rest.
            if (_surface != null) _surface.SetState(0f, 0f, true);
        }
    }
}
