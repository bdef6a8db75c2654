/*
 * Crops a RawImage's texture to fill its rect without stretching, and recomputes every LateUpdate
 * so it follows layout changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    public sealed class ArtworkCrop : MonoBehaviour
    {
        void LateUpdate() => Fit();

        public void Fit()
        {
            var image = GetComponent<RawImage>();
            // Without a texture or with a rect under 1 unit tall nothing changes, which also
            // avoids dividing by zero.
            if (image.texture == null || image.rectTransform.rect.height < 1f)
                return;

            float frame = image.rectTransform.rect.width / image.rectTransform.rect.height;
            float source = (float)image.texture.width / image.texture.height;
            // A frame narrower than the texture trims width equally from both sides; e.g. a 1:1
            // frame on a 2:1 texture shows uvRect (0.25, 0, 0.5, 1). Otherwise height is trimmed.
            if (frame < source)
            {
                float visible = frame / source;
                image.uvRect = new Rect((1f - visible) * 0.5f, 0f, visible, 1f);
            }
            else
            {
                float visible = source / frame;
                image.uvRect = new Rect(0f, (1f - visible) * 0.5f, 1f, visible);
            }
        }
    }
}
