/*
 * Each LateUpdate this rotates the object with world up kept fixed, falling back to Camera.main
 * whenever no camera is set.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Поворачивает объект к камере. Для спрайтов, которые должны смотреть на игрока.
    /// </summary>
    public class Billboard : MonoBehaviour
    {
        public Camera targetCamera;
        public bool faceCamera = true;

        private void Awake()
        {
            if (targetCamera == null)
            {
                targetCamera = Camera.main;
            }
        }

        private void LateUpdate()
        {
            if (targetCamera == null)
            {
                targetCamera = Camera.main;
                if (targetCamera == null) return;
            }
            // When true, forward points along the line from the camera to the object. When false,
            // it copies the camera's forward, so every billboard lies parallel to the view plane.
            Vector3 toCamera = faceCamera
                ? transform.position - targetCamera.transform.position
                : targetCamera.transform.forward;
            transform.rotation = Quaternion.LookRotation(toCamera, Vector3.up);
        }
    }
}
