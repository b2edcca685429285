/*
 * Loads the scene named by sceneName when GoToScene is called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GoToSceneButton : MonoBehaviour
{
    public string sceneName = "";

	public void GoToScene()
	{
		SceneManager.LoadScene(sceneName);
	}
}
