using UnityEngine;

/// <summary>
/// Keeps a customer's word bubble facing the camera like a flat sprite, overriding the Rotate
/// parent that turns with the machine's direction. In photo mode the bubble is also rolled about
/// the view axis.
/// </summary>
public class Billboard : MonoBehaviour
{
    /// <summary>
    /// Roll about the view axis, in degrees, for every bubble without its own override; 0 outside
    /// photo mode.
    /// </summary>
    public static float PhotoModeRollDegrees = 0f;

    // Replaces PhotoModeRollDegrees for this bubble while set; null falls back to it.
    private float? photoModeRollOverride;

    public void SetPhotoModeRollOverride(float? rollDegrees)
    {
        photoModeRollOverride = rollDegrees;
    }

    // LateUpdate, so the camera has already moved this frame.
    private void LateUpdate()
    {
        FaceCamera();
    }

    public void FaceCamera()
    {
        Camera cam = Camera.main;
        if (cam == null) return;

        // The camera's own rotation, then the roll about its forward (view) axis.
        float roll = photoModeRollOverride ?? PhotoModeRollDegrees;
        transform.rotation = cam.transform.rotation * Quaternion.Euler(0f, 0f, roll);
    }
}
