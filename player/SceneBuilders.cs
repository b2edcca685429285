// The scenes of the build: each builder makes just the objects, names and components the game's code looks up
// or a user clicks, linked as the scene would link them. One file per scene under Scenes/.
using UnityEngine.SceneManagement;

namespace Player
{
    public static partial class SceneBuilders
    {
        public static void RegisterAll()
        {
            SceneManager.RegisterScene("LevelSelect", LevelSelect);
            SceneManager.RegisterScene("Gameplay", Gameplay);
            SceneManager.RegisterScene("LevelEditor", LevelEditor);
            SceneManager.RegisterScene("CustomLevelSelectMenu", CustomLevelSelectMenu);
            SceneManager.RegisterScene("Credits", Credits);
            SceneManager.RegisterScene("InfoScene", InfoScene);
            SceneManager.RegisterScene("SettingsScene", SettingsScene);
        }
    }
}
