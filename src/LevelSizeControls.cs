/*
 * Builds a screen-space overlay panel in the top-right corner holding a name field and
 * width/height steppers for the level being edited. Build creates the canvas, panel and header
 * through LevelEditorUILayout, lays out three rows, and keeps the name field and the two value
 * labels in static fields. Refresh later copies the level's name and size from LevelEditor into
 * those fields. Each +/- button goes through Step to LevelEditor.ResizeLevel, and every edit to
 * the name field is passed to LevelEditor.SetCurrentLevelName. Build returns the vertical offset
 * at which the next panel should begin.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runtime-built name/width/height controls for the level editor, shown in the top-right
/// corner of the screen. Each dimension has a decrease (-) and increase (+) button
/// that resizes the current level - see <see cref="LevelEditor.ResizeLevel"/>.
/// </summary>
public static class LevelSizeControls
{
    // The level name row + the width row + the height row, below the title bar.
    private const float PanelHeight = 114f;
    /// <summary>
    /// Set by Build and left null until then, which is what Refresh checks before writing to them.
    /// </summary>
    private static Text widthLabel;
    private static Text heightLabel;
    private static InputField nameInput;

    /// <summary>
    /// Builds the panel. Returns how far down the screen (in pixels, below the top) the
    /// next panel should start, so <see cref="LevelEditorPalette.Build"/> can sit
    /// underneath it.
    /// </summary>
    public static float Build()
    {
        GameObject canvasObject = new GameObject("LevelSizeCanvas");
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Uses the same sort order as the palette's canvas, so both panels draw above
        // lower-ordered canvases.
        canvas.sortingOrder = 500;
        canvasObject.AddComponent<CanvasScaler>();
        canvasObject.AddComponent<GraphicRaycaster>();

        GameObject panelObject = new GameObject("LevelSizePanel", typeof(RectTransform));
        panelObject.transform.SetParent(canvasObject.transform, false);

        RectTransform panelRect = panelObject.GetComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(1f, 1f);
        panelRect.anchorMax = new Vector2(1f, 1f);
        panelRect.pivot = new Vector2(1f, 1f);
        // Anchoring and pivoting at the top-right corner makes the negative offset push the panel
        // inward: 12 px left of the right edge and 12 px below the top.
        panelRect.anchoredPosition = new Vector2(-LevelEditorUILayout.RightMargin, -LevelEditorUILayout.TopMargin);

        Image panelBackground = panelObject.AddComponent<Image>();
        panelBackground.color = new Color(0f, 0f, 0f, LevelEditorUILayout.PanelBackgroundAlpha);

        // Content is parented under the area below the header, so the 114 px given here covers
        // only the three rows, not the title bar.
        Transform content = LevelEditorUILayout.BuildPanelWithHeader(panelObject, "Level Settings", PanelHeight);

        // The anchors split the content into thirds, top to bottom: name, width, height. Each row
        // is 114 / 3 = 38 px tall.
        nameInput = BuildNameRow(CreateRow(content, new Vector2(0f, 0.66666667f), new Vector2(1f, 1f)).transform);
        // BuildRow takes the increment action before the decrement one, even though it places the
        // "-" button to the left of the "+" button.
        widthLabel = BuildRow(CreateRow(content, new Vector2(0f, 0.33333334f), new Vector2(1f, 0.66666667f)).transform,
                              "Width",
                              () => Step(deltaWidth: 1, deltaHeight: 0),
                              () => Step(deltaWidth: -1, deltaHeight: 0));
        heightLabel = BuildRow(CreateRow(content, new Vector2(0f, 0f), new Vector2(1f, 0.33333334f)).transform,
                               "Height",
                               () => Step(deltaWidth: 0, deltaHeight: 1),
                               () => Step(deltaWidth: 0, deltaHeight: -1));

        // Fills the freshly built labels and field with the current level's values; otherwise they
        // would stay empty until the next external Refresh.
        Refresh();

        // Adds the top margin, header, rows and gap: 12 + 26 + 114 + 10 = 162 px. The palette is
        // placed this far below the top of the screen.
        return LevelEditorUILayout.TopMargin + LevelEditorUILayout.HeaderHeight + PanelHeight +
               LevelEditorUILayout.PanelGap;
    }

    /// <summary>
    /// Applies a single step to one dimension. With a width of 9, the "+" width button calls
    /// ResizeLevel(10, currentHeight).
    /// </summary>
    private static void Step(int deltaWidth, int deltaHeight)
    {
        // The sum is passed unchecked; any limits on level size are left to ResizeLevel.
        LevelEditor.ResizeLevel(
            LevelEditor.GetCurrentLevelWidth() + deltaWidth,
            LevelEditor.GetCurrentLevelHeight() + deltaHeight);
    }

    /// <summary>
    /// Re-reads the current level's own dimensions into the on-screen labels and
    /// name field.
    /// </summary>
    public static void Refresh()
    {
        // Each guard makes Refresh do nothing for a field before Build has created it.
        if (widthLabel != null)
        {
            widthLabel.text = LevelEditor.GetCurrentLevelWidth().ToString();
        }

        if (heightLabel != null)
        {
            heightLabel.text = LevelEditor.GetCurrentLevelHeight().ToString();
        }

        if (nameInput != null)
        {
            // Assigning text can raise the field's onValueChanged, which hands the same name back
            // to SetCurrentLevelName.
            nameInput.text = LevelEditor.GetCurrentLevelName();
        }
    }

    private static GameObject CreateRow(Transform parent, Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject rowObject = new GameObject("Row", typeof(RectTransform));
        rowObject.transform.SetParent(parent, false);

        RectTransform rowRect = rowObject.GetComponent<RectTransform>();
        rowRect.anchorMin = anchorMin;
        rowRect.anchorMax = anchorMax;
        // Zero offsets make the row fill exactly the fraction of its parent given by the anchors.
        rowRect.offsetMin = Vector2.zero;
        rowRect.offsetMax = Vector2.zero;

        return rowObject;
    }

    /// <summary>
    /// The title row: a label next to an editable text field bound to the current
    /// level's name.
    /// </summary>
    private static InputField BuildNameRow(Transform row)
    {
        Text label = CreateLabel(row, new Vector2(0.04f, 0f), new Vector2(0.32f, 1f));
        label.text = "Name";
        label.fontSize = 16;

        GameObject fieldObject = new GameObject("NameInput", typeof(RectTransform));
        fieldObject.transform.SetParent(row, false);

        RectTransform fieldRect = fieldObject.GetComponent<RectTransform>();
        // The field fills columns 34%–98% of the row and the middle 80% of its height, leaving a
        // small margin around it.
        fieldRect.anchorMin = new Vector2(0.34f, 0.1f);
        fieldRect.anchorMax = new Vector2(0.98f, 0.9f);
        fieldRect.offsetMin = Vector2.zero;
        fieldRect.offsetMax = Vector2.zero;

        Image fieldBackground = fieldObject.AddComponent<Image>();
        fieldBackground.color = new Color(1f, 1f, 1f, 0.15f);

        Text fieldText = CreateLabel(fieldObject.transform, Vector2.zero, Vector2.one);
        fieldText.alignment = TextAnchor.MiddleLeft;
        fieldText.fontSize = 16;
        RectTransform textRect = fieldText.GetComponent<RectTransform>();
        // Insets the text 6 px on each side so typed characters don't touch the field's edge.
        textRect.offsetMin = new Vector2(6f, 0f);
        textRect.offsetMax = new Vector2(-6f, 0f);

        InputField inputField = fieldObject.AddComponent<InputField>();
        inputField.textComponent = fieldText;
        inputField.targetGraphic = fieldBackground;
        // Fires on every change to the field's text, so the level name is updated one keystroke at
        // a time rather than on submit.
        inputField.onValueChanged.AddListener(LevelEditor.SetCurrentLevelName);

        return inputField;
    }

    private static Text BuildRow(Transform row, string labelText, UnityEngine.Events.UnityAction onIncrement,
                                 UnityEngine.Events.UnityAction onDecrement)
    {
        // On the 296 px wide row the columns are: label 4–42%, "-" 44–64%, value 66–80%, "+"
        // 82–100%. Each button is about 59 px wide.
        Text label = CreateLabel(row, new Vector2(0.04f, 0f), new Vector2(0.42f, 1f));
        label.text = labelText;
        label.fontSize = 16;

        CreateButton(row, "-", new Vector2(0.44f, 0.1f), new Vector2(0.64f, 0.9f), onDecrement);

        Text valueLabel = CreateLabel(row, new Vector2(0.66f, 0f), new Vector2(0.8f, 1f));

        CreateButton(row, "+", new Vector2(0.82f, 0.1f), new Vector2(1f, 0.9f), onIncrement);

        // Returns only the value label; the caller updates it through Refresh.
        return valueLabel;
    }

    private static Text CreateLabel(Transform parent, Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject labelObject = new GameObject("Label", typeof(RectTransform));
        labelObject.transform.SetParent(parent, false);

        RectTransform labelRect = labelObject.GetComponent<RectTransform>();
        labelRect.anchorMin = anchorMin;
        labelRect.anchorMax = anchorMax;
        labelRect.offsetMin = Vector2.zero;
        labelRect.offsetMax = Vector2.zero;

        Text label = labelObject.AddComponent<Text>();
        label.font = Font.CreateDynamicFontFromOSFont("Comic Sans MS", 18);
        label.fontSize = 18;
        label.color = Color.white;
        label.alignment = TextAnchor.MiddleCenter;
        // Overflow lets text extend past the label's rect instead of being clipped or wrapped when
        // it doesn't fit.
        label.horizontalOverflow = HorizontalWrapMode.Overflow;
        label.verticalOverflow = VerticalWrapMode.Overflow;

        return label;
    }

    private static void CreateButton(Transform parent, string label, Vector2 anchorMin, Vector2 anchorMax,
                                     UnityEngine.Events.UnityAction onClick)
    {
        GameObject buttonObject = new GameObject(label + " Button", typeof(RectTransform));
        buttonObject.transform.SetParent(parent, false);

        RectTransform buttonRect = buttonObject.GetComponent<RectTransform>();
        buttonRect.anchorMin = anchorMin;
        buttonRect.anchorMax = anchorMax;
        buttonRect.offsetMin = Vector2.zero;
        buttonRect.offsetMax = Vector2.zero;

        Image buttonImage = buttonObject.AddComponent<Image>();
        buttonImage.color = new Color(1f, 1f, 1f, 0.15f);

        Button button = buttonObject.AddComponent<Button>();
        button.targetGraphic = buttonImage;
        button.onClick.AddListener(onClick);
        buttonObject.AddComponent<ButtonHoverScript>();

        Text buttonLabel = CreateLabel(buttonObject.transform, Vector2.zero, Vector2.one);
        buttonLabel.text = label;
    }
}
