/*
 * Sizes an Image's RectTransform so its sprite fits inside ImageSize while keeping the sprite's
 * aspect ratio; SetSprite swaps the sprite and refits immediately. Both component lookups are
 * cached on first property access.
 */
using UnityEngine;

namespace Utils
{
    [RequireComponent (typeof (UnityEngine.UI.Image), typeof (RectTransform))]
    public class FitToSize : MonoBehaviour
    {
        RectTransform _transform;
        UnityEngine.UI.Image _image;

        public RectTransform RectTransform
        {
            get
            {
                if (_transform == null)
                {
                    _transform = GetComponent<RectTransform>();
                }
                return _transform;
            }
        }

        public UnityEngine.UI.Image Image
        {
            get
            {
                if (_image == null)
                {
                    _image = GetComponent<UnityEngine.UI.Image>();
                }
                return _image;
            }
        }

        public Vector2 ImageSize = new Vector2(200, 200);

        public void SetSprite (Sprite sprite)
        {
            Image.sprite = sprite;
            Fit();
        }

        public void Fit()
        {
            // Without a sprite the current size is left unchanged.
            if (Image == null || Image.sprite == null) return;

            // Square sprites take this branch too, which first fills the height and then clamps to
            // the width. Example: a 100x200 sprite in a 200x200 box gives 100x200.
            bool IsHeightLarger = Image.sprite.rect.height >= Image.sprite.rect.width;

            float HeightProportion = Image.sprite.rect.width / Image.sprite.rect.height;
            float WidthProportion = Image.sprite.rect.height / Image.sprite.rect.width;

            if (IsHeightLarger)
            {
                float newWidth = ImageSize.y * HeightProportion;
                float newHeight = ImageSize.y;

                // When the box is narrower than the scaled sprite, width binds instead: a 200x200
                // sprite in a 100x300 box becomes 100x100.
                if (newWidth > ImageSize.x)
                {
                    newWidth = ImageSize.x;
                    newHeight = ImageSize.x * WidthProportion;
                }

                RectTransform.sizeDelta = new Vector2(newWidth, newHeight);
            }
            else
            {
                // Wide sprites fill the width first: 300x100 in a 200x200 box gives 200 by about
                // 66.7.
                float newWidth = ImageSize.x;
                float newHeight =  ImageSize.x * WidthProportion;

                if (newHeight > ImageSize.y)
                {
                    newHeight = ImageSize.y;
                    newWidth = ImageSize.y * HeightProportion;
                }

                RectTransform.sizeDelta = new Vector2(newWidth, newHeight);
            }
        }
    }
}
