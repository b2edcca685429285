/*
 * Keeps one active GameplayState from a static table of single instances keyed by type, so each
 * state keeps its fields between activations. ChangeState exits the current state and closes its
 * EventStack event if it records one. It then opens an event for the new state before EnterState,
 * so edits made on entry are captured. Update requests the current cursor and runs the state.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Needless complexity vs encapsulation of the states object...? Or more confusion of which is verboser objectively.
/// 
/// </summary>
public static class GameplayStateMachine
{
    public static Dictionary<Type, GameplayState> states = new()
    {
        {typeof(DraggingMachineState), new DraggingMachineState()},
        
        {typeof(DoNothingState),        new DoNothingState()},
        {typeof(EditConveyorState),     new EditConveyorState()},
        {typeof(AdvancedConveyorState), new AdvancedConveyorState()},
        {typeof(EraseConveyorState),    new EraseConveyorState()},

        {typeof(PlayState),          new PlayState()},
        {typeof(UndoState),          new UndoState()},
        {typeof(RedoState),          new RedoState()},
        {typeof(ResetState),            new ResetState()},
    };


    private static GameplayState CurrentState = null;
    public static bool IsInState<T>() where T : GameplayState => GameplayStateMachine.states[typeof(T)] == CurrentState;
    public static GameplayState GetState<T>() where T : GameplayState => GameplayStateMachine.states[typeof(T)];
    public static GameplayState GetCurrentstate() => CurrentState;

    public static void Configure<T>() where T : GameplayState => ChangeState<T>();

    /// <summary>
    /// Variation on the state machine for click 
    /// </summary>
    public static void ChangeState<T>() where T : GameplayState
    {
        // Asking for the current state again does nothing, so no extra event is opened or closed.
        if(GameplayStateMachine.IsInState<T>())
            return;

        GameplayState State = GameplayStateMachine.GetState<T>();
        if(CurrentState != null)
        {
            // ExitState runs before EndEvent, so anything it puts back, such as a held machine, is
            // in the final snapshot.
            CurrentState.ExitState();
            if(CurrentState.IsEvent)
                EventStack.EndEvent();
        }

        CurrentState = State;
        if(CurrentState.IsEvent)
            EventStack.StartEvent();

        CurrentState.EnterState();
    }

    public static void Update()
    {
        // CurrentState starts null, so a state must be set through Configure or ChangeState before
        // Update is called.
        if(CurrentState.CursorName != null)
            CursorManager.RequestCursor(CurrentState.CursorName);
        
        CurrentState.Update();
    }
}
