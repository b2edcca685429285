// The host's part: starts the game in the engine's order, registers the scenes and turns typed commands
// into input and frames. Tests drive it the same way.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public class GamePlayer
    {
        public bool Quit => Application.quitRequested;

        public GamePlayer(string assetsDir, string dataDir)
        {
            Application.SetPaths(assetsDir, dataDir);
        }

        public void Start(string firstScene = "LevelSelect")
        {
            SceneBuilders.RegisterAll();
            Engine.Start(firstScene, typeof(Main).Assembly);
            SceneManager.sceneLoaded += (scene, mode) => sceneLoads++;
            Engine.Step();
        }

        int sceneLoads;
        // One frame, and one more when it loaded a scene, so the new scene has run its first frame.
        void Frame()
        {
            int before = sceneLoads;
            Engine.Step();
            if (sceneLoads != before) Engine.Step();
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // Runs one command; input commands apply to the next frame and run it. Returns what to print.
        public string Run(string line)
        {
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            string[] args = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "frames": for (int i = int.Parse(arg); i > 0; i--) Frame(); return "";
                case "key":
                    Input.PressKey(Key(arg)); Frame(); Input.ReleaseKey(Key(arg)); return "";
                case "hold": Input.PressKey(Key(arg)); break;
                case "release": Input.ReleaseKey(Key(arg)); break;
                case "tile":
                    EventSystem.PointAt(null);
                    Input.SetMousePosition(ScreenOf(Utility.GridToWorld(F(args[0]), F(args[1]))));
                    break;
                case "point":
                    EventSystem.PointAt(null);
                    Input.SetMousePosition(ScreenOf(FindObject(arg).transform.position));
                    break;
                case "screen": EventSystem.PointAt(null); Input.SetMousePosition(new Vector3(F(args[0]), F(args[1]), 0)); break;
                case "down": Input.PressMouse(args.Length > 0 ? int.Parse(args[0]) : 0); break;
                case "up": Input.ReleaseMouse(args.Length > 0 ? int.Parse(args[0]) : 0); break;
                case "scroll": Input.Scroll(F(arg)); break;
                case "ui": EventSystem.PointAt(FindObject(arg)); break;
                case "click": EventSystem.Click(FindObject(arg)); break;
                case "set": Set(args[0], arg.Substring(args[0].Length).Trim()); break;
                case "focus": Engine.SetFocus(arg != "off"); break;
                case "add":
                    Type type = typeof(Main).Assembly.GetTypes().FirstOrDefault(t => t.Name == arg && typeof(Component).IsAssignableFrom(t))
                        ?? throw new ArgumentException($"no component type {arg}");
                    new GameObject(arg).AddComponent(type);
                    break;
                case "scene": SceneManager.LoadScene(arg); break;
                case "dump": return Dump.Scene(arg.Length > 0 ? FindObject(arg) : null);
                case "quit": Application.Quit(); return "";
                default: throw new ArgumentException($"unknown command {parts[0]}");
            }
            Frame();
            return "";
        }

        static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        static Vector3 ScreenOf(Vector3 world)
        {
            Camera cam = Camera.main ?? throw new InvalidOperationException("no main camera");
            Vector3 s = cam.WorldToScreenPoint(world);
            return new Vector3(s.x, s.y, 0);
        }

        // An active object by name or path (Parent/Child), else an inactive one.
        public static GameObject FindObject(string name)
        {
            // NAME#N: the Nth (from 1) active object of that name, in the order dump lists them.
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth))
                return SceneManager.GetActiveScene().GetRootGameObjects().Concat(SceneManager.GetDontDestroyOnLoadRoots()).SelectMany(Listed)
                    .Where(g => g.name == name.Substring(0, hash)).ElementAtOrDefault(nth - 1) ?? throw new ArgumentException($"no object {name}");
            GameObject found = GameObject.Find(name);
            if (found != null) return found;
            string leaf = name.Split('/').Last();
            found = Resources.FindObjectsOfTypeAll<Transform>().Select(t => t.gameObject)
                .Where(g => g.scene.IsValid()).FirstOrDefault(g => g.name == leaf && (leaf == name || PathOf(g).EndsWith(name)));
            return found ?? throw new ArgumentException($"no object named {name}");
        }
        static System.Collections.Generic.IEnumerable<GameObject> Listed(GameObject go) => go.activeInHierarchy
            ? go.transform.Cast<Transform>().SelectMany(t => Listed(t.gameObject)).Prepend(go) : Enumerable.Empty<GameObject>();
        public static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        static void Set(string name, string value)
        {
            GameObject go = FindObject(name);
            if (go.GetComponent<Slider>() is Slider slider) slider.value = F(value);
            else if (go.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = int.Parse(value);
            else if (go.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = value == "on" || value == "true" || value == "1";
            else if (go.GetComponent<InputField>() is InputField input) input.text = value;
            else if (go.GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField tmpInput) tmpInput.text = value;
            else throw new ArgumentException($"{name} has no slider, dropdown, toggle or input field");
        }
    }
}
