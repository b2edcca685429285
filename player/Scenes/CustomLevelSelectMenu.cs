// Scene CustomLevelSelectMenu.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void CustomLevelSelectMenu()
        {
        }
    }
}
