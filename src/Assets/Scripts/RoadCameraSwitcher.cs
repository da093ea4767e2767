/*
 * Lets the mouse wheel cycle through a list of road cameras, showing one at a time. Start fills
 * the list from child RoadCameraView objects when none is assigned, records and disables every
 * camera in the scene, and turns off audio listeners under RoadCameraView objects. OnDisable
 * restores the recorded states, and OnEnable reruns Start once the first setup has happened.
 * SwitchTo wraps the index and enables only the chosen camera.
 */
using UnityEngine;

public class RoadCameraSwitcher : MonoBehaviour
{
    public Camera[] cameras;
    public Camera fallbackCamera;
    public int currentIndex;
    public bool showOverlay = true;


    private Camera[] allCameras;
    /// <summary>
    /// Holds each camera's enabled state before Start, matched to allCameras by index.
    /// </summary>
    private bool[] enabledBefore;
    private AudioListener[] listeners;
    private bool[] listenersBefore;

    private void Start()
    {
        if (cameras == null || cameras.Length == 0)
        {
            RoadCameraView[] views = GetComponentsInChildren<RoadCameraView>(true);
            cameras = new Camera[views.Length];
            for (int i = 0; i < views.Length; i++) cameras[i] = views[i].ViewCamera;
        }

        // With no cameras found, nothing is disabled and nothing is recorded.
        if (cameras.Length == 0) return;

        // Includes inactive objects, so every camera in the scene is switched off before one is
        // chosen.
        allCameras = Object.FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        enabledBefore = new bool[allCameras.Length];
        for (int i = 0; i < allCameras.Length; i++)
        {
            enabledBefore[i] = allCameras[i].enabled;
            allCameras[i].enabled = false;
        }

        listeners = Object.FindObjectsByType<AudioListener>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        listenersBefore = new bool[listeners.Length];
        for (int i = 0; i < listeners.Length; i++)
        {
            listenersBefore[i] = listeners[i].enabled;
            // Only listeners under a RoadCameraView are disabled; all other listeners keep their
            // state.
            if (listeners[i].GetComponentInParent<RoadCameraView>()) listeners[i].enabled = false;
        }

        SwitchTo(currentIndex);
    }

    private void Update()
    {
        float wheel = 0f;
        // Mouse.current is null when no mouse is present, and the wheel then reads 0.
        if (UnityEngine.InputSystem.Mouse.current != null)
            wheel = UnityEngine.InputSystem.Mouse.current.scroll.ReadValue().y;
        // Each frame moves at most one camera, however far the wheel turned.
        if (wheel > 0f) NextCamera();
        else if (wheel < 0f) PreviousCamera();
    }

    public void NextCamera()
    {
        SwitchTo(currentIndex + 1);
    }

    public void PreviousCamera()
    {
        SwitchTo(currentIndex - 1);
    }

    public void SwitchTo(int index)
    {
        if (cameras == null || cameras.Length == 0) return;
        // Wraps in both directions: with 4 cameras, index -1 gives ((-1 % 4) + 4) % 4 = 3, and
        // index 4 gives 0.
        currentIndex = ((index % cameras.Length) + cameras.Length) % cameras.Length;

        for (int i = 0; i < cameras.Length; i++)
            if (cameras[i]) cameras[i].enabled = (i == currentIndex);
    }

    private void OnEnable()
    {
        // allCameras is set only once Start has run, so the first enable does not run the setup a
        // second time.
        if (allCameras != null) Start();
    }

    private void OnDisable()
    {
        if (allCameras != null)
            for (int i = 0; i < allCameras.Length; i++)
                if (allCameras[i]) allCameras[i].enabled = enabledBefore[i];
        if (listeners != null)
            for (int i = 0; i < listeners.Length; i++)
                if (listeners[i]) listeners[i].enabled = listenersBefore[i];
    }

    private void OnGUI()
    {
        if (!showOverlay || cameras == null || cameras.Length == 0) return;

        // Shows a 1-based index padded to two digits, such as "CAM 01 / 04".
        GUI.Box(new Rect(16f, 16f, 300f, 52f), $"CAM {currentIndex + 1:00} / {cameras.Length:00}\nMouse wheel: switch camera");
    }
}
