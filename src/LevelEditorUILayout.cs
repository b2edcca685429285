using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared layout constants and panel-construction helpers for the level editor's runtime
/// UI panels (<see cref="LevelSizeControls"/>, <see cref="LevelEditorPalette"/> and the
/// tool buttons). Every panel has a header at the top and mounts its content below that
/// header; gathering the positioning math and the highlight/icon-slot construction here
/// keeps all of those panels consistent.
/// </summary>
public static class LevelEditorUILayout
{
    /// <summary>How far in from the screen's right edge the top-right panel stack sits.</summary>
    public const float RightMargin = 12f;

    /// <summary>How far the top-right panel stack sits below the top of the screen.</summary>
    public const float TopMargin = 12f;

    /// <summary>The vertical space between stacked panels.</summary>
    public const float PanelGap = 10f;

    /// <summary>How many buttons wide each panel's button grid is laid out.</summary>
    public const int GridColumns = 4;

    /// <summary>The size, in pixels, of a single grid button.</summary>
    public const float GridButtonSize = 64f;

    /// <summary>The gap between grid buttons, and between the grid and its panel edges.</summary>
    public const float GridButtonSpacing = 8f;

    /// <summary>Every panel in the level editor's UI shares this width.</summary>
    public const float PanelWidth = 296f;

    /// <summary>The fixed alpha of the black panel background behind each panel's header & content.</summary>
    public const float PanelBackgroundAlpha = 0.55f;

    /// <summary>
    /// How much bigger a highlight slot is than the icon area inside it.
    /// </summary>
    public const float HighlightMargin = 4f;

    /// <summary>The height of the title bar at the top of every level editor UI panel.</summary>
    public const float HeaderHeight = 26f;

    /// <summary>The font size of the title text inside a panel's header.</summary>
    public const float HeaderFontSize = 16f;

    /// <summary>
    /// This is the colour of the selected slot's border.
    /// </summary>
    public static readonly Color SelectedHighlightColor = new Color32(59, 130, 246, 255);
    /// <summary>
    /// Fully transparent, so an unselected slot shows no border at all.
    /// </summary>
    public static readonly Color UnselectedHighlightColor = new Color(0f, 0f, 0f, 0f);

    public static readonly Color ToolSelectedColor = Color.black;

    /// <summary>
    /// Height of the grid area alone (between-and-around buttons), used by
    /// <see cref="LevelEditorPalette"/> to size its panel before building buttons.
    /// </summary>
    public static float GridHeight(int itemCount)
    {
        // Rows are rounded up, so a row that is only partly filled still takes space. For example,
        // 9 items means 3 rows, and 3*64 + 4*8 = 224.
        int rows = Mathf.CeilToInt((float)itemCount / GridColumns);
        // There is one gap more than there are rows, because a gap sits above the first row and
        // below the last.
        return rows * GridButtonSize + (rows + 1) * GridButtonSpacing;
    }

    /// <summary>
    /// Turns a plain button GameObject into a "slot" that shows a colored highlight
    /// behind an icon whenever <see cref="SelectedHighlightColor"/> (selected) vs.
    /// <see cref="UnselectedHighlightColor"/> (unselected) is applied to its
    /// returned highlight Image.
    /// </summary>
    /// <param name="slotObject">
    /// The button GameObject itself; the highlight Image goes on it.
    /// </param>
    /// <param name="iconSprite">
    /// The sprite drawn in the middle of the slot. Pass null to leave the icon blank
    /// for now - the highlight logic works regardless.
    /// </param>
    /// <param name="iconColor">
    /// A tint applied to the icon. Left null by default, which tints it pure white
    /// (i.e. the sprite's own colors show through unchanged).
    /// </param>
    public static Image BuildHighlightedIconSlot(GameObject slotObject, Sprite iconSprite,
                                                 Color? iconColor = null)
    {
        // Reuse an Image already on the slot rather than adding a second one.
        Image slotImage = slotObject.GetComponent<Image>();
        // If the slot already has an Image, adding another fails in Unity, because a GameObject
        // can hold only one Graphic.
        if (slotImage == null)
        {
            slotImage = slotObject.AddComponent<Image>();
        }

        // The slot starts out unselected, and the sprite is cleared so the highlight draws as a
        // plain colour.
        slotImage.color = UnselectedHighlightColor;
        slotImage.sprite = null;

        GameObject innerObject = new GameObject("Inner", typeof(RectTransform));
        innerObject.transform.SetParent(slotObject.transform, false);

        RectTransform innerRect = innerObject.GetComponent<RectTransform>();
        innerRect.anchorMin = Vector2.zero;
        innerRect.anchorMax = Vector2.one;
        // The inner area is inset HighlightMargin on every side, which leaves a 4-pixel ring where
        // the highlight colour can show.
        innerRect.offsetMin = new Vector2(HighlightMargin, HighlightMargin);
        innerRect.offsetMax = new Vector2(-HighlightMargin, -HighlightMargin);

        // The icon area's own white background sits over the highlight image, so the
        // highlight only shows as a border around it.
        Image innerImage = innerObject.AddComponent<Image>();
        innerImage.color = Color.white;
        // Only the slot's own Image receives clicks; the inner layers let raycasts pass through to
        // it.
        innerImage.raycastTarget = false;

        GameObject iconObject = new GameObject("Icon", typeof(RectTransform));
        iconObject.transform.SetParent(innerObject.transform, false);

        RectTransform iconRect = iconObject.GetComponent<RectTransform>();
        iconRect.anchorMin = Vector2.zero;
        iconRect.anchorMax = Vector2.one;
        iconRect.offsetMin = Vector2.zero;
        iconRect.offsetMax = Vector2.zero;

        Image iconImage = iconObject.AddComponent<Image>();
        iconImage.sprite = iconSprite;
        iconImage.color = iconColor ?? Color.white;
        // preserveAspect keeps icons that are not square from being stretched across the square
        // slot.
        iconImage.preserveAspect = true;
        iconImage.raycastTarget = false;

        return slotImage;
    }

    /// <summary>
    /// Variant of <see cref="BuildHighlightedIconSlot"/> for tool buttons: the slot's own
    /// Image stays transparent, and a round highlight is drawn behind the icon instead.
    /// Returns that round highlight Image, whose color marks the selected state.
    /// </summary>
    /// <param name="slotObject">The GameObject the icon sits on; gets a transparent Image.</param>
    /// <param name="iconSprite">The sprite drawn in the middle of the slot. Pass null
    /// to leave it blank for now.</param>
    public static Image BuildToolIconSlot(GameObject slotObject, Sprite iconSprite)
    {
        Image slotImage = slotObject.GetComponent<Image>();
        // A GameObject can hold only one Graphic, so an existing Image is reused here.
        if (slotImage == null)
        {
            slotImage = slotObject.AddComponent<Image>();
        }

        // The slot's own Image stays transparent; it is kept so the slot has a surface that
        // receives clicks.
        slotImage.color = UnselectedHighlightColor;
        slotImage.sprite = null;

        GameObject highlightObject = new GameObject("SelectedCircle", typeof(RectTransform));
        highlightObject.transform.SetParent(slotObject.transform, false);

        RectTransform highlightRect = highlightObject.GetComponent<RectTransform>();
        highlightRect.anchorMin = Vector2.zero;
        highlightRect.anchorMax = Vector2.one;
        highlightRect.offsetMin = new Vector2(HighlightMargin, HighlightMargin);
        highlightRect.offsetMax = new Vector2(-HighlightMargin, -HighlightMargin);

        Image highlightImage = highlightObject.AddComponent<Image>();
        // The shared circle sprite is used, created the first time it is needed.
        highlightImage.sprite = CircleSprite;
        highlightImage.color = UnselectedHighlightColor;
        highlightImage.raycastTarget = false;

        // The icon is a sibling added after the circle, so it draws on top of the circle and is
        // not inset the way the circle is.
        GameObject iconObject = new GameObject("Icon", typeof(RectTransform));
        iconObject.transform.SetParent(slotObject.transform, false);

        RectTransform iconRect = iconObject.GetComponent<RectTransform>();
        iconRect.anchorMin = Vector2.zero;
        iconRect.anchorMax = Vector2.one;
        iconRect.offsetMin = Vector2.zero;
        iconRect.offsetMax = Vector2.zero;

        Image iconImage = iconObject.AddComponent<Image>();
        iconImage.sprite = iconSprite;
        iconImage.color = Color.white;
        iconImage.preserveAspect = true;
        iconImage.raycastTarget = false;

        return highlightImage;
    }

    /// <summary>
    /// A fully-opaque white circle, generated once in code with anti-aliased edges, so
    /// it scales to whatever slot size a control uses without needing pre-made art.
    /// Created lazily on first use.
    /// </summary>
    private static Sprite circleSprite;

    /// <summary>
    /// The sprite is created lazily, and the same texture is shared by every tool slot.
    /// </summary>
    private static Sprite CircleSprite
    {
        get
        {
            if (circleSprite == null)
            {
                circleSprite = CreateCircleSprite();
            }

            return circleSprite;
        }
    }

    private static Sprite CreateCircleSprite()
    {
        const int textureSize = 64;
        Vector2 center = new Vector2(textureSize / 2f, textureSize / 2f);

        // Mipmaps are turned off because the sprite is only drawn at about its own size in the UI.
        Texture2D texture = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, mipChain: false);
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;

        Color32[] pixels = new Color32[textureSize * textureSize];
        for (int y = 0; y < textureSize; y++)
        {
            for (int x = 0; x < textureSize; x++)
            {
                // Distances are measured from each pixel's centre, so the circle stays symmetric
                // around the texture's centre point.
                float distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), center);
                // Half a pixel of anti-aliasing at the circle's boundary.
                float alpha = Mathf.Clamp01((textureSize / 2f) - distance + 0.5f);
                // Inside the radius alpha clamps to 1 and outside it falls to 0; only pixels that
                // straddle the edge get partial alpha.
                pixels[y * textureSize + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
            }
        }

        texture.SetPixels32(pixels);
        texture.Apply();

        // The sprite rectangle uses GridButtonSize (64) as its size, which matches textureSize
        // only while both values are 64.
        return Sprite.Create(texture, new Rect(0f, 0f, GridButtonSize, GridButtonSize),
                             new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// Adds a title-bar header across the top of <paramref name="panel"/> and sizes it to
    /// fit, returning the Transform that the panel's own content should be parented under
    /// (anchored just below the header) instead of the panel root itself. <paramref name="panel"/>'s
    /// own background Image - added by the caller on the same GameObject - still spans the
    /// full header + content height.
    /// </summary>
    /// <param name="contentHeight">
    /// The height of the panel's content area below the header; the panel's total height
    /// becomes this plus <see cref="HeaderHeight"/>.
    /// </param>
    public static Transform BuildPanelWithHeader(GameObject panel, string headerText, float contentHeight)
    {
        // The panel's height is set before its children are added, so header and content are
        // anchored against the final size.
        panel.GetComponent<RectTransform>().sizeDelta = new Vector2(PanelWidth, HeaderHeight + contentHeight);

        GameObject headerObject = new GameObject("Header", typeof(RectTransform));
        headerObject.transform.SetParent(panel.transform, false);

        RectTransform headerRect = headerObject.GetComponent<RectTransform>();
        headerRect.anchorMin = new Vector2(0f, 1f);
        headerRect.anchorMax = new Vector2(1f, 1f);
        headerRect.pivot = new Vector2(0.5f, 1f);
        headerRect.anchoredPosition = Vector2.zero;
        headerRect.sizeDelta = new Vector2(0f, HeaderHeight);

        Text headerLabel = headerObject.AddComponent<Text>();
        // If the requested OS font is not installed, CreateDynamicFontFromOSFont falls back to
        // another OS font.
        headerLabel.font = Font.CreateDynamicFontFromOSFont("Comic Sans MS", 16);
        headerLabel.fontSize = 16;
        headerLabel.fontStyle = FontStyle.Bold;
        headerLabel.color = Color.white;
        headerLabel.alignment = TextAnchor.MiddleCenter;
        headerLabel.text = headerText;

        GameObject contentObject = new GameObject("Content", typeof(RectTransform));
        contentObject.transform.SetParent(panel.transform, false);

        RectTransform contentRect = contentObject.GetComponent<RectTransform>();
        contentRect.anchorMin = new Vector2(0f, 1f);
        contentRect.anchorMax = new Vector2(1f, 1f);
        contentRect.pivot = new Vector2(0f, 1f);
        // The content area starts HeaderHeight below the panel top, so its local y=0 is directly
        // under the header.
        contentRect.anchoredPosition = new Vector2(0f, -HeaderHeight);
        contentRect.sizeDelta = new Vector2(0f, contentHeight);

        return contentObject.transform;
    }
}
