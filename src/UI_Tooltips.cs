using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Screen-space overlay tooltip shared by every UI that hosts <see cref="TooltipTrigger"/>.
/// Builds a single hidden overlay canvas on first use, then just follows the cursor and shows whatever
/// text the active trigger passed in.
/// </summary>
public static class TooltipManager
{
    /// <summary>
    /// Alpha 230 keeps the panel slightly see-through over whatever UI sits beneath it.
    /// </summary>
    private static readonly Color BackgroundColor = new Color32(42, 27, 20, 230);
    private static readonly Color TextColor = new Color32(245, 230, 200, 255);
    private const float CursorOffsetX = 8f;
    private const float CursorOffsetY = -2f;
    private const float HorizontalPadding = 10f;
    private const float TopPadding = 5f;
    private const float BottomPadding = 11f;

    private static RectTransform panelRect;
    private static Text label;

    public static void Show(string text)
    {
        // Null or empty text leaves any panel already shown untouched, so a trigger with no text
        // never opens an empty box.
        if (string.IsNullOrEmpty(text))
            return;

        EnsureBuilt();
        label.text = text;
        // The panel is sized from the label's preferred size plus padding, so the padding here has
        // to match the text insets set in EnsureBuilt.
        panelRect.sizeDelta = new Vector2(label.preferredWidth + HorizontalPadding * 2, label.preferredHeight + TopPadding + BottomPadding);
        panelRect.gameObject.SetActive(true);
        TrackCursor();
    }

    public static void TrackCursor()
    {
        // Returns before the panel is built or while it is hidden, so every hovered trigger can
        // call this each frame cheaply.
        if (panelRect == null || !panelRect.gameObject.activeSelf)
            return;

        // Flip to the left of the cursor when there isn't room on the right,
        // so a tooltip near the screen edge stays on-screen instead of clipping off.
        bool flipLeft = Input.mousePosition.x + CursorOffsetX + panelRect.sizeDelta.x > Screen.width;
        // The pivot moves to the bottom-right corner when flipped, so the panel grows leftward
        // from the cursor.
        panelRect.pivot = new Vector2(flipLeft ? 1f : 0f, 0f);
        float offsetX = flipLeft ? -CursorOffsetX : CursorOffsetX;
        panelRect.position = Input.mousePosition + new Vector3(offsetX, CursorOffsetY, 0);
    }

    public static void Hide()
    {
        if (panelRect != null)
            panelRect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds once; afterwards panelRect is non-null and every later call returns at once.
    /// </summary>
    private static void EnsureBuilt()
    {
        if (panelRect != null)
            return;

        GameObject go = new GameObject("TooltipCanvas");
        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // 32767 is the highest sorting order, keeping the tooltip above every other overlay
        // canvas.
        canvas.sortingOrder = short.MaxValue;
        go.AddComponent<CanvasScaler>();

        GameObject panel = new GameObject("TooltipPanel");
        panel.transform.SetParent(go.transform, false);
        Image image = panel.AddComponent<Image>();
        image.color = BackgroundColor;
        image.sprite = CreateRoundedRectSprite();
        image.type = Image.Type.Sliced;

        GameObject textGo = new GameObject("TooltipText");
        textGo.transform.SetParent(panel.transform, false);
        label = textGo.AddComponent<Text>();
        label.font = Font.CreateDynamicFontFromOSFont("Comic Sans MS", 20);
        label.fontSize = 20;
        label.color = TextColor;
        label.alignment = TextAnchor.MiddleCenter;
        // Overflow on both axes stops wrapping, so preferredWidth gives the full single-line width
        // used to size the panel.
        label.horizontalOverflow = HorizontalWrapMode.Overflow;
        label.verticalOverflow = VerticalWrapMode.Overflow;
        RectTransform textRect = label.rectTransform;
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        // These insets mirror the padding added in Show, keeping the text inside the background.
        textRect.offsetMin = new Vector2(HorizontalPadding, BottomPadding);
        textRect.offsetMax = new Vector2(-HorizontalPadding, -TopPadding);
        panelRect = panel.GetComponent<RectTransform>();
        panelRect.anchorMin = Vector2.zero;
        panelRect.anchorMax = Vector2.zero;
        panelRect.pivot = Vector2.zero;

        // Starts hidden so nothing shows until Show sets the text and size.
        panel.SetActive(false);
    }

    private static Sprite CreateRoundedRectSprite()
    {
        // Build a geometric rounded rect inside a 32x32 texture so the corner radius holds at
        // any panel size when 9-sliced.
        Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;
        Color32[] pixels = new Color32[32 * 32];
        // The corner radius reuses HorizontalPadding, so changing that padding also changes the
        // corner shape and the 9-slice border.
        float radius = HorizontalPadding;
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                // -1 marks a column outside both corner bands; only pixels inside a corner band on
                // both axes get rounded.
                float innerX = x < radius ? radius : (x >= 32 - radius ? (32 - 1) - radius : -1f);
                float innerY = y < radius ? radius : (y >= 32 - radius ? (32 - 1) - radius : -1f);
                float alpha = 1f;
                if (innerX >= 0f && innerY >= 0f)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(innerX, innerY));
                    // The +0.5 gives about a one-pixel soft edge; at dist 10 alpha is 0.5, at 9.5
                    // or less it is fully opaque.
                    alpha = Mathf.Clamp01(radius - dist + 0.5f);
                }
                pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(alpha * 255));
            }
        }
        tex.SetPixels32(pixels);
        tex.Apply();
        // The slice border equals the radius, so the corners stay unscaled while the middle
        // stretches.
        Vector4 border = new Vector4(radius, radius, radius, radius);
        return Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
    }
}

/// <summary>
/// Attach to buttons, icons, or any UI element to show a tooltip on hover.
/// </summary>
public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string tooltipText;
    public System.Func<string> tooltipTextProvider;
    private bool hovering;
    private string shownText;

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovering = true;
        // The shown text is stored so Update can tell when a provider's text changes.
        shownText = CurrentText();
        TooltipManager.Show(shownText);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovering = false;
        TooltipManager.Hide();
    }

    private void Update()
    {
        if (!hovering)
            return;

        TooltipManager.TrackCursor();
        
        // If the text has changed, refresh the tooltip.
        if (tooltipTextProvider == null)
            return;

        string text = CurrentText();
        if (text == shownText)
            return;

        shownText = text;
        // Show leaves an open panel as it is for empty text, so an emptied text hides it.
        if (string.IsNullOrEmpty(shownText))
            TooltipManager.Hide();
        else
            TooltipManager.Show(shownText);
    }

    private string CurrentText()
    {
        return tooltipTextProvider != null ? tooltipTextProvider() : tooltipText;
    }
    
    /// <summary>
    /// Hides on disable because OnPointerExit may not fire when the element goes away under the
    /// cursor.
    /// </summary>
    private void OnDisable()
    {
        // The tooltip is shared, so only the hovered trigger hides it.
        if (hovering)
            TooltipManager.Hide();
        hovering = false;
    }
}
