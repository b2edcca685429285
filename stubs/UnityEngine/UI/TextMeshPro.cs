// Stand-in for the Unity engine (not the engine): TextMesh Pro's text components, font asset and input field.
// They keep their state (text, colour, font, size, alignment) and draw nothing.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535,
    }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public Font sourceFontFile { get; set; }
        /// <summary>
        /// In this stub the asset only gets a name and its source font, so material stays null; the
        /// CreateFontAsset of TextMesh Pro also builds the atlas texture and the material of the
        /// font asset.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = font != null ? font.name + " SDF" : "SDF";
            asset.sourceFontFile = font;
            return asset;
        }
    }

    // The default font asset that a new text component takes, as TMP Essentials provide it.
    public class TMP_Settings : ScriptableObject
    {
        static TMP_FontAsset defaultFont;
        /// <summary>
        /// This stub makes a blank font asset on the first read and keeps it in a static field;
        /// TextMesh Pro returns the default font asset set in its TMP Settings asset, loaded from
        /// Resources.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (defaultFont == null)
                {
                    defaultFont = CreateInstance<TMP_FontAsset>();
                    defaultFont.name = "LiberationSans SDF";
                }
                return defaultFont;
            }
        }
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        protected string m_text = "";
        TMP_FontAsset m_fontAsset;

        public virtual string text { get => m_text; set => m_text = value; }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public virtual Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }
        public bool isRightToLeftText { get; set; }
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
        public override Color color { get => base.color; set => base.color = value; }
        /// <summary>
        /// Both overloads do nothing in this stub; in TextMesh Pro they regenerate the text mesh
        /// and text info at once.
        /// </summary>
        public void ForceMeshUpdate() { }
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { }

        protected override void Awake()
        {
            base.Awake();
            if (m_fontAsset == null) m_fontAsset = TMP_Settings.defaultFontAsset;
        }

        // Plain metrics: a character is half the font size wide, a line 1.2 font sizes high.
        string Visible => TextMetrics.Visible(m_text, richText, true);
        float WrapWidth => enableWordWrapping && rectTransform != null ? rectTransform.rect.width - margin.x - margin.z : 0f;
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string text)
        {
            string visible = TextMetrics.Visible(text, richText, true);
            return new Vector2(TextMetrics.Width(visible, fontSize), TextMetrics.Height(visible, fontSize, WrapWidth));
        }
        public Vector2 GetPreferredValues(float width, float height) => new Vector2(TextMetrics.Width(Visible, fontSize), TextMetrics.Height(Visible, fontSize, enableWordWrapping ? width : 0f));
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => TextMetrics.Width(Visible, fontSize);
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => TextMetrics.Height(Visible, fontSize, WrapWidth);
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public float renderedWidth => preferredWidth;
        public float renderedHeight => preferredHeight;
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public class TextMeshProUGUI : TMP_Text { }

    // The 3D text: it lives on a plain Transform and draws through its MeshRenderer.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder
        {
            get { Renderer r = GetComponent<Renderer>(); return r != null ? r.sortingOrder : 0; }
            set { Renderer r = GetComponent<Renderer>(); if (r != null) r.sortingOrder = value; }
        }
    }

    // Editing as for UnityEngine.UI.InputField: a click selects and focuses the field, the host sets text as it
    // is typed, and losing the selection or DeactivateInputField ends the edit (onEndEdit).
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        string m_Text = "";
        TMP_Text m_TextComponent;
        Graphic m_Placeholder;

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public RectTransform textViewport { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; } = ContentType.Standard;
        public LineType lineType { get; set; } = LineType.SingleLine;
        public bool multiLine => lineType != LineType.SingleLine;
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
        public char asteriskChar { get; set; } = '*';
        public float pointSize { get => m_TextComponent != null ? m_TextComponent.fontSize : 0f; set { if (m_TextComponent != null) m_TextComponent.fontSize = value; } }
        public TMP_FontAsset fontAsset { get => m_TextComponent != null ? m_TextComponent.font : null; set { if (m_TextComponent != null) m_TextComponent.font = value; } }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public bool isFocused { get; private set; }

        public string text { get => m_Text; set => SetText(value); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected void SetText(string value, bool sendCallback = true)
        {
            if (text == value) return;
            value = (value ?? "").Replace("\0", "");
            m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        protected void UpdateLabel()
        {
            bool password = contentType == ContentType.Password || contentType == ContentType.Pin;
            if (m_TextComponent != null) m_TextComponent.text = password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); onDeselect.Invoke(m_Text); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
