/*
 * Defines the input modes that GameplayStateMachine switches between. DoNothingState is the idle
 * mode: each frame it tests the Condition of the dragging, shift-conveyor, conveyor-drawing and
 * erasing states in that order and switches to the first that holds. For states whose IsEvent is
 * true, the state machine opens an EventStack event before EnterState and closes it after
 * ExitState, so one activation becomes one undo step. Drawing, erasing and dragging return to
 * DoNothingState when their mouse button is released. Undo, Redo and Reset do all their work in
 * EnterState and leave at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Utility;


public abstract class GameplayState
{
    /// <summary>
    /// True makes GameplayStateMachine wrap the state's activation in an EventStack event.
    /// </summary>
    public abstract bool IsEvent { get; }

    /// <summary>
    /// A non-null name is requested from CursorManager every frame while the state is current.
    /// </summary>
    public virtual string CursorName => null;
    public virtual bool CanOrbit => false;

    public virtual void EnterState() {}
    public virtual void ExitState() {}
    public virtual void Update() {}
    public virtual bool Condition() => false; // empty state always shouldn't be activated naturally
}



public class DoNothingState : GameplayState
{
    public override bool IsEvent => false;
    public override bool CanOrbit => true;

    public override void Update()
    {
        MachineManager.Machine HoveredMachine = LevelInfo.GetMachineAt(InputInfo.GetHoveredTile());
        if(HoveredMachine != null && HoveredMachine.GetDraggable())
            CursorManager.RequestCursor("hand_open");
        // The order sets priority. Shift-click is tried before EditConveyorState, whose Condition
        // also matches an empty tile and would otherwise take the click.
        if(GameplayStateMachine.GetState<DraggingMachineState>().Condition())
            GameplayStateMachine.ChangeState<DraggingMachineState>();
        else if(GameplayStateMachine.GetState<AdvancedConveyorState>().Condition())
            GameplayStateMachine.ChangeState<AdvancedConveyorState>();
        else if(GameplayStateMachine.GetState<EditConveyorState>().Condition())
            GameplayStateMachine.ChangeState<EditConveyorState>();
        else if(GameplayStateMachine.GetState<EraseConveyorState>().Condition())
            GameplayStateMachine.ChangeState<EraseConveyorState>();
    }

    public override bool Condition() => false; // always default state
}

public class DraggingMachineState : GameplayState
{
    private MachineManager.Machine machineBeingDragged = null;

    public override string CursorName => "hand_closed";

    public override bool IsEvent => true;

    public MachineManager.Machine GetMachineBeingDragged() => this.machineBeingDragged;

    /// <summary>
    /// The event snapshot was already taken before this runs, so lifting the machine out of the
    /// grid is part of the recorded edit. Its neighbors are refreshed so they stop connecting to
    /// the lifted machine.
    /// </summary>
    public override void EnterState()
    {
        if(!InputInfo.MouseLeft())
        {
            GameplayStateMachine.ChangeState<DoNothingState>();
            return;
        }

        MachineManager.Machine clickedMachine = LevelInfo.GetMachineAt(InputInfo.GetHoveredTile());

        if(clickedMachine != null && clickedMachine.GetDraggable())
        {
            this.machineBeingDragged = clickedMachine;
            LevelInfo.RemoveMachineUnsafe(clickedMachine);
            this.machineBeingDragged.UpdateNeighborsSurroundings();
        }
        else
            GameplayStateMachine.ChangeState<DoNothingState>();
    }

    /// <summary>
    /// Puts the machine back at its stored tile if the state is left while still holding it. After
    /// a normal release PutDownHeldMachine has already cleared the field, so nothing happens.
    /// </summary>
    public override void ExitState()
    {
        this.PutBackHeldMachine();
    }

    public override void Update()
    {
        if(!InputInfo.MouseLeft())
        {
            this.PutDownHeldMachine();
            GameplayStateMachine.ChangeState<DoNothingState>();
        }

        else if(machineBeingDragged != null)
        {
            Vector3 pos = InputInfo.GetHoveredPosition();
 
            // While the button is held, only the machine's visual follows the cursor, raised to z
            // -0.5. Its grid position is unchanged until release.
            MachineManager.MachineMover.AddMachine(machineBeingDragged, new Vector3(pos.x, pos.y, -0.5f));
        }

        else
            GameplayStateMachine.ChangeState<DoNothingState>();
    }

    public override bool Condition()
    {
        if(!InputInfo.MouseLeftClick()) return false;
        if(InputInfo.MouseOverUI()) return false;

        MachineManager.Machine machine = LevelInfo.GetMachineAt(InputInfo.GetHoveredTile());
        return machine != null && machine.GetDraggable();
    }
    
    public void PutBackHeldMachine()
    {
        if(this.machineBeingDragged == null) return;

        this.machineBeingDragged.UpdateVisualPosition();
        LevelInfo.PutMachineUnsafe(this.machineBeingDragged, this.machineBeingDragged.GetX(), this.machineBeingDragged.GetY());
        this.machineBeingDragged.UpdateNeighborsSurroundings();
        this.machineBeingDragged = null;
    }

    private void PutDownHeldMachine()
    {
        if(this.machineBeingDragged == null) return;

        Vector3Int TargetTile = InputInfo.GetHoveredTile();
        
        // On a cleared footprint the machine takes the hovered tile; otherwise it animates back to
        // where it was. Either way it is re-registered at whatever X and Y it now reports.
        if(DraggingMachineState.ClearedForMachine(machineBeingDragged, TargetTile))
            this.machineBeingDragged.SetPositionAndLerpVisual(TargetTile);
        else
            this.machineBeingDragged.LerpToWorldPosition();
        
        LevelInfo.PutMachineUnsafe(this.machineBeingDragged, this.machineBeingDragged.GetX(), this.machineBeingDragged.GetY());
        this.machineBeingDragged.UpdateNeighborsSurroundings();
        this.machineBeingDragged = null;
    }

    /// <summary>
    /// Checks the width-by-height footprint extending right and up from TargetTile; a 2x1 machine
    /// at (3,5) checks (3,5) and (4,5). Any non-conveyor occupant fails the check with nothing
    /// removed. Otherwise every conveyor found is removed and the result is true, so a passing
    /// check also clears the tiles. The dragged machine is already out of the grid, so its own old
    /// tiles count as free.
    /// </summary>
    public static bool ClearedForMachine(MachineManager.Machine machine, Vector3Int TargetTile)
    {
        List<MachineManager.Machine> toDelete = new();

        for(int i = 0; i < machine.GetWidth(); i++)
        {
            for(int j = 0; j < machine.GetHeight(); j++)
            {                
                Vector3Int footprintTile = new(TargetTile.x + i, TargetTile.y + j, 0);
                MachineManager.Machine TargetMachine = LevelInfo.GetMachineAt(footprintTile);

                if(TargetMachine == null) continue;
                else if(TargetMachine.GetMachineType() == MachineManager.MachineType.CONVEYOR)
                    toDelete.Add(TargetMachine);
                else
                    return false;
            }
        }

        foreach(MachineManager.Machine deleteMachine in toDelete)
        {
            if(deleteMachine != null)
                LevelInfo.RemoveMachine(deleteMachine);
        }

        return true;
    }
}

public class EditConveyorState : GameplayState
{
    // Speed hack:
    // If the cursor leaves a blocked tile within this window, the drag may cut the corner around it.
    // Lingering on the blocked tile longer commits the conveyor to run into it.
    private const float CornerClipWindowSeconds = 0.6f;

    /// <summary>
    /// Set when a drag steps from this tile onto a non-conveyor machine that does not accept input
    /// from it. The step is then held back until the cursor leaves or lingers; null means nothing
    /// is pending.
    /// </summary>
    private Vector3Int? pendingClipOrigin;
    private Vector3Int pendingClipBlockedTile;
    private float pendingClipElapsed;
    
    public override bool IsEvent => true;

    /// <summary>
    /// Treats the clicked tile as a move onto itself. This places a conveyor there if the tile is
    /// empty and turns it to the clicked quadrant.
    /// </summary>
    public override void EnterState()
    {
        this.pendingClipOrigin = null;
        Vector3Int pos = InputInfo.GetHoveredTile();
        this.ProcessTransition(pos, pos, rotateToQuadrant: true);
    }

    public override void Update()
    {
        if(!InputInfo.MouseLeft())
        {
            // Releasing on the blocked tile commits the held step, so the conveyor runs into it.
            if(this.pendingClipOrigin != null)
                HandleConveyorLogicAt(this.pendingClipOrigin.Value, this.pendingClipBlockedTile);
            GameplayStateMachine.ChangeState<DoNothingState>();
            return;
        }

        // Time counts only while the cursor stays on the blocked tile. After 0.6 s the step into
        // it is committed and the pending state cleared, so leaving later is handled as an
        // ordinary move.
        if(this.pendingClipOrigin != null && InputInfo.GetHoveredTile() == this.pendingClipBlockedTile)
        {
            this.pendingClipElapsed += Time.deltaTime;
            if(this.pendingClipElapsed >= CornerClipWindowSeconds)
            {
                HandleConveyorLogicAt(this.pendingClipOrigin.Value, this.pendingClipBlockedTile);
                this.pendingClipOrigin = null;
            }
        }

        Vector3Int[] path = InputInfo.GetLineFromLastFrame();

        if(path.Length == 0)
            return;

        // Starting from path[0] makes the first call a move onto the same tile. Such a call sets
        // no direction on the previous conveyor.
        Vector3Int previousPosition = path[0];

        foreach(Vector3Int currentPosition in path)
        {
            this.ProcessTransition(previousPosition, currentPosition, rotateToQuadrant: false);
            previousPosition = currentPosition;
        }
    }

    private void ProcessTransition(Vector3Int previousPosition, Vector3Int currentPosition, bool rotateToQuadrant)
    {
        // Leaving the blocked tile resolves the held step. If the cursor left within the window, a
        // corner cut is tried. Otherwise, or if no valid corner exists, the conveyor is routed
        // into the blocked tile and out again.
        if(this.pendingClipOrigin != null && previousPosition == this.pendingClipBlockedTile && currentPosition != previousPosition)
        {
            Vector3Int origin  = this.pendingClipOrigin.Value;
            Vector3Int blocked = this.pendingClipBlockedTile;
            bool zipLineMode   = this.pendingClipElapsed < CornerClipWindowSeconds;
            this.pendingClipOrigin = null;

            if(zipLineMode && TryGetCornerCutWaypoint(origin, blocked, currentPosition, out Vector3Int waypoint))
            {
                HandleConveyorLogicAt(origin, waypoint);
                HandleConveyorLogicAt(waypoint, currentPosition);
            }
            else
            {
                HandleConveyorLogicAt(origin, blocked);
                HandleConveyorLogicAt(blocked, currentPosition);
            }
            return;
        }

        if(currentPosition != previousPosition)
        {
            MachineManager.Machine current = LevelInfo.GetMachineAt(currentPosition);
            // A step onto a conveyor, or onto a machine that takes input from the previous tile,
            // is not held back.
            if(current != null && current.GetMachineType() != MachineManager.MachineType.CONVEYOR && !current.InputsFromLocation(previousPosition))
            {
                this.pendingClipOrigin = previousPosition;
                this.pendingClipBlockedTile = currentPosition;
                this.pendingClipElapsed = 0;
                return;
            }
        }

        HandleConveyorLogicAt(previousPosition, currentPosition, rotateToQuadrant);
    }

    // A drag from origin through a blocked tile to destination may have cut a corner. The corner
    // waypoint is origin + destination - blocked; it is used only if the two legs are orthogonal and
    // the waypoint is in bounds and either empty and placeable, or a conveyor.
    private static bool TryGetCornerCutWaypoint(Vector3Int origin, Vector3Int blockedTile, Vector3Int destination, out Vector3Int waypoint)
    {
        // With origin (2,2), blocked (3,2) and destination (3,3), the waypoint is (2,3). The legs
        // (1,0) and (0,1) have dot product 0, so the conveyor goes (2,2) to (2,3) to (3,3) around
        // the machine. A straight pass to (4,2) gives legs (1,0) and (1,0), dot 1, and no corner.
        waypoint = origin + destination - blockedTile;
        Vector3Int intoBlocked = blockedTile - origin;
        Vector3Int outOfBlocked = destination - blockedTile;
        if(intoBlocked.x * outOfBlocked.x + intoBlocked.y * outOfBlocked.y != 0)
            return false;
        return CanEnterTile(waypoint);
    }

    private static bool CanEnterTile(Vector3Int tile)
    {
        if(!LevelInfo.IsInBounds(tile))
            return false;

        MachineManager.Machine machine = LevelInfo.GetMachineAt(tile);
        if(machine == null)
            return LevelInfo.CanPlace(MachineManager.MachineType.CONVEYOR, tile.x, tile.y);
        return machine.GetMachineType() == MachineManager.MachineType.CONVEYOR;
    }

    /// <summary>
    /// Step A points the conveyor on the previous tile toward the current one. Step B places a
    /// conveyor on an empty, placeable current tile facing the same way. Step C applies only on the
    /// initial click and replaces whatever direction B derived from identical positions.
    /// </summary>
    private static void HandleConveyorLogicAt(Vector3Int PreviousPosition, Vector3Int CurrentPosition, bool rotateToQuadrant = false)
    {
        MachineManager.Machine SetDirectionMachine;

        // A. Get old conveyor and give output to current position from previousPositions
        if(CurrentPosition != PreviousPosition)
        {
            SetDirectionMachine = LevelInfo.GetMachineAt(PreviousPosition);
            if( SetDirectionMachine != null &&
                SetDirectionMachine.GetMachineType() == MachineManager.MachineType.CONVEYOR)
            {
                Direction direction = Direction.GetDirectionTo(
                    PreviousPosition, CurrentPosition
                );
                
                SetDirectionMachine.SetDirection(direction);
            }
        }

        // B. Get current conveyor and place if empty
        MachineManager.Machine ExistingMachine = LevelInfo.GetMachineAt(CurrentPosition);
        if(ExistingMachine == null && LevelInfo.CanPlace(MachineManager.MachineType.CONVEYOR, CurrentPosition.x, CurrentPosition.y))
        {
            Direction direction = Direction.GetDirectionTo(
                PreviousPosition, CurrentPosition
            );

            ExistingMachine = SafelyPlaceMachine(
                MachineManager.MachineType.CONVEYOR,
                direction, CurrentPosition
            );
        }

        // C. Set it's direction only if fresh drag.
        if( rotateToQuadrant && ExistingMachine != null &&
            ExistingMachine.GetMachineType() == MachineManager.MachineType.CONVEYOR)
        {
            Direction direction = InputInfo.GetClickedQuadrant();
            ExistingMachine.SetDirection(direction);
        }
    }

    // Removes any machines in whatever places an overlapping machine
    private static MachineManager.Machine SafelyPlaceMachine(
        MachineManager.MachineType machineType,
        Direction direction, Vector3Int position
    )
    {
        // Clears the tile first. It then builds a blueprint from the type name, coordinates and
        // direction name and creates the machine from it. It refreshes the new machine and its
        // neighbors so adjacent conveyors reconnect.
        LevelInfo.RemoveMachine(position);

        var blueprint = new Dictionary<string, object>
        {
            { "type", machineType.GetName() },
            { "x", position.x },
            { "y", position.y },
            { "direction", direction.GetName() }
        };

        MachineManager.Machine machine = LevelInfo.LevelBlueprint.CreateMachineBlueprint(blueprint);
        machine.UpdateSurroundings();
        LevelInfo.UpdateNeighborsSurroundings(position);
        return machine;
    }

    /// <summary>
    /// Starts on a left-click over an in-bounds tile that is empty or holds a machine that cannot
    /// be dragged.
    /// </summary>
    public override bool Condition()
    {
        if(!InputInfo.MouseLeftClick()) return false;
        if(InputInfo.MouseOverUI()) return false;

        Vector3Int tile = InputInfo.GetHoveredTile();
        if(!LevelInfo.IsInBounds(tile)) return false;
        
        MachineManager.Machine machineOnTile = LevelInfo.GetMachineAt(tile);
        return machineOnTile == null || !machineOnTile.GetDraggable();
    }
}

public class EraseConveyorState : GameplayState
{
    public override bool IsEvent => true;
    
    public override void Update()
    {
        if(!InputInfo.MouseRight())
        {
            GameplayStateMachine.ChangeState<DoNothingState>();
            return;
        }

        // Erases every tile on the line swept since last frame, so a fast drag does not skip
        // tiles. Tiles without a conveyor are left alone.
        Vector3Int[] points = InputInfo.GetLineFromLastFrame();

        foreach(Vector3Int position in points)
            this.EraseConveyorAt(position);
    }

    public override bool Condition()
    {
        if(!InputInfo.MouseRightClick()) return false;
        if(InputInfo.MouseOverUI()) return false;

        // Erasing only starts from a right-click on a conveyor, though the drag then continues
        // across any tiles.
        MachineManager.Machine machine = LevelInfo.GetMachineAt(InputInfo.GetHoveredTile());
        return machine != null && machine.GetMachineType() == MachineManager.MachineType.CONVEYOR;
    }

    // Removes the conveyor at the given position, if there is one
    private void EraseConveyorAt(Vector3Int position)
    {
        MachineManager.Machine machine = LevelInfo.GetMachineAt(position);

        if( machine == null ||
            machine.GetMachineType() != MachineManager.MachineType.CONVEYOR)
            return;

        LevelInfo.RemoveMachine(position);
    }
}

public class PlayState : GameplayState
{
    public override bool CanOrbit => true;
    public override string CursorName => "cursor_disabled";

    /// <summary>
    /// False, so the simulation run is not recorded as an undo step. ExitState's ResetMap runs
    /// outside any event.
    /// </summary>
    public override bool IsEvent => false;

    public override void EnterState()
    {
        TimeManager.ResetTime();

        Sprite image = Resources.Load<Sprite>("2D/IconArt/PauseIcon");
        // A missing sprite throws before the button image changes, after time has already been
        // reset.
        if(image == null)
            throw new System.IO.FileNotFoundException("LevelBlueprint: Load(): " +
                "PauseIcon does not exist as a Sprite in ./Resources/2D/IconArt/PauseIcon.");
        
        LevelInfo.GetButtonSet().playButton.image.sprite = image;
    }

    public override void ExitState()
    {
        TimeManager.ResetTime();
        
        Sprite image = Resources.Load<Sprite>("2D/IconArt/PlayIcon");

        if(image == null)
            throw new System.IO.FileNotFoundException("LevelBlueprint: Load(): " +
                "PlayIcon does not exist as a Sprite in ./Resources/2D/IconArt/PlayIcon.");
        LevelInfo.GetButtonSet().playButton.image.sprite = image;
        
        LevelInfo.ResetMap();
    }

    public override void Update()
    {
        TimeManager.IncrementTime();
    }
}

public class UndoState : GameplayState
{
    public override bool IsEvent => false;

    /// <summary>
    /// IsEvent is false, so the undo itself is not recorded. The nested ChangeState exits this
    /// state right away, so the mode is back to idle when the outer call returns.
    /// </summary>
    public override void EnterState()
    {
        EventStack.Undo();
        GameplayStateMachine.ChangeState<DoNothingState>();
    }
}

public class RedoState : GameplayState
{
    public override bool IsEvent => false;

    public override void EnterState()
    {
        EventStack.Redo();
        GameplayStateMachine.ChangeState<DoNothingState>();
    }
}

public class ResetState : GameplayState
{
    /// <summary>
    /// True, so reloading the level is captured as a tile diff and can itself be undone.
    /// </summary>
    public override bool IsEvent => true;

    public override void EnterState()
    {
        if(LevelInfo.editorLevelLoad)
            LevelInfo.LoadLevelBeingEdited(LevelInfo.editorLevelBlueprint);
        else
            LevelInfo.LoadLevel(Main.lastLoadedLevel, Main.lastLoadedLevelTimeTraveler);
        GameplayStateMachine.ChangeState<DoNothingState>();
    }
}

public class AdvancedConveyorState : GameplayState
{
    /// <summary>
    /// Conveyors placed during this drag in path order, so addedMachines[i] sits on path[i] of the
    /// last drawn path.
    /// </summary>
    private List<MachineManager.Machine> addedMachines = new();
    private Vector3Int StartingTile;
    private Vector3Int PreviousMousePosition;

    public override bool IsEvent => true;

    public override void EnterState()
    {
        this.addedMachines.Clear();
        this.StartingTile = InputInfo.GetHoveredTile();
        this.PreviousMousePosition = this.StartingTile;

        Direction direction = InputInfo.GetClickedQuadrant();

        SafelyPlaceMachine(MachineManager.MachineType.CONVEYOR, direction, this.StartingTile);
        this.addedMachines.Add(LevelInfo.GetMachineAt(this.StartingTile));
    }

    public override void Update()
    {
        if(!InputInfo.MouseLeft())
        {
            GameplayStateMachine.ChangeState<DoNothingState>();
            return;
        }

        // The path is recomputed from the start tile to the cursor each frame, not extended from
        // the last tile.
        this.DrawConveyorPath(this.StartingTile, InputInfo.GetHoveredTile());
        this.PreviousMousePosition = InputInfo.GetHoveredTile();
    }

    /// <summary>
    /// Keeps the longest prefix of already-placed conveyors that matches the new path. It removes
    /// the rest from the end and then places conveyors for the remaining path tiles. With
    /// (0,0),(1,0),(2,0) placed and a new path (0,0),(1,0),(1,1), the prefix length is 2. (2,0) is
    /// removed, (1,0) is turned toward (1,1), and (1,1) is placed. An empty path removes every
    /// conveyor, the start tile's included.
    /// </summary>
    private void DrawConveyorPath(Vector3Int Start, Vector3Int Finish)
    {
        if(Finish == this.PreviousMousePosition) return;

        Vector3Int[] path = TilePathfinder.GetPath(Start, Finish, this.addedMachines);
        
        int commonIndex = 0;

        while(true)
        {
            if(commonIndex == path.Length)
            {
                if(commonIndex == this.addedMachines.Count)
                    break;
                
                int toEliminate = this.addedMachines.Count - commonIndex;
                for(int i = 0; i < toEliminate; i++)
                {
                    MachineManager.Machine lastMachine = this.addedMachines[this.addedMachines.Count - 1];
                    this.addedMachines.RemoveAt(this.addedMachines.Count - 1);
                    LevelInfo.RemoveMachine(lastMachine);
                }

                break;
            }

            if(commonIndex == this.addedMachines.Count)
                break;

            if(path[commonIndex] != this.addedMachines[commonIndex].GetPosition())
            {
                int toEliminate = this.addedMachines.Count - commonIndex;
                for(int i = 0; i < toEliminate; i++)
                {
                    MachineManager.Machine lastMachine = this.addedMachines[this.addedMachines.Count - 1];
                    this.addedMachines.RemoveAt(this.addedMachines.Count - 1);
                    LevelInfo.RemoveMachine(lastMachine);
                }
                break;
            }

            commonIndex++;
        }

        Direction clickedQuadrant = InputInfo.GetClickedQuadrant();
        for(int i = commonIndex; i < path.Length; i++)
        {
            // Each new tile first turns its predecessor toward itself. Only the last tile keeps
            // the quadrant direction given at placement.
            if(i > 0)
            {
                MachineManager.Machine previousMachine = this.addedMachines[i-1];
                Direction dir = Direction.GetDirectionTo(path[i-1], path[i]);
                previousMachine.SetDirection(dir);
            }
            
            Direction placementDir = clickedQuadrant;

            // If the path stops short of the cursor, the last conveyor points toward the cursor
            // instead of the clicked quadrant.
            if(i == path.Length - 1 && path[path.Length - 1] != Finish)
                placementDir = Direction.GetDirectionTo(path[i], Finish);

            AdvancedConveyorState.SafelyPlaceMachine(MachineManager.MachineType.CONVEYOR, placementDir, path[i]);
            this.addedMachines.Add(LevelInfo.GetMachineAt(path[i]));
        }
    }

    public override void ExitState()
    {
        return;
    }

    // Removes any machines in whatever places an overlapping machine
    private static void SafelyPlaceMachine(
        MachineManager.MachineType machineType, 
        Direction direction, Vector3Int position
    )
    {
        // Clears the tile first, so an existing conveyor on the path is replaced by a new one in
        // the chosen direction.
        LevelInfo.RemoveMachine(position);

        var blueprint = new Dictionary<string, object>
        {
            { "type", machineType.GetName() },
            { "x", position.x },
            { "y", position.y },
            { "direction", direction.GetName() }
        };

        MachineManager.Machine machine = LevelInfo.LevelBlueprint.CreateMachineBlueprint(blueprint);
        machine.UpdateSurroundings();
        LevelInfo.UpdateNeighborsSurroundings(position);
    }

    public override bool Condition()
    {
        if(!InputInfo.MouseLeftClick()) return false;
        // Requires Shift. This is what separates this mode from EditConveyorState, which is tested
        // after it.
        if(!InputInfo.ShiftButton()) return false;
        if(InputInfo.MouseOverUI()) return false;

        Vector3Int tile = InputInfo.GetHoveredTile();
        if(!LevelInfo.IsInBounds(tile)) return false;

        MachineManager.Machine machine = LevelInfo.GetMachineAt(tile);
        return machine == null || machine.GetMachineType() == MachineManager.MachineType.CONVEYOR;
    }
}
