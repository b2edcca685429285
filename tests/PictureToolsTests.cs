// The developer picture makers run from the player: food and machine photobooths, mainline thumbnails.
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PictureToolsTests
{
    // Runs frames until the tool's object has cleaned itself up; true if photo mode's roll was seen.
    static bool RunUntilGone(GamePlayer game, string name)
    {
        bool rolled = false;
        for (int i = 0; i < 5000 && GameObject.Find(name) != null; i++) { game.Run("frames 1"); rolled |= Billboard.PhotoModeRollDegrees == 145f; }
        Assert.Null(GameObject.Find(name));
        return rolled;
    }

    // Read off disk: Resources.Load keeps the copy it loaded before the run, as the game's editor notes.
    static void AssertPictures(string folder, string[] names)
    {
        Assert.NotEmpty(names);
        foreach (string name in names)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(Path.Combine(Application.dataPath, "Resources", folder, name + ".png")));
            Assert.Equal((name, 512, 512), (name, texture.width, texture.height));
        }
    }

    [Fact]
    public void FoodPhotoboothWritesOnePicturePerItem()
    {
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay", copyAssets: true);
        game.Run("add FoodPhotoboothTrigger");
        RunUntilGone(game, "FoodPhotoboothTrigger");
        AssertPictures("2D/ItemArt", ItemManager.ItemType.GetAll().Select(t => t.GetName().Replace(" ", "")).ToArray());
    }

    [Fact]
    public void F3InGameplayWritesOnePicturePerMachineButTheConveyor()
    {
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay", copyAssets: true);
        Vector3 pivot = GameObject.Find("CameraPivotYaw").transform.position;
        game.Run("key F3");
        game.Run("key F3");
        RunUntilGone(game, "MachinePhotobooth");
        Assert.Equal(pivot, GameObject.Find("CameraPivotYaw").transform.position);
        var types = MachineManager.MachineType.MachineTypes.Values.Distinct().Where(t => t != MachineManager.MachineType.CONVEYOR).ToArray();
        AssertPictures("2D/MachineArt", types.Select(t => t.GetName().Replace(" ", "")).ToArray());
        Assert.False(File.Exists(Path.Combine(Application.dataPath, "Resources", "2D", "MachineArt", MachineManager.MachineType.CONVEYOR.GetName() + ".png")));
    }

    [Fact]
    public void ThumbnailsForEveryMainlineLevelThenBackToTheMap()
    {
        var game = TestGame.Start("LevelSelect", copyAssets: true);
        game.Run("add MainlineThumbnailTrigger");
        Assert.True(RunUntilGone(game, "MainlineThumbnailTrigger"));
        game.Run("frames 1");
        Assert.Equal(("LevelSelect", 0f), (SceneManager.GetActiveScene().name, Billboard.PhotoModeRollDegrees));
        string[] names = Enumerable.Range(1, LevelInfo.GetLevelCount() - 1).Select(LevelInfo.GetLevelName).ToArray();
        AssertPictures("Levels/Thumbnails", names.Concat(names.Select(n => n + " - Blurred")).ToArray());
        // The map, built again on the return, shows them on its nodes.
        string map = game.Run("dump");
        Assert.All(names, n => Assert.Matches($@"Picture .*\[sprite {n}( - Blurred)?\]", map));
    }
}
