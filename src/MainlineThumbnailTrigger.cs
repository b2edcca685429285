/*
 * Generates every mainline level thumbnail once its scene starts: it keeps its object alive across
 * scene loads, captures level IDs 1 up to, but not including, LevelInfo.GetLevelCount() one after
 * another, then reloads the scene that was active at the start and destroys itself. Each
 * CaptureOne call loads Gameplay in single mode, replacing the previous scene, which is why the
 * host must persist.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// Scene-entry trigger for MainlineThumbnailGenerator.cs.
public class MainlineThumbnailTrigger : MonoBehaviour
{
    private static readonly string OutputFolder = Path.Combine(Application.dataPath, "Resources", "Levels", "Thumbnails");

    void Start()
    {
        // Kept across the level loads until RunAndCleanUp destroys it.
        DontDestroyOnLoad(gameObject);
        StartCoroutine(RunAndCleanUp(gameObject));
    }

    IEnumerator RunAndCleanUp(GameObject host)
    {
        Debug.Log("MainlineThumbnailGenerator: Starting - capturing every mainline level's thumbnail to " + OutputFolder + "...");
        yield return CaptureAll();
        // Runs only after the return scene has loaded; without it the object persisted by
        // DontDestroyOnLoad would remain.
        Destroy(host);
        Debug.Log("MainlineThumbnailGenerator: Finished.");
    }

    IEnumerator CaptureAll()
    {
        Directory.CreateDirectory(OutputFolder);
        // Read before any capture, since each capture replaces the active scene.
        string returnSceneName = SceneManager.GetActiveScene().name;

        // Level 0 is skipped, so with a count of 6 the progress reads 1/5 through 5/5.
        int totalLevels = LevelInfo.GetLevelCount() - 1;
        for (int levelID = 1; levelID < LevelInfo.GetLevelCount(); levelID++)
        {
            // Named after the level, so two levels sharing a name write the same file.
            string outputPath = Path.Combine(OutputFolder, LevelInfo.GetLevelName(levelID) + ".png");
            yield return MainlineThumbnailGenerator.CaptureOne(levelID, outputPath);
            Debug.Log("MainlineThumbnailGenerator: " + levelID + "/" + totalLevels
                + " done (" + LevelInfo.GetLevelName(levelID) + ").");
        }

        // Return to the scene that was active before the captures started.
        yield return SceneManager.LoadSceneAsync(returnSceneName, LoadSceneMode.Single);
    }
}
