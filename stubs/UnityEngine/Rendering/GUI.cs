// Stand-in for the Unity engine (not the engine): immediate-mode GUI (GUI.Label remembers what was drawn this frame),
// GUIStyle/GUISkin/GUIStyleState, and Font.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// GUI only keeps the labels of the current frame. The style, skin and font classes hold
    /// settings that Label never reads.
    /// </summary>
    public static class GUI
    {
        static readonly List<(Rect rect, string text)> labels = new List<(Rect rect, string text)>();
        static GUISkin skinValue;

        // The labels drawn since the engine last began a frame's OnGUI.
        public static IReadOnlyList<(Rect rect, string text)> Labels => labels;
        internal static void BeginFrame() => labels.Clear();

        public static GUISkin skin { get => skinValue ??= new GUISkin(); set => skinValue = value; }
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        /// <summary>
        /// Only the rectangle and the text are kept. The style, color and enabled settings are
        /// ignored and nothing is drawn, unlike Unity.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add((position, text ?? ""));
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
        }

        public static GUIStyle none => new GUIStyle { name = "none" };
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public override string ToString() => $"GUIStyle '{name}'";
    }

    // The default skin's styles: light-grey text, as the engine's built-in skin.
    public sealed class GUISkin : ScriptableObject
    {
        static GUIStyle Style(string name, TextAnchor anchor, bool wrap) => new GUIStyle
        {
            name = name, alignment = anchor, wordWrap = wrap,
            normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) },
        };
        public Font font { get; set; }
        public GUIStyle label { get; set; } = Style("label", TextAnchor.UpperLeft, true);
        public GUIStyle button { get; set; } = Style("button", TextAnchor.MiddleCenter, false);
        public GUIStyle box { get; set; } = Style("box", TextAnchor.UpperCenter, true);
        public GUIStyle textField { get; set; } = Style("textfield", TextAnchor.UpperLeft, false);
        public GUIStyle toggle { get; set; } = Style("toggle", TextAnchor.UpperLeft, false);
        public GUIStyle window { get; set; } = Style("window", TextAnchor.UpperCenter, false);
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic { get; private set; }
        public int fontSize { get; private set; }
        public int lineHeight => (int)(fontSize * 1.15f);
        public Material material { get; set; }

        // A font named after the OS font asked for (no font files are read).
        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
            => new Font(fontname) { fontNames = new[] { fontname }, dynamic = true, fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
            => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontNames = fontnames ?? new string[0], dynamic = true, fontSize = size };
        /// <summary>
        /// This is always empty here, whereas Unity lists the fonts installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => new string[0];
        /// <summary>
        /// This is always true here, whereas Unity checks the font's characters.
        /// </summary>
        public bool HasCharacter(char c) => true;
    }
}
