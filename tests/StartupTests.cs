// The game started as the player starts it opens on the level map.
using System.Text.RegularExpressions;
using Xunit;

public class StartupTests
{
    [Fact]
    public void StartShowsTheMapWithTheFirstLevelOpenAndTheRestLocked()
    {
        var game = TestGame.Start();
        game.Run("frames 30");
        string dump = game.Run("dump");

        Assert.StartsWith("scene LevelSelect", dump);
        int count = LevelInfo.GetLevelCount();
        Assert.True(count > 2);
        // Node ids run from 1 up to one below GetLevelCount.
        for (int id = 1; id < count; id++)
        {
            // The pattern takes a node's lines in order: its state, the Picture sprite, an
            // optional UnlockFlash, the number text, then the "Day N - name" caption.
            Match node = Regex.Match(dump, $@"^  Level {id} \(.*\n.*\n +(\w+) .*\n +Picture .*\[sprite ([^\]]+)\]\n(?: +UnlockFlash .*\n)? +NumberAnchor .*\[text ""{id}""\]\n +Text .*\[text ""Day {id} - ([^""]+)""\]", RegexOptions.Multiline);
            Assert.True(node.Success, $"node {id} not shown:\n{dump}");
            Assert.Equal(id == 1 ? "Unlocked" : "Locked", node.Groups[1].Value);
            // Only level 1 shows its clear thumbnail; locked levels show the " - Blurred" sprite.
            Assert.Equal(LevelInfo.GetLevelName(id) + (id == 1 ? "" : " - Blurred"), node.Groups[2].Value);
            // The caption's name must match the name in that level's blueprint.
            Assert.Equal(LevelInfo.LevelBlueprint.UnserializeLevel(id).name, node.Groups[3].Value);
        }
    }
}
