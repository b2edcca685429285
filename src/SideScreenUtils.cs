using UnityEngine;
using UnityEngine.SceneManagement;

/// Quit button. Uses ESCToQuit to flag whether the screen responds to the quit input (go back to level select).
public class SideScreenUtils : MonoBehaviour
{
    [SerializeField]
    private bool ESCToQuit;

    void Update()
    {
        if (ESCToQuit && InputInfo.QuitButtonClick())
            QuitAction();
    }

    public void QuitAction()
    {
        SceneManager.LoadScene("LevelSelect");
    }

    /// <summary>
    /// Refresh follows the unlock so an open map shows it right away.
    /// </summary>
    public void UnlockAllLevelsAction()
    {
        ProgressMeownager.UnlockAllLevels();
        RefreshLevelSelectTiles();
    }

    public void DeleteAllProgressDataAction()
    {
        // Order matters: the graph refreshes to the wiped state before the camera centres on the
        // start node.
        ProgressMeownager.DeleteAllData();
        RefreshLevelSelectTiles();
        WorldLevelGraph.CenterOnFirstLevelAfterReset();
    }

    /// Makes the level select show the new state while it stays loaded under the settings panel,
    /// original tiles and the world map alike.
    private void RefreshLevelSelectTiles()
    {
        foreach (LevelSelect tile in Object.FindObjectsOfType<LevelSelect>())
        {
            // Only the tile that is not timeTraveler is told to refresh.
            if (!tile.timeTraveler) // one of a pair runs the refresh, the other one just follows
                tile.Refresh();
        }
        foreach (WorldLevelGraph graph in Object.FindObjectsOfType<WorldLevelGraph>())
        {
            graph.Refresh();
        }
    }
}
