using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class MachineManager {
    public static bool AreBlueprintsEqual(
        Dictionary<string, object> a,
        Dictionary<string, object> b
    ) {
        // The same instance, or both null, counts as equal.
        if (ReferenceEquals(a, b)) {
            return true;
        }
        // Equal counts plus every key of a found in b with an equal value means the two hold the
        // same keys.
        if (a == null || b == null || a.Count != b.Count) {
            return false;
        }

        foreach (KeyValuePair<string, object> pair in a) {
            if (!b.TryGetValue(pair.Key, out object bValue) ||
                !object.Equals(pair.Value, bValue)) {
                return false;
            }
        }

        return true;
    }

    // MachineType

    [Serializable]
    public class MachineType {    // Used to store type-specific data for each machine within the json for the level design.

        // Declares the types of machines. Use (MachineType.CONVEYOR, MachineType.OVEN, etc.) to access machine-specific methods.

        public static readonly MachineType CONVEYOR = new(
            "Conveyor",
            typeof(Conveyor),
            1, 1,
            new List<Utility.Direction> { Utility.Direction.UP, Utility.Direction.LEFT, Utility.Direction.DOWN, Utility.Direction.ABOVE },
            new List<Utility.Direction> { Utility.Direction.RIGHT },
            Utility.Direction.DOWN,
            false
        );

        public static readonly MachineType OVEN = new(
            "Oven",
            typeof(Oven),
            1, 1,
            new List<Utility.Direction> { Utility.Direction.LEFT },
            new List<Utility.Direction> { Utility.Direction.RIGHT },
            Utility.Direction.RIGHT,
            true
        );

        public static readonly MachineType DISPENSER = new(
            "Dispenser",
            typeof(Dispenser),
            1, 1,
            new List<Utility.Direction> { Utility.Direction.LEFT },
            new List<Utility.Direction> { Utility.Direction.RIGHT },
            Utility.Direction.DOWN,
            false,
            new Dictionary<string, object> {
                {"itemType", ItemManager.ItemType.SUSHI.GetName()}
            }
        );

        public static readonly MachineType CUSTOMER = new(
            "Customer",
            typeof(Customer),
            1, 1,
            new List<Utility.Direction> { Utility.Direction.LEFT },
            new List<Utility.Direction> { Utility.Direction.RIGHT },
            Utility.Direction.DOWN,
            false,
            new Dictionary<string, object> {
                {"itemType", ItemManager.ItemType.SUSHI.GetName()}
            }
        );

        public static readonly MachineType CRATE = new(
            "Crate",
            typeof(Crate),
            1, 1,
            new List<Utility.Direction> { },
            new List<Utility.Direction> { },
            Utility.Direction.RIGHT,
            false
        );

        public static readonly MachineType HEAT_SORTER = new(
            "Heat Sorter",
            typeof(HeatSorter),
            1, 1,
            new List<Utility.Direction> { Utility.Direction.LEFT },
            new List<Utility.Direction> { Utility.Direction.DOWN, Utility.Direction.RIGHT, Utility.Direction.UP },
            Utility.Direction.DOWN,
            true,
            new Dictionary<string, object> {
                {"directionTemperatures", new JArray("Cold", "Room", "Hot") }
            }
        );

        public static readonly MachineType COMBINER = new(
            "Combiner",
            typeof(Combiner),
            1, 1,
            new List<Utility.Direction> { Utility.Direction.LEFT },
            new List<Utility.Direction> { Utility.Direction.RIGHT },
            Utility.Direction.RIGHT,
            true,
            new Dictionary<string, object> {
                {"ingredientTypes", new JArray(ItemManager.ItemType.RAW_SASHIMI.GetName(), ItemManager.ItemType.RICE.GetName()) },
                {"outputType", ItemManager.ItemType.NIGIRI.GetName()}
            }
        );

        public static readonly MachineType ICE = new(
            "Ice",
            typeof(Ice),
            1, 1,
            new List<Utility.Direction> {
                Utility.Direction.RIGHT, Utility.Direction.DOWN, Utility.Direction.LEFT, Utility.Direction.UP, Utility.Direction.ABOVE
            },
            new List<Utility.Direction> { },
            Utility.Direction.RIGHT,
            false
        );

        public static readonly MachineType LAME_FAITH_PLATE = new(
            "Lame Faith Plate",
            typeof(LameFaithPlate),
            1, 1,
            new List<Utility.Direction> {
                Utility.Direction.RIGHT, Utility.Direction.DOWN, Utility.Direction.LEFT, Utility.Direction.UP, Utility.Direction.ABOVE
            },
            new List<Utility.Direction> { },
            Utility.Direction.RIGHT,
            true
        );

        public static readonly MachineType CRAZY_FAITH_PLATE = new(
            "Crazy Faith Plate",
            typeof(CrazyFaithPlate),
            1, 1,
            new List<Utility.Direction> {
                Utility.Direction.RIGHT, Utility.Direction.DOWN, Utility.Direction.LEFT, Utility.Direction.UP, Utility.Direction.ABOVE
            },
            new List<Utility.Direction> { },
            Utility.Direction.RIGHT,
            true
        );

        public static readonly MachineType TIME_TRAVELER_CHILLING = new(
            "Time Traveler Chilling",
            typeof(TimeTravelerChilling),
            1, 1,
            new List<Utility.Direction> { },
            new List<Utility.Direction> { },
            Utility.Direction.RIGHT,
            false
        );

        public static readonly MachineType TOGGLER = new(
            "Toggler",
            typeof(Toggler),
            1, 1,
            new List<Utility.Direction> { Utility.Direction.LEFT },
            new List<Utility.Direction> { Utility.Direction.UP, Utility.Direction.DOWN },
            Utility.Direction.DOWN,
            true,
            new Dictionary<string, object> {
                {"startFacingRight", false}
            }
        );

        // Declare the types of machines and their parameters on creation of dictionary.
        public static Dictionary<string, MachineType> MachineTypes = new() {
            {"Conveyor", CONVEYOR},
            {"Oven", OVEN},
            {"Dispenser", DISPENSER},
            {"Customer", CUSTOMER},
            {"Crate", CRATE},
            {"Heat Sorter", HEAT_SORTER},
            {"Combiner", COMBINER},
            {"Ice", ICE},
            {"Lame Faith Plate", LAME_FAITH_PLATE},
            {"Crazy Faith Plate", CRAZY_FAITH_PLATE},
            {"Time Traveler Chilling", TIME_TRAVELER_CHILLING},
            {"Toggler", TOGGLER}
        };


        private readonly string name;               // Name of the machine.
        private readonly Type type;                 // MachineManager subclass of this machine.
        private readonly int width;                 // Width of the machine.
        private readonly int height;                // Height of the machine.
        private readonly GameObject prefab;         // Prefab representing the machine, loaded by name.
        private readonly List<Utility.Direction> inputs;      // List of Utility.Direction representing which sides items can be accepted from.
        private readonly List<Utility.Direction> outputs;     // List of Utility.Direction representing which sides items can be output from.
        private readonly List<Utility.Path> conveyorPaths;    // Paths representing moving items within a machine.
        private readonly Dictionary<string, object> defaultParameters; // Default parameters for a machine. Used in creating and loading machines.


        private MachineType(    // Declare a type of machine based on its width, height, inputs, outputs, and type-specific default parameters.

            string name,
            Type type,
            int width,
            int height,
            List<Utility.Direction> inputs,
            List<Utility.Direction> outputs,
            Utility.Direction defaultDirection,
            bool defaultDraggable,
            Dictionary<string, object> defaultParameters=null
        ) {
            this.name = name;
            this.type = type;
            this.width = width;
            this.height = height;
            // Spaces are stripped from the name for the asset: "Heat Sorter" loads
            // "3D/Prefabs/HeatSorter".
            string prefabPath = "3D/Prefabs/" + name.Replace(" ", "");
            this.prefab = Resources.Load<GameObject>(prefabPath);
            if (this.prefab == null) {
                // Surface a missing prefab asset as a warning.
                Debug.LogWarning($"Prefab missing for MachineType '{name}'. File path '{prefabPath}' does not seem to exist.");
            }
            this.inputs = inputs ?? new();
            this.outputs = outputs ?? new();

            this.conveyorPaths = new();
            // Internal paths join only cardinal inputs to cardinal outputs. ABOVE inputs and
            // machines with no outputs get none.
            foreach (Utility.Direction input in this.inputs) {
                if (Utility.Direction.CARDINAL.Contains(input)) {
                    foreach (Utility.Direction output in this.outputs) {
                        if (Utility.Direction.CARDINAL.Contains(output)) {
                            this.conveyorPaths.Add(Utility.Path.FromDirections(input, output));
                        }
                    }
                }
            }

            this.defaultParameters = defaultParameters ?? new();
            // Type, direction and draggable always overwrite any same-named defaults passed in.
            this.defaultParameters["type"] = GetName();
            this.defaultParameters["direction"] = defaultDirection.GetName();
            this.defaultParameters["draggable"] = defaultDraggable;
        }


        // Getters

        public string GetName() {
            return name;
        }

        public int GetWidth() {
            return width;
        }

        public int GetHeight() {
            return height;
        }

        public GameObject GetPrefab() {
            return prefab;
        }

        public List<Utility.Direction> GetInputs() {
            return inputs;
        }

        public List<Utility.Direction> GetOutputs() {
            return outputs;
        }

        public List<Utility.Path> GetConveyorPaths() {
            return conveyorPaths;
        }



        public Utility.Direction GetDefaultDirection() {
            return Utility.Direction.FromString((string) defaultParameters["direction"]);
        }

        public bool GetDefaultDraggable() {
            return (bool) defaultParameters["draggable"];
        }

        public Dictionary<string, object> GetDefaultParameters() {
            return defaultParameters;
        }
        

        // Creates a machine of this type from a dictionary mapping parameters to their values. Always includes x, y, direction, and draggable.
        public Machine Create(Dictionary<string, object> parameters) {
            // The class must have a public constructor that takes just the parameters dictionary.
            return (Machine) Activator.CreateInstance(type, parameters);
        }

        // Returns a MachineType from the classes MachineTypes dictionary based on the name given.
        public static MachineType FromString(string name) {
            // Unknown names give null after logging, so callers must check for null.
            if (!MachineTypes.ContainsKey(name)) {
                Debug.LogError($"Dictionary MachineManager.MachineType.MachineTypes does not contain key '{name}'.");
                return null;
            }
            return MachineTypes[name];
        }
    }













    // Machine
    public abstract class Machine {    // A general machine class.

        // Values
        protected readonly MachineType machineType;         // The machine type. Different 'families' of machines.
        protected readonly GameObject gameObject;           // GameObject representing the machine in unity. Used to access the Transform when moving. Should contain all rendered representation of the machine.
        protected int x;                                    // Static Machine X position.
        protected int y;                                    // Static Machine Y position.
        protected Utility.Direction direction;                        // Direction the machine is facing.
        protected bool draggable;                           // Declares whether a machine is able to be dragged.
        protected List<HeldItem> heldItems;                 // List of HeldItems representing the items currently held by this machine.
        protected List<Utility.Path> conveyorPaths;                   // Paths representing the paths held items can take through this machine.

        // Amplitude of the wiggle shown by items jammed against a head-on neighbor.
        private const float JamWiggleAmplitude = 0.1f;
        // Two positions must land within this distance of each other to merge.
        private const float MergeEpsilon = 0.01f;
        // Depth bias given to the priority path where paths meet.
        protected const float JunctionPriorityZBias = -0.005f;

        // Fraction of a tick after which scales at a dead end start shrinking away.
        private const float DeadEndShrinkStart = 0.7f;

        // Fraction of a tick over which a growing scale reaches full size.
        private const float GrowInEnd = 0.3f;

        // Number of scale boxes drawn along a straight conveyor path.
        public const int ReferenceScales = 3;

        // Retried each tick while FlatColorIndexer still reports pending work.
        private bool colorConversionPending = true;


        // Constructors
        public Machine(
            MachineType machineType, 
            Dictionary<string, object> parameters
        ) {
            this.machineType = machineType;

            // The prefab comes from the MachineType; if it failed to load, this call fails here.
            gameObject = GameObject.Instantiate(machineType.GetPrefab());
            // Pocket instances keep their machines in the pocket scene.
            if (Main.IsPocketInstance) {
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(
                    gameObject, Main.PocketScene);
            }
            // Stays pending while FlatColorIndexer still reports work; GameUpdateTick retries it.
            colorConversionPending = FlatColorIndexer.ApplyToHierarchy(gameObject);
            this.x = Convert.ToInt32(parameters["x"]);
            this.y = Convert.ToInt32(parameters["y"]);
            // SetDirection also builds the rotated paths and refreshes surroundings. It runs
            // before subclass fields are set, so subclass UpdateSurroundings must accept unset
            // fields.
            this.SetDirection(parameters.ContainsKey("direction") ? Utility.Direction.FromString((string) parameters["direction"]) : machineType.GetDefaultDirection());
            this.draggable = parameters.ContainsKey("draggable") ? (bool) parameters["draggable"] : machineType.GetDefaultDraggable();
            this.heldItems = new();
            this.UpdateVisualPosition();
        }



        // Getters and Setters

        // Machine Type Getter
        public MachineType GetMachineType() {
            return machineType;
        }

        // GameObject Getter
        public Transform GetTransform() {
            return gameObject.transform;
        }

        // X Getter
        public int GetX() {
            return x;
        }

        // Y Getter
        public int GetY() {
            return y;
        }

        // Position Getter
        public Vector3Int GetPosition() {
            return new(x, y);
        }

        // Position Setter, same as SetPosition but with smooth movement between the starting and ending positions.
        public void SetPositionAndLerpVisual(Vector3Int newPosition) {
            // A blocked move snaps back to the current tile.
            if (!LevelInfo.CanPlace(this.GetMachineType(), newPosition.x, newPosition.y)) {
                this.LerpToWorldPosition();
                return;
            }
            // The old tile must be freed before x and y change, so the removal uses the old
            // position.
            LevelInfo.RemoveMachineUnsafe(this);
            x = newPosition.x;
            y = newPosition.y;
            LevelInfo.PutMachineUnsafe(this, GetX(), GetY());
            this.LerpToWorldPosition();
            // Neighbors change their belt shape once this machine has moved in.
            this.UpdateNeighborsSurroundings();
        }

        // Position Setter using a position vector.
        public void SetPosition(Vector3Int newPosition) {
            if (!LevelInfo.CanPlace(this.GetMachineType(), newPosition.x, newPosition.y)) {
                this.UpdateVisualPosition();
                return;
            }
            LevelInfo.RemoveMachineUnsafe(this);
            x = newPosition.x;
            y = newPosition.y;
            LevelInfo.PutMachineUnsafe(this, GetX(), GetY());
            this.UpdateVisualPosition();
            this.UpdateNeighborsSurroundings();
        }

        // Compatible with MachineMover, smoothly interpolates between the start and end positions.
        public void LerpToWorldPosition() {
            Vector3 targetPosition = Utility.GridToWorld(x, y);
            MachineMover.AddMachine(this, new Vector3(targetPosition.x, targetPosition.y, 0));
        }

        // Updates the GameObject's position to align with its tile immediately.
        public void UpdateVisualPosition() {
            Vector3 targetPosition = Utility.GridToWorld(x, y);
            gameObject.transform.position = new Vector3(targetPosition.x, targetPosition.y, 0);
        }

        // X Setter
        public void SetX(int x) {
            this.x = x;
        }

        // Y Setter
        public void SetY(int y) {
            this.y = y;
        }

        // Width Getter
        public int GetWidth() {
            return machineType.GetWidth();
        }

        // Height Getter
        public int GetHeight() {
            return machineType.GetHeight();
        }

        // Name Getter
        public string GetName() {
            return machineType.GetName();
        }

        // Direction Getter
        public Utility.Direction GetDirection() {
            return direction;
        }

        // Direction Setter
        public void SetDirection(Utility.Direction direction) {
            this.direction = direction;
            this.gameObject.transform.Find("Rotate").rotation = Quaternion.Euler(0, 0, this.direction.GetAngle());

            // Overrides MachineType conveyor paths to account for rotation. (Data has machines facing some default direction)
            this.conveyorPaths = new();
            foreach (Utility.Path path in this.GetMachineType().GetConveyorPaths()) {
                this.conveyorPaths.Add(path.Clone().RotateToFace(this.direction));
            }
            
            // Own surroundings are updated first so this machine's active paths are current when
            // neighbors look at it.
            this.UpdateSurroundings();
            this.UpdateNeighborsSurroundings();
        }

        // Draggable Getter
        public bool GetDraggable() {
            return draggable;
        }

        // Draggable Setter
        public void SetDraggable(bool draggable) {
            this.draggable = draggable;
        }



        // Inputs and Outputs

        // Rotated Inputs Getter
        public List<Utility.Direction> GetInputs() {    // Gets all directions this machine can receive items from, rotated based on the machine's direction.
            List<Utility.Direction> inputs = new();
            foreach (Utility.Direction input in this.GetMachineType().GetInputs()) {
                inputs.Add(input.Rotate(this.GetDirection()));
            }
            return inputs;
        }

        // Raw Inputs Getter
        public List<Utility.Direction> GetInputsRaw() { // All the directions (in the default rotation) this machine can receive items from.
            return this.machineType.GetInputs();
        }

        // Rotated Outputs Getter
        public List<Utility.Direction> GetOutputs() {   // Gets all directions this machine can output items to, rotated based on the machine's direction.
            List<Utility.Direction> outputs = new();
            foreach (Utility.Direction output in this.GetMachineType().GetOutputs()) {
                outputs.Add(output.Rotate(this.GetDirection()));
            }
            return outputs;
        }

        // Raw Outputs Getter
        public List<Utility.Direction> GetOutputsRaw() { // All the directions (in the default rotation) this machine can output items to.
            return this.machineType.GetOutputs();
        }



        // Held Item Functions

        // Held Items Getter
        public List<HeldItem> GetHeldItems() {
            return heldItems;
        }

        // Most recently added held item
        public HeldItem GetRecentHeldItem() {
            return heldItems[^1];
        }

        // Whether this machine outputs to a location
        public virtual bool OutputsToLocation(Vector3Int location) {
            
            foreach (Utility.Direction output in this.GetOutputs()) {
                if (this.GetPosition() + output.GetVector() == location) {
                    return true;
                }
            }
            return false;
        }

        // Conveyor Paths
        public List<Utility.Path> GetConveyorPaths() {
            return conveyorPaths;
        }

        // Whether this machine outputs in a direction
        public virtual bool OutputsToDirection(Utility.Direction direction) {
            return GetOutputs().Contains(direction);
        }

        // Whether this machine accepts items from a location
        public bool InputsFromLocation(Vector3Int location) {
            foreach (Utility.Direction input in this.GetInputs()) {
                if (this.GetPosition() + input.GetVector() == location) {
                    return true;
                }
            }
            return false;
        }

        // Whether this machine accepts items from a direction
        public bool InputsFromDirection(Utility.Direction direction) {
            return GetInputs().Contains(direction);
        }



        // All Neighbors
        public List<Machine> GetNeighbors() {
            return LevelInfo.GetNeighbors(this.GetPosition());
        }

        // Re-Renders Surroundings for All Neighbors
        public void UpdateNeighborsSurroundings() {
            foreach (Machine neighbor in this.GetNeighbors()) {
                neighbor.UpdateSurroundings();
            }
        }
        

        // Called at the start of each tick; moves every held item into the new tick.
        public virtual void GameUpdateStart() {
            // Runs before any pass so every item's new flag and end timer move on once per tick.
            for (int i = 0; i < heldItems.Count; i++) {
                heldItems[i].StartNewTick();
            }
        }

        // Outputs held items. Called repeatedly until no machine moves an item.
        public virtual bool GameUpdatePass() {
            this.MergeCoincidentHeldItems();
            bool anyItemsMoved = false;
            // A moved item is removed from this list, and j steps back so the item that slid into
            // its index is not skipped.
            for (int j = 0; j < heldItems.Count; j++) {
                HeldItem heldItem = heldItems[j];
                if (OutputToOutput(heldItem)) {
                    anyItemsMoved = true;
                    heldItem.Remove();
                    heldItems.Remove(heldItem);
                    j--;
                }
            }
            return anyItemsMoved;
        }

        public virtual void GameUpdateSettle() {

        }

        // General machine update, runs every frame during a tick.
        public virtual void GameUpdateTick() {
            this.MergeCoincidentHeldItems();
            if (colorConversionPending) {
                colorConversionPending = FlatColorIndexer.ApplyToHierarchy(gameObject);
            }
            foreach (HeldItem heldItem in heldItems) {
                heldItem.UpdateVisualPosition();
            }
        }


        // Items Meeting

        // Whether a machine's held items should merge if they land in the same spot.
        protected virtual bool MergesOwnItem(HeldItem heldItem) {
            return true;
        }

        // Candidates and the current group used while merging held items that land in the same spot.
        private static readonly List<(HeldItem item, List<HeldItem> list)> mergeCandidates = new();
        private static readonly List<(HeldItem item, List<HeldItem> list)> mergeGroup = new();

        /// <summary>
        /// The candidate lists are static and shared by all machines, so this method must not run
        /// again from inside itself.
        /// </summary>
        protected void MergeCoincidentHeldItems() {
            // This machine's own items that may merge.
            mergeCandidates.Clear();
            foreach (HeldItem heldItem in heldItems) {
                if (this.MergesOwnItem(heldItem)) {
                    mergeCandidates.Add((heldItem, heldItems));
                }
            }

            // Items on a neighbor that outputs head-on into this machine's output.
            foreach (Utility.Direction output in this.GetOutputs()) {
                Machine neighbor = this.GetHeadOnNeighbor(output);
                if (neighbor == null) {
                    continue;
                }
                foreach (HeldItem heldItem in neighbor.GetHeldItems()) {
                    mergeCandidates.Add((heldItem, neighbor.GetHeldItems()));
                }
            }

            // Group candidates whose rest positions coincide and merge each group.
            while (mergeCandidates.Count > 1) {
                Vector3 reference = mergeCandidates[0].item.GetRestPosition();
                mergeGroup.Clear();
                // Walks backward so RemoveAt does not shift unvisited entries; the Reverse below
                // restores the original order.
                for (int j = mergeCandidates.Count - 1; j >= 0; j--) {
                    if (Vector3.Distance(mergeCandidates[j].item.GetRestPosition(), reference) > MergeEpsilon) {
                        continue;
                    }
                    mergeGroup.Add(mergeCandidates[j]);
                    mergeCandidates.RemoveAt(j);
                }
                mergeGroup.Reverse(); // Restore candidate order.
                if (mergeGroup.Count > 1) {
                    MergeGroup(mergeGroup);
                }
            }
        }

        private Machine GetHeadOnNeighbor(Utility.Direction outputDirection) {
            // Faith plates are left out on both sides. Their items fly over the tile, so head-on
            // jams and wiggles do not apply.
            if (outputDirection == null || this is FaithPlate || !this.OutputsToDirection(outputDirection)) {
                return null;
            }
            Machine neighbor = LevelInfo.GetMachineAt(this.GetPosition() + outputDirection.GetVector());
            if (neighbor == null || neighbor is FaithPlate || !neighbor.OutputsToLocation(this.GetPosition())) {
                return null;
            }
            return neighbor;
        }

        // Combine a group of coincident items into the one with the least time
        // at the end. Its item type becomes the combination of the group's
        // types in group order; the other items are removed.
        private static void MergeGroup(List<(HeldItem item, List<HeldItem> list)> group) {
            // The survivor is the item with the least time at the end, so it is the one that
            // arrived most recently. Its type becomes the group's types combined in candidate
            // order.
            HeldItem survivor = group[0].item;
            List<ItemManager.ItemType> order = new();
            foreach ((HeldItem item, _) in group) {
                order.Add(item.GetItemType());
                if (item.GetTimeAtEnd() < survivor.GetTimeAtEnd()) {
                    survivor = item;
                }
            }
            survivor.SetItemType(ItemManager.ItemType.CombineInOrder(order));
            foreach ((HeldItem item, List<HeldItem> list) in group) {
                if (item == survivor) {
                    continue;
                }
                item.Remove();
                // Each item is removed from the list that owns it, which may be a neighbor's list.
                list.Remove(item);
            }
        }

        // Returns True if item was output successfully
        public virtual bool OutputToOutput(HeldItem heldItem) {
            return this.OutputToOutput(heldItem, this.GetPosition() + heldItem.GetOutputDirection().GetVector());
        }

        // Returns True if item was output successfully
        public virtual bool OutputToOutput(HeldItem heldItem, Vector3Int position) {
            // A new item is still crossing this machine and cannot leave on this tick.
            if (heldItem.GetIsNew()) {
                return false;
            }

            Machine neighbor = LevelInfo.GetMachineAt(position);

            if (neighbor == null) {
                return false;
            } else {
                return neighbor.RequestItemTransfer(heldItem.GetItemType(), this.GetPosition());
            }
        }

        // Transfer from a specified position.
        public virtual bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from) {
            return this.RequestItemTransfer(itemType, from, false);
        }

        // Like RequestItemTransfer, but also lets items land from above when the machine accepts input from above.
        public virtual bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky) {
            // Items from the sky are only taken by machines that list ABOVE as an input; side
            // entry must match an input location.
            bool acceptedFromAbove = fromSky && this.InputsFromDirection(Utility.Direction.ABOVE);
            if (!this.InputsFromLocation(from) && !acceptedFromAbove) {
                return false;
            }

            this.AddItem(itemType).GenerateItemPath(from);
            return true;
        }

        // Creates a heldItem, Adds it to the heldItems set on this machine
        public virtual HeldItem AddItem(ItemManager.ItemType itemType) {
            // The first rotated output is the default exit; a machine without outputs gives items
            // a null direction and no path.
            HeldItem heldItem = new(itemType, this.GetOutputs().Count > 0 ? this.GetOutputs()[0] : null, this);
            this.heldItems.Add(heldItem);
            return heldItem;
        }

        // Removes a heldItem from this machine, Called when moving an item to another machine.
        public virtual void RemoveItem(HeldItem heldItem) {
            heldItem.Remove();
            this.heldItems.Remove(heldItem);
        }

        public virtual void Reset() {
            while (heldItems.Count > 0) {
                this.RemoveItem(heldItems[0]);
            }
        }

        public virtual Dictionary<string, object> GenerateBlueprint() {
            // Cloned because the defaults dictionary is shared by every machine of this type.
            Dictionary<string, object> blueprint = LevelInfo.LevelBlueprint.CloneMachineBlueprint(this.machineType.GetDefaultParameters());
            blueprint["direction"] = this.direction.GetName();
            blueprint["x"] = this.x;
            blueprint["y"] = this.y;
            blueprint["draggable"] = this.draggable;
            return blueprint;
        }

        // Satisfied by default; customers override this.
        public virtual bool GetSatisfied() {
            return true;
        }

        public virtual bool HasWinCondition() {
            return false;
        }

        public virtual void UpdateSurroundings() {
        }


        // Conveyor belt overlay rendering.
        public virtual void GenerateConveyorScaleMatrices(ConveyorScaleRenderer.ScaleListGroupPool scaleListGroupPool, bool forceIsolated = false) {
            List<Utility.Path> paths = GetPathsForScaleRendering(forceIsolated);

            // Scales move three slots per unit of conveyor time, so the phase repeats every third.
            // Conveyor time 0.5 gives 1.5 % 1 = 0.5.
            float globalTime = TimeManager.conveyorTime * ReferenceScales % 1f;
            Vector2 renderTile = GetRenderTile(forceIsolated);

            foreach (Utility.Path path in paths) {
                ConveyorScaleRenderer.ScaleListGroup scaleListGroup = scaleListGroupPool.NextGroup();
                float baseZ = GetPathZBias(path) + gameObject.transform.position.z;

                // Isolated rendering ignores neighbors and always treats the path as having no
                // source.
                bool freshEntry = !forceIsolated && HasIncomingConnection(path);
                int scalesPerPath = GetScaleCount(path);
                // Without an incoming connection, an extra slot before slot 0 grows in.
                int firstIndex = freshEntry ? 0 : -1;

                for (int i = firstIndex; i < scalesPerPath; i++) {
                    Vector3 position = GetSlotPoint(path, scalesPerPath, i, globalTime);
                    float scale = 1f;
                    float transparency = 0f;
                    float depth = baseZ;

                    // The last slot stretches to the neighbor's first slot, or shrinks at a dead
                    // end.
                    if (i == scalesPerPath - 1) {
                        Vector3 nextPosition = GetNeighborSlotZero(path, globalTime, forceIsolated, out bool againstDeadEnd, out float neighborZBias);
                        if (againstDeadEnd) {
                            scale = GetDeadEndSizeMultiplier(globalTime);
                        } else {
                            // Average with the neighbor's bias so the crossing box doesn't snap between layers.
                            depth = (baseZ + neighborZBias) / 2f;
                        }
                        scaleListGroup.Add(renderTile, position, nextPosition, scale, transparency, depth);
                        continue;
                    } else {
                        Vector3 nextSlotPosition = GetSlotPoint(path, scalesPerPath, i + 1, globalTime);
                        if (i == firstIndex && !freshEntry) {
                            scale *= GetGrowInSizeMultiplier(globalTime);
                            transparency = 1f;
                        }
                        scaleListGroup.Add(renderTile, position, nextSlotPosition, scale, transparency, depth);
                    }
                }
            }
        }

        // Depth bias of a path. Where several active paths meet, one priority
        // path gets JunctionPriorityZBias: the first straight path, otherwise
        // a left-turning curve (or the first curve) when two curves are active.
        protected virtual float GetPathZBias(Utility.Path path) {
            List<Utility.Path> activePaths = GetConveyorPaths().FindAll(p => p.GetActive());
            List<Utility.Path> straightActivePaths = activePaths.FindAll(p => !p.IsCurved());
            List<Utility.Path> curvedActivePaths = activePaths.FindAll(p => p.IsCurved());

            Utility.Path priorityPath;
            // Where a straight path meets any other path, the straight path is drawn on top. Among
            // curves only, a left turn is preferred.
            if (straightActivePaths.Count > 0 && activePaths.Count > 1) {
                priorityPath = straightActivePaths[0];
            } else if (curvedActivePaths.Count >= 2) {
                priorityPath = curvedActivePaths.Find(IsLeftTurn) ?? curvedActivePaths[0];
            } else {
                priorityPath = null;
            }

            return ReferenceEquals(path, priorityPath) ? JunctionPriorityZBias : 0f;
        }

        // Whether a path turns counter-clockwise (to the left).
        private static bool IsLeftTurn(Utility.Path path) {
            // The flipped start direction is the heading on entry. A positive signed angle to the
            // exit means a counterclockwise turn.
            float start = path.GetStartDirection().Flip().GetAngle();
            float end = path.GetEndDirection().GetAngle();
            return Mathf.DeltaAngle(start, end) > 0f;
        }

        // Every active conveyor path through this machine.
        protected virtual List<Utility.Path> GetPathsForScaleRendering(bool forceIsolated) {
            return GetConveyorPaths().FindAll(path => path.GetActive());
        }

        protected Vector2 GetRenderTile(bool forceIsolated) {
            if (!forceIsolated) {
                return new Vector2(this.GetX(), this.GetY());
            }

            Vector3 worldPosition = gameObject.transform.position;
            // In isolation the tile comes from the world position. The centering offset reverses
            // the level's centering so it lines up with grid tiles.
            return new Vector2(worldPosition.x + LevelInfo.GetCenteringWidth() / 2f - 0.5f, worldPosition.y + LevelInfo.GetCenteringHeight() / 2f - 0.5f);
        }

        // True when the machine at the path's entry outputs into this machine.
        private bool HasIncomingConnection(Utility.Path path) {
            Utility.Direction entry = path.GetStartDirection();
            Vector3Int neighborPosition = this.GetPosition() + entry.GetVector();
            Machine neighbor = LevelInfo.GetMachineAt(neighborPosition);
            return neighbor != null && neighbor.OutputsToLocation(this.GetPosition());
        }


        // Size of the last scale at a dead end, from one down to zero.
        // Stays full for the first part of the tick, then shrinks toward zero.
        private static float GetDeadEndSizeMultiplier(float globalTime) {
            // Full size until 0.7 of the phase, then a linear shrink: 0.85 gives a scale of 0.5.
            if (globalTime < DeadEndShrinkStart) {
                return 1f;
            }
            return 1f - Mathf.InverseLerp(DeadEndShrinkStart, 1f, globalTime);
        }

        // Size of a growing scale, from zero up to full size over the first part of the tick.
        private static float GetGrowInSizeMultiplier(float globalTime) {
            // Grows linearly over the first 0.3 of the phase: 0.15 gives 0.5.
            if (globalTime > GrowInEnd) {
                return 1f;
            }
            return Mathf.InverseLerp(0f, GrowInEnd, globalTime);
        }

        // Number of scale boxes to draw along a path.
        private static int GetScaleCount(Utility.Path path) {
            // Curved paths are shorter, so they draw two scales instead of three.
            return path.IsCurved() ? 2 : ReferenceScales;
        }

        // Position of scale slot i along a path, offset by the global conveyor time.
        private static Vector3 GetSlotPoint(Utility.Path path, int scales, int i, float globalTime) {
            // Slot i sits at (i + phase) / count along the path. With 3 slots and phase 0.5 they
            // sit at 0.167, 0.5 and 0.833, and slot -1 at -0.167.
            return path.Get((i + globalTime) / scales);
        }

        // Position of slot 0 on the connected neighbor's path, so scales flow
        // from one machine to the next. Sets isDeadEnd when no neighbor path
        // continues this one.
        private Vector3 GetNeighborSlotZero(Utility.Path path, float globalTime, bool forceIsolated, out bool isDeadEnd, out float neighborZBias) {
            isDeadEnd = false;
            neighborZBias = 0f;

            Utility.Direction outputDirection = path.GetEndDirection();
            Machine neighbor = forceIsolated ? null : LevelInfo.GetMachineAt(this.GetPosition() + outputDirection.GetVector());

            // If the neighbor accepts input from this side, continue onto its path.
            if (neighbor != null && neighbor.InputsFromDirection(outputDirection.Flip())) {
                Utility.Path neighborPath = Utility.Path.FindByStartDirection(neighbor.GetConveyorPaths(), outputDirection.Flip());
                if (neighborPath != null) {
                    int neighborCount = GetScaleCount(neighborPath);
                    neighborZBias = neighbor.GetPathZBias(neighborPath);
                    // The neighbor's slot is in its own tile space, so one step along the output
                    // is added to place it relative to this tile.
                    return GetSlotPoint(neighborPath, neighborCount, 0, globalTime) + (Vector3) outputDirection.GetVector();
                }
            }

            // Nothing continues this path, so the last slot is a dead end.
            isDeadEnd = true;
            int scales = GetScaleCount(path);
            // At a dead end the last scale points past the end, to 1 + phase/count; the box keeps
            // its length while it shrinks.
            return path.Get(1 + globalTime / scales);
        }

        // Removes the GameObject.
        public void Destroy() {
            GameObject.Destroy(this.gameObject);
        }


        // HeldItem
        public class HeldItem {         // Class representing an item held by a machine.
            // Values
            private Machine machine;                        // Machine holding this item.
            private ItemManager.ItemType itemType;                // Current item food type.
            private bool isNew;                             // Whether it's the first tick of existence
            private int ticksAtEnd;                         // Ticks spent at the end of the path (see GetTimeAtEnd)
            private GameObject plateGameObject;             // GameObject representing the item.
            private Transform foodModelsHolder;             // Parent transform holding one child model per food.
            private Utility.Path path;                                // Path the item follows through the machine.
            private Utility.Direction outputDirection;                  // Direction the item is moving to in this tick; null when independent from the machine.

            // Direction a faith plate launched this item, in tiles; zero when not launched.
            private Vector3Int launchDirection;

            // Temperature and burnt markers shown on the item.
            private Dictionary<ItemManager.Temperature, GameObject> temperatureEffects;
            private GameObject burntEffect;
            private bool isRemoved;
            private bool colorConversionPending = true;


            // Constructors

            public HeldItem(ItemManager.ItemType itemType, Utility.Direction outputDirection, Machine machine) {

                this.machine = machine;
                this.itemType = itemType;
                this.isNew = true;
                // Plate food prefab; the child model named after the current food is switched on.
                this.plateGameObject = GameObject.Instantiate(Resources.Load<GameObject>("3D/Prefabs/Food"), this.machine.gameObject.transform);
                colorConversionPending = FlatColorIndexer.ApplyToHierarchy(plateGameObject);
                this.foodModelsHolder = plateGameObject.transform.Find("Models");
                this.UpdateFoodModel();
                // Temperature markers, toggled by the item type.
                Transform markers = this.plateGameObject.transform.Find("TemperatureEffects");
                this.temperatureEffects = new() {
                    { ItemManager.Temperature.COLD, markers.Find("Cold").gameObject },
                    { ItemManager.Temperature.ROOM, markers.Find("Room").gameObject },
                    { ItemManager.Temperature.HOT, markers.Find("Hot").gameObject }
                };
                this.burntEffect = markers.Find("Burnt").gameObject;
                this.UpdateTemperatureEffects();
                this.path = null;
                this.outputDirection = outputDirection;
                this.GenerateItemPath();
            }


            // Getters and Setters

            // ItemType Getter
            public ItemManager.ItemType GetItemType() {
                return itemType;
            }

            public void SetItemType(ItemManager.ItemType itemType) {
                this.itemType = itemType;
                this.UpdateFoodModel();
                this.UpdateTemperatureEffects();
            }

            // IsNew Getter
            public bool GetIsNew() {
                return isNew;
            }

            // IsNew Setter
            public void SetIsNew(bool isNew) {
                this.isNew = isNew;
            }

            /// <summary>
            /// On its first tick an item only stops being new and starts at zero. Every later tick
            /// adds one tick of waiting at the end.
            /// </summary>
            public void StartNewTick() {
                if (this.isNew) {
                    this.isNew = false;
                    this.ticksAtEnd = 0;
                } else {
                    this.ticksAtEnd++;
                }
            }

            // Time spent at the end of the path: whole ticks plus the current
            // tick's progress; zero while the item is new.
            public float GetTimeAtEnd() {
                // Whole waiting ticks plus progress in the current tick. After 2 ticks at time 0.4
                // this is 2.4.
                return this.isNew ? 0f : this.ticksAtEnd + TimeManager.time;
            }

            // Path Getter
            public Utility.Path GetPath() {
                return path;
            }

            // Path Setter
            public void SetPath(Utility.Path path) {
                this.path = path;
            }

            // Direction that the item is traveling/Direction this machine will output it to. Null when not impacted by a machine.
            public Utility.Direction GetOutputDirection() {
                return outputDirection;
            }

            // OutputDirection Setter
            public void SetOutputDirection(Utility.Direction direction) {
                this.outputDirection = direction;
            }

            // Direction a faith plate launched this item; (0, 0, 0) if it hasn't been launched.
            public Vector3Int GetLaunchDirection() {
                return launchDirection;
            }

            // Launch direction setter.
            public void SetLaunchDirection(Vector3Int launchDirection) {
                this.launchDirection = launchDirection;
            }

            // Path Functions

            // Generates the path based on entry and exit directions.
            // When the item leaves the way it came, it turns around at the center.
            public virtual void GenerateItemPath(Vector3 from, Vector3 to) {
                Utility.Direction entryDirection = Utility.Direction.GetDirectionTo(machine.GetPosition(), from);
                Utility.Direction exitDirection = Utility.Direction.GetDirectionTo(Vector3.zero, to);
                // Leaving the way it came, the item goes to the center and back out. The path is
                // entry edge, then center, then the same edge.
                if (entryDirection == exitDirection) {
                    Vector3 turnaround = (Vector3) exitDirection.GetVector() * 0.5f;
                    path = new Utility.Path(entryDirection, exitDirection, new[] { turnaround, Vector3.zero, turnaround });
                } else {
                    path = Utility.Path.FromDirections(entryDirection, exitDirection);
                }
            }

            // Generates the path from an entry position toward the output direction.
            public virtual void GenerateItemPath(Vector3 from) {
                // An item with no output direction keeps its current path.
                if (this.GetOutputDirection() == null) {
                    return;
                }
                this.GenerateItemPath(from, this.GetOutputDirection().GetVector());
            }
            
            // Generates a straight path through the machine when none exists.
            public virtual void GenerateItemPath() {
                if (this.GetOutputDirection() == null) {
                    return;
                }
                if (this.path == null) {
                    // Default straight path from the edge opposite the output to the output edge:
                    // for RIGHT, from (-0.5,0) to (0.5,0).
                    this.path = new Utility.Path(this.GetOutputDirection().Flip(), this.GetOutputDirection(), new[] { -(Vector3) this.GetOutputDirection().GetVector() / 2, (Vector3) this.GetOutputDirection().GetVector() / 2 });
                }
            }

            // Destroys the item's GameObject.
            public virtual void Remove() {
                GameObject.Destroy(this.plateGameObject);
                this.isRemoved = true;
            }

            public bool GetIsRemoved() {
                return this.isRemoved;
            }



            // Visuals

            public Vector3 GetVisualPosition() {
                // A new item moves along its path with the tick time. After that it waits at the
                // end, t = 1, plus any wiggle.
                return this.GetPositionAt(this.isNew ? TimeManager.time : 1 + this.GetJamWiggle());
            }

            public Vector3 GetRestPosition() {
                // Same as the visual position without the wiggle, so merge checks compare stable
                // points.
                return this.GetPositionAt(this.isNew ? TimeManager.time : 1);
            }

            // World-space position along the item's path at progress t.
            private Vector3 GetPositionAt(float t) {
                // The small negative z draws the plate in front of the machine.
                Vector3 machinePosition = Utility.GridToWorld(this.machine.GetPosition()) + new Vector3(0, 0, -0.03f);
                return this.path.Get(t, machinePosition) + machinePosition;
            }

            // Zero unless the machine has a head-on neighbor on this item's output, then a small oscillation.
            private float GetJamWiggle() {
                if (this.machine.GetHeadOnNeighbor(this.outputDirection) == null) {
                    return 0;
                }
                // Amplitude and period both come from the constant: ±0.1 along the path, one cycle
                // every 2π·0.1 ≈ 0.63 of time at the end.
                return JamWiggleAmplitude * Mathf.Sin(this.GetTimeAtEnd() / JamWiggleAmplitude);
            }

            // Updates the GameObject's position to align with its current position.
            public void UpdateVisualPosition() {
                if (this.colorConversionPending) {
                    this.colorConversionPending = FlatColorIndexer.ApplyToHierarchy(this.plateGameObject);
                }
                this.plateGameObject.transform.position = this.GetVisualPosition();
            }

            private void UpdateTemperatureEffects() {
                bool burnt = this.itemType.GetIsBurnt();
                foreach (ItemManager.Temperature temperature in this.temperatureEffects.Keys) {
                    this.temperatureEffects[temperature].SetActive(!burnt && temperature == this.itemType.GetTemperature());
                }
                this.burntEffect.SetActive(burnt);
            }

            // Enable the model named after the food and hide the others.
            private void UpdateFoodModel() {
                string modelName = this.itemType.GetName().Replace(" ", "");
                foreach (Transform model in this.foodModelsHolder) {
                    model.gameObject.SetActive(model.name == modelName);
                }
            }
        }
    }











    // Conveyor
    public class Conveyor : Machine {   // Representation of a conveyor belt. Instantiate with (parameters).

        // Values
        protected readonly GameObject conveyorUp;             // Side of the conveyor that accepts a converging input from above.
        protected readonly GameObject conveyorLeft;             // Side of the conveyor that accepts a converging input from the left.
        protected readonly GameObject conveyorDown;           // Side of the conveyor that accepts a converging input from below.
        protected readonly GameObject conveyorNone;             // Side of the conveyor used as the default belt with no crossing input.
        protected Dictionary<Utility.Direction, Utility.Path> conveyorPathsDictionary;    // Rotated conveyor paths keyed by their unrotated (raw) direction.
        

        // Constructors
        public Conveyor(Dictionary<string, object> parameters) : base(MachineType.CONVEYOR, parameters) {
            
            this.conveyorUp = this.gameObject.transform.Find("Rotate").Find("ConveyorUp").gameObject;
            this.conveyorLeft = this.gameObject.transform.Find("Rotate").Find("ConveyorLeft").gameObject;
            this.conveyorDown = this.gameObject.transform.Find("Rotate").Find("ConveyorDown").gameObject;
            this.conveyorNone = this.gameObject.transform.Find("Rotate").Find("ConveyorNone").gameObject;
            this.UpdateSurroundings();
        }


        // On placement, rotation, or movement, called to 'resync' appearance of the machine to surround by rendering a different conveyor belt mesh.
        // Activates the belt segments lit by an actual incoming machine, and activates the corresponding belt path to match what meshes are rendered.
        public override void UpdateSurroundings() {
            Dictionary<Utility.Direction, bool> hasInput = new() {
                { Utility.Direction.UP, false },
                { Utility.Direction.LEFT, false },
                { Utility.Direction.DOWN, false }
            };

            List<Utility.Direction> inputs = this.GetInputs();
            List<Utility.Direction> inputsRaw = this.GetInputsRaw();

            // GetInputs rotates the raw list in order, so index i matches in both lists.
            for (int i = 0; i < inputs.Count; i++) { // Contains all sides input items are accepted, assumes no belt is active yet.
                Utility.Direction direction = inputs[i];
                Utility.Direction rawDirection = inputsRaw[i];
                Machine neighbor = LevelInfo.GetMachineAt(this.GetPosition() + direction.GetVector());
                if (neighbor != null && neighbor.OutputsToLocation(this.GetPosition())) {   // Is the side accepting from the neighbor output?
                    hasInput[rawDirection] = true;
                }
            }
            
            // These fields are still null when the base constructor calls this through
            // SetDirection. The constructor runs it again once they are set.
            if (this.conveyorUp != null) {
                this.conveyorUp.SetActive(hasInput[Utility.Direction.UP]);
            }
            if (this.conveyorLeft != null) {
                this.conveyorLeft.SetActive(hasInput[Utility.Direction.LEFT]);
            }
            if (this.conveyorDown != null) {
                this.conveyorDown.SetActive(hasInput[Utility.Direction.DOWN]);
            }
            
            if (hasInput[Utility.Direction.UP] || hasInput[Utility.Direction.LEFT] || hasInput[Utility.Direction.DOWN]) {
                if (this.conveyorNone != null) {
                    this.conveyorNone.SetActive(false);
                }
                
            } else {
                if (this.conveyorNone != null) {
                    this.conveyorNone.SetActive(true);
                }
            }

            // With no connected input, the raw-left path stays active as the default.
            bool noConnections = !(hasInput[Utility.Direction.UP] || hasInput[Utility.Direction.LEFT] || hasInput[Utility.Direction.DOWN]);
            this.conveyorPathsDictionary = new();
            foreach (Utility.Direction rawDirection in hasInput.Keys) {
                Utility.Direction direction = rawDirection.Rotate(this.GetDirection());
                Utility.Path path = Utility.Path.FindByStartDirection(this.GetConveyorPaths(), direction);

                // With no connection the raw-left path is the only active path, so a lone conveyor
                // shows one straight belt.
                bool active = noConnections ? rawDirection == Utility.Direction.LEFT : hasInput[rawDirection];
                if (path != null) {
                    path.SetActive(active);
                }
                this.conveyorPathsDictionary.Add(rawDirection, path);
            }
        }



        // Picks the path that wins where active paths meet: the left path when
        // it joins with up or down, otherwise the up path when up and down are both active.
        protected override float GetPathZBias(Utility.Path path) {
            // A missing or inactive raw direction never wins.
            bool IsActive(Utility.Direction rawDirection) {
                return conveyorPathsDictionary.TryGetValue(rawDirection, out Utility.Path lit) && lit != null && lit.GetActive();
            }

            bool leftLit = IsActive(Utility.Direction.LEFT);
            bool upLit = IsActive(Utility.Direction.UP);
            bool downLit = IsActive(Utility.Direction.DOWN);

            Utility.Path winner;
            // Left joining up or down draws left on top. Up and down together, without left, draws
            // up on top.
            if (leftLit && (upLit || downLit)) {
                winner = conveyorPathsDictionary[Utility.Direction.LEFT];
            } else if (upLit && downLit) {
                winner = conveyorPathsDictionary[Utility.Direction.UP];
            } else {
                winner = null;
            }

            return ReferenceEquals(path, winner) ? JunctionPriorityZBias : 0f;
        }

        // When rendered in isolation, only the default raw-left path is drawn.
        protected override List<Utility.Path> GetPathsForScaleRendering(bool forceIsolated) {
            if (!forceIsolated) {
                return base.GetPathsForScaleRendering(forceIsolated);
            }

            // In isolation only the raw-left path is drawn, to match the unconnected look.
            if (!conveyorPathsDictionary.TryGetValue(Utility.Direction.LEFT, out Utility.Path defaultPath) || defaultPath == null) {
                return new List<Utility.Path>();
            }

            return new List<Utility.Path> { defaultPath };
        }
    }











    // Oven
    public class Oven : Machine {   // Representation of an oven, bakes food. Instantiate with (parameters).

        // Values
        protected bool cookedItem;  // Ensures that only one plate food input can be cooked for each oven run.


        // Constructors
        public Oven(Dictionary<string, object> parameters) : base(MachineType.OVEN, parameters) {
            this.cookedItem = false;
        }


        // Makes the oven cook again after input is received.
        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky) {
            bool isTransferred = base.RequestItemTransfer(itemType, from, fromSky);
            if (isTransferred) {
                this.cookedItem = false;
            }
            return isTransferred;
        }


        public override void GameUpdateTick() {
            base.GameUpdateTick();
            // Cooks once per run, halfway through the tick, and only items that entered this tick.
            // A new input resets the flag.
            if (!this.cookedItem && TimeManager.time >= 0.5f) {
                for (int i = 0; i < heldItems.Count; i++) {
                    HeldItem heldItem = heldItems[i];
                    if (heldItem.GetIsNew()) {
                        ItemManager.ItemType itemType = heldItem.GetItemType().GetCookingResult();
                        // An item with no cooking result is consumed.
                        if (itemType == null) {
                            heldItem.Remove();
                            heldItems.Remove(heldItem);
                            i--;
                        } else {
                            heldItem.SetItemType(itemType);
                        }
                        this.cookedItem = true;
                    }
                }
            }
        }
    }


    // Dispenser
    public class Dispenser : Machine {   // Representation of a food dispenser. Instantiate with (parameters)

        // Values
        protected ItemManager.ItemType itemType;

        // Constructors

        // Also responsible for creating the item type of the dispenser.
        public Dispenser(Dictionary<string, object> parameters) : base(MachineType.DISPENSER, parameters) {
            // A null item type leaves the dispenser empty.
            this.itemType = ItemManager.ItemType.FromString((string) parameters["itemType"]);
            if (this.itemType != null) {
                this.AddItem(this.itemType);
            }
        }

        public override void Reset() {
            // Reset refills the single dispensed item, so the dispenser always starts with one
            // item ready.
            while (heldItems.Count > 0) {
                this.RemoveItem(heldItems[0]);
            }
            if (this.itemType != null) {
                this.AddItem(this.itemType);
            }
        }

        public void SetItem(ItemManager.ItemType itemType) {
            this.itemType = itemType;
            this.Reset();
        }

        public override Dictionary<string, object> GenerateBlueprint() {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["itemType"] = this.itemType.GetName();
            return blueprint;
        }
    }

    // Customer
    public class Customer : Machine {   // Representation of a customer. Instantiate with (parameters)

        // Values
        protected ItemManager.ItemType itemType;
        protected bool satisfied;
        protected bool checkedItem;
        protected readonly GameObject wordBubbleGameObject;
        protected readonly SpriteRenderer itemSpriteRenderer;
        protected readonly Billboard wordBubbleBillboard;
        private readonly Dictionary<ItemManager.Temperature, GameObject> temperatureEffects;
        private readonly GameObject burntEffect;

        // Constructors
        public Customer(Dictionary<string, object> parameters) : base(MachineType.CUSTOMER, parameters) {
            this.wordBubbleGameObject = this.gameObject.transform.Find("Rotate").Find("WordBubble").gameObject;
            this.itemSpriteRenderer = this.gameObject.transform.Find("Rotate").Find("WordBubble").Find("Item").GetComponent<SpriteRenderer>();
            this.wordBubbleBillboard = wordBubbleGameObject.GetComponent<Billboard>();
            // Temperature markers on the word bubble.
            Transform markers = this.wordBubbleGameObject.transform.Find("TemperatureEffects");
            this.temperatureEffects = new() {
                { ItemManager.Temperature.COLD, markers.Find("Cold").gameObject },
                { ItemManager.Temperature.ROOM, markers.Find("Room").gameObject },
                { ItemManager.Temperature.HOT, markers.Find("Hot").gameObject }
            };
            this.burntEffect = markers.Find("Burnt").gameObject;
            wordBubbleBillboard?.FaceCamera();
            // SetItem hides the bubble for a null order.
            this.SetItem(ItemManager.ItemType.FromString((string) parameters["itemType"]));
            this.satisfied = false;
        }

        public override void Reset() {
            base.Reset();
            this.satisfied = false;
            this.checkedItem = false;
            this.itemSpriteRenderer.enabled = true;
            this.wordBubbleGameObject.SetActive(true);
        }

        // Makes the heldItem check again after transferring.
        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky) {
            bool isTransferred = base.RequestItemTransfer(itemType, from, fromSky);
            if (isTransferred) {
                this.checkedItem = false;
            }
            return isTransferred;
        }

        public override bool GetSatisfied() {
            return this.satisfied;
        }

        public override bool HasWinCondition() {
            return true;
        }

        public Billboard GetWordBubbleBillboard() {
            return this.wordBubbleBillboard;
        }

        // ItemType Setter
        public void SetItem(ItemManager.ItemType itemType) {
            this.itemType = itemType;
            this.UpdateCatVoice();
            if (this.itemType != null) {
                itemSpriteRenderer.sprite = itemType.GetSprite();
                itemSpriteRenderer.enabled = true;
                this.wordBubbleGameObject.SetActive(true);
                this.UpdateTemperatureEffects();
            } else {
                itemSpriteRenderer.enabled = false;
                this.wordBubbleGameObject.SetActive(false);
            }
        }

        // Burnt and Mush orders count as gross food for the cat's voice.
        private void UpdateCatVoice() {
            CatInteractable interactable = this.gameObject.GetComponentInChildren<CatInteractable>(true);
            if (interactable == null) {
                return;
            }
            bool wantsGrossFood = this.itemType != null
                && (this.itemType.GetIsBurnt() || this.itemType == ItemManager.ItemType.MUSH);
            interactable.SetWantsGrossFood(wantsGrossFood);
        }

        // Burnt overrides the temperature displays, so a burnt order shows only the burnt marker.
        private void UpdateTemperatureEffects() {
            bool burnt = this.itemType.GetIsBurnt();
            foreach (ItemManager.Temperature temperature in this.temperatureEffects.Keys) {
                this.temperatureEffects[temperature].SetActive(!burnt && temperature == this.itemType.GetTemperature());
            }
            this.burntEffect.SetActive(burnt);
        }

        public override void GameUpdateTick() {
            base.GameUpdateTick();
            // A satisfied customer never checks again until Reset.
            if (this.satisfied) {
                return;
            }
            // Checks a quarter of the way through the tick, once per delivery. Only items that
            // arrived this tick count, and every matching one is eaten.
            if (!this.checkedItem && TimeManager.time >= 0.25f) {
                this.checkedItem = true;
                for (int i = 0; i < heldItems.Count; i++) {
                    HeldItem heldItem = heldItems[i];
                    if (heldItem.GetIsNew() && heldItem.GetItemType() == this.itemType) {
                        heldItem.Remove();
                        heldItems.Remove(heldItem);
                        this.satisfied = true;
                        this.itemSpriteRenderer.enabled = false;
                        this.wordBubbleGameObject.SetActive(false);
                        i--;
                    }
                }
            }
        }

        public override Dictionary<string, object> GenerateBlueprint() {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["itemType"] = this.itemType.GetName();
            return blueprint;
        }
    }



    // Crate
    public class Crate : Machine { // A crate
        public Crate(Dictionary<string, object> parameters) : base(MachineType.CRATE, parameters) {
            ApplyRandomRotation();
        }

        // Rotates the crate by an angle derived from its tile, so the same tile always gives the same pose.
        private void ApplyRandomRotation() {
            // The seed depends only on the tile, so a crate reloaded on the same tile gets the
            // same angle.
            float angle = (float) new System.Random(HashTile(GetX(), GetY())).NextDouble() * 360f;
            gameObject.transform.Find("Rotate").rotation = Quaternion.Euler(0, 0, angle);
        }

        // Integer hash of a tile position, used to seed the rotation.
        private static int HashTile(int x, int y) {
            // Unchecked so the multiplies wrap instead of throwing when checked arithmetic is on.
            unchecked {
                uint hash = (uint) x * 374761393u + (uint) y * 668265263u;
                hash = (hash ^ (hash >> 15)) * 2246822519u;
                hash = (hash ^ (hash >> 13)) * 3266489917u;
                return (int) (hash ^ (hash >> 16));
            }
        }

        /// <summary>
        /// Returns false, so nothing held here ever leaves.
        /// </summary>
        public override bool GameUpdatePass() {
            // Blocker
            return false;
        }
    }

    public class TimeTravelerChilling : Machine {   // Time Traveler statue.
        public TimeTravelerChilling(Dictionary<string, object> parameters) : base(MachineType.TIME_TRAVELER_CHILLING, parameters)
        {
        }

        /// <summary>
        /// Returns false, so nothing held here ever leaves.
        /// </summary>
        public override bool GameUpdatePass() {
            // Blocker
            return false;
        }
    }



    // Heat Sorter
    public class HeatSorter : Machine {   // Representation of a heat sorter. Instantiate with (parameters).

        public abstract class SortingType {     // Sorting categories and their colors, literally the x in "if (item.GetItemType().GetTemperature() == x)"
            public static SortingType HOT;
            public static SortingType ROOM;
            public static SortingType COLD;

            // Marks a closed output.
            public static SortingType NULL;

            public static Dictionary<string, SortingType> SortingTypes;

            // Instances of the sorting types, each with its comparison and color.
            static SortingType() {
                HOT = new TemperatureSortingType(ItemManager.Temperature.HOT, 143, 12, 2);
                ROOM = new TemperatureSortingType(ItemManager.Temperature.ROOM, 255, 166, 44);
                COLD = new TemperatureSortingType(ItemManager.Temperature.COLD, 5, 159, 255);
                NULL = new TemperatureSortingType(ItemManager.Temperature.NULL, 255, 0, 255);
                SortingTypes = new() {
                    { "Hot", HOT },
                    { "Room", ROOM },
                    { "Cold", COLD },
                    { "Null", NULL }
                };
            }

            private readonly Sprite sprite;
            private readonly Color color;

            protected SortingType(Sprite sprite) : this(sprite, 18, 18, 18) { }
            protected SortingType(Sprite sprite, float r, float g, float b) {
                this.sprite = sprite;
                this.color = new Color(r / 255f, g / 255f, b / 255f);
            }

            public static SortingType FromString(string name) {
                return SortingTypes[name];
            }


            public Sprite GetSprite() {
                return this.sprite;
            }
            
            public Color GetColor() {
                return this.color;
            }

            public static bool SortingTypeListContains(List<SortingType> sortingTypeList, ItemManager.ItemType itemType) {
                foreach (HeatSorter.SortingType sortingType in sortingTypeList) {
                    if (sortingType.Compare(itemType)) return true;
                }
                return false;
            }

            public abstract bool Compare(ItemManager.ItemType itemType);
        }

        protected class TemperatureSortingType : SortingType {
            private readonly ItemManager.Temperature temperature;

            public TemperatureSortingType(ItemManager.Temperature temperature, float r, float g, float b)
                : base(temperature.GetSprite(), r, g, b) {
                this.temperature = temperature;
            }

            public override bool Compare(ItemManager.ItemType itemType) {
                return itemType.GetTemperature() == this.temperature;
            }
        }


        // Values
        private readonly List<SortingType> directionTemperatures;   // Sorting type of each output, in output order.
        private readonly JArray directionTemperaturesJArray;        // Sorting types as given by the level designer; used for generating the blueprint.

        // Parses a list of sorting types from a JArray of names.
        private static List<SortingType> parseSortingTypeList(JArray jArray) {
            List<SortingType> sortingTypes = new();
            for (int i = 0; i < jArray.Count; i++) {
                sortingTypes.Add(SortingType.FromString((string) jArray[i]));
            }
            return sortingTypes;
        }


        public HeatSorter(Dictionary<string, object> parameters) : base(MachineType.HEAT_SORTER, parameters) {
            this.directionTemperaturesJArray = (JArray) parameters["directionTemperatures"];
            this.directionTemperatures = parseSortingTypeList(this.directionTemperaturesJArray);
            for (int i = 0; i < directionTemperatures.Count; i++) {
                // Each sorting entry matches an output in order. DOWN, RIGHT, UP give side
                // rotations of -90, 0 and 90 degrees for i = 0, 1, 2.
                this.NewSide(90 * (i-1), directionTemperatures[i]);
            }
            this.UpdateSurroundings();
        }

        // Whether the sorter output at an index is open. A Null sort means the side is closed.
        private bool IsOutputOpen(int index) {
            // Compares by reference, so only the shared NULL instance closes a side.
            return !ReferenceEquals(this.directionTemperatures[index], SortingType.NULL);
        }

        // Only open outputs count as outputs.
        public override bool OutputsToDirection(Utility.Direction direction) {
            List<Utility.Direction> outputs = this.GetOutputs();
            for (int i = 0; i < outputs.Count; i++) {
                if (outputs[i] == direction && this.IsOutputOpen(i)) {
                    return true;
                }
            }
            return false;
        }

        public override bool OutputsToLocation(Vector3Int location) {
            List<Utility.Direction> outputs = this.GetOutputs();
            for (int i = 0; i < outputs.Count; i++) {
                if (this.IsOutputOpen(i) && this.GetPosition() + outputs[i].GetVector() == location) {
                    return true;
                }
            }
            return false;
        }

        // Activates the path to each open output; paths to closed outputs stay inactive.
        public override void UpdateSurroundings() {
            // Null while the base constructor runs this through SetDirection; the constructor
            // calls it again afterwards.
            if (this.directionTemperatures == null) {
                return;
            }
            List<Utility.Direction> outputs = GetOutputs();
            for (int i = 0; i < outputs.Count; i++) {
                Utility.Path path = this.GetConveyorPaths().Find(p => p.GetEndDirection() == outputs[i]);
                if (path != null) {
                    path.SetActive(this.IsOutputOpen(i));
                }
            }
        }

        // Adds an open or closed side for an output, rotated around this tile's center.
        // Open sides are tinted with the sorting color and get an indicator sprite.
        private void NewSide(int rotation, SortingType sortingType) {
            GameObject sideObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("3D/Prefabs/MachineSide" + (ReferenceEquals(sortingType, SortingType.NULL) ? "Closed" : "Open")));
            FlatColorIndexer.ApplyToHierarchy(sideObject);
            Transform transform = sideObject.transform;
            transform.position = new Vector3(GetTransform().position.x, GetTransform().position.y, 0);
            transform.SetParent(GetTransform().Find("Rotate"));
            transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));

            if (ReferenceEquals(sortingType, SortingType.NULL)) {
                return;
            }

            // Material 1 of the side takes the sorting color.
            Material[] materials = sideObject.transform.Find("Side").GetComponent<MeshRenderer>().materials;
            // Accessing materials gives this renderer its own material copies, so the tint does
            // not spread to other sides.
            materials[1].color = sortingType.GetColor();

            // Indicator sprite showing the sorting type of this output.
            GameObject markerObject = new("Sort Indicator " + rotation);
            SpriteRenderer marker = markerObject.AddComponent<SpriteRenderer>();
            marker.sprite = sortingType.GetSprite();
            marker.sortingOrder = 30;
            Transform markerTransform = marker.transform;
            markerTransform.SetParent(transform);
            // The small offset beyond -0.5 in z puts the marker in front of the side's face.
            markerTransform.localPosition = new Vector3(0.25f, 0, -0.501f);
        }

        // An item with no open side for its temperature (null output direction) stays in the sorter.
        public override bool OutputToOutput(HeldItem heldItem) {
            return heldItem.GetOutputDirection() != null && base.OutputToOutput(heldItem);
        }

        // Save the sorting types as given.
        public override Dictionary<string, object> GenerateBlueprint() {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["directionTemperatures"] = this.directionTemperaturesJArray;
            return blueprint;
        }

        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky) {
            bool isTransferred = base.RequestItemTransfer(itemType, from, fromSky);
            if (!isTransferred) {
                return false;
            }
            HeldItem heldItem = this.GetRecentHeldItem();

            // Find the output for this item's sorting type.
            Utility.Direction outputDirection = null;
            // The first matching entry wins when several sides sort the same temperature.
            for (int i = 0; i < directionTemperatures.Count; i++) {
                if (directionTemperatures[i].Compare(itemType)) {
                    outputDirection = GetOutputs()[i];
                    break;
                }
            }

            heldItem.SetOutputDirection(outputDirection);
            if (heldItem.GetOutputDirection() != null) {
                heldItem.GenerateItemPath(from, heldItem.GetOutputDirection().GetVector());
            } else {
                // An item with no matching open side travels from its input edge to the center
                // over the first half of the tick and stops there.
                heldItem.SetPath(
                    new Utility.Path(
                        GetInputs()[0],
                        GetInputs()[0].Flip(),
                        new float[] { 0, 0.5f, 1 },
                        new[] {
                            (Vector3) (GetInputs()[0].GetVector()) / 2,
                            Vector3.zero,
                            Vector3.zero
                        }
                    )
                );
            }
            
            return isTransferred;
        }
    }

    // Combiner
    public class Combiner : Machine {   // Representation of a combiner, combines items. No overrides to held item functions.
        // Values

        protected Dictionary<ItemManager.ItemType, int> inventory;  // Inventory of ItemTypes and how many of each is stored.
        protected HeldItem outputItem;                              // The held item that became the recipe result, so it isn't removed below.
        public readonly ItemManager.ItemType[] ingredientTypes;    // Each ItemType needed in the recipe.
        public readonly ItemManager.ItemType outputType;            // Resulting ItemType of the recipe.
        private readonly Newtonsoft.Json.Linq.JArray ingredientsJArray;  // Ingredients as given by the level designer; used for generating the blueprint.


        // Constructors
        public Combiner(Dictionary<string, object> parameters) : base(MachineType.COMBINER, parameters) {
            this.inventory = new();
            this.ingredientsJArray = (Newtonsoft.Json.Linq.JArray) parameters["ingredientTypes"];

            // Sets ingredientTypes from the parameters where items stored as strings.
            List<ItemManager.ItemType> buildingItemTypes = new();
            foreach (string ingredientItemType in ingredientsJArray.Select(ingredient => (string) ingredient)) {
                buildingItemTypes.Add(ItemManager.ItemType.FromString(ingredientItemType));
            }
            this.ingredientTypes = buildingItemTypes.ToArray();

            this.outputType = ItemManager.ItemType.FromString((string) parameters["outputType"]);
        }

        // A new run starts with an empty inventory.
        public override void Reset() {
            base.Reset();
            this.inventory.Clear();
        }

        // Save the recipe as given.
        public override Dictionary<string, object> GenerateBlueprint() {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["ingredientTypes"] = this.ingredientsJArray;
            blueprint["outputType"] = this.outputType.GetName();
            return blueprint;
        }


        // RequestItemTransfer, increments held ItemTypes.
        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky) {
            bool isTransferred = base.RequestItemTransfer(itemType, from, fromSky);
            if (isTransferred) {
                int storedCount = 0;
                if (this.inventory.TryGetValue(itemType, out int count)) {
                    storedCount = count;
                }
                this.inventory[itemType] = storedCount + 1;
            }
            return isTransferred;
        }


        public override void GameUpdateTick() {
            base.GameUpdateTick();

            // Check inventory for ingredients.
            bool canCombine = true;
            // The recipe needs at least one of each ingredient. Duplicate ingredients still only
            // need one stored, but each is taken off once per listing.
            foreach (ItemManager.ItemType ingredientType in this.ingredientTypes) {
                if (!this.inventory.TryGetValue(ingredientType, out int count) || count <= 0) {
                    canCombine = false;
                    break;
                }
            }
            if (TimeManager.time >= 0.5f) {
                // When the recipe is complete, the first held item becomes the
                // result; every other item except the result is removed.
                for (int i = 0; i < heldItems.Count; i++) {
                    HeldItem heldItem = heldItems[i];
                    if (canCombine) {
                        heldItem.SetItemType(this.outputType);
                        foreach (ItemManager.ItemType ingredientType in this.ingredientTypes) {
                            this.inventory[ingredientType]--;
                        }
                        this.outputItem = heldItem;
                        canCombine = false;
                    } else if (heldItem != this.outputItem) {
                        heldItem.Remove();
                        heldItems.Remove(heldItem);
                        i--;
                    }
                }
            }
        }
    }



    // FaithPlate
    public abstract class FaithPlate : Machine {   // Representation of a faith plate, launches items across tiles. Instantiate with (parameters).

        // Values
        protected int launchDistance;       // Number of grid tiles a launched item travels across.
        protected bool jumpAnimation;       // Whether items fly through the air or slide along the ground.
        private readonly List<HeldItem> collidingItems = new();
        private readonly HashSet<HeldItem> passiveItems = new();


        // Constructors
        public FaithPlate(MachineType machineType, Dictionary<string, object> parameters, int launchDistance, bool jumpAnimation = true) : base(machineType, parameters) {
            this.launchDistance = launchDistance;
            this.jumpAnimation = jumpAnimation;
            // Building any plate drops all pending flight plans and merges, including those from
            // other plates.
            MidAirCollisions.Clear();
        }

        public int GetLaunchDistance() {
            return launchDistance;
        }


        // Only items colliding on this plate merge.
        protected override bool MergesOwnItem(HeldItem heldItem) {
            // A plate's own items only merge when they collided here. Items merely passing through
            // at the same spot stay apart.
            return this.collidingItems.Contains(heldItem);
        }

        // Launch direction scaled by this plate's launch distance.
        private Vector3Int GetLaunchOffset(HeldItem heldItem) {
            return heldItem.GetLaunchDirection() * this.launchDistance;
        }

        // The unit step along each axis of a vector.
        private static Vector3Int ToStep(Vector3Int vector) {
            return new Vector3Int(Math.Sign(vector.x), Math.Sign(vector.y), 0);
        }
        private static Vector3Int ToStep(Vector2 vector) {
            return new Vector3Int(Math.Sign(vector.x), Math.Sign(vector.y), 0);
        }

        // Hook for plates whose sliding can be blocked. Returns the
        // direction an item actually slides, or zero when it bounces in place.
        protected virtual Vector3Int AdjustLaunchDirection(Vector3Int launchDirection) {
            return launchDirection;
        }

        // Launches every settled item: follows a planned collision flight, bounces in place, or hands it to the target machine.
        public override bool GameUpdatePass() {
            this.MergeCoincidentHeldItems();
            bool anyItemsMoved = false;
            for (int i = 0; i < heldItems.Count; i++) {
                HeldItem heldItem = heldItems[i];
                // New items are still arriving and passive items only replay their path; neither
                // is launched.
                if (heldItem.GetIsNew() || this.passiveItems.Contains(heldItem)) {
                    continue;
                }
                bool done;
                if (MidAirCollisions.TakePlan(heldItem) is MidAirCollisions.FlightPlan flightPlan) {
                    done = this.FollowFlightPlan(heldItem, flightPlan);
                } else if (heldItem.GetLaunchDirection() == Vector3Int.zero) {
                    this.StartBounce(heldItem);
                    done = false;
                } else {
                    done = this.OutputToOutput(heldItem, this.GetPosition() + this.GetLaunchOffset(heldItem));
                    // No machine took the item, so it lands on the target tile and stays owned by
                    // this plate.
                    if (!done) {
                        this.LandOffPlate(heldItem);
                    }
                }

                if (done) {
                    anyItemsMoved = true;
                    heldItem.Remove();
                    heldItems.Remove(heldItem);
                    i--;
                }
            }
            return anyItemsMoved;
        }

        /// <summary>
        /// Two or more items arriving together collide on the plate. They leave in the step of
        /// their summed directions: (1,0) plus (0,1) becomes (1,1).
        /// </summary>
        public override void GameUpdateSettle() {
            this.collidingItems.Clear();
            Vector3Int sharedLaunchDirection = Vector3Int.zero;
            foreach (HeldItem heldItem in heldItems) {
                if (!heldItem.GetIsNew() || this.passiveItems.Contains(heldItem)) {
                    continue;
                }
                this.collidingItems.Add(heldItem);
                sharedLaunchDirection += heldItem.GetLaunchDirection();
            }

            // A single arrival is not a collision and keeps its own launch.
            if (this.collidingItems.Count < 2) {
                this.collidingItems.Clear();
                return;
            }

            Vector3Int slideDirection = this.AdjustLaunchDirection(ToStep(sharedLaunchDirection));
            foreach (HeldItem heldItem in this.collidingItems) {
                this.ApplyLaunch(heldItem, slideDirection);
            }
        }


        // The item this plate currently launches through the air, if any.
        public HeldItem GetAirborneItem() {
            if (!this.jumpAnimation) {
                return null;
            }
            // Colliding items share one flight, so the first one stands for the group.
            if (this.collidingItems.Count > 0) {
                return this.collidingItems[0];
            }
            foreach (HeldItem heldItem in heldItems) {
                if (heldItem.GetIsNew() && !this.passiveItems.Contains(heldItem)) {
                    return heldItem;
                }
            }
            return null;
        }

        public override void Reset() {
            base.Reset();
            this.collidingItems.Clear();
            this.passiveItems.Clear();
            MidAirCollisions.Clear();
        }

        public override void RemoveItem(HeldItem heldItem) {
            base.RemoveItem(heldItem);
            this.collidingItems.Remove(heldItem);
            this.passiveItems.Remove(heldItem);
        }


        // Hands the item to the machine the launch offset points at.
        public override bool OutputToOutput(HeldItem heldItem) {
            return this.OutputToOutput(heldItem, this.GetPosition() + this.GetLaunchOffset(heldItem));
        }

        // Hands an item to the machine at a position, entering from one step back along the launch direction.
        public override bool OutputToOutput(HeldItem heldItem, Vector3Int position) {
            if (heldItem.GetIsNew()) {
                return false;
            }
            Machine neighbor = LevelInfo.GetMachineAt(position);
            if (neighbor == null) {
                return false;
            }
            Vector3Int launchDirection = heldItem.GetLaunchDirection();
            if (launchDirection == Vector3Int.zero) {   // Not launched, so nothing is handed over.
                return false;
            }
            // The source is one tile back from the target along the launch direction. The receiver
            // builds an entry path as if from an adjacent tile, and the start point is then scaled
            // below.
            bool isTransferred = neighbor.RequestItemTransfer(heldItem.GetItemType(), position - launchDirection, true);
            if (isTransferred) {
                HeldItem landed = neighbor.GetRecentHeldItem();
                // Jumping or diagonal landings are routed through the center of the landing tile.
                bool isSlanted = launchDirection.x != 0 && launchDirection.y != 0;
                if (this.jumpAnimation || isSlanted) {
                    this.RouteLandingThroughCenter(landed, -(Vector3) launchDirection / 2);
                }
                Utility.Path arriving = landed.GetPath();
                // Scales the entry point by the launch distance so the landing starts where the
                // launch leg ended. With distance 3 and direction (1,0), the plate's leg ends at
                // (1.5,0) and the landing starts at (-0.5,0)·3 = (-1.5,0) from the target, which
                // is the same world point.
                arriving.SetStartPoint(arriving.GetStartPoint() * this.launchDistance);
                arriving.SetSegmentVerticalAnimation(0, this.jumpAnimation ? Utility.Path.VerticalAnimation.PARABOLIC_FALL : Utility.Path.VerticalAnimation.FLAT_LOW);
                landed.UpdateVisualPosition();
            }
            return isTransferred;
        }


        // Lands an item that could not be handed over on the tile at its launch offset and makes it passive.
        private void LandOffPlate(HeldItem heldItem) {
            Vector3 arc = (Vector3) this.GetLaunchOffset(heldItem);
            // Time points 0, 0.5, 1 and keyframes arc/2, arc, arc: the item finishes the flight by
            // mid-tick and sits on the target tile for the rest.
            Utility.Path landing = new(heldItem.GetOutputDirection().Flip(), heldItem.GetOutputDirection(), new float[] { 0, 0.5f, 1 }, new[] { arc / 2, arc, arc });
            landing.SetSegmentVerticalAnimation(0, this.jumpAnimation ? Utility.Path.VerticalAnimation.PARABOLIC_FALL : Utility.Path.VerticalAnimation.FLAT_LOW);
            this.MakePassive(heldItem, landing);
        }


        // The item follows the given path and is no longer launched.
        private void MakePassive(HeldItem heldItem, Utility.Path path) {
            // A passive item is skipped by launching and settling, so it just follows its path.
            // Setting it new also keeps OutputToOutput from handing it over.
            heldItem.SetIsNew(true);
            heldItem.SetPath(path);
            this.passiveItems.Add(heldItem);
        }


        // Replaces the last segment of the item's path (or of every colliding
        // item's path) with the first half of a planned collision flight.
        public void StartPlannedFlight(HeldItem heldItem, MidAirCollisions.FlightPlan flightPlan) {
            // Flight taus 0..0.5 are shifted by +0.5 into path time, so the first half of the
            // flight fills the second half of the current tick.
            List<float> taus = new();
            List<Vector3> keyframes = new();
            flightPlan.GetKeyframes(0f, 0.5f, this.GetPosition(), taus, keyframes);
            // A plan ending before tau 0.5 holds its last point until mid-flight, so the path
            // always reaches t = 1.
            if (taus[^1] < 0.5f) {
                taus.Add(0.5f);
                keyframes.Add(keyframes[^1]);
            }
            float[] times = new float[taus.Count];
            for (int j = 0; j < taus.Count; j++) {
                times[j] = taus[j] + 0.5f;
            }
            List<HeldItem> affected;
            // Items colliding on the plate share one path shape, so all of them get the planned
            // flight.
            if (!this.collidingItems.Contains(heldItem)) {
                affected = new() { heldItem };
            } else {
                affected = this.collidingItems;
            }
            foreach (HeldItem flyer in affected) {
                Utility.Path current = flyer.GetPath();
                // Only the last segment (the outgoing launch leg) is replaced. The approach onto
                // the plate stays as built.
                int leg = current.GetSegments().Count - 1;
                current.ReplaceSegmentsFrom(leg, times, keyframes.ToArray());
                float previous = 0f;
                for (int j = 0; j < taus.Count; j++) {
                    // Arc parameters stop at the plan's end tau, so segments after the flight ends
                    // stay flat.
                    float end = Mathf.Min(taus[j], flightPlan.GetEndTau());
                    current.SetSegmentArc(leg + j, previous, end);
                    previous = end;
                }
            }
        }


        // Merges the items colliding on this plate.
        public void MergeCollidingItems() {
            this.MergeCoincidentHeldItems();
        }


        // Follows a planned collision flight. If the flight lands on a machine
        // that accepts items from above, the item is handed to it; otherwise
        // the item stays on this plate following the planned fall.
        private bool FollowFlightPlan(HeldItem heldItem, MidAirCollisions.FlightPlan flightPlan) {
            // Only an unabsorbed flight ending on a tile center with a machine on it can hand the
            // item over. Every other case falls back onto this plate as a passive item.
            if (!flightPlan.IsAbsorbed && flightPlan.TryGetLandingTile(out Vector3Int landingTile) && LevelInfo.GetMachineAt(landingTile) is { } blocker) {
                Vector3Int velocity = ToStep(flightPlan.GetFinalVelocity());
                // Sets the entry one step back along the final velocity, so the receiving path
                // enters from the side the item came from.
                Vector3Int dropOrigin = landingTile - velocity;
                if (blocker.InputsFromDirection(Utility.Direction.ABOVE) && blocker.RequestItemTransfer(heldItem.GetItemType(), dropOrigin, true)) {
                    HeldItem stacked = blocker.GetRecentHeldItem();
                    this.RouteLandingThroughCenter(stacked, Vector3.zero);
                    stacked.SetPath(this.BuildPlannedFall(flightPlan, landingTile, stacked.GetPath()));
                    stacked.UpdateVisualPosition();
                    // The item on this plate is removed by the caller. Merges still scheduled must
                    // follow the stacked copy.
                    MidAirCollisions.ReplaceItem(heldItem, stacked);
                    return true;
                }
            }
            this.MakePassive(heldItem, this.BuildPlannedFall(flightPlan, this.GetPosition(), null));
            return false;
        }


        // Builds the second half of a planned flight relative to origin. With a
        // continuation, the path ends on the continuation's last point and
        // takes its final vertical animation; without one, the item rests at
        // the last planned position.
        private Utility.Path BuildPlannedFall(MidAirCollisions.FlightPlan flightPlan, Vector3Int origin, Utility.Path continuation) {
            // The second half of the flight, taus 0.5..1, is shifted by -0.5 into the first half
            // of the next tick. It starts where StartPlannedFlight left off.
            List<float> taus = new() { 0.5f };
            List<Vector3> keyframes = new() { flightPlan.GetRelativePosition(0.5f, origin) };
            flightPlan.GetKeyframes(0.5f, 1f, origin, taus, keyframes);
            Utility.Direction startDirection = continuation != null ? continuation.GetStartDirection() : Utility.Direction.DOWN;
            Utility.Direction endDirection = continuation != null ? continuation.GetEndDirection() : Utility.Direction.DOWN;
            List<float> times = taus.ConvertAll(tau => tau - 0.5f);
            // With a continuation the fall ends at the landing machine's own path end, so the item
            // carries on through that machine.
            if (continuation != null) {
                int last = continuation.GetSegments().Count - 1;
                keyframes.Add(continuation.GetSegments()[last].EndPoint);
                times.Add(1);
            } else if (times[^1] < 1f) {
                // Hold the last position until the end of the tick.
                keyframes.Add(keyframes[^1]);
                times.Add(1);
            }
            Utility.Path fall = new(startDirection, endDirection, times.ToArray(), keyframes.ToArray());
            for (int j = 0; j < taus.Count - 1; j++) {
                fall.SetSegmentArc(j, taus[j], taus[j + 1]);
            }
            int finalSegment = fall.GetSegments().Count - 1;
            if (continuation != null) {
                fall.SetSegmentVerticalAnimation(finalSegment, continuation.GetSegmentVerticalAnimation(continuation.GetSegments().Count - 1));
            } else if (finalSegment >= taus.Count - 1) {
                float restArc = taus[^1];
                fall.SetSegmentArc(finalSegment, restArc, restArc);
            }
            return fall;
        }


        // Routes a single-segment landing path through the tile's center,
        // starting at entryPoint. A path with several segments only gets its
        // start point moved.
        private void RouteLandingThroughCenter(HeldItem landedItem, Vector3 entryPoint) {
            Utility.Path landing = landedItem.GetPath();
            if (landing.GetSegments().Count != 1) {
                landing.SetStartPoint(entryPoint);
                return;
            }
            Utility.Segment straightThrough = landing.GetSegments()[0];
            landedItem.SetPath(new(landing.GetStartDirection(), landing.GetEndDirection(), new float[] { 0f, 0.5f, 1f }, new[] { entryPoint, Vector3.zero, straightThrough.EndPoint }));
        }


        // Accepts an item, builds its path onto the plate and launches it onward, away from where it came from.
        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky) {
            bool isTransferred = base.RequestItemTransfer(itemType, from, fromSky);
            if (!isTransferred) {
                return isTransferred;
            }
            HeldItem heldItem = this.GetRecentHeldItem();
            // GetDirectionTo(from, this) points away from the source, so the item keeps moving the
            // way it came in.
            heldItem.SetOutputDirection(Utility.Direction.GetDirectionTo(from, this.GetPosition()));
            heldItem.SetPath(this.BuildLaunchPath(heldItem.GetOutputDirection(), (Vector3) (from - this.GetPosition()) / 2, false));
            // The launch direction is a unit step per axis. A diagonal source gives a diagonal
            // launch unless AdjustLaunchDirection changes it.
            this.ApplyLaunch(heldItem, this.AdjustLaunchDirection(ToStep(this.GetPosition() - from)));
            return isTransferred;
        }


        // Makes an unlaunched item bounce in place on this plate for another tick.
        private void StartBounce(HeldItem heldItem) {
            // Marking the item new keeps it out of output and moving on this tick, so it bounces
            // in place for a whole tick.
            heldItem.SetIsNew(true);
            heldItem.SetPath(this.BuildLaunchPath(heldItem.GetOutputDirection(), Vector3.zero, true));
            this.ApplyLaunch(heldItem, Vector3Int.zero);
        }


        // Builds the launch path for a given output direction. With fallIn and a
        // jump animation, the first segment falls onto the plate.
        private Utility.Path BuildLaunchPath(Utility.Direction outputDirection, Vector3 entryPoint, bool fallIn) {
            Utility.Path launch = new(outputDirection.Flip(), outputDirection, new float[] { 0, 0.5f, 1 }, new[] { entryPoint, Vector3.zero, Vector3.zero });
            if (fallIn && this.jumpAnimation) {
                launch.SetSegmentVerticalAnimation(0, Utility.Path.VerticalAnimation.PARABOLIC_FALL);
            }
            return launch;
        }


        // Sets the item's launch direction and points the last path segment halfway toward the target.
        private void ApplyLaunch(HeldItem heldItem, Vector3Int launchDirection) {
            // The leg ends at half the offset, the midpoint between plate and target. The
            // receiving machine's path covers the other half.
            heldItem.SetLaunchDirection(launchDirection);
            Utility.Path path = heldItem.GetPath();
            int lastSegment = path.GetSegments().Count - 1;
            // With distance 2 and direction (1,0) the end point is (1,0), halfway to the tile two
            // steps away.
            path.GetSegments()[lastSegment].EndPoint = (Vector3) this.GetLaunchOffset(heldItem) / 2;
            path.SetSegmentVerticalAnimation(lastSegment, this.jumpAnimation ? Utility.Path.VerticalAnimation.PARABOLIC_RISE : Utility.Path.VerticalAnimation.FLAT_LOW);
        }


        // Whether the machine at a launch offset would take an item: it must
        // accept input from the side the item arrives on, or from above.
        protected bool TargetAccepts(Vector3Int launchOffset) {
            Vector3Int target = this.GetPosition() + launchOffset;
            Machine machine = LevelInfo.GetMachineAt(target);
            if (machine == null) {
                return false;
            }
            // The item enters the target one step back along the launch, or drops in from above.
            return machine.InputsFromLocation(target - ToStep(launchOffset)) || machine.InputsFromDirection(Utility.Direction.ABOVE);
        }
    }
    


    // Ice
    public class Ice : FaithPlate {   // Like a faith plate, but items slide one tile along the ground.
        public Ice(Dictionary<string, object> parameters) : base(MachineType.ICE, parameters, 1, false) {}

        protected override Vector3Int AdjustLaunchDirection(Vector3Int launchDirection) {
            // Straight slides are not adjusted. A diagonal slide loses each axis that is blocked,
            // and stops when both are blocked.
            if (launchDirection.x == 0 || launchDirection.y == 0) {
                return launchDirection;
            }
            bool blockedX = this.BlocksSlide(new Vector3Int(launchDirection.x, 0, 0));
            bool blockedY = this.BlocksSlide(new Vector3Int(0, launchDirection.y, 0));
            if (blockedX && blockedY) {
                return Vector3Int.zero;
            }
            if (blockedX) {
                return new Vector3Int(0, launchDirection.y, 0);
            }
            if (blockedY) {
                return new Vector3Int(launchDirection.x, 0, 0);
            }
            return launchDirection;
        }

        private bool BlocksSlide(Vector3Int step) {
            // An empty tile does not block a slide; only a machine that would refuse the item
            // blocks it.
            return LevelInfo.GetMachineAt(this.GetPosition() + step) != null && !this.TargetAccepts(step);
        }
    }




    // LameFaithPlate
    public class LameFaithPlate : FaithPlate {   // Faith plate launching items 2 tiles away. Instantiate with (parameters).
        public LameFaithPlate(Dictionary<string, object> parameters) : base(MachineType.LAME_FAITH_PLATE, parameters, 2) {
        }
    }

    // CrazyFaithPlate
    public class CrazyFaithPlate : FaithPlate {   // Faith plate, similar mechanics, but items land 3 tiles away.
        public CrazyFaithPlate(Dictionary<string, object> parameters) : base(MachineType.CRAZY_FAITH_PLATE, parameters, 3) {
        }
    }


    // MidAirCollisions
    public static class MidAirCollisions {
        // Plans collisions between items launched through the air. Every
        // launched item is traced as a straight line from its plate; where two
        // lines meet, the items merge and continue with their combined velocity.
        private const float Epsilon = 1e-3f;

        private static int tick;
        private static readonly Dictionary<MachineManager.Machine.HeldItem, FlightPlan> plans = new();
        private static readonly Dictionary<MachineManager.Machine.HeldItem, FaithPlate> launchers = new();
        private static readonly List<ScheduledMerge> scheduledMerges = new();


        public static void Clear() {
            plans.Clear();
            launchers.Clear();
            scheduledMerges.Clear();
        }

        // Advances the tick counter and runs merges that are due.
        public static void OnTickStart() {
            // The counter is the clock that ScheduledMerge.tick is compared against.
            tick++;
            RunDueMerges();
        }

        // Runs merges that became due during the tick.
        public static void Update() {
            RunDueMerges();
        }


        /// <summary>
        /// A plan is used once; taking it also frees the launcher entry.
        /// </summary>
        public static FlightPlan TakePlan(MachineManager.Machine.HeldItem heldItem) {
            if (!plans.TryGetValue(heldItem, out FlightPlan flightPlan)) {
                return null;
            }
            plans.Remove(heldItem);
            launchers.Remove(heldItem);
            return flightPlan;
        }

        // Points scheduled merges at the item that replaced a survivor.
        public static void ReplaceItem(MachineManager.Machine.HeldItem oldItem, MachineManager.Machine.HeldItem newItem) {
            // A survivor handed to another machine mid-flight is replaced by a new HeldItem. Later
            // merges must target the item that still exists.
            foreach (ScheduledMerge merge in scheduledMerges) {
                if (merge.survivor == oldItem) {
                    merge.survivor = newItem;
                }
            }
        }


        // Finds collisions between all airborne items, builds a flight plan for
        // every item involved, schedules the merges and starts the planned
        // flights on their plates.
        public static void Plan() {
            List<Body> bodies = new();
            for (int x = 0; x < LevelInfo.GetWidth(); x++) {
                for (int y = 0; y < LevelInfo.GetHeight(); y++) {
                    // GetMachineAt may return the same plate for several tiles. Matching its own X
                    // and Y means each plate is read once.
                    if (LevelInfo.GetMachineAt(x, y) is not FaithPlate faithPlate || faithPlate.GetX() != x || faithPlate.GetY() != y) {
                        continue;
                    }
                    if (faithPlate.GetAirborneItem() is not MachineManager.Machine.HeldItem heldItem) {
                        continue;
                    }
                    Vector3Int launch = heldItem.GetLaunchDirection() * faithPlate.GetLaunchDistance();
                    bodies.Add(new Body {
                        carrier = heldItem,
                        origin = new Vector2(x, y),
                        velocity = new Vector2(launch.x, launch.y),
                        startTau = 0,
                        maxLaunchDistance = faithPlate.GetLaunchDistance(),
                    });
                    // Records which plate launched each item, so the plan can be started on that
                    // plate and merges can reach it later.
                    launchers[heldItem] = faithPlate;
                }
            }

            Dictionary<MachineManager.Machine.HeldItem, FlightPlan> newPlans = new();
            // Resolves collisions one at a time in time order. Each pass replaces the involved
            // bodies with one merged body that starts at the collision time. The search then runs
            // again, so the merged body can collide later in the same tick.
            while (TryFindFirstCollision(bodies, out float firstTau, out Vector2 position, out Body first, out Body second)) {
                // A third body that reaches the same point at the same time joins the merge. It
                // only joins if it was already flying before the collision, which keeps a
                // just-created merged body from re-matching itself.
                List<Body> involved = bodies.FindAll(body => body == first || body == second || (body.startTau < firstTau - Epsilon && Vector2.Distance(body.GetPosition(firstTau), position) <= Epsilon));

                Vector2 mergedVelocity = Vector2.zero;
                int maxLaunchDistance = 0;
                // Flight time tau 0..1 spans the second half of the launch tick and the first half
                // of the next. Tau 0.3 merges at time 0.8 of this tick; tau 0.7 merges at time 0.2
                // of the next tick.
                ScheduledMerge merge = new() {
                    tick = firstTau < 0.5f ? tick : tick + 1,
                    time = firstTau < 0.5f ? firstTau + 0.5f : firstTau - 0.5f,
                    survivor = involved[0].carrier,
                    survivorLauncher = launchers[involved[0].carrier],
                };
                foreach (Body body in involved) {
                    mergedVelocity += body.velocity;
                    maxLaunchDistance = Mathf.Max(maxLaunchDistance, body.maxLaunchDistance);

                    FlightPlan flightPlan = GetOrStartPlan(newPlans, body);
                    flightPlan.points.Add((firstTau, position));

                    if (body != involved[0]) {
                        flightPlan.isAbsorbed = true;
                        merge.absorbed.Add((body.carrier, launchers[body.carrier]));
                    }
                }
                scheduledMerges.Add(merge);

                // Each merged velocity component is limited to the longest launch distance
                // involved. Plates of distance 2 sending (2,0) and (2,2) sum to (4,2), which is
                // clamped to (2,2).
                Vector2 velocity = new(
                    Mathf.Clamp(mergedVelocity.x, -maxLaunchDistance, maxLaunchDistance),
                    Mathf.Clamp(mergedVelocity.y, -maxLaunchDistance, maxLaunchDistance)
                );
                // Setting the origin to position minus velocity times firstTau makes
                // GetPosition(firstTau) equal the collision point. The merged body continues from
                // there.
                Body next = new() {
                    carrier = involved[0].carrier,
                    origin = position - velocity * firstTau,
                    velocity = velocity,
                    startTau = firstTau,
                    maxLaunchDistance = maxLaunchDistance,
                };
                // The survivor keeps its list slot so it still carries involved[0]'s item.
                // Absorbed bodies leave the list and are no longer searched.
                bodies[bodies.IndexOf(involved[0])] = next;
                foreach (Body body in involved) {
                    if (body != involved[0]) {
                        bodies.Remove(body);
                    }
                }
            }

            // Only bodies that took part in a collision have a plan. Untouched flights keep their
            // normal launch handling.
            foreach (Body body in bodies) {
                if (!newPlans.TryGetValue(body.carrier, out FlightPlan flightPlan)) {
                    continue;
                }
                // Each final resting point is snapped to the nearest half tile, so 1.3 becomes
                // floor(3.1)/2 = 1.5. A flight that ends on a whole number can then be found as a
                // landing tile.
                Vector2 rest = body.GetPosition(1);
                rest = new Vector2(Mathf.Floor(rest.x * 2 + 0.5f) / 2, Mathf.Floor(rest.y * 2 + 0.5f) / 2);
                flightPlan.points.Add((1, rest));
                flightPlan.finalVelocity = body.velocity;
            }

            // Plans are published only after all collisions are solved. A plan may gain points
            // from several passes before its flight is started.
            foreach ((MachineManager.Machine.HeldItem heldItem, FlightPlan flightPlan) in newPlans) {
                plans[heldItem] = flightPlan;
                launchers[heldItem].StartPlannedFlight(heldItem, flightPlan);
            }

            // Launchers from this round that got no plan are dropped so the map only holds items
            // with pending plans.
            List<MachineManager.Machine.HeldItem> stale = new();
            foreach (MachineManager.Machine.HeldItem heldItem in launchers.Keys) {
                if (!plans.ContainsKey(heldItem)) {
                    stale.Add(heldItem);
                }
            }
            foreach (MachineManager.Machine.HeldItem heldItem in stale) {
                launchers.Remove(heldItem);
            }
        }

        private static FlightPlan GetOrStartPlan(Dictionary<MachineManager.Machine.HeldItem, FlightPlan> newPlans, Body body) {
            if (newPlans.TryGetValue(body.carrier, out FlightPlan flightPlan)) {
                return flightPlan;
            }
            flightPlan = new FlightPlan();
            flightPlan.points.Add((0, body.GetPosition(0)));
            newPlans[body.carrier] = flightPlan;
            return flightPlan;
        }

        private static bool TryFindFirstCollision(List<Body> bodies, out float firstTau, out Vector2 position, out Body first, out Body second) {
            firstTau = float.MaxValue;
            position = Vector2.zero;
            first = null;
            second = null;
            for (int i = 0; i < bodies.Count; i++) {
                for (int j = i + 1; j < bodies.Count; j++) {
                    Body a = bodies[i];
                    Body b = bodies[j];
                    Vector2 relative = a.velocity - b.velocity;
                    // Equal velocities never close their gap, and the division below would blow
                    // up.
                    if (relative.sqrMagnitude < 1e-6f) {
                        continue;
                    }
                    Vector2 gap = b.origin - a.origin;
                    // Closest-approach time of the two straight lines. Example: a from (0,0) with
                    // velocity (2,0), b from (1,-1) with velocity (0,2). Then relative is (2,-2),
                    // gap is (1,-1), and tau is 4/8 = 0.5; both bodies are at (1,0) then.
                    float tau = Vector2.Dot(gap, relative) / relative.sqrMagnitude;
                    // The lines only meet if relative times tau reproduces the gap; otherwise the
                    // closest approach is a miss.
                    if (Vector2.Distance(relative * tau, gap) > Epsilon) {
                        continue;
                    }
                    // Only collisions after both bodies started and before the tick ends count.
                    if (tau <= Mathf.Max(a.startTau, b.startTau) + Epsilon || tau >= 1 - Epsilon) {
                        continue;
                    }
                    // Strictly earliest wins, so ties keep the first pair found.
                    if (tau >= firstTau) {
                        continue;
                    }
                    firstTau = tau;
                    position = a.GetPosition(tau);
                    first = a;
                    second = b;
                }
            }
            return firstTau != float.MaxValue;
        }


        // Runs merges whose tick has come and whose time within that tick has
        // passed: the absorbed items are removed and the survivor takes the
        // combined item type.
        private static void RunDueMerges() {
            // A merge is due once its tick has passed, or in its own tick once TimeManager.time
            // reaches its time. The index steps back after RemoveAt so the next entry is not
            // skipped.
            for (int i = 0; i < scheduledMerges.Count; i++) {
                ScheduledMerge merge = scheduledMerges[i];
                if (merge.tick > tick) {
                    continue;
                }
                if (merge.tick == tick && TimeManager.time < merge.time) {
                    continue;
                }
                scheduledMerges.RemoveAt(i);
                i--;

                // Items that coincide on a plate are merged before the types are read. This way
                // the mid-air result is built from each plate's combined item.
                merge.survivorLauncher.MergeCollidingItems();
                foreach ((_, FaithPlate plate) in merge.absorbed) {
                    plate.MergeCollidingItems();
                }

                // Built after the plate merges above, so the current item types are used.
                List<ItemManager.ItemType> order = new() { merge.survivor.GetItemType() };
                foreach ((MachineManager.Machine.HeldItem absorbed, FaithPlate plate) in merge.absorbed) {
                    // An absorbed item that is no longer held by its plate (merged or removed
                    // there) adds nothing to the order.
                    if (!plate.GetHeldItems().Contains(absorbed)) {
                        continue;
                    }
                    order.Add(absorbed.GetItemType());
                    plate.RemoveItem(absorbed);
                    plans.Remove(absorbed);
                    launchers.Remove(absorbed);
                }
                // A survivor removed in the meantime is not given a type.
                if (!merge.survivor.GetIsRemoved()) {
                    merge.survivor.SetItemType(ItemManager.ItemType.CombineInOrder(order));
                }
            }
        }


        public class FlightPlan {
            // Whether this item is absorbed into another in a collision.
            internal bool isAbsorbed;
            // The velocity the item still has when its flight ends.
            internal Vector2 finalVelocity;

            // Whether this item is absorbed into another in a collision.
            public bool IsAbsorbed {
                get {
                    return isAbsorbed;
                }
            }

            // The velocity the item still has when its flight ends.
            public Vector2 GetFinalVelocity() {
                return finalVelocity;
            }
            internal readonly List<(float tau, Vector2 position)> points = new();

            public float GetEndTau() {
                return this.points[^1].tau;
            }

            // The tile the flight ends on, if it ends on a tile center.
            public bool TryGetLandingTile(out Vector3Int tile) {
                // A landing tile exists only when the last point lies within Epsilon of whole
                // numbers. Half-tile rests give false.
                Vector2 end = this.points[^1].position;
                tile = new Vector3Int(Mathf.RoundToInt(end.x), Mathf.RoundToInt(end.y), 0);
                return Mathf.Abs(end.x - tile.x) < Epsilon && Mathf.Abs(end.y - tile.y) < Epsilon;
            }

            public Vector2 GetPosition(float tau) {
                // Before the first point the start position is returned, and after the last point
                // the last position. Between points it interpolates linearly, so taus must be
                // increasing.
                if (tau <= this.points[0].tau) {
                    return this.points[0].position;
                }
                for (int i = 1; i < this.points.Count; i++) {
                    if (tau <= this.points[i].tau) {
                        (float startTau, Vector2 start) = this.points[i - 1];
                        (float endTau, Vector2 end) = this.points[i];
                        return Vector2.Lerp(start, end, (tau - startTau) / (endTau - startTau));
                    }
                }
                return this.points[^1].position;
            }

            public Vector3 GetRelativePosition(float tau, Vector3Int origin) {
                return this.GetPosition(tau) - new Vector2(origin.x, origin.y);
            }

            // Adds the plan's points strictly between fromTau and the end
            // (toTau or the plan's end, whichever is earlier), then the end
            // itself, as keyframes relative to origin.
            public void GetKeyframes(float fromTau, float toTau, Vector3Int origin, List<float> taus, List<Vector3> keyframes) {
                // Points within Epsilon of either bound are skipped. The end itself is added once
                // at the end, so no keyframe is duplicated.
                float endTau = Mathf.Min(toTau, this.points[^1].tau);
                foreach ((float tau, _) in this.points) {
                    if (tau <= fromTau + Epsilon || tau >= endTau - Epsilon) {
                        continue;
                    }
                    taus.Add(tau);
                    keyframes.Add(this.GetRelativePosition(tau, origin));
                }
                // Adds nothing when the plan ends at or before fromTau.
                if (endTau > fromTau + Epsilon) {
                    taus.Add(endTau);
                    keyframes.Add(this.GetRelativePosition(endTau, origin));
                }
            }
        }

        private class ScheduledMerge {
            public int tick;
            public float time;
            public MachineManager.Machine.HeldItem survivor;
            public FaithPlate survivorLauncher;
            public readonly List<(MachineManager.Machine.HeldItem item, FaithPlate launcher)> absorbed = new();
        }

        private class Body {
            public MachineManager.Machine.HeldItem carrier;
            public Vector2 origin;
            public Vector2 velocity;
            public float startTau;
            public int maxLaunchDistance;
            public Vector2 GetPosition(float tau) {
                return this.origin + this.velocity * tau;
            }
        }
    }
    




    // Toggler
    public class Toggler : Machine {   // Like a toggle switch, toggles between two outputs. Instantiate with (parameters).

        // Values
        private readonly bool startFacingRight; // Arrow direction when level/machine is first created.
        private readonly SpriteRenderer arrow;    // Represents facing position of the toggler.
        private bool facingRight;                // Output direction of the toggler.


        // Constructors
        public Toggler(Dictionary<string, object> parameters) : base(MachineType.TOGGLER, parameters) {
            this.startFacingRight = (bool) parameters["startFacingRight"];
            this.arrow = this.gameObject.transform.Find("Rotate").Find("Arrow").GetComponent<SpriteRenderer>();
            this.SetFacing(startFacingRight, true);
        }

        // Toggle toggle on item transfer request.
        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky) {
            bool isTransferred = base.RequestItemTransfer(itemType, from, fromSky);
            if (!isTransferred) {
                return false;
            }
            HeldItem heldItem = this.GetRecentHeldItem();
            // Right uses the first rotated output (raw UP) and left uses the second (raw DOWN).
            // The toggle flips after each accepted item.
            if (facingRight) {
                heldItem.SetOutputDirection(this.GetOutputs()[0]);
            } else {
                heldItem.SetOutputDirection(this.GetOutputs()[1]);
            }
            heldItem.GenerateItemPath(from, heldItem.GetOutputDirection().GetVector());
            // The arrow is left as it was, so it changes at mid-tick and not on arrival.
            this.SetFacing(!facingRight, false);
            return isTransferred;
        }

        public override void Reset() {
            base.Reset();
            this.SetFacing(this.startFacingRight, true);
        }
        
        // Facing direction setter. Updates arrow direction.
        // Changes decoupled from visuals so the toggle and the sprite don't have to change on the same tick.
        public void SetFacing(bool facingRight, bool updateVisuals) {
            this.facingRight = facingRight;
            if (updateVisuals) {
                // An x scale of -1 shows right; GetArrowScaleFacingRight reads the same sign.
                this.arrow.transform.localScale = new Vector3(facingRight ? -1 : 1, 1, 1);
            }
        }
        

        // Reads the facing shown by the arrow sprite.
        public bool GetArrowScaleFacingRight() {
            return this.arrow.transform.localScale.x < 0;
        }
        

        // Updates the arrow to the current state halfway through the tick.
        public override void GameUpdateTick() {
            base.GameUpdateTick();
            // Acts only on the frame that crosses half tick, and only if the arrow shows a stale
            // state.
            if (TimeManager.time >= 0.5 && TimeManager.prevTime < 0.5 && this.GetArrowScaleFacingRight() != this.facingRight) {
                this.SetFacing(facingRight, true);
            }
        }

        public override Dictionary<string, object> GenerateBlueprint() {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["startFacingRight"] = this.startFacingRight;
            return blueprint;
        }
    }




    // MachineMover
    // Central class for smooth movement of machines toward their target positions.
    public static class MachineMover {
        public static Dictionary<Transform, Vector3> machinesToMove = new();   // [A: machine objects to be moved, B: Vector3 to move the machine to]
        private static readonly float interpolationSpeed = 0.75f;                 // How fast machines are moved to the new position.

        // Add a machine to be moved toward a Vector3 for its movement.
        public static void AddMachine(Machine machine, Vector3 targetPosition) {
            machinesToMove[machine.GetTransform()] = targetPosition;
        }

        // Lerps all machines' positions toward their target until they're reached.
        public static void ReturnMachines() {
            // Copied to a list so entries can be removed during the loop.
            foreach (Transform transform in machinesToMove.Keys.ToList()) {
                // A destroyed machine's Transform compares equal to null in Unity and is dropped.
                if (transform == null) {
                    machinesToMove.Remove(transform);
                    continue;
                }
                Vector3 targetPos = machinesToMove[transform];
                // Each call closes 75% of the remaining gap. One tile shrinks to 0.25, then
                // 0.0625, and falls below the tolerance after five calls (0.25^5 ≈ 0.00098).
                transform.position = Vector3.Lerp(transform.position, targetPos, MachineMover.interpolationSpeed);

                const float tolerance = 0.001f;
                if ((transform.position - targetPos).magnitude < tolerance) {
                    machinesToMove.Remove(transform);
                }
            }
        }
    }
}
