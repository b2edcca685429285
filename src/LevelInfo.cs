using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static MachineManager;
using static IndependentManager;
using System.Linq;
using static Utility;
using UnityEngine.Events;

public static class LevelInfo {
    
    private static List<Machine> placedMachines;
    private static List<Independent> independents;
    private static List<List<Machine>> map;
    private static int width, height;
    private static int centeringWidth, centeringHeight;
    private static List<Rectangle> boundingBoxes;
    private static List<GameObject> backgroundDecoration;
    private static ButtonSet buttonSet;
    private static bool timeTravelerCouldBeInLevel;

    /// Standard footprint (9×9) drives the backdrop / void-floor visibility threshold; the editor’s
    /// blueprint must match that size to show the main building—other sizes use the void floor like custom levels.
    public const int StandardLevelSize = 9;
    public const int CustomLevelId = -1;

    /// Render depth for the "out of bounds" void floor.
    private const float VoidFloorZDepth = 1.0f;

    /// <summary>
    /// Full-tile void floor behind the play area. Null for standard-size Gameplay levels.
    /// </summary>
    private static GameObject voidFloorHolder;

    /// <summary>
    /// Parent that holds the backdrop building; enabled only for <see cref="StandardLevelSize"/>×<see cref="StandardLevelSize"/> maps outside the level editor.
    /// </summary>
    private static GameObject backgroundBuildingObject;
    
    public static LevelBlueprint editorLevelBlueprint = null;
    public static bool editorLevelLoad = false;

    /// <summary>
    /// First gameplay camera found when load runs; baseline lateral offset so we do not compound multipliers
    /// across repeated loads in the same scene.
    /// </summary>
    private static Camera gameplayCameraForBaseline;

    /// <summary>
    /// Local X of that camera, taken once when a new camera is first seen.
    /// </summary>
    private static float baselineGameplayCameraLocalX;
    
    public static int GetWidth() {return width;}
    public static int GetHeight() {return height;}
    
    public static int GetCenteringWidth() {return centeringWidth;}
    public static int GetCenteringHeight() {return centeringHeight;}
    public static void SetCenteringExtent(int newCenteringWidth, int newCenteringHeight) {
        centeringWidth = newCenteringWidth;
        centeringHeight = newCenteringHeight;
    }

    /// <summary>
    /// Refreshes the visual position of every machine on the current level.
    /// Used after grid growth affects how cell positions map to world space.
    /// </summary>
    public static void RefreshAllVisualPositions() {
        if (placedMachines == null) return;
        foreach (Machine machineAt in placedMachines) {
            machineAt.UpdateVisualPosition();
        }
    }

    public static List<Machine> GetPlacedMachines() {return placedMachines;}
    public static List<Independent> GetIndependents() {return independents;}
    public static List<Rectangle> GetBoundingBoxes() {return boundingBoxes;}

    public static Machine GetMachineAt(Vector3Int pos) {return GetMachineAt(pos.x, pos.y);}
    public static Machine GetMachineAt(int x, int y) {
        // Out-of-bounds cells return null, so neighbor lookups off the edge or outside every
        // bounding box are simply skipped.
        if (!IsInBounds(x, y)) return null;
        return map[x][y];
    }
    
    public static MachineType GetMachineTypeAt(Vector3Int pos) {return GetMachineTypeAt(pos.x, pos.y);}
    public static MachineType GetMachineTypeAt(int x, int y) {return GetMachineAt(x, y)?.GetMachineType();}
    
    public static List<Machine> GetNeighbors(Vector3Int pos) {
        List<Machine> neighbors = new List<Machine> { };
        
        foreach(Direction dir in Direction.CARDINAL) {
            Machine neighbor = GetMachineAt(pos + dir.GetVector());
            if(neighbor != null) neighbors.Add(neighbor);
        }
        
        return neighbors;
    }
    
    public static void UpdateNeighborsSurroundings(Vector3Int pos) {
        foreach(Machine neighbor in GetNeighbors(pos)) {
            neighbor.UpdateSurroundings();
        }
    }
    
    public static void PlaceConveyor(int x, int y) {
        // The conveyor faces from the tile hovered last frame toward the tile hovered now, so its
        // direction follows the drag.
        Direction direction = Direction.GetDirectionTo(InputInfo.GetHoveredTileLastFrame(), InputInfo.GetHoveredTile());
    
        Dictionary<string, object> blueprint = new Dictionary<string, object> {
            {"type", MachineType.CONVEYOR.GetName()},
            {"x", x},
            {"y", y},
            {"direction", direction.GetName()},
        };
    
        // Creating from the blueprint already puts the conveyor on the map, so its surroundings
        // and its neighbors' can be refreshed right after.
        Conveyor newConveyor = (Conveyor) LevelBlueprint.CreateMachineBlueprint(blueprint);
        newConveyor.UpdateSurroundings();
        newConveyor.UpdateNeighborsSurroundings();
    }

    public static ButtonSet GetButtonSet() { return buttonSet; }
    public static bool GetTimeTravelerCouldBeInLevel() { return timeTravelerCouldBeInLevel; }

    public static void RemoveMachine(Machine machine) {
        RemoveMachine(machine.GetX(), machine.GetY());
    }

    public static void RemoveMachine(Vector3Int pos) {
        RemoveMachine(pos.x, pos.y);
    }
    
    public static void RemoveMachine(int x, int y) {
        Machine machineAt = GetMachineAt(x, y);
        if (machineAt == null) return;
        
        // The cells are cleared before neighbors refresh, so the neighbors already see the spot as
        // empty.
        RemoveMachineUnsafe(machineAt);
        placedMachines.Remove(machineAt);
        machineAt.UpdateNeighborsSurroundings();
        machineAt.Destroy();
    }

    /// <summary>
    /// Clears every cell of the machine's footprint at its current origin. There is no bounds
    /// check, and placedMachines is left untouched.
    /// </summary>
    public static void RemoveMachineUnsafe(Machine machine) {
        for(int dx = 0; dx < machine.GetWidth(); dx++) {
            for (int dy = 0; dy < machine.GetHeight(); dy++) {
                map[machine.GetX() + dx][machine.GetY() + dy] = null;
            }
        }
    }

    public static void PutMachineUnsafe(Machine machine, Vector3Int pos) {PutMachineUnsafe(machine, pos.x, pos.y);}
    /// <summary>
    /// Fills the footprint up and to the right of (x, y) without a bounds or occupancy check. Pair
    /// this with CanPlace.
    /// </summary>
    public static void PutMachineUnsafe(Machine machine, int x, int y) {
        for (int dx = 0; dx < machine.GetWidth(); dx++) {
            for (int dy = 0; dy < machine.GetHeight(); dy++) {
                map[x + dx][y + dy] = machine;
            }
        }
        
        // The Contains check means putting a machine back, for example after moving it, never
        // lists it twice.
        if (!placedMachines.Contains(machine)) placedMachines.Add(machine);
    }

    /// <summary>
    /// Checks every cell of the type's footprint starting at (x, y). Any cell that is out of bounds
    /// or occupied blocks placement.
    /// </summary>
    public static bool CanPlace(MachineType machineType, int x, int y) {
        for (int dx = 0; dx < machineType.GetWidth(); dx++) {
            for (int dy = 0; dy < machineType.GetHeight(); dy++) {
                if (!IsInBounds(x + dx, y + dy)) {
                    return false;
                }
                
                if (GetMachineAt(x + dx, y + dy) != null) {
                    return false;
                }
            }
        }
        return true;
    }

    public static bool IsInBounds(int x, int y) {
        // A cell is in bounds only if it lies inside the width × height grid and inside at least
        // one bounding box. With an empty box list, no cell is in bounds.
        if (x < 0 || y < 0 || x >= width || y >= height)
            return false;
        foreach (Rectangle boundingBox in boundingBoxes)
        {
            if (boundingBox.Contains(x, y))
                return true;
        }

        return false;
    }
    
    public static bool IsInBounds(Vector3Int pos) { return IsInBounds(pos.x, pos.y); }
    
    public static void PrintMap() {
        string result = "Width: " + GetWidth() + " Height: " + GetHeight();
        for (int x = 0; x < GetWidth(); x++) {
            result += "\n";
            for (int y = 0; y < GetHeight(); y++) {
                if (y != 0) result += ", ";
                result += map[x][y];
            }
        }
        Debug.Log(result);
    }

    // A button kept across level loads in the Gameplay scene keeps its one tooltip trigger.
    private static TooltipTrigger GetOrAddTooltipTrigger(GameObject gameObject) {
        TooltipTrigger trigger = gameObject.GetComponent<TooltipTrigger>();
        return trigger != null ? trigger : gameObject.AddComponent<TooltipTrigger>();
    }
    
    public static void GameUpdateStart() {
        // Collision bookkeeping starts before any independent or machine begins its tick.
        MidAirCollisions.OnTickStart();
        foreach (Independent independent in independents) {
            independent.GameUpdateStart();
        }
        for (int x = 0; x < GetWidth(); x++) {
            for (int y = 0; y < GetHeight(); y++) {
                Machine machineAt = GetMachineAt(x, y);
                if (machineAt == null) continue;
                machineAt.GameUpdateStart();
            }
        }
    }

    public static void GameUpdatePass() {
        int safety = 0;
        
        // Repeats whole passes until no machine reports work in a pass, capped at 10000 passes.
        // Independents run every pass, but their result does not decide whether another pass is
        // needed.
        while (safety < 10000) {
            bool working = false;
            
            foreach (Independent independent in independents) {
                independent.GameUpdatePass();
            }
            
            for (int x = 0; x < GetWidth(); x++) {
                for (int y = 0; y < GetHeight(); y++) {
                    Machine machineAt = GetMachineAt(x, y);
                    if (machineAt == null) continue;
                    // The map stores a multi-cell machine in every cell it covers, so this grid
                    // walk calls such a machine once per covered cell. The start, tick, settle and
                    // reset walks behave the same way.
                    working |= machineAt.GameUpdatePass();
                }
            }
            
            safety++;
            if (!working) break;
        }
        
        if (safety == 10000) Debug.Log("Safety was triggered in GameUpdatePass() loop!");

        // Settling runs only after the passes have stopped or hit the cap, so every machine
        // settles on the final state of the passes.
        for (int x = 0; x < GetWidth(); x++) {
            for (int y = 0; y < GetHeight(); y++) {
                Machine machine = GetMachineAt(x, y);
                if (machine == null) continue;
                machine.GameUpdateSettle();
            }
        }

        // Collisions are planned after settling so they see the settled machine state. The next
        // tick's MidAirCollisions.Update consumes that plan.
        MidAirCollisions.Plan();
    }

    public static void GameUpdateTick() {
        MidAirCollisions.Update();
        foreach (Independent independent in independents) {
            independent.GameUpdateTick();
        }
        // The pools are cleared each tick and refilled by the walk below, so nothing drawn comes
        // from an earlier tick.
        ConveyorScaleRenderer.Clear();
        for (int x = 0; x < GetWidth(); x++) {
            for (int y = 0; y < GetHeight(); y++) {
                Machine machineAt = GetMachineAt(x, y);
                if (machineAt == null) continue;
                machineAt.GameUpdateTick();
                // Pools are keyed by x + y, which groups cells on the same anti-diagonal. For
                // example, (2,5) and (4,3) share pool 7.
                machineAt.GenerateConveyorScaleMatrices(
                        ConveyorScaleRenderer.GetPool(x + y),
                        forceIsolated: false);
            }
        }

        // Keep the held machine's conveyors animating during drag so the user
        // gets visual feedback that line control is active. The held machine
        // is intentionally excluded from GetPlacedMachines() during drag, so
        // the loop above can't see it; this is the dedicated extra pass.
        if (GameplayStateMachine.IsInState<DraggingMachineState>()) {
            // The dragged machine is keyed into the pool by its own origin cell, the same way as
            // placed machines.
            Machine draggedMachine =
                ((DraggingMachineState)GameplayStateMachine.GetState<DraggingMachineState>())
                    .GetMachineBeingDragged();
            if (draggedMachine != null) {
                draggedMachine.GenerateConveyorScaleMatrices(
                        ConveyorScaleRenderer.GetPool(draggedMachine.GetX() + draggedMachine.GetY()),
                        forceIsolated: true);
            }
        }

        ConveyorScaleRenderer.Render();
    }

    /// <summary>
    /// Returns false as soon as any placed machine is unsatisfied. A level with no machines, or
    /// with no machine that has a win condition, is never won.
    /// </summary>
    public static bool GetSatisfied() {
        bool win = false;
        
        foreach (Machine machine in GetPlacedMachines()) {
            if (!machine.GetSatisfied()) {
                return false;
            }
            if (machine.HasWinCondition()) win = true;
        }
        
        return win;
    }
    
    public static void ResetMap() {        
        foreach (Independent independent in independents) {
            independent.Reset();
        }

        for (int x = 0; x < GetWidth(); x++) {
            for (int y = 0; y < GetHeight(); y++) {
                Machine machineAt = GetMachineAt(x, y);
                if (machineAt == null) continue;
                machineAt.Reset();
            }
        }
    }

    public static void ClearMap() {
        for (int x = 0; x < GetWidth(); x++) {
            for (int y = 0; y < GetHeight(); y++) {
                Machine machine = GetMachineAt(x, y);
                if (machine != null) machine.Destroy();
            }
        }
        
        if (backgroundDecoration != null)
            foreach (GameObject element in backgroundDecoration)
                UnityEngine.Object.Destroy(element);
    }

    /// <summary>
    /// Scales the gameplay camera's local X away from its baseline by the larger of the map's width and
    /// height ratios to the standard size, so larger maps stay framed; never shrinks below the scene default.
    /// </summary>
    private static void ApplyGameplayCameraFraming() {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) return;

        // The baseline is taken again only when a different camera instance appears, such as after
        // a scene load. Reloading in the same scene then always scales from the original X, not
        // from an already scaled one.
        if (gameplayCameraForBaseline != mainCamera) {
            gameplayCameraForBaseline = mainCamera;
            baselineGameplayCameraLocalX = mainCamera.transform.localPosition.x;
        }

        // Example: a 12×9 map gives ratios 1.33 and 1, so scale is 1.33 and a baseline X of -10
        // becomes -13.3. A 6×6 map is clamped to a scale of 1.
        float ratioWidth = width / (float) StandardLevelSize;
        float ratioHeight = height / (float) StandardLevelSize;
        float scale = Mathf.Max(ratioWidth, ratioHeight, 1f);

        Vector3 localPosition = mainCamera.transform.localPosition;
        mainCamera.transform.localPosition = new Vector3(baselineGameplayCameraLocalX * scale,
            localPosition.y, localPosition.z);
    }

    /// <summary>
    /// Destroys any previous void floor, shows the backdrop building only for standard-size maps outside the
    /// level editor, and builds a void floor for every other map.
    /// </summary>
    public static void UpdateBackgroundForLevelSize() {
        // The previous void floor is destroyed first, so repeated loads do not stack floors.
        if (voidFloorHolder != null) {
            UnityEngine.Object.Destroy(voidFloorHolder);
        }
        voidFloorHolder = null;

        // The level editor never shows the backdrop building, even for 9×9 maps.
        bool showMainBackgroundForStandard = SceneManager.GetActiveScene().name != "LevelEditor"
            && width == StandardLevelSize && height == StandardLevelSize;

        if (backgroundBuildingObject == null) {
            backgroundBuildingObject = GameObject.Find("BackgroundBuilding");
        }

        if (backgroundBuildingObject != null) {
            backgroundBuildingObject.SetActive(showMainBackgroundForStandard);
        }

        if (!showMainBackgroundForStandard) {
            // Reads the static boundingBoxes, so Load must assign them before this call.
            voidFloorHolder = CreateVoidFloor(boundingBoxes);
        }
    }

    /// <summary>
    /// Builds a checkerboard of floor tiles covering every cell inside the given bounding boxes.
    /// </summary>
    private static GameObject CreateVoidFloor(List<Rectangle> area) {
        Material floor = Resources.Load<Material>("3D/Materials/Floor");
        Material floor2 = Resources.Load<Material>("3D/Materials/Floor2");
        int minX = area.Min(rect => rect.x1);
        int maxX = area.Max(rect => rect.x2);
        int minY = area.Min(rect => rect.y1);
        int maxY = area.Max(rect => rect.y2);

        GameObject parent = new GameObject("Void Floor");
        
        // The loop is inclusive of x2 and y2, matching the blueprint constructor's width of x2 +
        // 1.
        for (int x = minX; x <= maxX; x++) {
            for (int y = minY; y <= maxY; y++) {
                if (!area.Any(rect => rect.Contains(x, y))) continue;

                // Tiles alternate by the parity of x + y, so (0,0) uses Floor and (1,0) uses
                // Floor2.
                Material mat = (x + y) % 2 == 0 ? floor : floor2;
                GameObject tile = Utility.CreateQuadGameObject("Floor Tile", mat);
                FlatColorIndexer.Apply(tile.GetComponent<Renderer>());

                Vector3 worldPosition = Utility.GridToWorld(x, y);
                // Only the z depth is overridden, so the floor sits at a fixed depth behind the
                // grid.
                tile.transform.position = new Vector3(worldPosition.x, worldPosition.y, VoidFloorZDepth);

                tile.transform.SetParent(parent.transform, worldPositionStays: true);
            }
        }
        
        return parent;
    }
    
    /// <summary>
    /// Ensures every <c>List&lt;Machine&gt;</c> row reaches <paramref name="minHeight"/> and the
    /// outer list reaches <paramref name="minWidth"/> by appending null entries.
    /// Existing grid content is preserved. No-op when the grid is already large enough.
    /// </summary>
    public static void GrowGridTo(int minWidth, int minHeight) {
        int newWidth  = Mathf.Max(width,  minWidth);
        int newHeight = Mathf.Max(height, minHeight);

        // Existing columns are lengthened first, then new columns are added at the new height, so
        // every column ends up with the same length.
        for (int x = 0; x < map.Count; x++) {
            while (map[x].Count < newHeight) map[x].Add(null);
        }
        while (map.Count < newWidth) {
            List<Machine> col = new List<Machine>();
            for (int y = 0; y < newHeight; y++) col.Add(null);
            map.Add(col);
        }

        width  = newWidth;
        height = newHeight;
    }

    private sealed class LevelOrderManifest {
        /// <summary>Level names in progression order; id 0 is the editor.</summary>
        [JsonProperty] public List<string> levelNames;
    }

    private static List<string> levelNamesCache;

    /// <summary>
    /// The order is read once and cached. AppendMainlineLevelName clears the cache so the next
    /// access reads it again.
    /// </summary>
    private static List<string> levelNames => levelNamesCache ??= LoadMainlineLevelOrderFromResources();

    /// <summary>
    /// Reads <c>Resources/Levels/LevelOrder.json</c>: mutable mainline <c>levelNames</c>
    /// (id 0 = Editor). Throws if missing or malformed.
    /// </summary>
    private static List<string> LoadMainlineLevelOrderFromResources() {
        TextAsset manifestText = Resources.Load<TextAsset>("Levels/LevelOrder");
        if (manifestText == null) {
            throw new FileNotFoundException("LevelOrder.json does not exist in ./Resources/Levels.");
        }

        LevelOrderManifest manifest = JsonConvert.DeserializeObject<LevelOrderManifest>(manifestText.text);
        if (manifest?.levelNames == null) {
            throw new FormatException("./Resources/Levels/LevelOrder.json is not formatted correctly.");
        }

        return manifest.levelNames;
    }

    /// <summary>
    /// Appends <paramref name="levelName"/> to <c>Resources/Levels/LevelOrder.json</c> on disk
    /// and clears the cached level order.
    /// </summary>
    public static void AppendMainlineLevelName(string levelName) {
        string manifestPath = Application.dataPath + "/Resources/Levels/LevelOrder.json";
        string manifestJson = File.ReadAllText(manifestPath);
        LevelOrderManifest manifest = JsonConvert.DeserializeObject<LevelOrderManifest>(manifestJson);
        manifest.levelNames.Add(levelName);
        File.WriteAllText(manifestPath, JsonConvert.SerializeObject(manifest, Formatting.Indented));
        // The cache is cleared after the write, so later lookups include the new name.
        levelNamesCache = null;
    }

    /// <summary>Returns the filesystem-safe level name (file stem, no <c>.json</c>) for a progression index.</summary>
    public static string GetLevelName(int levelID) {
        // CustomLevelId maps to the "Editor" name without reading the order list.
        if (levelID == CustomLevelId) return "Editor";
        if (levelID < 0 || levelID >= levelNames.Count)
            throw new System.IndexOutOfRangeException($"LevelID {levelID} is out of range.");
        return levelNames[levelID];
    }

    /// <summary>Returns <c>true</c> if <paramref name="levelName"/> matches a filesystem-safe name in the progression order.</summary>
    public static bool IsLevel(string levelName) {
        if (levelName == "Editor") return false;
        return levelNames.Contains(levelName);
    }

    /// <summary>Returns the total number of levels in the game's progression order.</summary>
    public static int GetLevelCount() { return levelNames.Count; }
    
    /// <summary>Returns the modifiable progression-order level names (excludes the 'Editor' placeholder).</summary>
    public static List<string> GetLevelNames() {
        List<string> result = new List<string>();

        // Starts at 1 to skip id 0, the editor entry.
        for (int levelId = 1; levelId < levelNames.Count; levelId++) {
            result.Add(levelNames[levelId]);
        }
        
        return result;
    }

    /// <summary>Loads the level at the given progression ID, or the blueprint currently being edited when the ID is <c>-1</c>.</summary>
    public static void LoadLevel(int levelID, bool timeTraveler = false) {
        // The id and the time-traveler flag are recorded before any branch, so they are set even
        // when a scene change ends this call early.
        Main.lastLoadedLevel = levelID;
        Main.lastLoadedLevelTimeTraveler = timeTraveler;
        if (levelID == CustomLevelId) {
            LevelBlueprint currentBlueprint = LevelEditor.LevelEditorInfo.currentLevelBlueprint;
            if (currentBlueprint == null)
                throw new System.Exception($"No level is currently being edited.");
            currentBlueprint.Load();
            return;
        }
    
        // An out-of-range id returns without doing anything, unlike GetLevelName, which throws.
        if (levelID < 0 || levelID >= levelNames.Count) return;
        
        string levelName = GetLevelName(levelID);
        TextAsset json = Resources.Load<TextAsset>($"Levels/{levelName}");
        if (json == null)
            throw new FileNotFoundException($"Level '{levelName}.json' does not exist in ./Resources/Levels.");
        
        LevelBlueprint levelBlueprint = JsonConvert.DeserializeObject<LevelBlueprint>(json.text);
        if (levelBlueprint == null)
            throw new FormatException($"Level './Resources/Levels/{levelName}.json' is not formatted correctly.");

        // Id 0 belongs in the LevelEditor scene and every other id in Gameplay.
        string sceneToLoad = levelID == 0 ? "LevelEditor" : "Gameplay";
        if (SceneManager.GetActiveScene().name != sceneToLoad) {
            // After a scene switch the blueprint is not loaded here. Only the recorded id and flag
            // remain.
            SceneManager.LoadScene(sceneToLoad);
            return;
        }
        
        levelBlueprint.Load();
    }
    
    /// <summary>
    /// Loads a level blueprint that is currently being edited as custom level with ID -1.
    /// </summary>
    public static void LoadLevelBeingEdited(LevelBlueprint levelBlueprint) {
        const string sceneToLoad = "Gameplay";
        if (SceneManager.GetActiveScene().name != sceneToLoad) {
            // The blueprint and flag are stored statically so they survive the scene load. Only
            // the blueprint is loaded directly when the scene already matches.
            editorLevelBlueprint = levelBlueprint;
            editorLevelLoad = true;
            SceneManager.LoadScene(sceneToLoad);
            return;
        }
        
        levelBlueprint.Load();
    }

    public class ButtonSet {
        public ButtonInfo playButton;
        public ButtonInfo undoButton;
        public ButtonInfo redoButton;
        public ButtonInfo restartButton;
        public ButtonInfo quitButton;
        public ButtonInfo settingsButton;

        public class ButtonInfo {
            public GameObject gameObject;
            public Button button;
            public Image image;

            /// <summary>
            /// Tooltip bodies for this chrome button. A non-null <see cref="tooltipTextProvider"/> takes precedence
            /// and wires up a <see cref="TooltipTrigger"/> with a dynamic body; otherwise a non-empty
            /// <see cref="tooltipText"/> wires up one with a static body.
            /// </summary>
            public ButtonInfo(string gameObjectName, string tooltipText = null, Func<string> tooltipTextProvider = null) {
                gameObject = GameObject.Find(gameObjectName);
                if (gameObject == null) {
                    throw new Exception($"LevelInfo: LoadLevel(): Could not locate button with name \"{gameObjectName}\".");
                }

                button = gameObject.GetComponent<Button>();
                if (button == null) {
                    throw new Exception($"ButtonSet: ButtonInfo(): Could not locate Button component from GameObject \"{gameObjectName}\".");
                }

                image = gameObject.GetComponent<Image>();
                if (image == null) {
                    throw new Exception($"ButtonSet: ButtonInfo(): Could not locate Image component from GameObject \"{gameObjectName}\".");
                }

                // The provider wins when both are given. With neither, no tooltip is attached.
                if (tooltipTextProvider != null) {
                    GetOrAddTooltipTrigger(gameObject).tooltipTextProvider = tooltipTextProvider;
                } else if (!string.IsNullOrEmpty(tooltipText)) {
                    GetOrAddTooltipTrigger(gameObject).tooltipText = tooltipText;
                }
            }
        }
    }

    /// <summary>
    /// Serializable description of a level: its dimensions, accepted bounding boxes, all machine
    /// blueprints, and optional decoration sprites. Blueprints (not live machines) are stored so a
    /// level can be saved to or loaded from JSON and instantiated fresh at runtime. Also the schema
    /// the level editor writes its output blueprints to.
    /// </summary>
    [System.Serializable]
    public class LevelBlueprint {
        [JsonProperty] public string name = "";

        /// Schema version of this level file. Older saved blueprints (without an explicit field)
        /// deserialize to the C# <c>int</c> default of <c>0</c>.
        [JsonProperty] private int versionNumber;
        public static float latestVersionNumber;
        [JsonProperty] private int width;
        [JsonProperty] private int height;
        [JsonProperty] private List<Rectangle> boundingBoxes;
        [JsonProperty] private List<Dictionary<string, object>> machineBlueprints;
        [JsonProperty] private List<Dictionary<string, object>> decorationBlueprints;

        /// <summary>
        /// Width and height are one past the largest x2 and y2. For example, a single box with x2 =
        /// 8 and y2 = 8 gives a 9×9 level.
        /// </summary>
        public LevelBlueprint(params Rectangle[] boundingBoxes) {
            this.machineBlueprints = new List<Dictionary<string, object>>();

            this.boundingBoxes = boundingBoxes.ToList();

            this.width = 0;
            this.height = 0;

            foreach (Rectangle rect in boundingBoxes) {
                if (rect.x2 >= this.width) this.width = rect.x2 + 1;
                if (rect.y2 >= this.height) this.height = rect.y2 + 1;
            }
        }

        /// <summary>Serializes this blueprint to an indented JSON string.</summary>
        public string Serialize() { return JsonConvert.SerializeObject(this, Formatting.Indented); }

        /// <summary>Deserializes a <see cref="LevelBlueprint"/> from a JSON string.</summary>
        public static LevelBlueprint UnserializeLevelJson(string jsonContent) {
            return JsonConvert.DeserializeObject<LevelBlueprint>(jsonContent);
        }
        
        /// <summary>Loads and deserializes a level blueprint from a Resources level file. Logs an error if not found.</summary>
        public static LevelBlueprint UnserializeLevel(int levelID) { return UnserializeLevel(GetLevelName(levelID)); }
        public static LevelBlueprint UnserializeLevel(string filename) {
            TextAsset level = Resources.Load<TextAsset>("Levels/" + filename);
            if (level == null) {
                Debug.LogError($"Level '{filename}' not found!");
                return null;
            }

            return UnserializeLevelJson(level.text);
        }

        /// <summary>Returns a shallow copy of a machine blueprint dictionary, or <c>null</c> if the input is <c>null</c>.</summary>
        public static Dictionary<string, object> CloneMachineBlueprint(Dictionary<string, object> machineBlueprint) {
            // The copy is shallow: nested values stay shared with the original dictionary.
            if (machineBlueprint == null) {
                return null;
            }

            Dictionary<string, object> clonedBlueprint = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> blueprintEntry in machineBlueprint) {
                clonedBlueprint.Add(blueprintEntry.Key, blueprintEntry.Value);
            }

            return clonedBlueprint;
        }

        /// <summary>Adds a machine blueprint at the given cell, facing <paramref name="direction"/> or the type's default direction.</summary>
        public Dictionary<string, object> AddMachine(MachineType machineType, int x, int y,
                Direction direction = null) {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object> {
                { "type", machineType.GetName() },
                { "x", x },
                { "y", y },
                { "direction", direction != null ? direction.GetName() : machineType.GetDefaultDirection().GetName() },
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }
        
        public Dictionary<string, object> AddMachine(Dictionary<string, object> machineBlueprint) {
            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }
        
        public Dictionary<string, object> AddDispenser(int x, int y, ItemManager.ItemType itemType, Direction direction = null) {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object> {
                { "type", MachineType.DISPENSER.GetName() },
                { "x", x },
                { "y", y },
                { "direction", direction != null ? direction.GetName() : MachineType.DISPENSER.GetDefaultDirection().GetName() },
                { "itemType", itemType.GetName() }
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }

        public Dictionary<string, object> AddCustomer(int x, int y, ItemManager.ItemType itemType, Direction direction = null) {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object> {
                { "type", MachineType.CUSTOMER.GetName() },
                { "x", x },
                { "y", y },
                { "direction", direction != null ? direction.GetName() : MachineType.CUSTOMER.GetDefaultDirection().GetName() },
                { "itemType", itemType.GetName() }
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }

        /// <summary>
        /// Coordinates are read as (x, y) pairs. For example, (1,2,3,4) adds crates at (1,2) and
        /// (3,4).
        /// </summary>
        public Dictionary<string, object>[] AddCrates(params int[] coords) {
            if (coords.Length % 2 != 0)
                throw new Exception($"LevelInfo: AddCrates(): An odd number of inputs was given ({coords.Length}).");

            Dictionary<string, object>[] result = new Dictionary<string, object>[coords.Length / 2];

            for (int i = 0; i < coords.Length; i += 2) {
                result[i / 2] = AddCrate(coords[i], coords[i + 1]);
            }

            return result;
        }

        /// <summary>
        /// Rows are read top-down: row 0 is the top line of the level. Only 'X' characters place a
        /// crate.
        /// </summary>
        public Dictionary<string, object>[] AddCrates(params string[] rows) {
            int totalCrates = 0;
            for (int y = 0; y < rows.Length; y++)
                foreach (char symbol in rows[y].ToCharArray())
                    if (symbol == 'X') totalCrates++;
            
            Dictionary<string, object>[] result = new Dictionary<string, object>[totalCrates];

            int i = 0;
            for (int y = 0; y < rows.Length; y++) {
                char[] row = rows[y].ToCharArray();
                for (int x = 0; x < row.Length; x++) {
                    // This flips y using this blueprint's height, so the height must already be
                    // set. With a height of 9, row 0 maps to y = 8.
                    if (row[x] == 'X') result[i++] = AddCrate(x, GetHeight() - y - 1);
                }
            }

            return result;
        }

        public Dictionary<string, object> AddCrate(int x, int y) {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object> {
                { "type", MachineType.CRATE.GetName() },
                { "x", x },
                { "y", y },
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }

        /// <summary>
        /// Clears the current map and instantiates all machines and decorations described by this blueprint.
        /// Sets map dimensions, updates the background for the level size, frames the camera, and in the
        /// Gameplay scene wires up the side-panel buttons.
        /// </summary>
        public void Load() {
            // This must run before the fields below are replaced, because ClearMap walks the old
            // map and old size.
            LevelInfo.ClearMap();
            
            // New lists are created rather than cleared, so references handed out by the getters
            // before this point keep the previous level's contents.
            placedMachines = new List<Machine>();
            independents = new List<Independent>();
            map = new List<List<Machine>>();
            LevelInfo.boundingBoxes = boundingBoxes;
            LevelInfo.width = width;
            LevelInfo.height = height;
            // Centering starts at the level size and can be changed later through
            // SetCenteringExtent.
            centeringWidth = width;
            centeringHeight = height;

            backgroundDecoration = new List<GameObject>();
            // Runs after the static width, height and boxes are set, because the background choice
            // and void floor read them.
            UpdateBackgroundForLevelSize();
            // The map is indexed [x][y], one list per column.
            for (int x = 0; x < this.width; x++) {
                map.Add(new List<Machine>());
                for (int y = 0; y < this.height; y++) {
                    map[x].Add(null);
                }
            }

            // Compute once at load: whether this level contains any time-traveler-only blueprint.
            timeTravelerCouldBeInLevel = false;
            foreach (Dictionary<string, object> thisMachineBlueprint in machineBlueprints) {
                // The cast requires the entry to be a JSON boolean. A missing key counts as not
                // time-traveler-only.
                bool timeTravelerOnly = thisMachineBlueprint.ContainsKey("timeTraveler") && (bool)thisMachineBlueprint["timeTraveler"];
                if (timeTravelerOnly) timeTravelerCouldBeInLevel = true;
                // Time-traveler-only machines are created only when the level was loaded with the
                // time traveler. They still set the flag either way.
                if (Main.lastLoadedLevelTimeTraveler || !timeTravelerOnly)
                    CreateMachineBlueprint(thisMachineBlueprint);
            }

            // Decorations are optional, and older files may leave this list null.
            if (decorationBlueprints != null) {
                foreach (Dictionary<string, object> decorationBlueprint in decorationBlueprints) {
                    CreateDecorationBlueprint(decorationBlueprint);
                }
            }

            if (!Main.IsPocketInstance) {
                if (SceneManager.GetActiveScene().name == "Gameplay") {
                    ApplyGameplayCameraFraming();
                } else if (SceneManager.GetActiveScene().name != "LevelEditor") {
                    // Field of view grows with the level height. For example, a height of 9 gives
                    // 5 × 9 + 15 = 60.
                    Camera.main.fieldOfView = 5 * GetHeight() + 15;
                }
            }

            // Gameplay-only side effect: wire up the side-panel buttons. The level editor supplies
            // its own UI and must not trip on these missing GameObjects.
            if (SceneManager.GetActiveScene().name != "Gameplay") return;

            buttonSet = new ButtonSet();
            buttonSet.playButton = new ButtonSet.ButtonInfo("PlayButton",
                tooltipTextProvider: () => GameplayStateMachine.IsInState<PlayState>()
                    ? "Pause (Space)" : "Play (Space)");
            // Listeners are removed before adding, so reloading a level in the same scene does not
            // stack click handlers.
            buttonSet.playButton.button.onClick.RemoveAllListeners();
            buttonSet.playButton.button.onClick.AddListener(() => Main.PauseButtonClicked());

            buttonSet.undoButton = new ButtonSet.ButtonInfo("UndoButton", "Undo (Z)");
            buttonSet.undoButton.button.onClick.RemoveAllListeners();
            buttonSet.undoButton.button.onClick.AddListener(() => Main.UndoButtonClicked());

            buttonSet.redoButton = new ButtonSet.ButtonInfo("RedoButton", "Redo (Y)");
            buttonSet.redoButton.button.onClick.RemoveAllListeners();
            buttonSet.redoButton.button.onClick.AddListener(() => Main.RedoButtonClicked());

            buttonSet.restartButton = new ButtonSet.ButtonInfo("RestartButton", "Trash Level (R)");
            buttonSet.restartButton.button.onClick.RemoveAllListeners();
            buttonSet.restartButton.button.onClick.AddListener(() => Main.RestartButtonClicked());

            buttonSet.quitButton = new ButtonSet.ButtonInfo("QuitButton", "Back to Menu");
            buttonSet.quitButton.button.onClick.RemoveAllListeners();
            buttonSet.quitButton.button.onClick.AddListener(() => Main.QuitButtonClicked());

            buttonSet.settingsButton = new ButtonSet.ButtonInfo("SettingsButton", "Settings");
            buttonSet.settingsButton.button.onClick.RemoveAllListeners();
            buttonSet.settingsButton.button.onClick.AddListener(() => OverlayManager.Instance.OnSettingsPressed());

            /* Time speed button */
            GameObject timeButtonObject = GameObject.Find("SpeedButton");
            if (timeButtonObject == null) {
                throw new Exception($"LevelInfo: LoadLevel(): Could not locate button with name \"SpeedButton\".");
            }
            Button timeButton = timeButtonObject.GetComponent<Button>();
            if (timeButton == null) {
                throw new Exception($"LevelInfo: LoadLevel(): Could not locate Button component on \"SpeedButton\".");
            }
            TMP_Text speedButtonText = timeButtonObject.GetComponentInChildren<TMP_Text>();
            if (speedButtonText == null) {
                throw new Exception($"LevelInfo: LoadLevel(): Could not locate a TMP_Text on or under \"SpeedButton\".");
            }
            GetOrAddTooltipTrigger(timeButtonObject).tooltipTextProvider =
                () => TimeManager.speedMultiplier >= 2f ? "Slow down" : "Speed up";
            speedButtonText.text = TimeManager.SpeedButtonLabel;
            timeButton.onClick.RemoveAllListeners();
            // The lambda captures this load's text component and refreshes the label after each
            // toggle.
            timeButton.onClick.AddListener(() => {
                TimeManager.ToggleSpeed();
                speedButtonText.text = TimeManager.SpeedButtonLabel;
            });
        }

        public int GetWidth() {return width;}
        public int GetHeight() {return height;}
        public List<Rectangle> GetBoundingBoxes() {return boundingBoxes;}
        public List<Dictionary<string, object>> GetMachineBlueprints() {return machineBlueprints;}
        
        /// <summary>
        /// Returns true if this level contains at least one time-traveler-only blueprint,
        /// where "time-traveler-only" means the blueprint dictionary has a "timeTraveler": true
        /// entry. Such machines are skipped by Load unless the level was loaded with the time traveler.
        /// </summary>
        public bool GetTimeTravelerCouldBeInLevel() {
            foreach (Dictionary<string, object> blueprint in machineBlueprints) {
                if (blueprint.ContainsKey("timeTraveler") && (bool)blueprint["timeTraveler"]) return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves <c>machineBlueprint["type"]</c> to a machine type, asks that type to create the
        /// machine from the blueprint, then places the result on the map.
        /// </summary>
        public static Machine CreateMachineBlueprint(Dictionary<string, object> machineBlueprint) {
            Machine machine = MachineManager.MachineType
                .FromString((string)machineBlueprint["type"])
                .Create(machineBlueprint);

            // The machine is placed at the origin it reports for itself, which may differ from the
            // blueprint's x and y if Create adjusts it.
            PutMachineUnsafe(machine, machine.GetX(), machine.GetY());

            return machine;
        }

        public static void CreatePlatter(int x, int y) {
            independents.Add(new Platter(x, y));
        }

        /// <summary>
        /// Places a decorative sprite from <c>Resources/&lt;path&gt;</c> centered over its cell span and tracks it
        /// for removal by <see cref="LevelInfo.ClearMap"/>. Logs an error if the sprite resource is missing.
        /// </summary>
        public static void CreateDecorationBlueprint(Dictionary<string, object> decorationBlueprint) {
            string path = (string) decorationBlueprint["path"];
            float x = (float) Convert.ToDouble(decorationBlueprint["x"]);
            float y = (float) Convert.ToDouble(decorationBlueprint["y"]);
            float width = (float) Convert.ToDouble(decorationBlueprint["width"]);
            float height =(float) Convert.ToDouble(decorationBlueprint["height"]);
            
            GameObject physicalSpriteObject = new GameObject("PhysicalSprite");
            SpriteRenderer spriteRenderer = physicalSpriteObject.AddComponent<SpriteRenderer>();
            Sprite sprite = Resources.Load<Sprite>(path);

            // A missing sprite destroys the empty object right away, so it is never tracked in
            // backgroundDecoration.
            if (sprite == null) {
                UnityEngine.Object.Destroy(physicalSpriteObject);
                Debug.LogError($"Image not found at path 'Resources/{path}'.");
                return;
            }
            
            spriteRenderer.sprite = sprite;
            
            // Centers the sprite over its span. For example, x = 2 with width 3 centers on cell 3.
            Vector3 worldPosition = Utility.GridToWorld(x + (width - 1) / 2, y + (height - 1) / 2);
            // The small negative z draws the sprite just in front of objects at the same grid
            // depth.
            physicalSpriteObject.transform.position = worldPosition + new Vector3(0, 0, -.01f);
            
            backgroundDecoration.Add(physicalSpriteObject);
        }
    }
}
