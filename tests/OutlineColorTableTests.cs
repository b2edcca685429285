/*
 * Tests that baking a ColorObjectTable gives each authored colour an index slot, read back from an
 * index colour's red and green channels. Baking also changes a bake generation counter and
 * publishes per-slot values in the global vector array _OutlineSlotParams. A second test follows
 * an authored colour to a cached companion material carrying its index colour, and from that
 * material back to the authored colour.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class OutlineColorTableTests
{
    /// <summary>
    /// Colour, mapped colour and outline are the same for every entry except the colour itself, so
    /// entries differ only by authored colour.
    /// </summary>
    static ColorEntry Entry(Color c) => new ColorEntry { color = c, mappedColor = c, outlineColor = Color.black };

    [Fact]
    public void SlotsFollowTheFoldersInListOrderAndEarlierEntriesWinARepeatedColour()
    {
        TestGame.Start();
        var a = new Color(0.1f, 0.2f, 0.3f); var b = new Color(0.4f, 0.5f, 0.6f); var c = new Color(0.7f, 0.8f, 0.9f);
        var table = ScriptableObject.CreateInstance<ColorObjectTable>();
        table.folders = new List<ColorEntryFolder>
        {
            new ColorEntryFolder { colors = new List<ColorEntry> { Entry(a), Entry(b) } },
            new ColorEntryFolder { colors = new List<ColorEntry> { Entry(a), Entry(c) } },
        };
        // Read before baking, so the test can see that Bake moved the counter.
        int before = OutlineColorTableBinder.BakeGeneration;
        OutlineColorTableBinder.Bake(table);

        Assert.NotEqual(before, OutlineColorTableBinder.BakeGeneration);
        Assert.NotEqual(-1, OutlineColorTableBinder.BakeGeneration);
        int Slot(Color authored)
        {
            Assert.True(OutlineColorTableBinder.TryGetIndexColor(authored, out Color index));
            // The slot is the red byte plus 256 times the green byte: red 3/255 and green 0 decode
            // to slot 3.
            return Mathf.RoundToInt(index.r * 255f) + 256 * Mathf.RoundToInt(index.g * 255f);
        }
        // Slots count entries across folders in list order: a, b, a, c take 0 to 3, and the
        // repeated a keeps slot 0, so c sits at 3 and nothing resolves to slot 2.
        Assert.Equal(new[] { 0, 1, 3 }, new[] { Slot(a), Slot(b), Slot(c) });
        // A blue of 0.31 against a's 0.3 does not match.
        Assert.False(OutlineColorTableBinder.TryGetIndexColor(new Color(0.1f, 0.2f, 0.31f), out _));
        Vector4[] parameters = Shader.GetGlobalVectorArray("_OutlineSlotParams");
        // Slot 3, the last of the four entries, has w 1; slot 4, past them, has w 0.
        Assert.Equal(1f, parameters[3].w);
        Assert.Equal(0f, parameters[4].w);
    }

    [Fact]
    public void AnAuthoredColourGoesToItsIndexMaterialAndBack()
    {
        TestGame.Start();
        Material floor = Resources.Load<Material>("3D/Materials/Floor");
        // If the Floor material does not load, a fixed colour stands in for it.
        Color authored = floor != null ? floor.color : new Color(0.8f, 0.76f, 0.7f);
        OutlineColorTableBinder.Bake(Resources.Load<ColorObjectTable>("ColorObjectTable"));

        Assert.True(OutlineColorTableBinder.TryGetIndexColor(authored, out Color index));
        Material companion = OutlineColorTableBinder.GetIndexColorMaterial(index, authored);
        // The same index and authored pair returns the same material instance.
        Assert.Same(companion, OutlineColorTableBinder.GetIndexColorMaterial(index, authored));
        Assert.Equal(index, companion.color);
        Assert.True(OutlineColorTableBinder.TryGetSourceColor(companion, out Color back));
        Assert.Equal(authored, back);
        // A material not made by GetIndexColorMaterial gives no source colour.
        Assert.False(OutlineColorTableBinder.TryGetSourceColor(floor ?? new Material(Shader.Find("Standard")), out _));
    }
}
