// Scene SettingsScene.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void SettingsScene()
        {
        }
    }
}
