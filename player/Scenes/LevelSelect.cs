// Scene LevelSelect.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void LevelSelect()
        {
        }
    }
}
