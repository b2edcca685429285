// The scenes of the build: each builder makes just the objects, names and components the game's code looks up
// or a user clicks, linked as the scene would link them.
using UnityEngine.SceneManagement;

namespace Player
{
    public static partial class SceneBuilders
    {
        public static void RegisterAll()
        {
        }
    }
}
