// Stand-in for the Unity engine (not the engine): UI graphics (Graphic, Image, RawImage, Text) and the
// GraphicRaycaster. They keep their state (colour, sprite, text...) and draw nothing.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        bool m_RaycastTarget = true;
        Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// This stub fixes the depth at 0 when the graphic is on a canvas. Unity returns the canvas
        /// renderer's absolute depth, which follows draw order.
        /// </summary>
        public int depth => canvas != null ? 0 : -1;
        public Canvas canvas
        {
            get
            {
                foreach (Canvas c in GetComponentsInParent<Canvas>(false)) if (c.isActiveAndEnabled) return c;
                return null;
            }
        }
        public CanvasRenderer canvasRenderer
        {
            get { CanvasRenderer r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); }
        }
        /// <summary>
        /// These dirty methods do nothing in this stub, since nothing is drawn. In Unity they queue
        /// the graphic for a layout, vertex or material rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        // Tweens are not run: the target is reached at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            Color c = canvasRenderer.GetColor();
            canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a));
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

        Sprite m_Sprite, m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => activeSprite; set => m_OverrideSprite = value; }
        Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool useSpriteMesh { get; set; }
        /// <summary>
        /// This stub stores the threshold but never uses it. Unity rejects raycast hits where the
        /// sprite's alpha is below it.
        /// </summary>
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool hasBorder { get { Sprite s = activeSprite; return s != null && s.border.sqrMagnitude > 0f; } }
        public override Texture mainTexture { get { Sprite s = activeSprite; return s != null ? s.texture : null; } }

        public float pixelsPerUnit
        {
            get
            {
                Sprite s = activeSprite;
                float spritePpu = s != null ? s.pixelsPerUnit : 100f;
                Canvas c = canvas;
                float refPpu = c != null ? c.referencePixelsPerUnit : 100f;
                return spritePpu / refPpu * pixelsPerUnitMultiplier;
            }
        }

        public override void SetNativeSize()
        {
            Sprite s = activeSprite;
            if (s == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => PreferredSize(0);
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => PreferredSize(1);
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        float PreferredSize(int axis)
        {
            Sprite s = activeSprite;
            if (s == null) return 0f;
            if (type == Type.Sliced || type == Type.Tiled)
                return (axis == 0 ? s.border.x + s.border.z : s.border.y + s.border.w) / pixelsPerUnit;
            return (axis == 0 ? s.rect.width : s.rect.height) / pixelsPerUnit;
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => texture;
        public override void SetNativeSize()
        {
            if (texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public class Text : MaskableGraphic, ILayoutElement
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool alignByGeometry { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        public override Texture mainTexture => null;

        // Plain metrics: a character is half the font size wide, a line 1.2 font sizes high.
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => TextMetrics.Width(TextMetrics.Visible(m_Text, supportRichText, false), fontSize);
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight
        {
            get
            {
                float wrap = horizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null ? rectTransform.rect.width : 0f;
                return TextMetrics.Height(TextMetrics.Visible(m_Text, supportRichText, false), fontSize, wrap) * lineSpacing;
            }
        }
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    internal static class TextMetrics
    {
        static readonly Regex UguiTags = new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        static readonly Regex TmpTags = new Regex(@"<[^<>]+>");
        internal static string Visible(string text, bool rich, bool tmp)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return rich ? (tmp ? TmpTags : UguiTags).Replace(text, "") : text;
        }
        static string[] Lines(string text) => text.Replace("\r\n", "\n").Split('\n');
        internal static float Width(string text, float fontSize)
        {
            if (text.Length == 0) return 0f;
            int longest = 0;
            foreach (string line in Lines(text)) longest = Math.Max(longest, line.Length);
            return longest * fontSize * 0.5f;
        }
        internal static float Height(string text, float fontSize, float wrapWidth)
        {
            if (text.Length == 0) return 0f;
            int lines = 0;
            foreach (string line in Lines(text))
            {
                float w = line.Length * fontSize * 0.5f;
                lines += wrapWidth > 0f && w > wrapWidth ? (int)Math.Ceiling(w / wrapWidth) : 1;
            }
            return lines * fontSize * 1.2f;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;
        public override int sortOrderPriority { get { Canvas c = GetComponent<Canvas>(); return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; } }
        public override Camera eventCamera { get { Canvas c = GetComponent<Canvas>(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null ? null : c.worldCamera != null ? c.worldCamera : Camera.main; } }
        /// <summary>
        /// This stub ignores blockingObjects and ignoreReversedGraphics. Unity uses them to let 2D
        /// or 3D physics objects block hits and to skip graphics that face away.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            foreach (RaycastResult r in EventSystem.Hits(eventData)) if (r.module == this) resultAppendList.Add(r);
        }
    }
}
