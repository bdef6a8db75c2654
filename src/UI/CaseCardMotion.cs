/*
 * Scales a card up slightly while it is hovered by the pointer or selected by navigation and its
 * Button is interactable, easing back to normal size otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    public sealed class CaseCardMotion : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        bool _hovered;
        bool _selected;

        public void OnPointerEnter(PointerEventData eventData) => _hovered = true;
        public void OnPointerExit(PointerEventData eventData) => _hovered = false;
        public void OnSelect(BaseEventData eventData) => _selected = true;
        public void OnDeselect(BaseEventData eventData) => _selected = false;

        void Update()
        {
            // The lerp factor 1 − e^(−16·dt) makes the easing frame-rate independent: at 60 fps
            // about 23% of the remaining gap closes each frame. Unscaled time keeps it running
            // when timeScale is zero.
            float target = (_hovered || _selected) && GetComponent<Button>().interactable ? 1.014f : 1f;
            transform.localScale = Vector3.Lerp(
                transform.localScale,
                Vector3.one * target,
                1f - Mathf.Exp(-16f * Time.unscaledDeltaTime));
        }

        void OnDisable()
        {
            // Clearing both flags and the scale makes a re-enabled card start at normal size even
            // if exit or deselect events never arrived.
            _hovered = _selected = false;
            transform.localScale = Vector3.one;
        }
    }
}
