// Stand-in for the Unity engine (not the engine): scenes. A scene is a name that the host registered with a
// builder; loading one destroys what DontDestroyOnLoad did not keep, builds the new one and raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handle;
        internal Scene(int handle) => this.handle = handle;
        public string name
        {
            get => SceneManager.names.TryGetValue(handle, out string n) ? n : null;
            set { if (IsValid()) SceneManager.names[handle] = value; }
        }
        public bool IsValid() => handle != 0 && SceneManager.names.ContainsKey(handle);
        public bool isLoaded => IsValid();
        public int buildIndex => SceneManager.BuildIndex(name);
        public GameObject[] GetRootGameObjects() { int h = handle; return Engine.LiveRoots().Where(g => g.sceneHandle == h).ToArray(); }
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.handle == rhs.handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.handle != rhs.handle;
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<(string name, AsyncOperation op, int frame)> pending = new List<(string, AsyncOperation, int)>();
        static int nextHandle = 2;
        static int activeHandle;
        internal static Scene dontDestroyScene => new Scene(-1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        public static int sceneCount => names.Keys.Count(h => h > 0);
        public static int sceneCountInBuildSettings => builders.Count;

        // Host API: the scenes a build holds, in build order.
        public static void RegisterScene(string sceneName, Action build) => builders[sceneName] = build;
        internal static int BuildIndex(string sceneName) => builders.Keys.ToList().IndexOf(sceneName);

        public static Scene GetActiveScene()
        {
            if (activeHandle == 0) { activeHandle = 1; names[1] = "Untitled"; names[-1] = "DontDestroyOnLoad"; }
            return new Scene(activeHandle);
        }
        public static bool SetActiveScene(Scene scene) { if (!scene.IsValid()) return false; activeHandle = scene.handle; return true; }
        public static Scene GetSceneByName(string sceneName) => new Scene(names.FirstOrDefault(p => p.Value == sceneName && p.Key > 0).Key);
        internal static Scene GetSceneByHandle(int handle) => new Scene(handle);
        public static GameObject[] GetDontDestroyOnLoadRoots() => dontDestroyScene.GetRootGameObjects();

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored here: every load replaces the active scene, unlike Unity, where
        /// Additive keeps the scenes already loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Engine.InFrame) { LoadSceneNow(sceneName); return; }
            pending.Add((sceneName, null, -1));
        }
        public static void LoadScene(int buildIndex) => LoadScene(builders.Keys.ElementAt(buildIndex));
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored here too, so an Additive async load also replaces the active scene,
        /// unlike Unity.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, op, Time.frameCount));
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go.MoveToScene(scene);
        }

        // A LoadScene asked for during a frame happens after it; LoadSceneAsync after the next one.
        internal static void RunPendingLoads()
        {
            while (true)
            {
                int i = pending.FindIndex(p => p.op == null || Time.frameCount > p.frame);
                if (i < 0) return;
                var p = pending[i];
                pending.RemoveAt(i);
                LoadSceneNow(p.name);
                p.op?.Finish();
            }
        }

        public static void LoadSceneNow(string sceneName)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Scene old = GetActiveScene();
            foreach (GameObject root in Engine.LiveRoots())
                if (root.sceneHandle > 0) Engine.DestroyGameObject(root);
            Engine.FlushDestroys();
            names.Remove(old.handle);
            sceneUnloaded?.Invoke(old);
            int handle = nextHandle++;
            names[handle] = sceneName;
            activeHandle = handle;
            activeSceneChanged?.Invoke(old, new Scene(handle));
            Time.SceneLoaded();
            Engine.BeginDefer();
            try { build(); }
            finally { Engine.EndDefer(); }
            // Always reports Single, even when Additive was asked for.
            sceneLoaded?.Invoke(new Scene(handle), LoadSceneMode.Single);
        }

        internal static void ResetState()
        {
            names.Clear(); pending.Clear(); activeHandle = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
