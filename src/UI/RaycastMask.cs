/*
 * Lets UI raycasts hit this Image only where its sprite pixel is not fully transparent. Start
 * caches the Image's sprite, and Unity's raycaster then calls IsRaycastLocationValid for each hit.
 * That method maps the screen point to a 0..1 position in the rect, then to a texel in the
 * sprite's texture, and accepts the hit when that texel's alpha is above zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/MapManager/RayCastMask", 2)]
    [DisallowMultipleComponent]
    public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
    {
        private Sprite _sprite;
        private Vector2 normalized;

        private void Start()
        {
            normalized = new Vector2();
            _sprite = GetComponent<Image>().sprite;
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            RectTransform rect = (RectTransform)transform;
            Vector2 localPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, sp, eventCamera, out localPos);

            // Adding the pivot offset moves the origin to the rect's bottom-left corner. For
            // example, with pivot 0.5, width 100 and localPos.x 0, x becomes (0 + 50) / 100 = 0.5.
            normalized.Set((localPos.x + rect.pivot.x * rect.rect.width) / rect.rect.width, (localPos.y + rect.pivot.y * rect.rect.height) / rect.rect.height);

            Rect spriteRect = _sprite.textureRect;

            // Offsetting by textureRect makes sprites packed in an atlas sample their own region
            // rather than the whole texture.
            int posX = Mathf.FloorToInt(spriteRect.x + spriteRect.width * normalized.x);
            int posY = Mathf.FloorToInt(spriteRect.y + spriteRect.height * normalized.y);

            try
            {
                Color color = _sprite.texture.GetPixel(posX, posY);
                return color.a > 0;
            }
            catch (UnityException e)
            {
                // If the texture cannot be read, the error is logged, the filter component is
                // removed so that raycasts are no longer filtered by it, and this hit is rejected.
                Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'\n" + e);
                Destroy(this);
                return false;
            }
        }
    }
}
