/*
 * Shrinks a panel uniformly so that it fits inside its parent canvas with 64 units of total margin
 * per axis, and never enlarges it.
 */
using UnityEngine;

namespace MurderMystery.UI
{
    public sealed class ModalFit : MonoBehaviour
    {
        public float TopOverhang;

        void LateUpdate() => Fit();

        public void Fit()
        {
            var rectTransform = (RectTransform)transform;
            var canvas = GetComponentInParent<Canvas>();
            if (canvas == null || rectTransform.rect.width <= 0f || rectTransform.rect.height <= 0f)
                return;

            var available = ((RectTransform)canvas.transform).rect.size;
            // TopOverhang counts as extra height to fit. E.g. an 800-tall canvas with a 700-tall
            // panel and 100 overhang gives (800 − 64) / 800 = 0.92.
            float scale = Mathf.Min(1f,
                (available.x - 64f) / rectTransform.rect.width,
                (available.y - 64f) / (rectTransform.rect.height + TopOverhang));
            // The 0.1 floor keeps the scale positive on very small canvases.
            rectTransform.localScale = Vector3.one * Mathf.Max(0.1f, scale);
            // Shifts the panel down by half its scaled overhang, keeping the overhang inside the
            // canvas.
            if (TopOverhang > 0f)
                rectTransform.anchoredPosition = new Vector2(
                    rectTransform.anchoredPosition.x,
                    -TopOverhang * rectTransform.localScale.y * 0.5f);
        }
    }
}
