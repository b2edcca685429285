using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runtime-built machine picker panel for the level editor, shown below
/// <see cref="LevelSizeControls"/> in the top-right corner. Machines are presented in a
/// grid of icon slots, and the selection is indicated by a highlight behind the icon
/// (see <see cref="LevelEditorUILayout"/>).
/// </summary>
public static class LevelEditorPalette
{
    /// <summary>
    /// Machine types that exist in <see cref="MachineManager.MachineType.MachineTypes"/>
    /// but shouldn't appear in the level editor's palette.
    /// </summary>
    private static readonly MachineManager.MachineType[] ExcludedTypes = new MachineManager.MachineType[]
    {
        MachineManager.MachineType.CONVEYOR
    };

    /// <summary>
    /// One highlight image per palette entry, keyed by its machine type, so
    /// <see cref="RefreshSelection"/> can update every entry without rebuilding.
    /// </summary>
    private static readonly Dictionary<MachineManager.MachineType, Image> highlightImages =
        new Dictionary<MachineManager.MachineType, Image>();

    /// <summary>
    /// The palette's panel, once built.
    /// </summary>
    private static GameObject panel;

    /// <summary>
    /// The number of icon slots laid out side by side per grid row.
    /// </summary>
    private const int GridColumns = 4;

    /// <summary>
    /// Builds a grid of icon slots for every non-excluded machine type.
    /// </summary>
    /// <param name="startY">
    /// How far below the top of the screen this panel begins, so callers can place it
    /// under <see cref="LevelSizeControls"/> without the two overlapping.
    /// </param>
    public static void Build(float startY)
    {
        // Build only runs once; a second call returns here without touching the existing panel, so
        // the palette never shows duplicate buttons.
        if (panel != null)
        {
            return;
        }

        // The dictionary is static, so it is cleared before rebuilding to keep entries only for
        // slots that this build creates.
        highlightImages.Clear();

        // Distinct drops repeats in the Values list, because the highlight dictionary allows only
        // one slot per type and a second button would replace the first one's entry.
        List<MachineManager.MachineType> paletteTypes = MachineManager.MachineType.MachineTypes.Values
            .Where(type => Array.IndexOf(ExcludedTypes, type) < 0)
            .Distinct()
            .ToList();

        GameObject canvasObject = new GameObject("LevelEditorPaletteCanvas");
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // This uses the same sorting order as the size controls' canvas, so both panels draw above
        // the rest of the scene UI.
        canvas.sortingOrder = 500;
        canvasObject.AddComponent<CanvasScaler>();
        canvasObject.AddComponent<GraphicRaycaster>();

        // The panel's height is worked out from the item count before any button exists, because
        // BuildPanelWithHeader sizes the panel once from this value.
        float gridHeight = LevelEditorUILayout.GridHeight(paletteTypes.Count);

        panel = new GameObject("LevelEditorPalettePanel", typeof(RectTransform));
        panel.transform.SetParent(canvasObject.transform, false);

        RectTransform panelRect = panel.GetComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(1f, 1f);
        panelRect.anchorMax = new Vector2(1f, 1f);
        panelRect.pivot = new Vector2(1f, 1f);
        // With the pivot at the top-right corner, the panel's right edge sits RightMargin in from
        // the screen's right edge and its top sits startY below the top of the screen.
        panelRect.anchoredPosition = new Vector2(-LevelEditorUILayout.RightMargin, -startY);

        Image panelBackground = panel.AddComponent<Image>();
        panelBackground.color = new Color(0f, 0f, 0f, LevelEditorUILayout.PanelBackgroundAlpha);

        Transform content = LevelEditorUILayout.BuildPanelWithHeader(panel, "Machines", gridHeight);

        for (int machineTypeIndex = 0; machineTypeIndex < paletteTypes.Count; machineTypeIndex++)
        {
            // Index to grid cell: with 4 columns, item 5 goes in column 1, row 1. This local
            // GridColumns has to match the layout's GridColumns, or GridHeight will count a
            // different number of rows.
            BuildButton(content, paletteTypes[machineTypeIndex], machineTypeIndex % GridColumns,
                        machineTypeIndex / GridColumns);
        }

        // This paints the current selection right away, so the starting pick is highlighted before
        // the first click.
        RefreshSelection();
    }

    /// <summary>
    /// Builds a single icon slot for one machine type and wires it to
    /// <see cref="LevelEditor.SelectMachineType"/>.
    /// </summary>
    private static void BuildButton(Transform parent, MachineManager.MachineType type, int column, int row)
    {
        GameObject buttonObject = new GameObject(type.GetName() + "PaletteButton", typeof(RectTransform));
        buttonObject.transform.SetParent(parent, false);

        RectTransform buttonRect = buttonObject.GetComponent<RectTransform>();
        buttonRect.anchorMin = new Vector2(0f, 1f);
        buttonRect.anchorMax = new Vector2(0f, 1f);
        buttonRect.pivot = new Vector2(0f, 1f);
        // Each slot is offset by one leading gap plus one size-plus-gap stride per column. For
        // column 2 that is 8 + 2*(64+8) = 152.
        float x = LevelEditorUILayout.GridButtonSpacing +
                  column * (LevelEditorUILayout.GridButtonSize + LevelEditorUILayout.GridButtonSpacing);
        // The y value is negative because the slots are anchored to the top edge of the content
        // area and run downward.
        float y = -(LevelEditorUILayout.GridButtonSpacing +
                    row * (LevelEditorUILayout.GridButtonSize + LevelEditorUILayout.GridButtonSpacing));
        buttonRect.anchoredPosition = new Vector2(x, y);
        buttonRect.sizeDelta = new Vector2(LevelEditorUILayout.GridButtonSize, LevelEditorUILayout.GridButtonSize);

        // Icons are looked up by the type's name with spaces removed, and Resources.Load returns
        // null when no such asset exists.
        string iconName = type.GetName().Replace(" ", "");
        Sprite icon = Resources.Load<Sprite>("2D/MachineArt/" + iconName);

        if (icon == null)
        {
            Debug.LogWarning("LevelEditorPalette: no icon found for '" + type.GetName() + "' at Resources/2D/MachineArt/" +
                             iconName + ".png - press F3 in Play Mode (Gameplay scene) to generate it.");
        }

        // A missing icon is passed on as null; the slot still builds and its highlight still
        // works.
        Image highlightImage = LevelEditorUILayout.BuildHighlightedIconSlot(buttonObject, icon);
        highlightImages[type] = highlightImage;

        Button button = buttonObject.AddComponent<Button>();
        // The highlight Image is the button's target graphic, so the Button's colour tint and the
        // selection colour both act on the same Image.
        button.targetGraphic = highlightImage;
        // Each lambda captures its own loop's type, so every button selects the machine it was
        // built for.
        button.onClick.AddListener(() => LevelEditor.SelectMachineType(type));

        buttonObject.AddComponent<ButtonHoverScript>();

        TooltipTrigger tooltipTrigger = buttonObject.AddComponent<TooltipTrigger>();
        tooltipTrigger.tooltipText = type.GetName();
    }

    /// <summary>
    /// Re-reads <see cref="LevelEditor.GetSelectedMachineType"/> and updates which
    /// palette slot shows the <see cref="LevelEditorUILayout.SelectedHighlightColor"/>
    /// highlight. Safe to call before <see cref="Build"/> has run; it just no-ops.
    /// </summary>
    public static void RefreshSelection()
    {
        // If Build has not run yet, the dictionary is empty and nothing is recoloured.
        MachineManager.MachineType selected = LevelEditor.GetSelectedMachineType();
        foreach (KeyValuePair<MachineManager.MachineType, Image> entry in highlightImages)
        {
            entry.Value.color = entry.Key == selected
                ? LevelEditorUILayout.SelectedHighlightColor
                : LevelEditorUILayout.UnselectedHighlightColor;
        }
    }
}
