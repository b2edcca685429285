// The game's levels: each one in LevelOrder loads with its machines, and each is won by a short solution.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
    [Fact]
    public void EveryLevelLoadsWithItsMachinesAndNoMissingAsset()
    {
        var logs = new List<string>();
        // Every message except a plain Log is kept, so warnings, errors, asserts and exceptions,
        // such as a missing asset, fail the test.
        Action<string, string, LogType> log = (message, stack, type) => { if (type != LogType.Log) logs.Add(type + ": " + message); };
        Application.logMessageReceived += log;
        try
        {
            // Each machine type must have a prefab.
            Assert.All(MachineManager.MachineType.MachineTypes.Values, type => Assert.NotNull(type.GetPrefab()));
            // Id 0 is the editor's empty 9x9 level, which is why the loop below starts at 1.
            var editor = LevelInfo.LevelBlueprint.UnserializeLevel(0);
            Assert.Equal((9, 9, 0), (editor.GetWidth(), editor.GetHeight(), editor.GetMachineBlueprints().Count));
            int count = LevelInfo.GetLevelCount();
            // More than five levels means ids 1..5, which the solutions below use, all exist.
            Assert.True(count > 5);
            for (int id = 1; id < count; id++)
                foreach (bool timeTraveler in new[] { false, true })
                {
                    var blueprints = LevelInfo.LevelBlueprint.UnserializeLevel(id).GetMachineBlueprints();
                    Main.lastLoadedLevel = id;
                    Main.lastLoadedLevelTimeTraveler = timeTraveler;
                    TestGame.Start("Gameplay");
                    Assert.Equal("Gameplay", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                    // Without the time traveler, blueprints carrying a "timeTraveler" key are
                    // skipped; with him, all are placed. For example, 6 blueprints with one keyed
                    // expect 5 and then 6.
                    Assert.Equal(blueprints.Count(b => timeTraveler || !b.ContainsKey("timeTraveler")), LevelInfo.GetPlacedMachines().Count);
                }
        }
        finally { Application.logMessageReceived -= log; Main.lastLoadedLevelTimeTraveler = false; }
        Assert.Empty(logs);
    }

    // Belts drawn as a player draws them (tile, down, drag over tiles, up), then the level is played.
    [Theory]
    [InlineData(1, "tile 2 4;down;tile 3 4;tile 3 5;tile 5 5;tile 5 4;tile 6 4;up")]
    [InlineData(2, "tile 1 6;down;tile 6 6;tile 6 3;up")]
    [InlineData(3, "tile 0 0;down;tile 1 0;tile 1 2;tile 2 2;up")]
    [InlineData(4, "tile 0 3;down;tile 6 3;up;tile 2 0;down;tile 2 3;up")]
    [InlineData(5, "tile 0 3;down;tile 4 3;up;tile 1 0;down;tile 1 3;up;tile 4 4;down;tile 4 6;up;tile 4 2;down;tile 4 0;up")]
    public void EachLevelIsWonByItsSolution(int id, string solution)
    {
        Main.lastLoadedLevel = id;
        var game = TestGame.Start("Gameplay");
        foreach (string command in solution.Split(';')) game.Run(command);
        game.Run("key Space");
        // The loop polls at most 60 × 10 = 600 frames for a win.
        for (int i = 0; i < 60 && !LevelInfo.GetSatisfied(); i++) game.Run("frames 10");
        bool won = LevelInfo.GetSatisfied();
        string dump = game.Run("dump");
        // The dump is the failure message, showing the board when no win came.
        Assert.True(won, dump);
        Assert.Contains("WinMenu", dump);
    }

    // Raw sashimi led around the oven reaches the sorter at room temperature, which has no open side: it stays at its centre.
    [Fact]
    public void AnItemWithNoOpenSorterSideStaysInTheSorter()
    {
        var logs = new List<string>();
        Action<string, string, LogType> log = (message, stack, type) => { if (type != LogType.Log) logs.Add(type + ": " + message); };
        Main.lastLoadedLevel = 2;
        var game = TestGame.Start("Gameplay");
        // The handler is attached only after the level loads, so only messages logged during play
        // are counted.
        Application.logMessageReceived += log;
        try
        {
            foreach (string command in "tile 1 6;down;tile 2 6;tile 2 7;tile 5 7;tile 5 6;tile 6 6;up;key Space;frames 300".Split(';')) game.Run(command);
        }
        finally { Application.logMessageReceived -= log; }
        Assert.Empty(logs);
        string sorter = game.Run("dump HeatSorter(Clone)");
        Assert.Contains("RawSashimi", sorter);
        // The backreferences require the food's x and y to equal the sorter's own.
        Assert.Matches(@"(?m)^HeatSorter\(Clone\) \(([-\d.]+), ([-\d.]+), [\s\S]*\n +Food\(Clone\) \(\1, \2, ", sorter); // at its centre
        Assert.False(LevelInfo.GetSatisfied());
    }
}
