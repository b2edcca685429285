// Scene SettingsScene: the settings panel (Back returns to the map) and SideScreenUtils' unlock-all and delete-progress buttons.
using UnityEngine;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void SettingsScene()
        {
            Build.MainCamera(new Vector3(0f, 0f, -10f), true);
            Build.EventSystem();
            var utils = Build.Obj("SideScreenUtils", null, typeof(SideScreenUtils)).GetComponent<SideScreenUtils>();
            Transform canvas = Build.Canvas().transform;
            SettingsPanel(canvas, utils.QuitAction);
            MenuPlace(Build.Button(canvas, "UnlockAllButton", "Unlock all levels", utils.UnlockAllLevelsAction).transform, 700f, -300f);
            MenuPlace(Build.Button(canvas, "DeleteProgressButton", "Delete all progress", utils.DeleteAllProgressDataAction).transform, 700f, -400f);
        }
    }
}
