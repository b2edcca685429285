/*
 * Shows at most one of the win, pause and settings overlays at a time and handles their buttons
 * and keys. Start registers the instance, subscribes OnWin to the main game's win event and passes
 * the three menus to UIStateMachine. Configure must run before any open or close, because both
 * loop over the stored array. UIStateMachine's static state holds the open overlay and the frame
 * of the last real close. Next level follows WorldLevelGraph's cached path instead of level
 * numbers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayManager : MonoBehaviour
{
    public static OverlayManager Instance;

    [SerializeField] public Main main;
    [SerializeField] public GameObject WinMenu;
    [SerializeField] public GameObject PauseMenu;
    [SerializeField] public GameObject SettingsMenu;
    [SerializeField] public GameObject WinOverlayNextLevelButton;

    public void Start()
    {
        Instance = this;
        main.OnWinStateAchieved += OnWin;

        UIStateMachine.Configure(new[] { WinMenu, PauseMenu, SettingsMenu });
        UIStateMachine.CloseAllOverlays();
        // The next-level button starts hidden in custom levels, which never have a next level.
        WinOverlayNextLevelButton.SetActive(!Main.isInCustomLevel());
    }

    public void OnWin()
    {
        UIStateMachine.OpenOverlay(WinMenu);
        // The button is also hidden when the cached path has no entry for the level just played,
        // for example the last node on the map.
        WinOverlayNextLevelButton.SetActive(!Main.isInCustomLevel()
            && WorldLevelGraph.TryGetNextLevelOnPath(Main.lastLoadedLevel, out _));
    }

    public void Update()
    {
        // Keys act only while the win menu is the open overlay, so the pause and settings overlays
        // ignore them.
        if (UIStateMachine.GetCurrentOverlay() != WinMenu)
            return;

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnNextLevelPressed();
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnReturnToMenuPressed();
            return;
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            OnReplayLevelPressed();
        }
    }

    public void OnPause()
    {
        UIStateMachine.OpenOverlay(PauseMenu);
    }

    public void OnNextLevelPressed()
    {
        // Follows the world line, not the numbered level list; custom levels have no next at all.
        if (Main.isInCustomLevel() || !WorldLevelGraph.TryGetNextLevelOnPath(Main.lastLoadedLevel, out int nextLevelID))
        {
            OnReturnToMenuPressed();
            return;
        }

        // Overlays close and the main state resets before the load. The next level ID is then
        // stored so the map centers on it when the player returns to it, and finally the event
        // stack is cleared.
        UIStateMachine.CloseAllOverlays();
        main.OnEnterNewLevel();
        LevelInfo.LoadLevel(nextLevelID, timeTraveler: false);
        WorldLevelGraph.levelToFocusOnReturn = nextLevelID;
        EventStack.ResetStack();
    }

    public void OnReplayLevelPressed()
    {
        // Reloads the last loaded level as a normal run, with timeTraveler set to false.
        LevelInfo.LoadLevel(Main.lastLoadedLevel, timeTraveler: false);
        main.OnEnterNewLevel();
        UIStateMachine.CloseAllOverlays();
    }

    public void OnReturnToMenuPressed()
    {
        // Custom levels return to their own select menu.
        if (Main.isInCustomLevel())
            SceneManager.LoadScene("CustomLevelSelectMenu");
        else
            SceneManager.LoadScene("LevelSelect");
    }

    public void OnSettingsPressed()
    {
        UIStateMachine.OpenOverlay(SettingsMenu);
    }

    public void OnBackFromSettingsPressed()
    {
        UIStateMachine.CloseAllOverlays();
    }

    public void OnReturnToGamePressed()
    {
        UIStateMachine.CloseAllOverlays();
    }

    public void OnApplicationPause(bool pause)
    {
        // Runs on both pause and resume, because the flag is not checked, so the pause menu opens
        // either way.
        UIStateMachine.OpenOverlay(PauseMenu);
    }

    public static class UIStateMachine
    {
        private static GameObject[] Overlays;

        public static void Configure(GameObject[] overlays)
        {
            Overlays = overlays;
        }

        public static GameObject GetCurrentOverlay()
        {
            return CurrentOverlay;
        }

        public static bool ClosedThisFrame()
        {
            // Compared by frame count, so it holds for the whole frame of the close.
            return LastClosedFrame == Time.frameCount;
        }

        public static void OpenOverlay(GameObject targetOverlay)
        {
            // Open target overlay, close the rest.
            CurrentOverlay = targetOverlay;
            foreach (GameObject overlay in Overlays)
            {
                if (overlay != targetOverlay)
                {
                    overlay.SetActive(false);
                    continue;
                }
                overlay.SetActive(true);
            }
        }

        public static void CloseAllOverlays()
        {
            // Only an actual open→closed transition counts for ClosedThisFrame.
            if (CurrentOverlay != null) LastClosedFrame = Time.frameCount;
            CurrentOverlay = null;
            foreach (GameObject overlay in Overlays)
            {
                overlay.SetActive(false);
            }
        }

        /// <summary>
        /// Null means no overlay is open. LastClosedFrame starts at -1, so ClosedThisFrame stays
        /// false until the first close.
        /// </summary>
        private static GameObject CurrentOverlay = null;
        private static int LastClosedFrame = -1;
    }
}
