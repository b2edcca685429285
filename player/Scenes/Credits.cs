// Scene Credits: CreditsRoll builds its own canvas, plays the song and scrolls the credits.
using UnityEngine;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void Credits()
        {
            Build.MainCamera(new Vector3(0f, 0f, -10f), true);
            Build.Obj("CreditsRoll", null, typeof(CreditsRoll));
        }
    }
}
