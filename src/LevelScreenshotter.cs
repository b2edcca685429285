using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Renders an isolated, off-screen view of the current level - a capture camera with
/// its own rig, pointed at the level from a down-diagonal slant - and writes it as a PNG.
/// The camera's <see cref="Camera.targetTexture"/> is swapped in and out only around the
/// actual capture.
/// </summary>
public static class LevelScreenshotter
{
    /// <summary>
    /// The output image is square, Resolution pixels on each side.
    /// </summary>
    private const int Resolution = 512;

    private const float FieldOfView = 17.9f;
    private const float NearClip = 0.3f;
    private const float FarClip = 1000f;

    private const int CullingMask = 55;

    /// <summary>
    /// The capture rig's pose: a yaw pivot above the level's center, a pitch pivot under
    /// it, and the camera under that.
    /// </summary>
    private static readonly Vector3 YawLocalPosition = new Vector3(-0f, -0f, -1.33f);
    private static readonly Quaternion YawLocalRotation =
        new Quaternion(-0f, -0f, 0.38268322f, 0.9238797f);
    private static readonly Quaternion PitchLocalRotation =
        new Quaternion(1.04308114e-07f, -0.38268322f, 2.98023197e-08f, 0.9238796f);
    private static readonly Vector3 CameraLocalPosition = new Vector3(-39.76f, 0f, 0f);
    private static readonly Quaternion CameraLocalRotation =
        new Quaternion(-0.4999994f, 0.5000001f, -0.5000001f, 0.5000005f);

    private static readonly Color BackgroundColor = new Color(
        0.5137255f, 0.4627451f, 0.6117647f, 0f);

    /// <summary>
    /// Renders the current level from the capture rig slanted at it and writes the
    /// result as a PNG at <paramref name="path"/>.
    /// </summary>
    public static IEnumerator Capture(string path)
    {
        // Only the first bounding box sets the framing.
        Utility.Rectangle bounds = LevelInfo.GetBoundingBoxes()[0];
        Vector3 center = Utility.GridToWorld((bounds.x1 + bounds.x2) / 2f, (bounds.y1 + bounds.y2) / 2f);
        // Levels larger than 9 cells across pull the camera back proportionally.
        float widthScale = bounds.GetWidth() / 9f;
        float heightScale = bounds.GetHeight() / 9f;
        // The camera is never moved closer than its base distance. For example, a 18x6 level gives
        // max(2, 0.67, 1) = 2, which doubles the camera offset.
        float distanceScale = Mathf.Max(widthScale, heightScale, 1f);

        GameObject yawPivot = new GameObject("ScreenshotCameraYaw");
        yawPivot.transform.SetPositionAndRotation(center + YawLocalPosition, YawLocalRotation);

        GameObject pitchPivot = new GameObject("ScreenshotCameraPitch");
        // worldPositionStays is false, so the local rotation below is applied relative to the yaw
        // pivot.
        pitchPivot.transform.SetParent(yawPivot.transform, worldPositionStays: false);
        pitchPivot.transform.localRotation = PitchLocalRotation;

        GameObject cameraObject = new GameObject("ScreenshotCamera");
        cameraObject.transform.SetParent(pitchPivot.transform, worldPositionStays: false);
        // Only the camera's offset is scaled; the angles stay fixed whatever the level's size.
        cameraObject.transform.SetLocalPositionAndRotation(CameraLocalPosition * distanceScale, CameraLocalRotation);

        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = false;
        camera.fieldOfView = FieldOfView;
        camera.nearClipPlane = NearClip;
        camera.farClipPlane = FarClip;
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = BackgroundColor;
        camera.cullingMask = CullingMask;
        // The background alpha is 0, but the capture is read into RGB24, so the alpha channel is
        // dropped.
        camera.allowHDR = true;

        PostProcessLayer postProcessLayer = cameraObject.AddComponent<PostProcessLayer>();
        // The search looks only at PostProcessResources that are already loaded in memory.
        PostProcessResources resources = Resources.FindObjectsOfTypeAll<PostProcessResources>().FirstOrDefault();
        if (resources != null)
        {
            postProcessLayer.Init(resources);
        }
        else
        {
            Debug.LogWarning("LevelScreenshotter: no PostProcessResources found in memory — outline/steam post-processing will be missing from this capture.");
        }

        // A volumeLayer of -1 sets every bit of the mask, so the camera picks up post-processing
        // volumes on every layer.
        postProcessLayer.volumeLayer = -1;
        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
        postProcessLayer.stopNaNPropagation = true;

        // Cleanup waits here until the capture has been written to disk.
        yield return CaptureFromCamera(camera, path);

        // Destroying the root removes the pitch pivot and the camera along with it.
        Object.Destroy(yawPivot);
    }

    /// <summary>
    /// Renders <paramref name="camera"/> into a temporary render texture at the end of the
    /// frame and writes the result as a PNG at <paramref name="path"/>.
    /// </summary>
    public static IEnumerator CaptureFromCamera(Camera camera, string path)
    {
        RenderTexture rt = RenderTexture.GetTemporary(Resolution, Resolution, 24, RenderTextureFormat.ARGB32);
        RenderTexture previous = camera.targetTexture;
        camera.targetTexture = rt;
        // The code waits for the end of the frame so that the camera has rendered into rt before
        // the pixels are read.
        yield return new WaitForEndOfFrame();

        // ReadPixels reads from the active render texture, so rt is made active for the read and
        // the previous one is restored afterwards.
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = rt;
        Texture2D screenshot = new Texture2D(Resolution, Resolution, TextureFormat.RGB24, mipChain: false);
        screenshot.ReadPixels(new Rect(0, 0, Resolution, Resolution), 0, 0);
        screenshot.Apply();
        RenderTexture.active = previousActive;

        // WriteAllBytes overwrites any file already at path, and throws if the folder does not
        // exist; the cleanup below runs either way.
        try
        {
            File.WriteAllBytes(path, screenshot.EncodeToPNG());
        }
        finally
        {
            camera.targetTexture = previous;
            // Temporary render textures come from a pool, so they have to be handed back with
            // ReleaseTemporary.
            RenderTexture.ReleaseTemporary(rt);
            Object.Destroy(screenshot);
        }
    }
}
