// Stand-in for the Unity engine (not the engine): the player loop. Its Update phase holds
// ScriptRunBehaviourUpdate; systems inserted with SetPlayerLoop get their updateDelegate every frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.PlayerLoop
{
    public struct Initialization { }
    public struct EarlyUpdate { }
    public struct FixedUpdate { }
    public struct PreUpdate { }
    public struct Update { public struct ScriptRunBehaviourUpdate { } }
    public struct PreLateUpdate { public struct ScriptRunBehaviourLateUpdate { } }
    public struct PostLateUpdate { }
}

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
        public IntPtr updateFunction;
        public IntPtr loopConditionFunction;
        public override string ToString() => type?.Name ?? "";
    }

    public static class PlayerLoop
    {
        static PlayerLoopSystem? current;

        static PlayerLoopSystem Phase(Type phase, params Type[] subs)
        {
            var list = new PlayerLoopSystem[subs.Length];
            for (int i = 0; i < subs.Length; i++) list[i] = new PlayerLoopSystem { type = subs[i] };
            return new PlayerLoopSystem { type = phase, subSystemList = list };
        }

        /// <summary>
        /// Only Update and PreLateUpdate get a subsystem in this stub, and no subsystem has a
        /// delegate, while Unity fills every phase with many engine systems.
        /// </summary>
        public static PlayerLoopSystem GetDefaultPlayerLoop() => new PlayerLoopSystem
        {
            subSystemList = new[]
            {
                Phase(typeof(UnityEngine.PlayerLoop.Initialization)),
                Phase(typeof(UnityEngine.PlayerLoop.EarlyUpdate)),
                Phase(typeof(UnityEngine.PlayerLoop.FixedUpdate)),
                Phase(typeof(UnityEngine.PlayerLoop.PreUpdate)),
                Phase(typeof(UnityEngine.PlayerLoop.Update), typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate)),
                Phase(typeof(UnityEngine.PlayerLoop.PreLateUpdate), typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate)),
                Phase(typeof(UnityEngine.PlayerLoop.PostLateUpdate)),
            }
        };
        public static PlayerLoopSystem GetCurrentPlayerLoop() => current ?? GetDefaultPlayerLoop();
        public static void SetPlayerLoop(PlayerLoopSystem loop) => current = loop;

        // Calls every delegate that the game put into the loop (the engine's own systems have none here).
        internal static void RunCustomSystems()
        {
            if (current == null) return;
            var calls = new List<PlayerLoopSystem.UpdateFunction>();
            // Every delegate in the stored tree is called in one depth-first pass, whatever phase
            // holds it, while Unity calls each one at its own place in the loop.
            Collect(current.Value, calls);
            foreach (var call in calls)
            {
                try { call(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
        static void Collect(PlayerLoopSystem system, List<PlayerLoopSystem.UpdateFunction> calls)
        {
            if (system.updateDelegate != null) calls.Add(system.updateDelegate);
            if (system.subSystemList != null) foreach (var sub in system.subSystemList) Collect(sub, calls);
        }
        internal static void ResetState() => current = null;
    }
}
