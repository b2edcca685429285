using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Poses each placeable machine in a clean scene (one cell, on a solid backdrop), captures
// Camera.main directly, crops to the machine's central region, and removes the flat backdrop
// color. The CaptureAll coroutine has to be driven from a MonoBehaviour host.
public static class MachinePhotobooth
{
    /// <summary>
    /// Side length in pixels of the square the cropped capture is downscaled to, before trimming to
    /// the subject.
    /// </summary>
    private const int OutputResolution = 512;
    /// <summary>
    /// Share of the screen's shorter side kept around its center; for a 1080-pixel-tall screen, 0.2
    /// keeps a 216x216 square.
    /// </summary>
    private const float CropFraction = 0.2f;
    /// <summary>
    /// Colour distance (0 to about 1.73 in RGB units) below which a border-connected pixel counts
    /// as backdrop; the flood fill accepts up to twice this.
    /// </summary>
    private const float ChromaKeyTolerance = 0.08f;

    // A flat, white board placed behind the staged machine, big enough to fill the captured frame,
    // so the chroma key's corner-sampled backdrop color is uniform. It is destroyed again as soon
    // as every machine has been captured.
    private const float BackdropSize = 20f;
    /// <summary>
    /// Placed at positive z, behind the staged machine, so it does not cover it.
    /// </summary>
    private const float BackdropZ = 3f;
    private const float SecondsPerItem = 0.5f;

    /// <summary>
    /// Captures every machine type except ExcludedTypes into outputFolder, one PNG each, and
    /// appends each written path to writtenPaths when it is given.
    /// </summary>
    public static IEnumerator CaptureAll(string outputFolder, List<string> writtenPaths = null)
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            Debug.LogError("MachinePhotobooth: no Camera.main found — this only works while actually playing Gameplay.");
            yield break;
        }

        // Makes sure the folder exists before the first PNG is written.
        Directory.CreateDirectory(outputFolder);

        // Move the camera rig's pivot to z=0 so the staged machine appears centered; the original
        // position is restored once every machine has been captured.
        CameraMovement cameraMovement = Object.FindFirstObjectByType<CameraMovement>();
        Transform pivot = cameraMovement != null ? cameraMovement.CameraPivotYaw : null;
        float originalPivotZ = 0f;
        if (pivot != null)
        {
            originalPivotZ = pivot.position.z;
            pivot.position = new Vector3(pivot.position.x, pivot.position.y, 0f);
        }
        else
        {
            Debug.LogWarning("MachinePhotobooth: no CameraMovement rig found — machines may not appear centered.");
        }

        // Hide world elements that would otherwise appear in every photo.
        GameObject backgroundBuilding = GameObject.Find("BackgroundBuilding");
        // The previous active state is recorded so the restore at the end brings back only what
        // was visible before.
        bool backgroundBuildingWasActive = backgroundBuilding != null && backgroundBuilding.activeSelf;
        if (backgroundBuilding != null) backgroundBuilding.SetActive(false);
        GameObject voidFloor = GameObject.Find("Void Floor");
        bool voidFloorWasActive = voidFloor != null && voidFloor.activeSelf;
        if (voidFloor != null) voidFloor.SetActive(false);

        // Stages every machine on the level's central cell; with a width of 9 this is cell 4.
        int x = LevelInfo.GetWidth() / 2;
        int y = LevelInfo.GetHeight() / 2;

        // Created once and reused for all captures, then destroyed after the loop.
        GameObject backdrop = CreateBackdrop(Utility.GridToWorld(x, y));

        // Distinct keeps a type registered under several keys from being captured, and its file
        // rewritten, more than once.
        List<MachineManager.MachineType> types = MachineManager.MachineType.MachineTypes.Values
            .Where(type => System.Array.IndexOf(ExcludedTypes, type) < 0)
            .Distinct().ToList();
        foreach (MachineManager.MachineType type in types)
        {
            Debug.Log("MachinePhotobooth: capturing " + type.GetName() + "...");
            // Spaces are stripped from the name, so a name like "Big Oven" is saved as
            // "BigOven.png".
            string path = Path.Combine(outputFolder, type.GetName().Replace(" ", "") + ".png");
            yield return CaptureOne(camera, type, x, y, path);
            writtenPaths?.Add(path);
        }

        // The backdrop, hidden objects and pivot are restored only if the loop finishes; a
        // coroutine stopped midway leaves them changed.
        Object.Destroy(backdrop.GetComponent<MeshRenderer>().sharedMaterial);
        Object.Destroy(backdrop);
        if (backgroundBuilding != null) backgroundBuilding.SetActive(backgroundBuildingWasActive);
        if (voidFloor != null) voidFloor.SetActive(voidFloorWasActive);
        if (pivot != null)
        {
            pivot.position = new Vector3(pivot.position.x, pivot.position.y, originalPivotZ);
        }
        Debug.Log("MachinePhotobooth: exported " + types.Count + " machine(s) to " + outputFolder);
    }

    private static GameObject CreateBackdrop(Vector3 stagePosition)
    {
        Material material = new Material(Shader.Find("Unlit/Color")) { color = Color.white };
        GameObject obj = Utility.CreateQuadGameObject("MachinePhotoboothBackdrop", material);
        obj.transform.position = new Vector3(stagePosition.x, stagePosition.y, BackdropZ);
        obj.transform.localScale = new Vector3(BackdropSize, BackdropSize, 1f);
        return obj;
    }

    private static IEnumerator CaptureOne(Camera camera, MachineManager.MachineType type, int x, int y, string path)
    {
        // The defaults are cloned before x and y are set, so the type's shared defaults stay
        // unchanged.
        Dictionary<string, object> blueprint = LevelInfo.LevelBlueprint.CloneMachineBlueprint(type.GetDefaultParameters());
        blueprint["x"] = x;
        blueprint["y"] = y;

        MachineManager.Machine machine = type.Create(blueprint);
        machine.GameUpdateStart();
        machine.GameUpdateTick();

        // Tick once more after a frame so the machine's visual state is applied before capture.
        yield return null;
        // A second tick after the yielded frame lets state set during the first frame show in the
        // photo.
        machine.GameUpdateTick();

        yield return new WaitForSeconds(0.25f);

        // Conveyor arrows are drawn by ConveyorScaleRenderer in a separate batched pass rather than
        // by the machine's own renderers, so generate and render them for this machine explicitly.
        ConveyorScaleRenderer.Clear();
        // x + y picks the pool used for this cell's arrows.
        machine.GenerateConveyorScaleMatrices(ConveyorScaleRenderer.GetPool(x + y), true);
        ConveyorScaleRenderer.Render();

        yield return PhotoboothUtility.CaptureCropped(camera, path, OutputResolution, CropFraction, ChromaKeyTolerance);

        // Gives the scene a moment after capture before the machine is destroyed.
        yield return new WaitForSeconds(0.25f);
        machine.Destroy();
    }

    /// <summary>
    /// Conveyors are skipped by the capture loop.
    /// </summary>
    private static readonly MachineManager.MachineType[] ExcludedTypes =
    {
        MachineManager.MachineType.CONVEYOR
    };
}
