// The level map driven as a user drives it: where it opens (frontier), node states, hover, pan, zoom, return.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Starts as a new process makes them, and the built player run as a process of its own.
public static class NewGame
{
    // `dotnet Player.dll --data DIR` from the repository root, the commands typed on its input; returns what it printed.
    public static string Play(string data, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = TestGame.RepoRoot, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--data", data }) start.ArgumentList.Add(arg);
        using Process player = Process.Start(start);
        var errors = player.StandardError.ReadToEndAsync();
        player.StandardInput.Write(string.Join("\n", commands) + "\n");
        player.StandardInput.Close();
        string output = player.StandardOutput.ReadToEnd();
        Assert.True(player.WaitForExit(60000));
        Assert.Equal("", errors.Result);
        return output;
    }

    // A map node's lines, and the state it shows: Locked, Unlocked or Completed.
    public static string Node(string dump, int id) => Regex.Match(dump, $@"^  Level {id} .*\n(?:    .*\n)*", RegexOptions.Multiline).Value;
    public static string NodeState(string dump, int id) => Regex.Match(Node(dump, id), @"^      (\w+) ", RegexOptions.Multiline).Groups[1].Value;
    // The parts shown in this order (a name, then its value...).
    public static void InOrder(string text, params string[] parts) => Assert.Matches(string.Join(@"[\s\S]*?", Array.ConvertAll(parts, Regex.Escape)), text);
    public static string Camera(string dump) => Regex.Match(dump, @"^Main Camera \(.*?\)(?: \[camera ortho size [\d.]+\])?", RegexOptions.Multiline).Value;
}

public class MapTests
{

    [Fact]
    public void FreshSaveOpensOnLevelOneWithItsRevealAndAfterTwoWinsANewStartOpensOnLevelThree()
    {
        var game = TestGame.Start();
        string first = game.Run("dump");
        Assert.StartsWith("Main Camera (-7.5, 0, -10)", NewGame.Camera(first));
        Assert.Equal("Locked", NewGame.NodeState(first, 1));
        game.Run("frames 7");
        Assert.Contains("\nFlashSound ", game.Run("dump"));
        game.Run("frames 10");
        Assert.Equal("Unlocked", NewGame.NodeState(game.Run("dump"), 1));

        ProgressMeownager.SetLevelCompleted(1, ProgressMeownager.CompletedState.NormalDone);
        ProgressMeownager.SetLevelCompleted(2, ProgressMeownager.CompletedState.NormalDone);
        string again = NewGame.Play(Application.persistentDataPath, "dump");
        Assert.StartsWith("Main Camera (-1.5, 0, -10)", NewGame.Camera(again));
        Assert.Equal(new[] { "Completed", "Completed", "Unlocked", "Locked", "Locked" }, Array.ConvertAll(new[] { 1, 2, 3, 4, 5 }, id => NewGame.NodeState(again, id)));
        Assert.DoesNotContain("FlashSound", again);
        Assert.Matches(@"B \(1\) .*colour\(0.55,0.85,0.55,1\)", again);
        Assert.Matches(@"B \(3\) [^\n]*\[image none\]", again);
        Assert.Matches(@"B \(4\) .*colour\(0.35,0.35,0.35,1\)", again);
    }

    // Levels 4 and 5 rewired as a branch off level 1 (chain 1-2-3): the open chain level wins over the further branch one.
    [Fact]
    public void ABranchOffTheChainIsTheFrontierOnlyWhenNoChainLevelIsOpen()
    {
        var game = TestGame.Start("InfoScene");
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> branch = (scene, mode) =>
        {
            if (scene.name != "LevelSelect") return;
            LevelNode Node(int id) => GameObject.Find($"Level {id}").GetComponent<LevelNode>();
            Node(3).ConnectedNodes.Remove(Node(4));
            Node(4).ConnectedNodes[0] = Node(1);
            Node(1).ConnectedNodes.Add(Node(4));
        };
        SceneManager.sceneLoaded += branch;
        foreach (int id in new[] { 1, 4 }) ProgressMeownager.SetLevelCompleted(id, ProgressMeownager.CompletedState.NormalDone);
        game.Run("scene LevelSelect");
        string dump = game.Run("dump");
        Assert.StartsWith("Main Camera (-4.5, 0, -10)", NewGame.Camera(dump));
        Assert.Equal(new[] { "Completed", "Unlocked", "Locked", "Completed", "Unlocked" }, Array.ConvertAll(new[] { 1, 2, 3, 4, 5 }, id => NewGame.NodeState(dump, id)));
        NewGame.InOrder(NewGame.Node(dump, 5), "NumberAnchor", "[text \"?\"]", "[text \"Day ? - Fork in the Road\"]");

        foreach (int id in new[] { 2, 3 }) ProgressMeownager.SetLevelCompleted(id, ProgressMeownager.CompletedState.NormalDone);
        game.Run("scene InfoScene");
        LevelSelectCameraPan.ForgetSavedPosition();
        game.Run("scene LevelSelect");
        Assert.StartsWith("Main Camera (4.5, 0, -10)", NewGame.Camera(game.Run("dump")));
        SceneManager.sceneLoaded -= branch;
        game.Run("scene LevelSelect");   // the map's static next-level cache, back to the built map's
    }

    // Run as its own process on a fresh save: the cursor manager hooks the player loop once per process.
    [Fact]
    public void HoverDragAndScrollWorkWithinTheUnlockedAreaAndTheViewIsKeptOnReturn()
    {
        string[] dumps = Regex.Split(NewGame.Play(TestGame.NewTempDir(), "frames 20", "point Level 2", "frames 30", "dump", "point Level 1", "frames 30", "dump",
            "screen 960 900", "frames 30", "dump", "screen 960 540", "down", "screen 700 400", "screen 100 100", "up", "dump", "point Level 1", "down", "screen 1900 1000", "dump", "point Level 1", "up",
            "screen 960 540", "scroll -10", "frames 60", "dump", "scroll 10", "frames 60", "dump", "ui B (2)", "dump", "ui B (1)", "dump", "click InfoButton", "key Escape", "dump",
            "point Level 1", "down", "up", "dump"), "^scene ", RegexOptions.Multiline);
        Assert.Contains("  Level 2 (-4.5, 0, 0) <LevelNode>\n    Rotate (-4.5, 0, 0)\n", dumps[1]);
        Assert.Contains("\ncursor cursor_none\n", dumps[1]);
        Assert.Contains("    Rotate (-7.5, 0, 0) rot(-0, 0, 5.98)\n", dumps[2]);
        Assert.Contains("\ncursor hand_point\n", dumps[2]);
        Assert.Contains("    Rotate (-7.5, 0, 0)\n", dumps[3]);
        Assert.Contains("\ncursor cursor_none\n", dumps[3]);

        // Only level 1 is open: the view's centre stays within a unit of it, whichever way it is dragged; a drag is no click.
        Assert.Equal("Main Camera (-6.5, 1, -10) [camera ortho size 5]", NewGame.Camera(dumps[4]));
        Assert.Equal("Main Camera (-8.5, -1, -10) [camera ortho size 5]", NewGame.Camera(dumps[5]));
        Assert.StartsWith("LevelSelect\n", dumps[6]);
        Assert.EndsWith("[camera ortho size 7.5]", NewGame.Camera(dumps[6]));
        Assert.EndsWith("[camera ortho size 4]", NewGame.Camera(dumps[7]));

        // A tile shows the selector and the hand only when its level is open.
        Assert.Contains("\ncursor cursor_none\n", dumps[8]);
        Assert.DoesNotContain("\n  Selector ", dumps[8]);
        Assert.Contains("\n  Selector (400, 160, 0)", dumps[9]);
        Assert.Contains("\ncursor hand_point\n", dumps[9]);
        Assert.Equal(NewGame.Camera(dumps[7]), NewGame.Camera(dumps[10]));
        Assert.StartsWith("Gameplay\n", dumps[11]);
        Assert.DoesNotContain("MenuMusic (", dumps[11]);
        Assert.Contains("Loaded level 1,", dumps[10]);
    }
}
