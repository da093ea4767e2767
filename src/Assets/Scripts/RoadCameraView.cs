/*
 * Draws editor gizmos for a camera: its frustum cut off at viewRange, and a flat fan on the ground
 * spanning its horizontal field of view. ViewCamera returns the Camera on the same object.
 */
using UnityEngine;

[ExecuteAlways]
public class RoadCameraView : MonoBehaviour
{
    [Min(0.1f)] public float viewRange = 8f;
    [Tooltip("Assigned by the game builder; -1 uses nearest tile.")]
    public int routeTileIndex = -1;
    public Color sectorColor = new Color(0f, 1f, 0.7f, 0.65f);
    public bool showSector = true;

    /// <summary>
    /// Looked up on every access rather than cached.
    /// </summary>
    public Camera ViewCamera => GetComponent<Camera>();

    private void OnDrawGizmos()
    {
        Camera cam = ViewCamera;
        if (!cam || !showSector) return;
        Matrix4x4 oldMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = sectorColor;
        // The near plane is capped at viewRange so it never lies beyond the far plane.
        Gizmos.DrawFrustum(Vector3.zero, cam.fieldOfView, viewRange, Mathf.Min(cam.nearClipPlane, viewRange), cam.aspect);
        Gizmos.matrix = oldMatrix;

        // Flat sector on the ground covering the camera's horizontal field of view.
        Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        // A camera looking nearly straight up or down has no usable flat forward, so the fan is
        // skipped.
        if (forward.sqrMagnitude < .01f) return;
        // Converts vertical FOV to horizontal: 60 degrees at a 16:9 aspect gives 2 × atan(tan 30°
        // × 1.78), about 91.5 degrees.
        float horizontalFov = 2f * Mathf.Atan(Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2f) * cam.aspect) * Mathf.Rad2Deg;
        // The fan is drawn at a fixed height of 0.04 directly below the camera.
        Vector3 origin = new Vector3(transform.position.x, 0.04f, transform.position.z);
        const int segments = 32;
        Vector3 oldPoint = origin;
        for (int i = 0; i <= segments; i++)
        {
            Vector3 direction = Quaternion.AngleAxis(-horizontalFov / 2f + horizontalFov * i / segments, Vector3.up) * forward;
            Vector3 point = origin + direction * viewRange;
            if (i == 0) Gizmos.DrawLine(origin, point); else Gizmos.DrawLine(oldPoint, point);
            oldPoint = point;
        }
        // Closes the fan back to its origin.
        Gizmos.DrawLine(oldPoint, origin);
    }
}
