// Scene LevelSelect: the level map (WorldLevelGraph and its LevelNodes, one per mainline level in LevelOrder),
// the B (n) level tiles with their hourglass template and selector, and the menu buttons.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneBuilders
    {
        const int MapRowLength = 6;
        const float MapSpacing = 3f;
        static GameObject hourglassTemplate;

        static void LevelSelect()
        {
            Camera cam = Build.MainCamera(new Vector3(0f, 0f, -10f), true, 5f);
            cam.gameObject.AddComponent<LevelSelectCameraPan>();
            Build.EventSystem();

            // The map: nodes for levels 1..count-1 (0 is the editor), a snake of rows going up, chained in order.
            int count = LevelInfo.GetLevelCount();
            Transform graph = Build.Obj("WorldLevelGraph", null, typeof(WorldLevelGraph)).transform;
            var nodes = new List<LevelNode>();
            for (int id = 1; id < count; id++)
            {
                int i = id - 1, row = i / MapRowLength, col = row % 2 == 0 ? i % MapRowLength : MapRowLength - 1 - i % MapRowLength;
                var pos = new Vector3((col - (MapRowLength - 1) / 2f) * MapSpacing, row * MapSpacing, 0f);
                nodes.Add(MapNode(graph, id, pos));
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                var links = new List<LevelNode>();
                if (i > 0) links.Add(nodes[i - 1]);
                if (i + 1 < nodes.Count) links.Add(nodes[i + 1]);
                Build.Set(nodes[i], "connectedNodes", links);
            }

            Transform canvas = Build.Canvas().transform;
            canvas.gameObject.AddComponent<MainMenu>();

            // The tiles: B (n) per level, with the hourglass prefab and the shared selector.
            GameObject selector = Build.Obj("Selector", canvas, typeof(Image));
            selector.SetActive(false);
            Transform grid = Build.Obj("LevelGrid", canvas, typeof(RectTransform)).transform;
            MenuPlace(grid, -560f, -380f);
            Button firstTile = null;
            for (int id = 1; id < count; id++)
            {
                Button tile = Build.Button(grid, $"B ({id})", "");
                MenuPlace(tile.transform, (id - 1) % 10 * 70f, -(id - 1) / 10 * 70f);
                ((RectTransform)tile.transform).sizeDelta = new Vector2(60f, 60f);
                var ls = tile.gameObject.AddComponent<global::LevelSelect>();
                ls.levelID = id;
                ls.timeTravelerInstance = HourglassTemplate();
                ls.selectorGameObject = selector;
                tile.gameObject.AddComponent<ButtonHoverScript>();
                firstTile ??= tile;
            }

            // Menu buttons call their methods on a level tile's LevelSelect, as the scene's persistent listeners do.
            Transform menu = Build.Obj("Menu", canvas, typeof(RectTransform)).transform;
            MenuPlace(menu, 820f, 300f);
            var target = firstTile.GetComponent<global::LevelSelect>();
            MenuButton(menu, "InfoButton", "Info", 0, target.GotoInfoScreen);
            MenuButton(menu, "SettingsButton", "Settings", 1, target.GotoSettingsScreen);
            MenuButton(menu, "CreditsButton", "Credits", 2, target.GotoCreditsScreen);
            var custom = MenuButton(menu, "CustomLevelsButton", "Custom Levels", 3, null).gameObject.AddComponent<GoToSceneButton>();
            custom.sceneName = "CustomLevelSelectMenu";
            custom.GetComponent<Button>().onClick.AddListener(custom.GoToScene);
            MenuButton(menu, "QuitButton", "Quit", 4, target.QuitGame);
        }

        static Button MenuButton(Transform parent, string name, string text, int row, UnityEngine.Events.UnityAction onClick)
        {
            Button b = Build.Button(parent, name, text, onClick);
            MenuPlace(b.transform, 0f, -row * 70f);
            ((RectTransform)b.transform).sizeDelta = new Vector2(200f, 60f);
            b.gameObject.AddComponent<ButtonHoverScript>();
            return b;
        }

        // A level node: collider for the pointer, a Rotate pivot holding the three state children and the title.
        static LevelNode MapNode(Transform graph, int id, Vector3 position)
        {
            GameObject go = Build.Obj($"Level {id}", graph, position, typeof(BoxCollider), typeof(LevelNode));
            go.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.2f);
            var node = go.GetComponent<LevelNode>();
            node.levelID = id;
            node.alwaysUnlocked = id == 1;
            Transform pivot = Build.Obj("Rotate", go.transform).transform;
            GameObject State(string name)
            {
                GameObject state = Build.Obj(name, pivot);
                Build.Obj("Picture", state.transform, typeof(SpriteRenderer));
                Build.Obj("NumberAnchor", state.transform, new Vector3(0f, 0f, -0.02f));
                return state;
            }
            node.lockedState = State("Locked");
            node.unlockedState = State("Unlocked");
            node.completedState = State("Completed");
            node.unlockedState.SetActive(false);
            node.completedState.SetActive(false);
            Build.Obj("Text", pivot, new Vector3(0f, -1.3f, 0f), typeof(TextMeshPro));
            return node;
        }

        // The time-traveler prefab: an asset (in no scene) whose HourGlassButton child is a time-traveler LevelSelect.
        static GameObject HourglassTemplate()
        {
            if (hourglassTemplate != null) return hourglassTemplate;
            bool was = Engine.creatingAsset;
            Engine.creatingAsset = true;
            try
            {
                GameObject root = Build.Obj("TimeTraveler", null, typeof(RectTransform));
                Button hourglass = Build.Button(root.transform, "HourGlassButton");
                MenuPlace(hourglass.transform, 22f, 22f);
                ((RectTransform)hourglass.transform).sizeDelta = new Vector2(24f, 24f);
                hourglass.gameObject.AddComponent<global::LevelSelect>().timeTraveler = true;
                return hourglassTemplate = root;
            }
            finally { Engine.creatingAsset = was; }
        }
    }
}
