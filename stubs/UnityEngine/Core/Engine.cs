// Stand-in for the Unity engine (not the engine): the engine's own loop. It keeps the objects, sends the
// MonoBehaviour messages by name, runs coroutines and frames. The host (player/, tests/) drives it through
// Engine.Start and Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> allGameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static bool creatingAsset;
        static int deferDepth;
        static readonly List<Behaviour> deferred = new List<Behaviour>();
        static readonly List<(Object obj, float when)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        public static bool InFrame { get; private set; }

        // ---- host API ----
        // Runs the engine's start-up order: BeforeSceneLoad hooks, the first scene, then the other hooks.
        public static void Start(string firstScene, params Assembly[] gameAssemblies)
        {
            RunInitializers(gameAssemblies, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadSceneNow(firstScene);
            RunInitializers(gameAssemblies, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void RunInitializers(Assembly[] assemblies, RuntimeInitializeLoadType when)
        {
            foreach (Assembly asm in assemblies)
                foreach (Type type in asm.GetTypes())
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr == null) continue;
                        // The four early load types all run in this one pass, in the order the
                        // types and methods are listed; Unity runs SubsystemRegistration,
                        // AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad as
                        // separate phases in that order.
                        bool before = attr.loadType == RuntimeInitializeLoadType.BeforeSceneLoad || attr.loadType == RuntimeInitializeLoadType.SubsystemRegistration || attr.loadType == RuntimeInitializeLoadType.AfterAssembliesLoaded || attr.loadType == RuntimeInitializeLoadType.BeforeSplashScreen;
                        if (before == (when == RuntimeInitializeLoadType.BeforeSceneLoad)) Call(null, m, Array.Empty<object>());
                    }
        }

        // One frame of game time (1/60 s).
        public static void Step()
        {
            InFrame = true;
            try
            {
                Time.BeginFrame();
                Input.BeginFrame();
                Rendering.RenderState.BeginFrame();
                EventSystems.EventSystem.ProcessFrame();
                RunStarts();
                // No FixedUpdate or physics step is sent anywhere in the frame; Unity calls
                // FixedUpdate at its fixed timestep, zero or more times before Update.
                ForEachActive("Update");
                ResumeCoroutines(false);
                LowLevel.PlayerLoop.RunCustomSystems();
                ForEachActive("LateUpdate");
                Rendering.RenderState.Render();
                GUI.BeginFrame();
                // OnGUI is sent once per frame; Unity sends it once per GUI event, so at least a
                // layout pass and a repaint pass each frame.
                ForEachActive("OnGUI");
                ResumeCoroutines(true);
                RunPendingDestroys(false);
                Input.EndFrame();
            }
            finally { InFrame = false; }
            SceneManager.RunPendingLoads();
        }


        // OnApplicationFocus / OnApplicationPause, as the host's window gains or loses focus.
        public static void SetFocus(bool focused)
        {
            Application.focused = focused;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.isActiveAndEnabled)
                {
                    Invoke(b, "OnApplicationFocus", focused);
                    Invoke(b, "OnApplicationPause", !focused);
                }
        }

        // Forgets every object and the engine's own state, for a fresh start in the same process.
        public static void Reset()
        {
            foreach (GameObject go in allGameObjects.ToArray()) if (go.IsLive) DestroyGameObject(go);
            allGameObjects.Clear(); behaviours.Clear(); deferred.Clear(); pendingDestroys.Clear(); deferDepth = 0;
            SceneManager.ResetState();
            Resources.ResetCache();
            Time.ResetState();
            Input.ResetState();
            PlayerPrefs.ResetCache();
            LowLevel.PlayerLoop.ResetState();
            Application.ResetState();
            Screen.ResetState();
            Rendering.RenderState.ResetState();
            EventSystems.EventSystem.ResetState();
        }

        // Awake/OnEnable of everything created inside wait until the outermost EndDefer (a scene build, an Instantiate).
        public static void BeginDefer() => deferDepth++;
        public static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var list = deferred.ToList();
            deferred.Clear();
            foreach (Behaviour b in list) if (b && b.gameObject.IsLive && b.gameObject.activeInHierarchy) Wake(b);
        }

        // ---- objects ----
        internal static IEnumerable<GameObject> LiveGameObjects() => allGameObjects.Where(g => !g.destroyed && g.IsLive).ToList();
        internal static IEnumerable<GameObject> LiveRoots() => allGameObjects.Where(g => !g.destroyed && g.transform.parent == null && g.sceneHandle != 0).ToList();
        internal static IEnumerable<T> SceneObjects<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (Component c in go.components) if (c is T t && !Object.IsNull(c)) list.Add(t);
            }
            return list;
        }
        internal static IEnumerable<T> AllObjects<T>() where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in allGameObjects.Where(g => !g.destroyed).ToList())
            {
                if (go is T g) list.Add(g);
                foreach (Component c in go.components) if (c is T t && !Object.IsNull(c)) list.Add(t);
            }
            return list;
        }

        internal static bool NeedsRectTransform(Type t)
        {
            for (Type b = t; b != null; b = b.BaseType)
                if (b.Namespace == "UnityEngine.UI" || b.Namespace == "TMPro" && b.Name != "TextMeshPro" || b.Name == "Canvas") return true;
            return false;
        }

        internal static Dictionary<GameObject, bool> ActiveStates(GameObject go)
        {
            var states = new Dictionary<GameObject, bool>();
            Walk(go, g => states[g] = g.IsLive && g.activeInHierarchy);
            return states;
        }
        static void Walk(GameObject go, Action<GameObject> visit)
        {
            visit(go);
            foreach (Transform c in go.transform.children.ToList()) Walk(c.gameObject, visit);
        }

        internal static void Reconcile(GameObject go, Dictionary<GameObject, bool> before)
        {
            Walk(go, g =>
            {
                if (g.destroyed) return;
                bool now = g.IsLive && g.activeInHierarchy;
                before.TryGetValue(g, out bool was);
                if (now == was) return;
                foreach (Component c in g.components.ToList())
                {
                    if (!(c is Behaviour b) || Object.IsNull(c)) continue;
                    if (now) { if (deferDepth > 0) deferred.Add(b); else Wake(b); }
                    else Sleep(b, true);
                }
            });
        }

        static void Wake(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy || !b.gameObject.IsLive) return;
            if (!b.awoken) { b.awoken = true; Invoke(b, "Awake"); }
            if (b && b.enabled && !b.enableCalled && b.gameObject.activeInHierarchy) { b.enableCalled = true; Invoke(b, "OnEnable"); }
        }
        static void Sleep(Behaviour b, bool stopCoroutines)
        {
            if (b.enableCalled) { b.enableCalled = false; Invoke(b, "OnDisable"); }
            if (stopCoroutines && b is MonoBehaviour m) m.StopAllCoroutines();
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour m) behaviours.Add(m);
            if (c is Behaviour b && c.gameObject.IsLive && c.gameObject.activeInHierarchy)
            {
                if (deferDepth > 0) deferred.Add(b); else Wake(b);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.IsLive || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) { if (deferDepth > 0) deferred.Add(b); else Wake(b); }
            else Sleep(b, false);
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            if (!InFrame && when <= Time.time && !(obj is GameObject || obj is Component)) { obj.DestroyNow(); return; }
            pendingDestroys.Add((obj, when));
        }
        static void RunPendingDestroys(bool all)
        {
            var due = pendingDestroys.Where(p => all || p.when <= Time.time).ToList();
            foreach (var p in due) { pendingDestroys.Remove(p); if (!Object.IsNull(p.obj)) p.obj.DestroyNow(); }
        }
        public static void FlushDestroys() => RunPendingDestroys(true);

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            var subtree = new List<GameObject>();
            Walk(go, subtree.Add);
            if (go.IsLive)
            {
                foreach (GameObject g in subtree) foreach (Component c in g.components.ToList()) if (c is Behaviour b) Sleep(b, true);
                foreach (GameObject g in subtree)
                    foreach (Component c in g.components.ToList())
                        if (c is MonoBehaviour m && m.awoken) Invoke(m, "OnDestroy");
            }
            go.transform.parent?.children.Remove(go.transform);
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.components) { c.destroyed = true; if (c is MonoBehaviour m) behaviours.Remove(m); }
                g.destroyed = true;
                allGameObjects.Remove(g);
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Transform) { DestroyGameObject(c.gameObject); return; }
            if (c is Behaviour b && c.gameObject.IsLive)
            {
                Sleep(b, true);
                if (b is MonoBehaviour m && m.awoken) Invoke(m, "OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            if (c is MonoBehaviour mb) behaviours.Remove(mb);
        }

        // ---- messages ----
        static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            if (messageCache.TryGetValue((type, message), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount);
            return messageCache[(type, message)] = found;
        }

        public static object Invoke(Object target, string message, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), message, args.Length);
            if (m == null) return null;
            object result = Call(target, m, args);
            // Any message whose method returns an IEnumerator is started as a coroutine, whatever
            // the message is; Unity does this only for Start and some event messages, not for
            // Awake or Update.
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb) mb.StartCoroutine(routine);
            return result;
        }

        static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b && !b.started && b.awoken && b.isActiveAndEnabled && b.gameObject.IsLive)
                    {
                        b.started = true; any = true;
                        Invoke(b, "Start");
                    }
            }
        }

        static void ForEachActive(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.started && b.isActiveAndEnabled && b.gameObject.IsLive) Invoke(b, message);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.coroutines.Count > 0)
                    foreach (Coroutine c in b.coroutines.ToArray())
                        if (c.ReadyToResume(endOfFrame)) c.Step();
        }
    }
}
