using UnityEngine;

/// <summary>
/// The Gameplay camera rig: a yaw pivot, a pitch pivot under it, and the main camera under that
/// at a local -X offset. A left drag that Main accepts as orbiting turns both pivots with the
/// mouse, and the camera sway setting adds a small idle sway on the pitch pivot. Only the pivots'
/// local rotations are written, so the yaw pivot's position (moved by the photobooths) and the
/// camera's local X (scaled by LevelInfo) are left alone.
/// </summary>
public class CameraMovement : MonoBehaviour
{
    // Found by these child names when not set in the scene.
    public Transform CameraPivotYaw;
    public Transform CameraPivotPitch;

    // Turn per pixel of mouse movement; x turns the yaw pivot, y the pitch pivot.
    const float DegreesPerPixel = 0.25f;
    // Pitch is the angle about the pitch pivot's local Y; -90 looks straight down and 0 along
    // the floor, so the camera stays between 10 and 80 degrees above the floor.
    const float MinPitch = -80f;
    const float MaxPitch = -10f;

    // Idle sway: at most SwayDegrees about each axis, at two unrelated rates so it never repeats
    // exactly.
    const float SwayDegrees = 0.4f;
    const float SwayPitchRate = 0.5f;
    const float SwayYawRate = 0.31f;

    // The base orbit angles, without sway; the sway is reapplied on top of them each frame.
    private float yaw;
    private float pitch;
    private Vector3 lastMousePosition;

    private void Awake()
    {
        if (CameraPivotYaw == null)
        {
            CameraPivotYaw = transform.Find("CameraPivotYaw");
            // Placed on the yaw pivot itself.
            if (CameraPivotYaw == null) CameraPivotYaw = transform;
        }
        if (CameraPivotPitch == null)
        {
            CameraPivotPitch = CameraPivotYaw.Find("CameraPivotPitch");
            if (CameraPivotPitch == null && CameraPivotYaw.childCount > 0) CameraPivotPitch = CameraPivotYaw.GetChild(0);
        }
        if (CameraPivotPitch == null)
        {
            Debug.LogWarning("CameraMovement: no pitch pivot found under " + CameraPivotYaw.name + ", so the camera cannot orbit.");
            enabled = false;
            return;
        }

        // The scene's rig sets the starting angles; euler y comes back in 0..360, so it is wrapped
        // to -180..180 before clamping.
        yaw = CameraPivotYaw.localEulerAngles.z;
        pitch = Mathf.DeltaAngle(0f, CameraPivotPitch.localEulerAngles.y);
        lastMousePosition = Input.mousePosition;
    }

    // LateUpdate, so Main.Update has already decided this frame's orbiting.
    private void LateUpdate()
    {
        // The mouse is tracked every frame, so the first orbiting frame turns only by that frame's
        // movement.
        Vector3 mousePosition = Input.mousePosition;
        if (Main.IsOrbiting())
        {
            Vector3 mouseDelta = mousePosition - lastMousePosition;
            // Dragging right turns the near side of the floor to the right; dragging up lowers the
            // camera towards the floor.
            yaw -= mouseDelta.x * DegreesPerPixel;
            pitch = Mathf.Clamp(pitch + mouseDelta.y * DegreesPerPixel, MinPitch, MaxPitch);
        }
        lastMousePosition = mousePosition;

        Quaternion sway = Quaternion.identity;
        if (SettingsManager.EnableCameraSway)
        {
            float t = Time.time;
            sway = Quaternion.Euler(0f, Mathf.Sin(t * SwayPitchRate) * SwayDegrees, Mathf.Sin(t * SwayYawRate) * SwayDegrees);
        }

        CameraPivotYaw.localRotation = Quaternion.Euler(0f, 0f, yaw);
        CameraPivotPitch.localRotation = Quaternion.Euler(0f, pitch, 0f) * sway;
    }
}
