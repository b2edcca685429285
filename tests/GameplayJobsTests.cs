// The Gameplay scene's jobs as a user drives them with the player's commands: opening a level, drawing and erasing belts,
// dragging machines, playing, winning, undo/redo/restart, side buttons, the time traveler, and faith-plate landings.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using Xunit;

public class GameplayJobsTests
{
    const string L1 = "tile 2 4;down;tile 3 4;tile 3 5;tile 5 5;tile 5 4;tile 6 4;up", L2 = "tile 1 6;down;tile 6 6;tile 6 3;up",
        L3 = "tile 0 0;down;tile 1 0;tile 1 2;tile 2 2;up", L4 = "tile 0 3;down;tile 6 3;up;tile 2 0;down;tile 2 3;up",
        L5 = "tile 0 3;down;tile 4 3;up;tile 1 0;down;tile 1 3;up;tile 4 4;down;tile 4 6;up;tile 4 2;down;tile 4 0;up";

    // A fresh game on `scene`, with level `level` (or a level blueprint of its own, as the editor's Play loads one) to open.
    static GamePlayer Start(string scene, int level = 1, string blueprint = null)
    {
        Main.lastLoadedLevel = blueprint == null ? level : LevelInfo.CustomLevelId;
        Main.lastLoadedLevelTimeTraveler = false;
        LevelInfo.editorLevelLoad = blueprint != null;
        LevelInfo.editorLevelBlueprint = blueprint == null ? null : LevelInfo.LevelBlueprint.UnserializeLevelJson(blueprint);
        return TestGame.Start(scene);
    }

    // Runs the commands (separated by ';') and returns what the last one printed.
    static string Run(GamePlayer game, string commands) => commands.Split(';').Aggregate("", (_, command) => game.Run(command));

    // Runs frames until the dump shows what is looked for (at most 20 s of game time) and returns that dump.
    static string Until(GamePlayer game, Func<string, bool> seen)
    {
        string dump = game.Run("dump");
        for (int i = 0; i < 240 && !seen(dump); i++) dump = Run(game, "frames 5;dump");
        Assert.True(seen(dump), dump);
        return dump;
    }

    // The lines of the dump under the top-level object that starts with `head`.
    static string Block(string dump, string head) => Regex.Match(dump, "^" + Regex.Escape(head) + ".*\n(?: .*\n)*", RegexOptions.Multiline).Value;

    // What the board holds, "Type x y Direction" sorted.
    static string[] Board() => LevelInfo.GetPlacedMachines().Select(m => $"{m.GetName()} {m.GetX()} {m.GetY()} {m.GetDirection().GetName()}").OrderBy(s => s).ToArray();
    static string Belts() => string.Join("|", Board().Where(s => s.StartsWith("Conveyor ")).Select(s => s.Substring(9)));

    static string Saved() => File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")).Replace("\\u0022", "\"");
    static string Node(string dump, int id) => Regex.Match(dump, $@"^  Level {id} .*\n.*\n +(\w+) ", RegexOptions.Multiline).Groups[1].Value;

    static void Win(GamePlayer game, string solution)
    {
        Run(game, solution + ";key Space");
        Assert.Contains("WinMenu", Until(game, d => LevelInfo.GetSatisfied()));
    }

    [Fact]
    public void TheMapOpensALevelByItsTileOrItsNodeAndQuitOrEscapeGoBack()
    {
        var game = Start("LevelSelect");
        ProgressMeownager.UnlockAllLevels();
        string leap = Run(game, "scene LevelSelect;click B (3);dump");
        Assert.StartsWith("scene Gameplay", leap);
        Assert.Contains("LameFaithPlate(Clone) (-2.5, 0, 0)", leap);
        Assert.StartsWith("scene LevelSelect", Run(game, "key Space;frames 30;click QuitButton;dump"));
        string hot = Run(game, "point Level 2;down;up;dump");
        Assert.Contains("Oven(Clone) (0, 2, 0)", hot);
        Assert.Contains("HeatSorter(Clone) (2, 2, 0)", hot);
        Assert.StartsWith("scene LevelSelect", Run(game, "key Escape;dump"));
    }

    [Fact]
    public void BeltsFaceTheClickedQuadrantFollowADragCutCornersFollowTheShiftPathAndRightDragErasesThem()
    {
        var game = Start("Gameplay", 1);
        Assert.Contains("Conveyor(Clone) (3, -3, 0)\n  Rotate (3, -3, 0) rot(-0, 0, 90)", Run(game, "tile 7 1.3;down;up;dump"));
        Run(game, "tile 0 7;down;tile 2 7;tile 2 8;up");
        Run(game, "hold LeftShift;tile 3 4;down;tile 5 4");
        Assert.Equal("0 7 Right|1 7 Right|2 7 Up|2 8 Up|3 4 Up|3 5 Right|4 5 Right|5 4 Up|5 5 Down|7 1 Up", Belts());
        Run(game, "tile 5 6.3;up;release LeftShift");
        Run(game, "tile 3 3;down;tile 4 3;tile 4 2;up");
        Run(game, "tile 0 7;down 1;tile 2 7;up 1");
        Assert.Equal("2 8 Up|3 2 Right|3 3 Down|3 4 Up|3 5 Right|4 2 Right|4 5 Right|5 5 Up|5 6 Up|7 1 Up", Belts());
        // Released on the crate it was dragged into, the last belt runs into it; a click on the left of a drag's end belt
        // turns that belt left.
        Run(game, "tile 5 2;down;tile 5 3;tile 4 3;up;tile 0 0;down;tile 1 0;tile 2 0;up;tile 1.7 0;down;up");
        Assert.Contains("Conveyor 5 3 Left", Board());
        Assert.Contains("Conveyor 2 0 Left", Board());
    }

    [Fact]
    public void AMachineDraggedOntoBeltsReplacesThemABlockedDropSlidesBackAndUndoRedoMoveIt()
    {
        var game = Start("Gameplay", 2);
        Run(game, "tile 3 4;down;tile 5 4;up");
        Assert.Contains("cursor hand_open", Run(game, "tile 4 6;dump"));
        Assert.Contains("cursor hand_closed", Run(game, "down;tile 4 4;dump"));
        Run(game, "up;frames 30");
        string[] moved = Board();
        Assert.Contains("Oven 4 4 Right", moved);
        Assert.DoesNotContain("Conveyor 4 4 Right", moved);
        Assert.Contains("Oven(Clone) (-0, 0, -0)", Run(game, "tile 4 4;down;tile 1 6;up;frames 30;dump"));
        Assert.Equal(moved, Board());
        Run(game, "key Z");
        Assert.Contains("Oven 4 6 Right", Board());
        Assert.Contains("Conveyor 4 4 Right", Board());
        Run(game, "key Y");
        Assert.Equal(moved, Board());
    }

    [Fact]
    public void PlayingSendsFoodThroughEachMachineToTheCustomersAndStoppingRestoresTheBoard()
    {
        // A belt into a crate: the sushi rides it and stops there; stopping puts the board back as it was.
        var game = Start("Gameplay", 1);
        Run(game, "tile 2 4;down;tile 3 4;up;click PlayButton");
        Assert.Contains("PlayButton (60, 960, 0) [image PauseIcon]", Until(game, d => Block(d, "Conveyor(Clone) (-1, 0, 0)").Contains("Sushi")));
        string stuck = Run(game, "frames 150;dump");
        Assert.Contains("Sushi", Block(stuck, "Conveyor(Clone) (-1, 0, 0)"));
        Assert.DoesNotContain("Food", Block(stuck, "Crate(Clone) (0, 0, 0)"));
        string stopped = Run(game, "key Space;dump");
        Assert.DoesNotContain("Food", Block(stopped, "Conveyor(Clone)"));
        Assert.Contains("Sushi", Block(stopped, "Dispenser(Clone)"));
        Assert.Contains("PlayButton (60, 960, 0) [image PlayIcon]", stopped);

        // Hot Plate, started with Enter: raw sashimi cooks in the oven, the sorter sends it out of its hot side, the cat eats it.
        game = Start("Gameplay", 2);
        Run(game, L2 + ";key Return");
        Until(game, d => Block(d, "Oven(Clone)").Contains("CookedSashimi"));
        Until(game, d => Block(d, "Conveyor(Clone) (2, 1, 0)").Contains("CookedSashimi"));
        Assert.DoesNotContain("WordBubble", Block(Until(game, d => d.Contains("WinMenu")), "Customer(Clone)"));

        // Leap of Faith: the gelato flies off the faith plate over the crate, slides on the ice, and flies again.
        game = Start("Gameplay", 3);
        Run(game, L3 + ";key Space");
        Until(game, d => Regex.IsMatch(Block(d, "LameFaithPlate(Clone)"), @"Food\(Clone\) \([-\d.]+, 0, -0\.[4-9]"));
        Until(game, d => Block(d, "Ice(Clone)").Contains("Gelato"));
        Until(game, d => d.Contains("WinMenu"));

        // Mix and Match: sashimi and rice make nigiri in the combiner. What it held in one run is gone in the next:
        // rice alone (after a run of sashimi alone) makes nothing.
        game = Start("Gameplay", 4);
        Run(game, L4 + ";click PlayButton");
        Until(game, d => Block(d, "Combiner(Clone)").Contains("Nigiri"));
        Assert.DoesNotContain("WordBubble", Block(Until(game, d => d.Contains("WinMenu")), "Customer(Clone)"));
        Run(game, "click ReplayButton;tile 0 3;down;tile 4 3;up;key Space");
        Until(game, d => Block(d, "Combiner(Clone)").Contains("RawSashimi"));
        Run(game, "frames 60;key Space;tile 1 3;down 1;tile 2 3;up 1;tile 2 0;down;tile 2 3;tile 3 3;up;key Space");
        Until(game, d => Block(d, "Combiner(Clone)").Contains("Rice"));
        string riceOnly = Run(game, "frames 300;dump");
        Assert.DoesNotMatch(@"\n +Nigiri \(", riceOnly);
        Assert.DoesNotContain("WinMenu", riceOnly);

        // Fork in the Road: the toggler sends the watermelons up and down in turn, so both cats get one.
        game = Start("Gameplay", 5);
        Run(game, L5 + ";key Space");
        bool up = false, down = false;
        Until(game, d => (up |= Block(d, "Conveyor(Clone) (0.5, 1, 0)").Contains("Watermelon")) & (down |= Block(d, "Conveyor(Clone) (0.5, -1, 0)").Contains("Watermelon")));
        Assert.DoesNotContain("WordBubble", Until(game, d => d.Contains("WinMenu")));
    }

    [Fact]
    public void AWinIsSavedAndTheWinMenuButtonsAndKeysReplayGoOnOrGoBackToTheMapWhereTheNextLevelsOpen()
    {
        var game = Start("LevelSelect");
        Run(game, "frames 20;click B (1)");
        Win(game, L1);
        Assert.Contains("\"FirstOrder\":\"NormalDone\"", Saved());
        foreach (string replay in new[] { "key R", "click ReplayButton" })
        {
            string again = Run(game, replay + ";dump");
            Assert.DoesNotContain("WinMenu", again);
            Assert.DoesNotContain("Conveyor(Clone)", again);
            Assert.Contains("Dispenser(Clone) (-2, 0, 0)", again);
            Win(game, L1);
        }
        string map = Run(game, "key Escape;dump");
        Assert.Equal(new[] { "Completed", "Locked", "Locked" }, new[] { 1, 2, 3 }.Select(id => Node(map, id)));
        Assert.Contains("FlashSound", Run(game, "frames 10;dump"));
        map = Run(game, "frames 20;dump");
        Assert.Equal(new[] { "Completed", "Unlocked", "Locked" }, new[] { 1, 2, 3 }.Select(id => Node(map, id)));
        Assert.Contains("Picture (-4.5, 0, 0) [sprite HotPlate]\n          UnlockFlash ", map);
        Assert.DoesNotContain("UnlockFlash", Run(game, "frames 90;dump"));
        Assert.Matches(@"B \(1\) .*colour\(0.55,0.85,0.55,1\)", map);
        Assert.Matches(@"B \(2\) .*\[image none\] \[button\]", map);
        Run(game, "click B (2)");
        Win(game, L2);
        Assert.Contains("LameFaithPlate(Clone)", Run(game, "key Space;dump"));
        Win(game, L3);
        Assert.Contains("Combiner(Clone)", Run(game, "click NextLevelButton;dump"));
        Win(game, L4);
        Assert.StartsWith("scene LevelSelect", Run(game, "click MenuButton;dump"));
        Assert.Contains("\"MixAndMatch\":\"NormalDone\"", Saved());
    }

    [Fact]
    public void EditsUndoAndRedoByKeysAndButtonsRestartIsOneUndoableStepSpeedTogglesAndEscapeStopsThenLeaves()
    {
        var game = Start("Gameplay", 1);
        Run(game, "tile 0 7;down;tile 2 7;up");
        string line = Belts();
        Run(game, "tile 1 7;down 1;tile 2 7;up 1");
        string erased = Belts();
        Assert.Equal("0 7 Right", erased);
        Run(game, "key Z");
        Assert.Equal(line, Belts());
        Run(game, "click UndoButton");
        Assert.Equal("", Belts());
        Run(game, "key Y");
        Assert.Equal(line, Belts());
        Run(game, "hold LeftShift;key Z;release LeftShift");
        Assert.Equal(erased, Belts());
        Run(game, "click UndoButton;click RedoButton");
        Assert.Equal(erased, Belts());
        foreach (string restart in new[] { "key R", "click RestartButton" })
        {
            Run(game, restart);
            Assert.Equal("", Belts());
            Run(game, restart == "key R" ? "key Z" : "click UndoButton");
            Assert.Equal(erased, Belts());
        }
        Assert.Contains("Text (60, 480, 0) [text \"2×\"]", Run(game, "click SpeedButton;dump SpeedButton"));
        Assert.Equal(2f, TimeManager.speedMultiplier);
        Assert.Contains("[text \"1×\"]", Run(game, "click SpeedButton;dump SpeedButton"));
        string stopped = Run(game, "key Space;frames 40;key Escape;dump");
        Assert.StartsWith("scene Gameplay", stopped);
        Assert.Contains("PlayButton (60, 960, 0) [image PlayIcon]", stopped);
        Assert.StartsWith("scene LevelSelect", Run(game, "key Escape;dump"));
    }

    [Fact]
    public void SideButtonsShowTooltipsSettingsOpenTheCatMeowsTheCarRocksAndLosingFocusPauses()
    {
        var game = Start("Gameplay", 1);
        Assert.Contains("TooltipText (78, 21, 0) [text \"Play (Space)\"]", Run(game, "ui PlayButton;dump TooltipCanvas"));
        Assert.Contains("[text \"Pause (Space)\"]", Run(game, "key Space;dump TooltipCanvas"));
        Assert.Contains("[text \"Trash Level (R)\"]", Run(game, "key Space;ui RestartButton;dump TooltipCanvas"));
        Assert.Contains("[text \"Speed up\"]", Run(game, "ui SpeedButton;dump TooltipCanvas"));
        Assert.Contains("SettingsMenu (960, 540, 0)", Run(game, "click SettingsButton;dump Canvas"));
        Assert.DoesNotContain("SettingsMenu", Run(game, "set MasterVolumeSlider 0.5;set SFXVolumeSlider 0.6;click BackButton;dump Canvas"));
        Assert.Matches(@"Cat .*\[audio none volume 1, last one-shot meow\d at 0.3\]", Run(game, "point Cat;down;up;dump Cat"));
        Assert.Contains("Car (-7.5, 1.5, -0.5) rot(-0, 8, 0)", Run(game, "point Car;down;up;dump Car"));
        Assert.Contains("PauseMenu", Run(game, "focus off;focus on;dump Canvas"));
        Assert.DoesNotContain("PauseMenu", Run(game, "click ResumeButton;dump Canvas"));
    }

    [Fact]
    public void AfterAWinWithoutTheTimeTravelerTheHourglassOpensTheLevelWithHimAndThatWinIsRecorded()
    {
        var game = Start("LevelSelect");
        foreach (int id in new[] { 1, 2, 3, 4 }) ProgressMeownager.SetLevelCompleted(id, ProgressMeownager.CompletedState.NormalDone);
        Assert.DoesNotContain("HourGlassButton", Run(game, "scene LevelSelect;frames 20;dump"));
        Assert.DoesNotContain("TimeTravelerChilling", Run(game, "click B (5);dump"));
        Win(game, L5);
        Assert.Contains("\"ForkInTheRoad\":\"TimeTravelerNeeded\"", Saved());
        Assert.Matches(@"B \(5\) .*\n.*\n +TimeTraveler\(Clone\) .*\n +HourGlassButton ", Run(game, "key Escape;frames 20;dump"));
        Assert.Contains("TimeTravelerChilling(Clone) (2.5, 2, 0)", Run(game, "click HourGlassButton;dump"));
        Win(game, L5);
        Assert.Contains("\"ForkInTheRoad\":\"TimeTravelerDone\"", Saved());
    }

    // Levels of the test's own, loaded as the editor's Play loads one: a faith plate throws a gelato over a crate onto a
    // heat sorter (cold side up, to the cat), or onto a combiner that needs it and the sushi from a belt to make pizza.
    const string Thrown = "{'width': 5, 'height': 3, 'boundingBoxes': [{'x1': 0, 'y1': 0, 'x2': 4, 'y2': 2}], 'machineBlueprints': [" +
        "{'type': 'Dispenser', 'x': 0, 'y': 1, 'direction': 'Right', 'itemType': 'Gelato'}, {'type': 'Lame Faith Plate', 'x': 1, 'y': 1, 'direction': 'Right'}, ";
    const string OntoSorter = Thrown + "{'type': 'Crate', 'x': 2, 'y': 1}, {'type': 'Heat Sorter', 'x': 3, 'y': 1, 'direction': 'Right', " +
        "'directionTemperatures': ['Hot', 'Null', 'Cold']}, {'type': 'Customer', 'x': 3, 'y': 2, 'direction': 'Up', 'itemType': 'Gelato'}]}";
    const string OntoCombiner = Thrown + "{'type': 'Dispenser', 'x': 2, 'y': 0, 'direction': 'Up', 'itemType': 'Sushi'}, {'type': 'Combiner', 'x': 3, " +
        "'y': 1, 'direction': 'Right', 'ingredientTypes': ['Gelato', 'Sushi'], 'outputType': 'Pizza'}, {'type': 'Customer', 'x': 4, 'y': 1, 'direction': 'Right', 'itemType': 'Pizza'}]}";

    [Fact]
    public void AThrownItemIsSortedByTheSorterAndCountedByTheCombinerWhoseRecipeOutlivesADragAndItsUndo()
    {
        try
        {
            var game = Start("Gameplay", blueprint: OntoSorter);
            Run(game, "key Space");
            Assert.DoesNotContain("WordBubble", Block(Until(game, d => d.Contains("WinMenu")), "Customer(Clone)"));
            game = Start("Gameplay", blueprint: OntoCombiner);
            Run(game, "tile 3 1;down;tile 3 2;up;frames 30");
            Assert.Contains("Combiner 3 2 Right", Board());
            Run(game, "key Z;tile 2.3 1;down;up;key Space");
            Until(game, d => Regex.IsMatch(d, @"\n +Pizza \("));
            Until(game, d => d.Contains("WinMenu"));
        }
        finally { LevelInfo.editorLevelLoad = false; }
    }
}
