/*
 * Fades a CanvasGroup in over 0.24 seconds of unscaled time each time the object is enabled.
 */
using UnityEngine;

namespace MurderMystery.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public sealed class ModalEntrance : MonoBehaviour
    {
        CanvasGroup _group;
        float _elapsed;

        void OnEnable()
        {
            _group = GetComponent<CanvasGroup>();
            if (_group == null)
                _group = gameObject.AddComponent<CanvasGroup>();
            // Resetting here replays the fade on every enable, not just the first.
            _elapsed = 0f;
            _group.alpha = 0f;
        }

        void Update()
        {
            if (_elapsed >= 0.24f)
                return;

            _elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(_elapsed / 0.24f);
            // Ease-out cubic: at t = 0.5 alpha is already 0.875, so most of the fade happens
            // early.
            _group.alpha = 1f - Mathf.Pow(1f - t, 3f);
        }
    }
}
