// Scene Gameplay: the camera rig over the board and the floor the pointer's ray hits, Main, the overlays
// (win, pause, settings) with OverlayManager, the side buttons LevelInfo wires, the backdrop and the car.
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void Gameplay()
        {
            // The rig as CameraMovement and LevelScreenshotter lay it out: yaw 45° about the board's up (-z) axis,
            // pitch 45° down, the camera under the pitch pivot at a local -X offset (LevelInfo scales that X).
            var rig = Build.Obj("CameraRig", null, typeof(CameraMovement)).GetComponent<CameraMovement>();
            Transform yaw = Build.Obj("CameraPivotYaw", rig.transform, new Vector3(0f, 0f, -1.33f)).transform;
            yaw.localRotation = Quaternion.Euler(0f, 0f, 45f);
            Transform pitch = Build.Obj("CameraPivotPitch", yaw).transform;
            pitch.localRotation = Quaternion.Euler(0f, -45f, 0f);
            Camera cam = Build.MainCamera(new Vector3(-39.76f, 0f, 0f), false, parent: pitch);
            cam.transform.localRotation = new Quaternion(-0.5f, 0.5f, -0.5f, 0.5f);
            cam.fieldOfView = 17.9f;
            rig.CameraPivotYaw = yaw;
            rig.CameraPivotPitch = pitch;
            // Its post-processing: the outline, then the steam composite with its scale matched to the outline's (its tooltip).
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            float outlineScale = profile.AddSettings<PostProcessOutline>().scale.value;
            profile.AddSettings<SteamComposite>().outlineScale.Override(outlineScale);
            cam.gameObject.AddComponent<PostProcessLayer>().profile = profile;

            // InputInfo turns the ray's hit on this floor (top face at z = 0, the board's plane) into a tile.
            Build.Obj("Floor", null, new Vector3(0f, 0f, 0.5f), typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(200f, 200f, 1f);
            Build.Obj("BackgroundBuilding", null, new Vector3(0f, 0f, 0.5f));
            var car = Build.Obj("Car", null, new Vector3(-7.5f, 1.5f, -0.5f), typeof(BoxCollider), typeof(CarInteractable));
            car.GetComponent<BoxCollider>().size = new Vector3(1.2f, 2.4f, 1f);

            Build.EventSystem();
            Main main = Build.Obj("Main", null, typeof(Main)).GetComponent<Main>();
            Transform canvas = Build.Canvas().transform;
            var overlay = Build.Obj("OverlayManager", null, typeof(OverlayManager)).GetComponent<OverlayManager>();
            overlay.main = main;

            // Side buttons: LevelInfo finds them by name and wires their clicks on each level load.
            string[] side = { "PlayButton", "UndoButton", "RedoButton", "RestartButton", "QuitButton", "SettingsButton" };
            for (int i = 0; i < side.Length; i++) GameplayPlace(Build.Button(canvas, side[i]).transform, -900f, 420f - i * 80f);
            canvas.Find("PlayButton").GetComponent<Image>().sprite = Resources.Load<Sprite>("2D/IconArt/PlayIcon");
            GameplayPlace(Build.Button(canvas, "SpeedButton", "1×").transform, -900f, 420f - side.Length * 80f);

            overlay.WinMenu = Build.Obj("WinMenu", canvas, typeof(Image));
            Build.Label(overlay.WinMenu.transform, "Title", "Order up!");
            overlay.WinOverlayNextLevelButton = Build.Button(overlay.WinMenu.transform, "NextLevelButton", "Next level", overlay.OnNextLevelPressed).gameObject;
            GameplayPlace(Build.Button(overlay.WinMenu.transform, "ReplayButton", "Replay", overlay.OnReplayLevelPressed).transform, 0f, -80f);
            GameplayPlace(Build.Button(overlay.WinMenu.transform, "MenuButton", "Menu", overlay.OnReturnToMenuPressed).transform, 0f, -160f);
            overlay.PauseMenu = Build.Obj("PauseMenu", canvas, typeof(Image));
            Build.Button(overlay.PauseMenu.transform, "ResumeButton", "Resume", overlay.OnReturnToGamePressed);
            overlay.SettingsMenu = SettingsPanel(canvas, overlay.OnBackFromSettingsPressed);
        }

        static void GameplayPlace(Transform t, float x, float y) => ((RectTransform)t).anchoredPosition = new Vector2(x, y);
    }
}
