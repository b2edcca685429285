using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class FoodPhotobooth {
    const int OutputResolution = 512;
    /// <summary>
    /// Fraction passed to CaptureCropped for cropping the captured frame down to the food.
    /// </summary>
    const float CropFraction = 0.3f;
    /// <summary>
    /// Multiplies only the plate's x and y scale; z is left unchanged.
    /// </summary>
    const float PlateScale = 10f;
    const float ChromaKeyTolerance = 0.08f;  // tolerance for the background/foreground separation when masking.
    const float SecondsPerItem = 0.5f;

    // Runs the capture loop, then restores the camera pivot. Intended to run as a coroutine
    // started from FoodPhotoboothTrigger; deactivating its host object stops the coroutine.
    public static IEnumerator CaptureAll(string outputFolder, List<string> writtenPaths = null) {
        Camera camera = Camera.main;
        if (camera == null) {
            Debug.LogError("FoodPhotobooth: no Camera.main found — this only works while actually playing Gameplay.");
            yield break;
        }
        CameraMovement cameraMovement = Object.FindFirstObjectByType<CameraMovement>();
        Transform cameraPivot = (cameraMovement != null) ? cameraMovement.CameraPivotYaw : null;
        // Saved so the pivot's z can be restored after all captures move it around.
        float originalPivotZ = 0f;
        if (cameraPivot != null) {
            originalPivotZ = cameraPivot.position.z;
        } else {
            Debug.LogWarning("FoodPhotobooth: no CameraMovement rig found — vertical centering will use whatever height the camera currently happens to be at.");
        }

        Directory.CreateDirectory(outputFolder);

        ItemManager.ItemType[] allTypes = ItemManager.ItemType.GetAll();

        // a dispenser instance provides the plate/rendering setup for each food item
        MachineManager.Dispenser dispenser = CreateDispenser(allTypes[0]);

        foreach (ItemManager.ItemType itemType in allTypes) {
            Debug.Log("FoodPhotobooth: capturing " + itemType.GetName() + "...");

            // Spaces are stripped from the item name, so "Green Salad" is written as
            // GreenSalad.png.
            string path = Path.Combine(outputFolder, itemType.GetName().Replace(" ", "") + ".png");

            yield return CaptureOne(camera, dispenser, itemType, path, cameraPivot);
            // CaptureOne may stop early without writing the file, so only a file that exists is listed.
            if (File.Exists(path)) writtenPaths?.Add(path);
        }

        // Restoring only z leaves any x and y the rig changed during captures in place.
        if (cameraPivot != null) {
            Vector3 currentPosition = cameraPivot.position;
            cameraPivot.position = new Vector3(currentPosition.x, currentPosition.y, originalPivotZ);
        }

        // clean up
        Object.Destroy(dispenser.GetTransform().gameObject);

        Debug.Log($"FoodPhotobooth: exported {allTypes.Length} item(s) to {outputFolder}");
    }

    // creates a standalone dispenser in the middle of the level for the captures.
    static MachineManager.Dispenser CreateDispenser(ItemManager.ItemType initialItemType) {
        var data = new Dictionary<string, object> {
            {"x", LevelInfo.GetWidth() / 2},
            {"y", LevelInfo.GetHeight() / 2},
            {"itemType", initialItemType.GetName()}
        };
        return new MachineManager.Dispenser(data);
    }

    static IEnumerator CaptureOne(Camera camera, MachineManager.Dispenser dispenser, ItemManager.ItemType itemType, string path, Transform cameraPivot) {
        // Start then two ticks, split by a frame, are needed for the dispenser to spawn the new
        // item's Food child.
        dispenser.SetItem(itemType);
        dispenser.GameUpdateStart();
        dispenser.GameUpdateTick();
        yield return null; // lets any SetActive(false)/Destroy() from the previous item actually resolve before we go looking for "Food"
        dispenser.GameUpdateTick();

        // finds the Food child.
        Transform food = null;
        // If several children start with "Food", the last one found is used.
        foreach (Transform child in dispenser.GetTransform()) {
            if (child.name.StartsWith("Food")) {
                food = child;
            }
        }
        if (food == null) {
            Debug.LogError("FoodPhotobooth: couldn't find the dispensed Food instance for " + itemType.GetName() + ".");
            yield break;
        }

        // keeps Food at the dispenser's own cell
        food.position = Utility.GridToWorld(dispenser.GetX(), dispenser.GetY()) + new Vector3(0f, 0f, -0.03f);

        // enlarges the plate and logs its renderers.
        Transform plate = food.Find("Plate");
        if (plate != null) {
            Vector3 scale = plate.localScale;
            plate.localScale = new Vector3(scale.x * PlateScale, scale.y * PlateScale, scale.z);
            Renderer[] plateRenderers = plate.GetComponentsInChildren<Renderer>(true);
            string rendererDump = plateRenderers.Length == 0
                ? "NO RENDERER FOUND under Plate at all"
                : string.Join(" | ", System.Array.ConvertAll(plateRenderers, r =>
                    $"[{r.name}] activeInHierarchy={r.gameObject.activeInHierarchy} enabled={r.enabled} bounds={r.bounds} material={(r.sharedMaterial != null ? r.sharedMaterial.name : "none")}"));
            Debug.Log($"FoodPhotobooth: Plate for {itemType.GetName()} — activeInHierarchy={plate.gameObject.activeInHierarchy}, localScale={plate.localScale}, worldPos={plate.position}, renderers: {rendererDump}");
        } else {
            Debug.LogWarning("FoodPhotobooth: no 'Plate' child found directly under Food for " + itemType.GetName() + ".");
        }

        // hide all temperature effects so that they don't end up in the capture.
        Transform temperatureEffects = food.Find("TemperatureEffects");
        if (temperatureEffects != null) {
            foreach (Transform child in temperatureEffects) {
                child.gameObject.SetActive(false);
            }
        }

        // centers the camera on the model's visible bounds.
        Bounds visibleBounds = PhotoboothUtility.GetVisibleBounds(food.Find("Models").gameObject);
        if (cameraPivot != null) {
            Vector3 currentPosition = cameraPivot.position;
            // Only z follows the bounds center; the view is recentred vertically on the model.
            cameraPivot.position = new Vector3(currentPosition.x, currentPosition.y, visibleBounds.center.z);
        }

        // The waits give rendering time to settle before capture and after it, before the next
        // item replaces this one.
        yield return new WaitForSeconds(0.25f);

        yield return PhotoboothUtility.CaptureCropped(camera, path, OutputResolution, CropFraction, ChromaKeyTolerance);

        yield return new WaitForSeconds(0.25f);
    }
}
