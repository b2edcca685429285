// Scene Credits.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void Credits()
        {
        }
    }
}
