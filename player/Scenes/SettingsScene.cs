// Scene SettingsScene: the settings panel (Back returns to the map) and SideScreenUtils' unlock-all and delete-progress buttons.
// The panel is the Gameplay overlay's, kept inactive as an overlay is; ActivateOnLoad shows it when the scene loads.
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
            GameObject panel = SettingsPanel(canvas, utils.QuitAction);
            panel.SetActive(false);
            panel.AddComponent<ActivateOnLoad>();
            MenuPlace(Build.Button(canvas, "UnlockAllButton", "Unlock all levels", utils.UnlockAllLevelsAction).gameObject.AddComponent<ButtonHoverScript>().transform, 700f, -300f);
            MenuPlace(Build.Button(canvas, "DeleteProgressButton", "Delete all progress", utils.DeleteAllProgressDataAction).gameObject.AddComponent<ButtonHoverScript>().transform, 700f, -400f);
        }
    }
}
