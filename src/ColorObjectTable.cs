/*
 * Defines a designer-edited asset that lists the colors the outline system recognizes, grouped
 * into folders, plus the names of the blend sets those colors can join. The table owns a list of
 * folders and each folder owns a list of entries, so every entry's bake position comes from
 * walking folders and then colors in order. Each entry links an authored tag color to the color it
 * displays as, the color of its outlines, and rules that exempt certain color pairs from
 * color-difference edges. The blend-set names list defines the slots that each entry's blend-set
 * mask refers to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Designer-authored palette of the colors the outline system should recognize
/// and how each should appear/outline in the final render.
///
/// Colors are grouped into <see cref="ColorEntryFolder"/>s purely as an
/// organizational aid for the inspector. Bake order is every folder's colors
/// back to back, top to bottom.
///
/// Per-color settings live on <see cref="ColorEntry"/>; the names of the blend
/// sets a color can opt into are kept in <see cref="blendSetNames"/>.
/// </summary>
[CreateAssetMenu(menuName = "Roystan/Color Object Table", fileName = "ColorObjectTable")]
public sealed class ColorObjectTable : ScriptableObject
{
    /// <summary>
    /// Upper bound on blend sets, matching a mask stored in one int where slot n is bit n; for
    /// example, belonging to slots 0 and 2 gives a mask of 1 + 4 = 5. Nothing shown here enforces
    /// this limit on blendSetNames.
    /// </summary>
    public const int MaxBlendSets = 24;

    /// <summary>
    /// A new asset starts with one folder holding one red entry, so it is usable before any
    /// editing.
    /// </summary>
    [Tooltip("Folders exist purely to organize this list in the inspector — bake order is every folder's colors back to back, top to bottom, and matters twice over: it's the order colors claim their 9-bit index slot (there are 512 of them; each folder/color is otherwise independent), and it's each color's edge tie-break priority (see OutlineColorTableBinder.Bake) — earlier in the list always wins a same-depth tie against later.")]
    public List<ColorEntryFolder> folders = new List<ColorEntryFolder>()
    {
        new ColorEntryFolder
        {
            // This default label and the one on the field below are display text only; nothing
            // shown here looks them up.
            label = "Folder",
            colors = new List<ColorEntry>()
            {
                new ColorEntry
                {
                    // Color and mappedColor are both red, so this entry renders unchanged, and its
                    // outline is red at half intensity.
                    color = Color.red,
                    mappedColor = Color.red,
                    outlineColor = new Color(0.5f, 0f, 0f)
                }
            }
        }
    };

    /// <summary>
    /// Starts empty, so by default no entry is in any blend set. A name inserted mid-list would
    /// shift the slot, and therefore the membership bit, of every later name.
    /// </summary>
    [Tooltip("Names for the Blend Sets each color can opt into. Two different colors that share any Blend Set don't get a color-difference outline against each other, while still outlining normally against every other color. Colors store set membership by slot position, so this list only renames or grows/shrinks at the end — it never reorders.")]
    public List<string> blendSetNames = new List<string>();
}

/// <summary>
/// Marks an int field as a blend-set bitmask for inspector drawing.
/// </summary>
public sealed class BlendSetMaskAttribute : PropertyAttribute
{
}

/// <summary>
/// Serializable so that Unity stores folders inline inside the table asset rather than as separate
/// objects.
/// </summary>
[Serializable]
public sealed class ColorEntryFolder
{
    /// <summary>
    /// Only used to label the group in the inspector; it plays no part in matching or baking.
    /// </summary>
    public string label = "Folder";
    /// <summary>
    /// The position of each entry in this list, after the colors of all earlier folders, sets its
    /// index slot and its tie-break priority.
    /// </summary>
    public List<ColorEntry> colors = new List<ColorEntry>();
}

/// <summary>
/// Serializable so entries are stored inline within their folder's list.
/// </summary>
[Serializable]
public sealed class ColorEntry
{
    /// <summary>
    /// Data saved under the field name isDecoration still loads into this field. The default is 0,
    /// so entries start in the shared group.
    /// </summary>
    [Tooltip("Colors whose outline group numbers differ don't get a color-difference outline against each other (a depth or normal edge between them still draws one) — use for texture-only detail painted onto a surface that shouldn't seam against the surface itself. Colors that share a group number, including the default 0, still outline against each other normally.")]
    [FormerlySerializedAs("isDecoration")]
    public int outlineGroup;

    /// <summary>
    /// Defaults to 0, meaning no set membership; the BlendSetMask attribute marks the field so it
    /// is drawn as a mask instead of a plain number.
    /// </summary>
    [Tooltip("Named sets (defined at the top of this table) this color belongs to. Two different colors sharing any set don't get a color-difference outline against each other — a depth edge still draws, and a normal edge still draws unless Ignore Normal Edges is on for either side. Unlike Outline Group, this only exempts the colors in the set from each other; each still outlines normally against every color outside it.")]
    [BlendSetMask]
    public int blendSets;

    /// <summary>
    /// Defaults to off, so normal edges draw everywhere unless an entry opts out.
    /// </summary>
    [Tooltip("Suppresses normal-edge outlines wherever this color meets another pixel that's already exempt from a color-difference outline against it — either the exact same color, or a different color in another Outline Group. A genuine color or depth difference against this color still outlines normally; this only hides geometry-only creases (e.g. a curved or faceted surface painted one flat color that shouldn't outline against itself).")]
    public bool ignoreNormalEdges;

    public string label = "Color";

    /// <summary>
    /// Defaults to white, so two untouched entries would claim the same tag color.
    /// </summary>
    [Tooltip("The authored color this entry matches. Renderers using this exact color get index-encoded so the outline system can identify them.")]
    public Color color = Color.white;

    /// <summary>
    /// Also defaults to white, so an entry whose Color is left at white shows as its own color.
    /// </summary>
    [Tooltip("Color this entry actually displays as in the final render. Usually the same as Color — set it differently to use Color purely as an internal tag (e.g. several distinguishable marker colors painted on one object's submeshes that should all read as that object's single true color once composited).")]
    public Color mappedColor = Color.white;

    /// <summary>
    /// Defaults to black, giving dark outlines until the entry is edited.
    /// </summary>
    [Tooltip("Outline color drawn at edges bordering this color.")]
    public Color outlineColor = Color.black;
}
