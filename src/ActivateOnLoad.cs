using UnityEngine;
using UnityEngine.SceneManagement;

// Re-enables every GameObject carrying this component once its scene has loaded,
// independent of the enabled state it was serialized with.
public class ActivateOnLoad : MonoBehaviour
{
    /// <summary>
    /// Runs once without any instance in a scene. By default this fires after the first scene has
    /// loaded, so that scene's sceneLoaded event has already passed.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void RegisterActivation()
    {
        SceneManager.sceneLoaded += ActivateAllInScene;
        // Covers scenes that were already loaded before the handler was registered.
        ActivateAllCurrentlyLoaded();
    }

    private static void ActivateAllCurrentlyLoaded()
    {
        // Resources.FindObjectsOfTypeAll also returns prefab assets and other
        // non-scene objects — only act on ones that belong to a loaded scene.
        foreach (ActivateOnLoad component in Resources.FindObjectsOfTypeAll<ActivateOnLoad>())
        {
            if (component.gameObject.scene.IsValid())
            {
                component.gameObject.SetActive(true);
            }
        }
    }

    private static void ActivateAllInScene(Scene scene, LoadSceneMode mode)
    {
        // Resources.FindObjectsOfTypeAll also returns disabled GameObjects,
        // prefab assets, and non-scene objects — filter to exactly the scene
        // that just finished loading.
        foreach (ActivateOnLoad component in Resources.FindObjectsOfTypeAll<ActivateOnLoad>())
        {
            // Comparing against the loaded scene keeps an additive load from re-enabling objects
            // in scenes that were already open.
            if (component.gameObject.scene != scene) continue;

            // This only sets activeSelf; an inactive parent still keeps the object inactive in the
            // hierarchy.
            component.gameObject.SetActive(true);
        }
    }
}
