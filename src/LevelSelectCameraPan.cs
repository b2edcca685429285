using UnityEngine;

// Attached to the LevelSelectCamera.
// Click-and-drag panning, scroll-wheel zoom, and hard world-space bounds so the
// camera can't be dragged off into the unreachable areas of the assets.
public class LevelSelectCameraPan : MonoBehaviour
{
    // Camera position captured when this component was last destroyed,
    // and the orthographic zoom level at the same time, so the player's pan
    // and zoom state survive leaving the level select menu. Static so it
    // outlives the component instance.
    public static Vector3? SavedPosition { get; private set; }
    /// <summary>
    /// Holds the target size rather than the live size, so leaving mid-zoom restores the size the
    /// player was heading for.
    /// </summary>
    private static float? savedOrthographicSize;

    // How much the mouse must travel from the initial click before it counts as a
    // drag rather than a click, so level buttons still work normally.
    const float DragThresholdPixels = 6f;

    // Extra space around every tile so the camera center can go slightly past the
    // outermost levels instead of stopping dead at their centers.
    const float BoundsPadding = 1f;

    // Clamp range for the current orthographic size, relative to the starting
    // size: zoom out at most 25% beyond the start (via the mouse wheel) so
    // tiles stay readable, and zoom in down to 80% of the start.
    const float MinZoomFactor = 0.8f;
    /// <summary>
    /// For example, a start size of 5 gives a range of 4 to 6.25; with every level unlocked, up to
    /// 12.5.
    /// </summary>
    const float MaxZoomFactorAtStart = 1.25f;
    // Max zoom-out factor once every level is unlocked.
    const float MaxZoomFactorAtFullUnlock = 2.5f;

    // Multiplier applied to the target orthographic size per scroll notch:
    // scroll up multiplies by 0.9 (zoom in), scroll down divides by it (zoom out).
    const float ZoomFactorPerNotch = 0.9f;

    // How long the orthographic size takes to ease from its current value
    // to the target size, for a smooth zoom transition instead of snapping.
    const float ZoomSmoothTime = 0.12f;

    private Camera cam;
    private Vector3 mouseDownScreenPos;
    private Vector3 lastMouseWorldPos;
    /// <summary>
    /// Decided once per press, so a drag that starts on UI stays ignored even after the cursor
    /// leaves the UI.
    /// </summary>
    private bool gestureEligibleToPan;

    // Orthographic size at startup, the current zoom limits and the zoom target.
    private float defaultOrthographicSize;
    private float minOrthographicSize;
    private float maxOrthographicSize;
    private float targetOrthographicSize;
    private float zoomVelocity; // SmoothDamp's internal state, not meaningful on its own.

    // World-space pan bounds, padded by BoundsPadding.

    // Bottom left corner.
    private Vector2 minBounds;
    // Top right corner.
    private Vector2 maxBounds;
    private bool hasBounds;

    // True once the mouse moved far enough during the current gesture to count as
    // a drag.
    public bool DragOccurredThisGesture { get; private set; }


    private void Awake()
    {
        cam = GetComponent<Camera>();
        defaultOrthographicSize = cam.orthographicSize;
        // Start at the view's own default zoom
        targetOrthographicSize = defaultOrthographicSize;
        minOrthographicSize = defaultOrthographicSize * MinZoomFactor;
        // Only the start factor is set here; SetMaxZoomOutFraction is what raises it later.
        maxOrthographicSize = defaultOrthographicSize * MaxZoomFactorAtStart;

        // Restore the last view the player was in, if any.
        if (savedOrthographicSize.HasValue)
            cam.orthographicSize = targetOrthographicSize = savedOrthographicSize.Value;
    }

    public static LevelSelectCameraPan GetOrAddTo(Camera camera)
    {
        LevelSelectCameraPan existing = camera.GetComponent<LevelSelectCameraPan>();
        return existing != null ? existing : camera.gameObject.AddComponent<LevelSelectCameraPan>();
    }

    // Clear the saved camera position so the menu frames from the start point
    // next load.
    public static void ForgetSavedPosition()
    {
        SavedPosition = null;
    }

    // Save the camera position whenever this component is removed (e.g. when the
    // level select screen goes away), so returning to the menu puts the camera
    // back where the player left it.
    private void OnDestroy()
    {
        SavedPosition = transform.position;
        savedOrthographicSize = targetOrthographicSize;
    }

    // Max zoom-out scales with the fraction of levels unlocked: from
    // MaxZoomFactorAtStart at 0 up to MaxZoomFactorAtFullUnlock at 1, relative
    // to defaultOrthographicSize.
    public void SetMaxZoomOutFraction(float unlockedFraction)
    {
        float maxZoomFactor = Mathf.Lerp(MaxZoomFactorAtStart, MaxZoomFactorAtFullUnlock, Mathf.Clamp01(unlockedFraction));
        maxOrthographicSize = defaultOrthographicSize * maxZoomFactor;
        // Don't let a lower max leave the target zoom above it.
        targetOrthographicSize = Mathf.Min(targetOrthographicSize, maxOrthographicSize);
    }

    // Set once the visible tiles are built, so the bounds reflect the actual current geometry.
    public void SetPanBounds(Vector3 min, Vector3 max)
    {
        // Only x and y are kept; the camera's z never changes.
        minBounds = new Vector2(min.x - BoundsPadding, min.y - BoundsPadding);
        maxBounds = new Vector2(max.x + BoundsPadding, max.y + BoundsPadding);
        hasBounds = true;
        ClampPosition();
    }

    // Move the camera so the given world-space center point is centered in view,
    // then clamp into bounds.
    public void CenterOn(Vector3 worldPosition)
    {
        transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
        ClampPosition();
    }

    private void Update()
    {
        HandleZoom();

        // A press that starts over UI doesn't pan.
        if (Input.GetMouseButtonDown(0))
        {
            // The drag flag is cleared on every press, including presses over UI, so callers don't
            // see a drag left over from the last gesture.
            gestureEligibleToPan = !InputInfo.MouseOverUI();
            if (gestureEligibleToPan)
            {
                mouseDownScreenPos = Input.mousePosition;
                lastMouseWorldPos = cam.ScreenToWorldPoint(Input.mousePosition);
            }
            DragOccurredThisGesture = false;
        }

        // Pan only while LMB is still held, and a press that landed on UI is ignored.
        if (!gestureEligibleToPan || !Input.GetMouseButton(0)) return;

        // Don't start panning until the mouse has actually traveled past the threshold,
        // so a plain click (or a tiny jitter while clicking) still reaches the level button.
        if (!DragOccurredThisGesture &&
            (Input.mousePosition - mouseDownScreenPos).magnitude > DragThresholdPixels) {
            DragOccurredThisGesture = true;
        }
        if (!DragOccurredThisGesture) return;

        // Drag the view: move the camera by the inverse of the mouse movement so the content under the cursor tracks it.
        Vector3 mouseDelta = cam.ScreenToWorldPoint(Input.mousePosition) - lastMouseWorldPos;
        // Subtracting the delta makes the world follow the cursor; adding it would move the view
        // the wrong way.
        transform.position -= new Vector3(mouseDelta.x, mouseDelta.y, 0f);
        ClampPosition();

        // Re-sample after clamping so the next frame's delta is measured from where we actually ended up.
        lastMouseWorldPos = cam.ScreenToWorldPoint(Input.mousePosition);
    }

    // Scroll wheel zooming, eased via SmoothDamp and anchored at the cursor.
    private void HandleZoom()
    {
        float scroll = Input.mouseScrollDelta.y;
        if (scroll != 0f && !InputInfo.MouseOverUI()) {
            // Scroll is a signed count of notches, so 2 notches up gives 0.9^2 = 0.81 times the
            // size, and 1 notch down gives 1/0.9, about 1.11 times.
            targetOrthographicSize *= Mathf.Pow(ZoomFactorPerNotch, scroll);
            targetOrthographicSize = Mathf.Clamp(targetOrthographicSize, minOrthographicSize, maxOrthographicSize);
        }

        // Once there, no cursor conversions or clamps run; Approximately absorbs SmoothDamp never
        // landing exactly on the target.
        if (Mathf.Approximately(cam.orthographicSize, targetOrthographicSize)) return;

        // Skip while the cursor is off the camera view; otherwise convert the cursor's position into
        // world space so the position can be recalculated to keep focus on the cursor.
        Vector3 mousePos = Input.mousePosition;
        // Easing stops entirely, not just the cursor anchoring, while the cursor is outside the
        // camera's view; it picks up again on return.
        if (!cam.pixelRect.Contains(mousePos)) return;
        // With an orthographic camera, z only sets depth, so x and y stay correct; it just has to
        // be the same for both conversions.
        mousePos.z = 10f;
        Vector3 worldBefore = cam.ScreenToWorldPoint(mousePos);

        // Ease toward the target size.
        cam.orthographicSize = Mathf.SmoothDamp(cam.orthographicSize, targetOrthographicSize, ref zoomVelocity, ZoomSmoothTime);

        // Pull cam back that distance -> cursor stays over the same world content as zoom changes.
        Vector3 worldAfter = cam.ScreenToWorldPoint(mousePos);
        Vector3 worldDelta = worldBefore - worldAfter;
        transform.position += new Vector3(worldDelta.x, worldDelta.y, 0f);

        ClampPosition();
    }

    private void ClampPosition()
    {
        if (!hasBounds) return;
        Vector3 p = transform.position;
        p.x = Mathf.Clamp(p.x, minBounds.x, maxBounds.x);
        p.y = Mathf.Clamp(p.y, minBounds.y, maxBounds.y);
        transform.position = p;
    }
}
