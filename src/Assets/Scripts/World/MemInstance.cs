/*
 * Shows a MemData portrait on a sprite and matches the object's yaw to the main camera each frame,
 * so the sprite faces the viewer while staying upright.
 */
using UnityEngine;

namespace Valtanex
{
    public class MemInstance : MonoBehaviour
    {
        public MemData Data { get; private set; }

        [Header("Ссылки")]
        public SpriteRenderer spriteRenderer;

        Camera _camera;

        void Awake()
        {
            if (spriteRenderer == null)
                spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }

        public void Setup(MemData data)
        {
            Data = data;
            if (spriteRenderer != null)
            {
                if (data != null && data.portrait != null)
                    spriteRenderer.sprite = data.portrait;
                // Рисуем поверх земли и надгробия
                spriteRenderer.sortingOrder = 10;
            }
        }

        void LateUpdate()
        {
            // Camera.main is re-queried only while no camera is cached.
            if (_camera == null)
                _camera = Camera.main;
            if (_camera == null)
                return;

            Vector3 euler = _camera.transform.eulerAngles;
            // Only the y angle is copied, so camera pitch never tilts the sprite.
            transform.rotation = Quaternion.Euler(0f, euler.y, 0f);
        }
    }
}
