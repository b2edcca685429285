using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the designer's <see cref="ColorObjectTable"/> into the index colors the outline post
/// process identifies surfaces by. Every table color claims a 9-bit slot in bake order, and its
/// index color encodes that slot:
/// <c>r = (slot &amp; 255) / 255, g = (slot &gt;&gt; 8) / 255, b = 0, a = 1</c>,
/// so slot 300 is (44/255, 1/255, 0, 1). Both channels hold whole bytes, which an 8-bit target
/// stores exactly; the shader reads the slot back as <c>round(r * 255) + 256 * round(g * 255)</c>.
///
/// The table is loaded from Resources/ColorObjectTable and baked on the first index-color lookup,
/// so callers that find no bake yet simply retry later.
/// </summary>
public static class OutlineColorTableBinder
{
    /// <summary>
    /// 9 bits of slot. The per-slot shader arrays always have this length, since Unity fixes a
    /// global array's size the first time it is set.
    /// </summary>
    public const int SlotCount = 512;

    // Matches the asset's default file name in ColorObjectTable's CreateAssetMenu.
    private const string TableResourcePath = "ColorObjectTable";

    // Per-slot data for the outline shader, indexed by slot. Colors are (r, g, b, a); params are
    // (outline group, blend-set mask, ignore normal edges 0/1, 1 when the slot is in use).
    private static readonly int s_SlotMappedColors = Shader.PropertyToID("_OutlineSlotMappedColors");
    private static readonly int s_SlotOutlineColors = Shader.PropertyToID("_OutlineSlotOutlineColors");
    private static readonly int s_SlotParams = Shader.PropertyToID("_OutlineSlotParams");

    // Keyed by exact color: Color's Equals compares the floats exactly, unlike its == operator.
    private static readonly Dictionary<Color, Color> _indexColorByAuthored = new();
    private static readonly Dictionary<Color, Material> _materialByIndexColor = new();
    // Survives re-bakes, so a companion material whose color has left the table is still known.
    private static readonly Dictionary<Material, Color> _authoredColorByMaterial = new();

    private static bool _missingTableReported;

    /// <summary>
    /// 0 until the first bake, then 1, 2, ... wrapping back to 1, so it is never -1.
    /// </summary>
    public static int BakeGeneration { get; private set; }

    /// <summary>
    /// Gives every color of the table, folders back to back in list order, the next slot and its
    /// index color, and publishes the per-slot data as global shader arrays. Slot order is also the
    /// shader's edge tie-break priority: the lower slot wins. Colors past the 512th get no slot.
    /// </summary>
    public static void Bake(ColorObjectTable table)
    {
        var mappedColors = new Vector4[SlotCount];
        var outlineColors = new Vector4[SlotCount];
        var slotParams = new Vector4[SlotCount];
        _indexColorByAuthored.Clear();

        int slot = 0;
        foreach (var entry in EntriesInBakeOrder(table))
        {
            if (slot == SlotCount)
            {
                Debug.LogWarning("OutlineColorTableBinder: Bake(): the table has more than " + SlotCount + " colors; the rest get no index color.");
                break;
            }

            // A repeated color keeps its earlier slot for lookups; the later entry still uses up
            // its own.
            if (!_indexColorByAuthored.ContainsKey(entry.color))
            {
                _indexColorByAuthored.Add(entry.color, SlotToIndexColor(slot));
            }

            mappedColors[slot] = ToVector(entry.mappedColor);
            outlineColors[slot] = ToVector(entry.outlineColor);
            // The mask is cut to MaxBlendSets (24) bits, the most a float holds exactly.
            int blendSets = entry.blendSets & ((1 << ColorObjectTable.MaxBlendSets) - 1);
            slotParams[slot] = new Vector4(entry.outlineGroup, blendSets, entry.ignoreNormalEdges ? 1f : 0f, 1f);
            slot++;
        }

        Shader.SetGlobalVectorArray(s_SlotMappedColors, mappedColors);
        Shader.SetGlobalVectorArray(s_SlotOutlineColors, outlineColors);
        Shader.SetGlobalVectorArray(s_SlotParams, slotParams);

        BakeGeneration = BakeGeneration == int.MaxValue ? 1 : BakeGeneration + 1;
    }

    /// <summary>
    /// Exact match against the colors of the last bake; bakes the table first if nothing has been
    /// baked yet.
    /// </summary>
    public static bool TryGetIndexColor(Color authored, out Color index)
    {
        EnsureBaked();
        return _indexColorByAuthored.TryGetValue(authored, out index);
    }

    /// <summary>
    /// The authored color last recorded for a material that <see cref="GetIndexColorMaterial"/>
    /// handed out; false for any other material.
    /// </summary>
    public static bool TryGetSourceColor(Material material, out Color authored)
    {
        authored = default;
        return material != null && _authoredColorByMaterial.TryGetValue(material, out authored);
    }

    /// <summary>
    /// One shared <c>Custom/FlatColor</c> material per index color, so every renderer of a color
    /// batches on the same object. It records <paramref name="authored"/> for
    /// <see cref="TryGetSourceColor"/>.
    /// </summary>
    public static Material GetIndexColorMaterial(Color index, Color authored)
    {
        // The null check also catches a cached material that something destroyed.
        if (!_materialByIndexColor.TryGetValue(index, out var material) || material == null)
        {
            int slot = Mathf.RoundToInt(index.r * 255f) + 256 * Mathf.RoundToInt(index.g * 255f);
            material = new Material(Shader.Find("Custom/FlatColor"))
            {
                name = "FlatColor Index " + slot,
                hideFlags = HideFlags.HideAndDontSave,
            };
            material.color = index;
            _materialByIndexColor[index] = material;
        }
        _authoredColorByMaterial[material] = authored;
        return material;
    }

    private static void EnsureBaked()
    {
        if (BakeGeneration != 0) return;

        var table = Resources.Load<ColorObjectTable>(TableResourcePath);
        if (table == null)
        {
            // Reported once: the lookups retry every frame.
            if (!_missingTableReported)
            {
                _missingTableReported = true;
                Debug.LogError("OutlineColorTableBinder: EnsureBaked(): no ColorObjectTable at Resources/" + TableResourcePath + ".");
            }
            return;
        }
        Bake(table);
    }

    // Folders or lists missing from the asset are skipped rather than failing the bake.
    private static IEnumerable<ColorEntry> EntriesInBakeOrder(ColorObjectTable table)
    {
        if (table.folders == null) yield break;
        foreach (var folder in table.folders)
        {
            if (folder == null || folder.colors == null) continue;
            foreach (var entry in folder.colors)
            {
                if (entry != null) yield return entry;
            }
        }
    }

    private static Color SlotToIndexColor(int slot)
    {
        return new Color((slot & 255) / 255f, (slot >> 8) / 255f, 0f, 1f);
    }

    private static Vector4 ToVector(Color color)
    {
        return new Vector4(color.r, color.g, color.b, color.a);
    }
}
