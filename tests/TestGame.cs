// Starts the game in-process as the player does, on a fresh data folder (and, when asked, a copy of Assets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    public static readonly string RepoRoot = Path.GetFullPath(typeof(TestGame).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value);

    public static string NewTempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // A fresh engine and data folder; copyAssets for tests that write into Assets.
    public static GamePlayer Start(string scene = "LevelSelect", bool copyAssets = false, string dataDir = null)
    {
        Engine.Reset();
        ResetGameStatics();
        string assets = Path.Combine(RepoRoot, "Assets");
        if (copyAssets)
        {
            string copy = Path.Combine(NewTempDir(), "Assets");
            CopyDir(assets, copy);
            assets = copy;
        }
        var game = new GamePlayer(assets, dataDir ?? NewTempDir());
        game.Start(scene);
        return game;
    }

    // The game's statics that a new process starts fresh (caches, once-only hooks, saved views, clocks),
    // put back to their values from before the first start.
    static readonly Type[] freshPerProcess = { typeof(ProgressMeownager), typeof(CursorManager), typeof(LevelSelectCameraPan), typeof(OutlineColorTableBinder), typeof(TimeManager), typeof(OverlayManager.UIStateMachine), typeof(WorldLevelGraph) };
    static Dictionary<FieldInfo, object> pristine;
    [ModuleInitializer]
    internal static void SnapshotGameStatics()
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (Type t in freshPerProcess) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        pristine = freshPerProcess.SelectMany(t => t.GetFields(statics)).Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));
    }
    static void ResetGameStatics()
    {
        foreach (var (field, value) in pristine) field.SetValue(null, value);
    }

    static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (string d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
    }
}
