using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;

/// <summary>
/// Cursor textures are loaded lazily; each entry stays null until SetCursor first uses its key,
/// then holds the loaded texture. Every key here also needs an entry in cursorOffsets or SetCursor
/// throws.
/// </summary>
public static class CursorManager {
    static Dictionary<string, Texture2D> cursorTextures = new Dictionary<string, Texture2D>{
        {"cursor_disabled", null},
        {"cursor_none", null},

        {"hand_closed", null},
        {"hand_open", null},
        {"hand_point", null},
    };

    // Hotspot offsets passed to Cursor.SetCursor for each cursor texture.
    static Dictionary<string, Vector2> cursorOffsets = new Dictionary<string, Vector2>{
        {"cursor_disabled", new Vector2(10, 2.5f)},
        {"cursor_none", new Vector2(10, 2.5f)},

        {"hand_closed", new Vector2(15, 2.5f)},
        {"hand_open", new Vector2(15, 2.5f)},
        {"hand_point", new Vector2(15, 2.5f)},
    };

    static bool initialized = false;

    static string requestedCursor = "cursor_none";
    static string appliedCursor;

    // does not work if initialized as a MonoBehaviour in a prefab
    [RuntimeInitializeOnLoadMethod]
    static void Init() {
        // Guards against inserting the update system into the player loop twice, which would run
        // Update twice per frame.
        if (initialized)
            return;

        initialized = true;

        var loop = PlayerLoop.GetCurrentPlayerLoop();

        // The custom system is nested inside the Update phase, so that phase must be located among
        // the top-level subsystems first.
        int updateIndex = Array.FindIndex(loop.subSystemList, s => s.type == typeof(UnityEngine.PlayerLoop.Update));
        if (updateIndex < 0) {
            Debug.LogError("CursorManager: couldn't find the Update phase in the player loop (Unity internals may have changed) — cursor updates won't run.");
            return;
        }
        var subsystems = loop.subSystemList[updateIndex].subSystemList.ToList();

        var managerSystem = new PlayerLoopSystem {
            type = typeof(CursorManager),
            updateDelegate = Update
        };

        // ScriptRunBehaviourUpdate runs Update() on MonoBehaviours; ours runs right after it so the requests made there in the same frame get applied.
        int scriptIndex = subsystems.FindIndex(s => s.type == typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate));
        if (scriptIndex < 0) {
            Debug.LogError("CursorManager: couldn't find ScriptRunBehaviourUpdate in the player loop (Unity internals may have changed) — cursor updates won't run.");
            return;
        }

        // Inserting after the script update phase means a request made in any MonoBehaviour Update
        // is applied in the same frame rather than the next.
        subsystems.Insert(scriptIndex + 1, managerSystem);
        // The list is a copy, so it must be written back into the loop and the loop re-set for the
        // change to take effect.
        loop.subSystemList[updateIndex].subSystemList = subsystems.ToArray();

        PlayerLoop.SetPlayerLoop(loop);
    }

    static void Update() {
        UpdateCursor();

        // Reset the request at the end of each frame to cursor_none; consumers call
        // RequestCursor every frame they control the cursor, so cursor_none is the
        // fallback for frames when nobody asks for anything specific.
        requestedCursor = "cursor_none";
    }

    static void UpdateCursor() {
        if (!Application.isFocused) {
            // Forget what we last applied; when focus returns the requested cursor gets
            // re-imposed.
            appliedCursor = null;
            return;
        }

        // Cursor.SetCursor is only called when the request changes, not every frame.
        if (requestedCursor == appliedCursor) {
            return;
        }

        SetCursor(requestedCursor);
        appliedCursor = requestedCursor;
    }

    public static void RequestCursor(string name) {
        requestedCursor = name;
    }

    /// <summary>
    /// Unknown keys fall back to cursor_none, so an unregistered name never indexes the
    /// dictionaries with a missing key.
    /// </summary>
    public static void SetCursor(string key) {
        if (!cursorTextures.ContainsKey(key)) {
            Debug.LogWarning($"CursorManager: no cursor registered for key '{key}', falling back to cursor_none.");
            key = "cursor_none";
        }

        if (cursorTextures[key] == null) {
            cursorTextures[key] = Resources.Load<Texture2D>($"UI/Cursors/{key}");
        }

        // On macOS player and editor the cursor is always forced to software rendering; other
        // platforms let Unity choose.
        bool usesSoftwareCursor = Application.platform == RuntimePlatform.OSXPlayer
                               || Application.platform == RuntimePlatform.OSXEditor;

        Cursor.SetCursor(cursorTextures[key], cursorOffsets[key], usesSoftwareCursor ? CursorMode.ForceSoftware : CursorMode.Auto);
    }
}
