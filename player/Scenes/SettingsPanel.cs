// The settings panel, used in Gameplay's overlay and in SettingsScene.
using UnityEngine;

namespace Player
{
    public static partial class SceneBuilders
    {
        public static GameObject SettingsPanel(Transform parent)
        {
            return Build.Obj("SettingsMenu", parent);
        }
    }
}
