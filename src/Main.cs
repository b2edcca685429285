/*
 * Runs one gameplay scene each frame. Start sends the player to the level select scene if no level
 * is chosen; otherwise it loads the editor blueprint or the chosen level, and on a normal instance
 * it resets the state machine and the event stack. Update does nothing until a level is chosen,
 * and nothing at all on a pocket instance. While no overlay is open or just closed, it polls
 * input, runs the state machine, tracks orbiting and checks for a win. Conveyor time, machine
 * return and the level tick run every frame that is not skipped. The static level fields survive
 * scene loads, so the quit and load paths share them.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Main : MonoBehaviour
{
    /// <summary>
    /// Invoked on every running frame in which the level reports itself satisfied, after the
    /// completion state is saved.
    /// </summary>
    public Action OnWinStateAchieved;
    /// <summary>
    /// HandleInputs checks these in array order and runs only the first match, so quit outranks
    /// restart, pause, undo and redo in the same frame. The F3 entry adds a photobooth object only
    /// if none exists yet.
    /// </summary>
    private readonly (Func<bool> input, Action output)[] _inputHandlers = new (Func<bool> input, Action output)[]
    {
        (input: InputInfo.QuitButtonClick, output: EscapeKeyPressed),
        (input: InputInfo.RestartButtonClick, output: RestartButtonClicked),
        (input: InputInfo.PauseButtonClick, output: PauseButtonClicked),
        (input: InputInfo.UndoButtonClick, output: UndoButtonClicked),
        (input: InputInfo.RedoButtonClick, output: RedoButtonClicked),
        (input: () => Input.GetKeyDown(KeyCode.F3) && FindFirstObjectByType<MachinePhotoboothTrigger>() == null, output: () => new GameObject("MachinePhotobooth").AddComponent<MachinePhotoboothTrigger>()),
    };
    /// <summary>
    /// Static, so a value set here stays readable through IsOrbiting from any caller; Update sets
    /// it and clears it whenever an overlay is active.
    /// </summary>
    private static bool orbiting = false;
    public static bool IsOrbiting() => orbiting;

    /// <summary>
    /// True only in PlayState with no overlay open; TimeManager uses it to decide whether conveyors
    /// follow level time.
    /// </summary>
    public static bool playing => GameplayStateMachine.IsInState<PlayState>() && OverlayManager.UIStateMachine.GetCurrentOverlay() == null;

    /// <summary>
    /// A sentinel meaning no level is chosen: Start loads LevelSelect and Update returns at once.
    /// </summary>
    public const int NoLevelSelected = -999;
    public static int lastLoadedLevel = NoLevelSelected;
    public static bool lastLoadedLevelTimeTraveler = false;

    public static bool isInCustomLevel()
    {
        return lastLoadedLevel == LevelInfo.CustomLevelId;
    }

    /// <summary>
    /// When true, Awake records this scene and hides its camera, Start loads the level but skips
    /// the state reset, and Update skips all per-frame work.
    /// </summary>
    public static bool IsPocketInstance = false;
    public static Scene PocketScene; // Assigned in Awake on the Pocket instance
    private void Awake()
    {
        if (IsPocketInstance)
        {
            PocketScene = gameObject.scene;
            SetSceneCameraEnabled(false);
        }
    }

    private void SetSceneCameraEnabled(bool camerasEnabled)
    {
            // Only the first Camera found, taking root objects in order and including inactive
            // children, is changed; the loop stops there.
            foreach (var rootObject in gameObject.scene.GetRootGameObjects())
            {
                var sceneCam = rootObject.GetComponentInChildren<Camera>(true);
                if (sceneCam != null)
                {
                    sceneCam.enabled = camerasEnabled;
                    break;
                }
            }
    }

    // Use this for initialization
    void Start()
    {
        if (lastLoadedLevel == NoLevelSelected)
        {
            SceneManager.LoadScene ("LevelSelect");
            // Returning here keeps LoadLevel from running with the sentinel id.
            return;
        }

        LoadLevel ();

        // A pocket instance stops after loading, so the shared state machine and undo history stay
        // as they were.
        if (IsPocketInstance)
        {
            return;
        }

        OnEnterNewLevel ();

        InteractableObjectManager.Configure ();
    }

    public void LoadLevel()
    {
        // If we are loading from the level editor, load that level
        if (LevelInfo.editorLevelLoad) 
        {
            // An editor load takes precedence over lastLoadedLevel.
            LevelInfo.LoadLevelBeingEdited(LevelInfo.editorLevelBlueprint);
        }
        // Otherwise, load the actual level that was chosen
        else
        {
            LevelInfo.LoadLevel (lastLoadedLevel, lastLoadedLevelTimeTraveler);
            string message = "";
            if (lastLoadedLevelTimeTraveler) {
                message += " with the Time Traveler";
            }
            print(string.Format("<color=#44FF77>Loaded level {0}{1}, \"{2}\"!</color>", lastLoadedLevel, message, LevelInfo.GetLevelName(lastLoadedLevel)));
        }
    }

    public void OnEnterNewLevel()
    {
        GameplayStateMachine.ChangeState<DoNothingState>();
        // Clears undo/redo history so events from a previous level cannot be replayed.
        EventStack.ResetStack();
    }

    // Update is called once per frame
    void Update()
    {
        if (lastLoadedLevel == NoLevelSelected || IsPocketInstance)
        {
            return;
        }

        // ClosedThisFrame also blocks game input on the frame an overlay closes, so the click that
        // closed it is not treated as a game click.
        bool overlayActive = OverlayManager.UIStateMachine.GetCurrentOverlay() != null || OverlayManager.UIStateMachine.ClosedThisFrame();

        bool shouldRunGame = !overlayActive;
        if (shouldRunGame)
        {
            InputInfo.Update();
            HandleInputs();
            GameplayStateMachine.Update();

            if (!orbiting)
            {
                // Orbiting starts only on a fresh left click that is not over UI, in a state that
                // allows orbiting.
                orbiting = GameplayStateMachine.GetCurrentstate().CanOrbit && !InputInfo.MouseOverUI() && InputInfo.MouseLeftClick();
            }
            else
            {
                // Once started, orbiting continues while the button is held and AllowOrbit agrees,
                // even if the pointer moves over UI.
                orbiting = GameplayStateMachine.GetCurrentstate().CanOrbit && InputInfo.MouseLeft() && InteractableObjectManager.AllowOrbit();
            }


            FloorHighlightRenderer.Update();
        }
        else
        {
            orbiting = false;
        }

        // Always update these in main menu background
        TimeManager.UpdateConveyorTime();
        MachineManager.MachineMover.ReturnMachines();
        // Goes last because levels are switching time between stopped/playing with them
        LevelInfo.GameUpdateTick();

        if (shouldRunGame)
        {
            // The win check runs only on running frames, never while an overlay is up.
            HandleWinState();
        }
    }
    
    public void HandleInputs()
    {
        foreach (var handler in _inputHandlers)
        {
            if (handler.input())
            {
                handler.output();
                // The break limits input handling to one action per frame.
                break;
            }
        }
    }

    public void HandleWinState()
    {
        // If all is well, onto the next level
        if (LevelInfo.GetSatisfied())
        {
            // A level the Time Traveler could be in counts as TimeTravelerDone only if it was
            // played with the Time Traveler, and as TimeTravelerNeeded if not; every other level
            // is NormalDone.
            if(LevelInfo.GetTimeTravelerCouldBeInLevel())
            {
                if(lastLoadedLevelTimeTraveler)
                {
                    ProgressMeownager.SetLevelCompleted(lastLoadedLevel, ProgressMeownager.CompletedState.TimeTravelerDone);
                } else
                {
                    ProgressMeownager.SetLevelCompleted(lastLoadedLevel, ProgressMeownager.CompletedState.TimeTravelerNeeded);
                }
            } else {
                ProgressMeownager.SetLevelCompleted(lastLoadedLevel, ProgressMeownager.CompletedState.NormalDone);
            }
            OnWinStateAchieved();
        }
    }
    
    public static void RestartButtonClicked()
    {
        GameplayStateMachine.ChangeState<ResetState>();
    }

    public static void UndoButtonClicked()
    {
        // While dragging or playing, undo only returns to DoNothingState; a second press performs
        // the actual undo.
        if (GameplayStateMachine.IsInState<DraggingMachineState>())
        {
            GameplayStateMachine.ChangeState<DoNothingState>();
        }
        else if (GameplayStateMachine.IsInState<PlayState>())
        {
            GameplayStateMachine.ChangeState<DoNothingState>();
        }
        else
        {
            GameplayStateMachine.ChangeState<UndoState>();
        }
    }

    public static void RedoButtonClicked()
    {
        // Redo does nothing when the stack has nothing to redo.
        if (!EventStack.CanRedo()) { return; }

        GameplayStateMachine.ChangeState<RedoState>();
    }

    public static void PauseButtonClicked()
    {
        // A bug existed where redo/undo states would conflict with this
        // I don't entirely know why, but this fixes it
        if (GameplayStateMachine.IsInState<PlayState>() )
        {
            GameplayStateMachine.ChangeState<DoNothingState>();
            return;
        }

        // Together with the branch above, this toggles between play and build.
        GameplayStateMachine.ChangeState<PlayState>();
    }

    public static void QuitButtonClicked()
    {
        GameplayStateMachine.ChangeState<DoNothingState>();
        // The flag is read before it is cleared, so the next load of this scene takes the normal
        // path. The editor, the custom level menu or the level select is chosen in that order.
        bool levelEditing = LevelInfo.editorLevelLoad;
        LevelInfo.editorLevelLoad = false;
        if (levelEditing) {
            SceneManager.LoadScene ("LevelEditor");
        } else if (isInCustomLevel()) {
            SceneManager.LoadScene ("CustomLevelSelectMenu");
        } else {
            SceneManager.LoadScene ("LevelSelect");
        }
    }

    public static void EscapeKeyPressed()
    {
        // Escape first stops a running level; pressed again, it quits.
        if (GameplayStateMachine.IsInState<PlayState>())
        {
            GameplayStateMachine.ChangeState<DoNothingState>();
        }
        else
        {
            QuitButtonClicked();
        }
    }
}
