/*
 * Records undoable edits as before-and-after snapshots of the level grid. StartEvent saves every
 * tile's machine blueprint. EndEvent takes a second snapshot and keeps only the tiles that differ.
 * It clears any redoable entries above the index and pushes the event. Undo and Redo replay those
 * tile diffs backwards or forwards and move the index. StartEvent and EndEvent must be called in
 * pairs, with one event open at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using static Utility;

public static class EventStack
{
    private static List<Event> eventStack = new();
    /// <summary>
    /// Number of events currently applied; entries at or above this index are redoable. With three
    /// recorded events and one undo it is 2, so Redo replays eventStack[2] and Undo reverts
    /// eventStack[1].
    /// </summary>
    private static int EventStackIndex = 0;
    /// <summary>
    /// Event opened by StartEvent and not yet ended; null between events.
    /// </summary>
    private static Event CurrentEvent = null;

    private class Event
    {
        private class TileDiff
        {
            public Vector3Int Position;
            public Dictionary<string, object> Before;
            public Dictionary<string, object> After;

            public TileDiff(Vector3Int position, Dictionary<string, object> before, Dictionary<string, object> after)
            {
                Position = position;
                Before   = before;
                After    = after;
            }
        }

        /// <summary>
        /// Blueprint grid captured by StartEvent; EndEvent compares against it and then drops it.
        /// </summary>
        private Dictionary<string, object>[][] StartingWorldState;
        private TileDiff[] TileDiffs = new TileDiff[0];

        private Dictionary<string, object>[][] CollectWorldState()
        {
            // The grid is indexed [x][y] over the current level size. A cell holds a blueprint
            // only at a machine's origin tile. A machine covering several tiles is recorded once,
            // and its other tiles stay null like empty ones.
            Dictionary<string, object>[][] WorldState = new Dictionary<string, object>[LevelInfo.GetWidth()][];

            for(int x = 0; x < LevelInfo.GetWidth(); x++)
            {
                WorldState[x] = new Dictionary<string, object>[LevelInfo.GetHeight()];

                for(int y = 0; y < LevelInfo.GetHeight(); y++)
                {
                    MachineManager.Machine machine = LevelInfo.GetMachineAt(x,y);
                    Dictionary<string, object> blueprint = null;

                    if(machine != null && machine.GetPosition() == new Vector3Int(x,y,0))
                        blueprint = machine.GenerateBlueprint();

                    WorldState[x][y] = blueprint;
                }
            }

            return WorldState;
        }

        public void StartEvent() => StartingWorldState = CollectWorldState();
        
        public bool EndEvent()
        {
            Dictionary<string, object>[][] EndingWorldState = CollectWorldState();
            List<TileDiff> Diffs = new();

            // Both grids are indexed with the current width and height, so the level size must not
            // change between StartEvent and EndEvent.
            for(int x = 0; x < LevelInfo.GetWidth(); x++)
                for(int y = 0; y < LevelInfo.GetHeight(); y++)
                    if(!MachineManager.AreBlueprintsEqual(StartingWorldState[x][y], EndingWorldState[x][y]))
                        Diffs.Add(new TileDiff(
                            new Vector3Int(x,y,0), 
                            StartingWorldState[x][y], 
                            EndingWorldState[x][y]));

            StartingWorldState = null;

            // An edit that changed nothing reports false, so the caller discards it instead of
            // pushing an empty undo step.
            if(Diffs.Count == 0)
                return false;

            TileDiffs = Diffs.ToArray();
            return true;
        }

        public void Do() => ApplyState(ActionDirection.After);
        public void Undo() => ApplyState(ActionDirection.Before);
        enum ActionDirection { Before = 0, After = 1 }

        private void ApplyState(ActionDirection actionDirection)
        {
            // Each diff clears whatever occupies its tile and rebuilds the chosen side's blueprint
            // there. A moved machine shows up as two diffs: its old origin (Before set, After
            // null) and its new origin (Before null, After set). Either direction removes one copy
            // and recreates the other.
            foreach(TileDiff diff in TileDiffs)
            {
                MachineManager.Machine machineToDelete = LevelInfo.GetMachineAt(diff.Position);
                if(machineToDelete != null)
                {
                    LevelInfo.RemoveMachine(machineToDelete);
                }

                Dictionary<string, object> machineToAdd = actionDirection == ActionDirection.Before ? diff.Before : diff.After;
                if(machineToAdd != null)
                {
                    MachineManager.Machine machine = LevelInfo.LevelBlueprint.CreateMachineBlueprint(machineToAdd);
                    LevelInfo.PutMachineUnsafe(machine, diff.Position);
                    machine.UpdateSurroundings();
                    machine.UpdateNeighborsSurroundings();
                }
            }
        }
    }

    /// <summary>
    /// Starts a user event
    /// All events must be:
    /// 1. The effect of some small, specific, and easy to describe action
    /// 2. Of a predetermined duration, described by the user
    /// </summary>
    public static void StartEvent()
    {
        // This only logs; the open event is then replaced and its snapshot lost.
        if(CurrentEvent != null)
            Debug.LogError("Attempted to start event while another event was in progress- this is an error since this was built assuming that wouldn't happen! In need of a refactor.");

        CurrentEvent = new();
        CurrentEvent.StartEvent();
    }

    public static void ResetStack()
    {
        EventStack.eventStack = new();
        EventStack.EventStackIndex = 0;
    }

    public static void EndEvent()
    {
        if(CurrentEvent == null) return;

        if(!CurrentEvent.EndEvent())
        {
            CurrentEvent = null;
            return;
        }

        // Drops redoable events above the index, so a new edit made after an undo discards the
        // undone branch.
        CropStack();
        eventStack.Add(CurrentEvent);
        EventStackIndex++;
        CurrentEvent = null;
    }
    
    public static bool CanRedo() => EventStackIndex != eventStack.Count;
    
    public static void Undo()
    {
        if(EventStackIndex == 0) return;
        else eventStack[EventStackIndex - 1].Undo();
        EventStackIndex--;
    }

    public static void Redo()
    {
        if(EventStackIndex == eventStack.Count) return;
        else eventStack[EventStackIndex].Do();
        EventStackIndex++;
    }

    private static void CropStack()
    {
        while(eventStack.Count > EventStackIndex)
            eventStack.RemoveAt(eventStack.Count - 1);
    }
}
