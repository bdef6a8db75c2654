/*
 * Slides a bar 28% of its parent's width back and forth by setting its anchors from a sine of
 * unscaled time.
 */
using UnityEngine;

namespace MurderMystery.UI
{
    public sealed class DecoLoadingMotion : MonoBehaviour
    {
        void Update()
        {
            const float width = 0.28f;
            var rectTransform = (RectTransform)transform;
            // travel spans 0 to 0.72, so the bar's right edge never passes 1; one full sweep cycle
            // takes π seconds.
            float travel = (0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2f)) * (1f - width);
            rectTransform.anchorMin = new Vector2(travel, 0f);
            rectTransform.anchorMax = new Vector2(travel + width, 1f);
        }
    }
}
