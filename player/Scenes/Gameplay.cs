// Scene Gameplay.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void Gameplay()
        {
        }
    }
}
