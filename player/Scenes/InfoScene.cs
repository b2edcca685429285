// Scene InfoScene.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void InfoScene()
        {
        }
    }
}
