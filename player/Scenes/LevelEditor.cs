// Scene LevelEditor.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void LevelEditor()
        {
        }
    }
}
