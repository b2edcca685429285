using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// End-of-game credits crawl. Builds its own Canvas at runtime and scrolls the credit text upward
/// at a constant speed, timed to cutecatparty (Resources/Sound/cutecatparty). The title is first
/// placed above screen center; the credits appear at the start of bar 1, the subtitle at bar 2,
/// and the scroll starts at bar 3. The closing line stops at screen center. When the song's
/// audible part ends, the next scene is loaded.
///
/// The font is Comic Sans MS, resolved from the OS at runtime (Font.CreateDynamicFontFromOSFont) —
/// no asset file needed.
///
/// The credits are hardcoded below in CreditsText (rich text inside <size>/<b> tags). Edit that
/// constant to change the words. An empty line becomes a spacer.
public class CreditsRoll : MonoBehaviour {
  /// <summary>
  /// Together with beatsPerBar this sets the bar length; at 112 BPM and 4 beats, one bar is about
  /// 2.14 seconds.
  /// </summary>
  [SerializeField] private float bpm = 112f; // cutecatparty — change this if the song's BPM differs.
  [SerializeField] private int beatsPerBar = 4;
  [SerializeField] private float scrollSpeedPixelsPerSecond = 55f;
  // How far the title line rests above screen center during the opening silence.
  [SerializeField] private float titleOffsetAboveCenter = 80f;
  // Scene to load once the song ends or the crawl is skipped.
  [SerializeField] private string nextSceneName = "LevelSelect";
  // Where the song lives within the project's Resources folder (no extension).
  [SerializeField] private string musicResourcePath = "Sound/cutecatparty";
  // Two escape presses within this many seconds of each other fast-forward to nextSceneName.
  [SerializeField] private float doubleTapEscapeWindowSeconds = 0.75f;
  // Small offset between the song's start and bar 1, tuned by ear.
  [SerializeField] private float audioLeadInSeconds = 0.045f;

  /// <summary>
  /// Public so other code can match the credits backdrop.
  /// </summary>
  public static readonly Color BackgroundColor = new Color32(42, 27, 20, 255); // brown (#2A1B14), opaque.
  // Header lines (containing <b>) vs. plain credit lines.
  private static readonly Color HeaderColor = new Color32(240, 146, 75, 255); // orange (#F0924B).
  private static readonly Color BodyColor = new Color32(245, 230, 200, 255);

  /// <summary>
  /// Height in canvas units of each blank line in CreditsText.
  /// </summary>
  private const float SpacerHeight = 34f;
  // How far below the screen's bottom edge "Game Design" rests before the scroll starts.
  private const float PreScrollGapBuffer = 30f;
  // Seconds after the song starts at which the next scene is loaded.
  private const float SongAudibleEndSeconds = 84.7f;

  /// <summary>
  /// Line order matters: the first three non-blank lines are the title, the subtitle and the first
  /// header, and the last is the closing line.
  /// </summary>
  private const string CreditsText =
  "<size=64><b>Hard to Convey</b></size>\n" +
  "\n" +
  "<size=36>A game by Rowan Ashdale</size>\n" +
  "\n" +
  "\n" +
  "<size=44><b>Game Design</b></size>\n" +
  "Rowan Ashdale\n" +
  "\n" +
  "\n" +
  "<size=44><b>Art</b></size>\n" +
  "Pim\n" +
  "Rowan Ashdale\n" +
  "\n" +
  "\n" +
  "<size=44><b>Music & SFX</b></size>\n" +
  "Corwin\n" +
  "\n" +
  "\n" +
  "<size=44><b>Systems Programming</b></size>\n" +
  "Rowan Ashdale\n" +
  "Jonah Pellworth\n" +
  "\n" +
  "\n" +
  "<size=44><b>Shader Programming</b></size>\n" +
  "Nestor Quillfeather\n" +
  "Rowan Ashdale\n" +
  "Ambrose\n" +
  "Wren\n" +
  "\n" +
  "\n" +
  "<size=44><b>Special Effects Programming</b></size>\n" +
  "Saffi Brandholm <3\n" +
  "\n" +
  "\n" +
  "<size=44><b>Concept Art</b></size>\n" +
  "Pim\n" +
  "Alma Treviel\n" +
  "Tamsin\n" +
  "Sela Norcastle\n" +
  "\n" +
  "\n" +
  "<size=44><b>Investors</b></size>\n" +
  "A\n" +
  "\n" +
  "\n" +
  "<size=44><b>Professors</b></size>\n" +
  "Mattias Holloway\n" +
  "Jasper Dunmore\n" +
  "Leopold Ashdale\n" +
  "Juniper Ashdale\n" +
  "\n" +
  "\n" +
  "<size=44><b>Consulting</b></size>\n" +
  "Ramiro\n" +
  "Anselm\n" +
  "\n" +
  "\n" +
  "<size=44><b>Legal</b></size>\n" +
  "Aldo Verrano\n" +
  "\n" +
  "\n" +
  "<size=44><b>Marketing</b></size>\n" +
  "How To Market A Game\n" +
  "\n" +
  "<size=44><b>Cursors</b></size>\n" +
  "Kenney\n" +
  "\n" +
  "\n" +
  "<size=44><b>Producers</b></size>\n" +
  "Rowan Ashdale\n" +
  "Sela Norcastle\n" +
  "\n" +
  "\n" +
  "<size=44><b>Art Directors</b></size>\n" +
  "Rowan Ashdale\n" +
  "Sela Norcastle\n" +
  "\n" +
  "\n" +
  "<size=44><b>Playtesters</b></size>\n" +
  "Dad\n" +
  "Mom\n" +
  "Saffi\n" +
  "Nils\n" +
  "Ned\n" +
  "Clove\n" +
  "Aldo\n" +
  "Anouk\n" +
  "Saffi's Family\n" +
  "Ansel\n" +
  "Porter\n" +
  "Milan\n" +
  "Alma\n" +
  "Lira\n" +
  "Jory Brennick\n" +
  "Nadia\n" +
  "Soren\n" +
  "Jarvis\n" +
  "Yarrow\n" +
  "Lina\n" +
  "Bryony\n" +
  "Arlo\n" +
  "Cosmo\n" +
  "Jules Wexford\n" +
  "Emrys\n" +
  "Bastian Corrow\n" +
  "Corwin\n" +
  "Solenne\n" +
  "Auden\n" +
  "Jethro\n" +
  "Wren\n" +
  "\n" +
  "\n" +
  "<size=48><b>Thank you for playing!</b></size>";

  private RectTransform canvasRect;
  private RectTransform content;
  private CanvasGroup contentCanvasGroup;
  private Font comicSansFont;
  // Zero-sized anchored probes at the canvas's top/bottom edges, used to find the screen
  // edges without hardcoding them.
  private RectTransform screenBottomProbe;
  private RectTransform screenTopProbe;
  private Text titleText;
  private Text subtitleText;
  private Text firstPostSubtitleText;
  private Text closerText;
  private LayoutElement preScrollGapLayoutElement;
  private float musicStartTime; // Time.time when cutecatparty started — the bars are timed to it.
  // Last time escape was pressed — used to detect double-press within doubleTapEscapeWindowSeconds.
  // Initialized negative so the very first press can never count as a double-tap.
  private float lastEscapePressTime = -100f;

  void Start() {
    BuildUI();
    // Without the clip there is no timed return; the crawl still runs and only a double Escape
    // leaves.
    if (PlayMusic() != null) {
      StartCoroutine(WaitForSongEndThenReturn(SongAudibleEndSeconds));
    }
    // Started after PlayMusic so musicStartTime is set before the bar times are computed.
    StartCoroutine(RunCreditsSequence());
  }

  void Update() {
    if (!InputInfo.QuitButtonClick()) return;
    // A press inside the window loads the next scene; otherwise it becomes the new first press.
    if (Time.time - lastEscapePressTime <= doubleTapEscapeWindowSeconds) {
      // Unlike the timed return, this does not set suppressNextMenuMusic.
      SceneManager.LoadScene(nextSceneName);
    } else {
      lastEscapePressTime = Time.time;
    }
  }

  // Plays cutecatparty once and records when it started.
  private AudioClip PlayMusic() {
    var clip = Resources.Load<AudioClip>(musicResourcePath);
    if (clip == null) {
      Debug.LogError("CreditsRoll: PlayMusic(): Could not find music at Resources/"
                     + musicResourcePath + ".");
      return null;
    }
    AudioSource source = gameObject.AddComponent<AudioSource>();
    source.clip = clip;
    source.loop = false;
    source.spatialBlend = 0f; // 2D, not positional.
    source.volume = SettingsManager.EffectiveMusicVolume;
    source.Play();
    // The bar times are all measured from this value, taken right after Play.
    musicStartTime = Time.time;
    return clip;
  }

  private void BuildUI() {
    var canvasObject = new GameObject("CreditsCanvas");
    var canvas = canvasObject.AddComponent<Canvas>();
    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
    var scaler = canvasObject.AddComponent<CanvasScaler>();
    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
    scaler.referenceResolution = new Vector2(1920f, 1080f);
    // 0.5 blends width and height matching so layout scales on aspect ratios other than 16:9.
    scaler.matchWidthOrHeight = 0.5f;
    canvasObject.AddComponent<GraphicRaycaster>();
    canvasRect = canvasObject.GetComponent<RectTransform>();

    // Full-screen brown backdrop.
    var backdrop = new GameObject("Background");
    backdrop.transform.SetParent(canvasObject.transform, false);
    var image = backdrop.AddComponent<Image>();
    image.color = BackgroundColor;
    var backdropRect = backdrop.GetComponent<RectTransform>();
    backdropRect.anchorMin = Vector2.zero;
    backdropRect.anchorMax = Vector2.one;
    // Extends the backdrop four units past each edge so no gap shows at the borders from rounding.
    backdropRect.offsetMin = new Vector2(-4f, -4f);
    backdropRect.offsetMax = new Vector2(4f, 4f);

    // Invisible probes flush against the canvas's bottom/top edges.
    screenBottomProbe = CreateScreenEdgeProbe(canvasObject, new Vector2(0.5f, 0f));
    screenTopProbe = CreateScreenEdgeProbe(canvasObject, new Vector2(0.5f, 1f));

    // The scrolling content. Anchored at the canvas's top center, top pivot, growing
    // downward — so content.anchoredPosition.y moving upward scrolls the lines up the screen.
    var contentObject = new GameObject("Content");
    contentObject.transform.SetParent(canvasObject.transform, false);
    content = contentObject.AddComponent<RectTransform>();
    content.anchorMin = new Vector2(0.5f, 1f);
    content.anchorMax = new Vector2(0.5f, 1f);
    content.pivot = new Vector2(0.5f, 1f);
    // Height starts at zero; the ContentSizeFitter sets it from the lines' preferred heights.
    content.sizeDelta = new Vector2(1400f, 0f);
    contentCanvasGroup = contentObject.AddComponent<CanvasGroup>();
    // Hidden until bar 1.
    contentCanvasGroup.alpha = 0f;
    var layout = contentObject.AddComponent<VerticalLayoutGroup>();
    layout.childAlignment = TextAnchor.UpperCenter;
    layout.childControlWidth = true;
    layout.childControlHeight = true;
    layout.childForceExpandWidth = true;
    // Not forcing height lets each line keep its preferred height, so spacers stay at
    // SpacerHeight.
    layout.childForceExpandHeight = false;
    var fitter = contentObject.AddComponent<ContentSizeFitter>();
    fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
    fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

    // Comic Sans MS straight from the OS — Font.CreateDynamicFontFromOSFont needs no asset file.
    comicSansFont = Font.CreateDynamicFontFromOSFont("Comic Sans MS", 30);
    BuildContentLines(contentObject);
  }

  private static RectTransform CreateScreenEdgeProbe(GameObject canvasObject, Vector2 anchor) {
    var probe = new GameObject("ScreenEdgeProbe");
    probe.transform.SetParent(canvasObject.transform, false);
    var rect = probe.AddComponent<RectTransform>();
    rect.anchorMin = anchor;
    rect.anchorMax = anchor;
    rect.pivot = anchor;
    rect.anchoredPosition = Vector2.zero;
    // Zero-sized, sitting flush against that screen edge.
    rect.sizeDelta = Vector2.zero;
    return rect;
  }

  private void BuildContentLines(GameObject contentObject) {
    string[] lines = CreditsText.Split('\n');
    List<GameObject> orderedLineObjects = new List<GameObject>();
    List<Text> lineTexts = new List<Text>();
    foreach (string raw in lines) {
      // Whitespace-only lines become fixed-height spacers and are not counted in lineTexts.
      if (string.IsNullOrWhiteSpace(raw)) {
        var spacer = new GameObject("Spacer");
        spacer.transform.SetParent(contentObject.transform, false);
        spacer.AddComponent<RectTransform>();
        var le = spacer.AddComponent<LayoutElement>();
        le.minHeight = SpacerHeight;
        le.preferredHeight = SpacerHeight;
        orderedLineObjects.Add(spacer);
      } else {
        var lineObject = new GameObject("Line");
        lineObject.transform.SetParent(contentObject.transform, false);
        var text = lineObject.AddComponent<Text>();
        text.font = comicSansFont;
        text.fontSize = 30;
        // Any line holding <b> is treated as a header and coloured orange.
        text.color = raw.Contains("<b>") ? HeaderColor : BodyColor;
        text.alignment = TextAnchor.UpperCenter;
        // Overflow keeps long lines on one row rather than wrapping within the 1400-wide content.
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.supportRichText = true;
        text.text = raw;
        orderedLineObjects.Add(lineObject);
        lineTexts.Add(text);
      }
    }

    // First text line is the title; second is the "A game by..." subtitle.
    titleText = lineTexts[0];
    subtitleText = lineTexts[1];
    firstPostSubtitleText = lineTexts[2];
    closerText = lineTexts[lineTexts.Count - 1];

    // The subtitle starts invisible; it appears at bar 2.
    Color invisible = subtitleText.color;
    invisible.a = 0f;
    subtitleText.color = invisible;

    // Invisible gap right after the subtitle; RunCreditsSequence sizes it so "Game Design"
    // starts just below the screen.
    var gapObject = new GameObject("PreScrollGap");
    gapObject.transform.SetParent(contentObject.transform, false);
    gapObject.AddComponent<RectTransform>();
    preScrollGapLayoutElement = gapObject.AddComponent<LayoutElement>();
    // Moved to sit right after the subtitle, so growing it pushes "Game Design" and everything
    // below downward.
    gapObject.transform.SetSiblingIndex(subtitleText.transform.GetSiblingIndex() + 1);
  }

  private IEnumerator RunCreditsSequence() {
    // World positions of the probes, compared with line positions; a world distance divided by the
    // canvas scale gives canvas units.
    float screenBottomY = screenBottomProbe.position.y;
    float screenTopY = screenTopProbe.position.y;
    float screenCenterY = (screenBottomY + screenTopY) / 2f;
    float titleTargetY = screenCenterY + titleOffsetAboveCenter;

    // Let layout run, then nudge the content until the title rests at its target, re-measuring
    // each frame.
    for (int i = 0; i < 5; i++) {
      yield return null;
      Canvas.ForceUpdateCanvases();
      float deltaY = titleTargetY - titleText.rectTransform.position.y;
      if (Mathf.Abs(deltaY) < 0.5f) break;
      content.anchoredPosition += new Vector2(0f, deltaY / canvasRect.lossyScale.y);
    }

    // "Game Design" should rest just below the bottom edge of the screen.
    float gameDesignTargetY = screenBottomY - PreScrollGapBuffer;

    // Grow the invisible gap until "Game Design" reaches that target.
    float gapHeight = 0f;
    for (int i = 0; i < 5; i++) {
      preScrollGapLayoutElement.minHeight = gapHeight;
      preScrollGapLayoutElement.preferredHeight = gapHeight;
      yield return null;
      Canvas.ForceUpdateCanvases();
      // Positive when "Game Design" is still above its target, so the gap grows by that amount.
      float gapDeltaY = firstPostSubtitleText.rectTransform.position.y - gameDesignTargetY;
      if (Mathf.Abs(gapDeltaY) < 0.5f) break;
      // Clamped at zero because a layout element cannot have negative height.
      gapHeight = Mathf.Max(0f, gapHeight + gapDeltaY / canvasRect.lossyScale.y);
    }

    // Credits appear at bar 1, the subtitle at bar 2, and the scroll starts at bar 3.
    float barSeconds = beatsPerBar * 60f / bpm;
    float bar1Time = musicStartTime + audioLeadInSeconds;
    float bar2Time = bar1Time + barSeconds;
    float bar3Time = bar1Time + barSeconds * 2f;
    // WaitUntil compares against Time.time, so the bars stay tied to the song start even if layout
    // took several frames.
    yield return new WaitUntil(() => Time.time >= bar1Time);
    contentCanvasGroup.alpha = 1f;
    yield return new WaitUntil(() => Time.time >= bar2Time);
    Color visible = subtitleText.color;
    visible.a = 1f;
    subtitleText.color = visible;
    yield return new WaitUntil(() => Time.time >= bar3Time);

    // Scroll at constant speed until the final credit line reaches screen center, then snap.
    while (closerText.rectTransform.position.y < screenCenterY) {
      content.anchoredPosition += new Vector2(0f, scrollSpeedPixelsPerSecond * Time.deltaTime);
      yield return null;
    }
    // The last step may overshoot; this pulls the closing line back exactly to center.
    content.anchoredPosition -=
      new Vector2(0f, (closerText.rectTransform.position.y - screenCenterY) / canvasRect.lossyScale.y);

    // Parent it back onto the Canvas itself so it stays at screen center while `content`
    // keeps scrolling.
    closerText.transform.SetParent(canvasRect, true);

    // Keep scrolling until the scene changes.
    while (true) {
      content.anchoredPosition += new Vector2(0f, scrollSpeedPixelsPerSecond * Time.deltaTime);
      yield return null;
    }
  }

  private IEnumerator WaitForSongEndThenReturn(float songAudibleEndSeconds) {
    yield return new WaitForSeconds(songAudibleEndSeconds);
    // Skip LevelSelect's menu track.
    LevelSelect.suppressNextMenuMusic = true;
    SceneManager.LoadScene(nextSceneName);
  }
}

/// Confirmation modal built at runtime in code: a dimmer over the given canvas with a message
/// panel and buttons. Escape presses the cancel/acknowledge button.
public static class ConfirmationDialog {
  private static readonly Vector2 PanelSize = new Vector2(500, 220);

  // The currently-open dimmer, and the frame the last dialog was closed on, so callers can
  // ignore input on the same frame a dialog went away.
  private static GameObject openDimmer;
  private static int lastClosedFrame = -1;
  /// <summary>
  /// True on the closing frame as well, so the Escape that closed a dialog is not also handled by
  /// the caller.
  /// </summary>
  public static bool IsOpenOrJustClosed =>
      openDimmer != null || lastClosedFrame == Time.frameCount;

  public static void Show(Canvas canvas, TMPro.TMP_FontAsset font, string message,
                          string confirmLabel, Action onConfirm) {
    (GameObject dimmer, Transform panelTransform) = BuildDimmerAndPanel(canvas, font, message);
    Button confirmButton = CreateButton(panelTransform, font, confirmLabel,
                                        new Vector2(0.55f, 0.1f), new Color(0.7f, 0.15f, 0.15f));
    Button cancelButton = CreateButton(panelTransform, font, "Cancel",
                                       new Vector2(0.05f, 0.1f), new Color(0.3f, 0.3f, 0.3f));
    // The callback runs before the dialog closes.
    confirmButton.onClick.AddListener(() => { onConfirm?.Invoke(); Close(dimmer); });
    cancelButton.onClick.AddListener(() => Close(dimmer));
    // Escape acts as Cancel, never as confirm.
    var escapeHelper = dimmer.AddComponent<EscapeClicksButton>();
    escapeHelper.button = cancelButton;
  }

  /// Single-acknowledge modal — no onConfirm callback, just an OK button that dismisses the
  /// dialog.
  public static void ShowInfo(Canvas canvas, TMPro.TMP_FontAsset font, string message,
                               string acknowledgeLabel = "OK") {
    (GameObject dimmer, Transform panelTransform) = BuildDimmerAndPanel(canvas, font, message);
    Button okButton = CreateButton(panelTransform, font, acknowledgeLabel,
                                   new Vector2(0.3f, 0.1f), new Color(0.3f, 0.3f, 0.3f));
    okButton.onClick.AddListener(() => Close(dimmer));
    var escapeHelper = dimmer.AddComponent<EscapeClicksButton>();
    escapeHelper.button = okButton;
  }

  private static void Close(GameObject dimmer) {
    GameObject.Destroy(dimmer);
    // Only clears the record if this dimmer is still the latest one, so closing an older dialog
    // leaves a newer one counted as open.
    if (openDimmer == dimmer) openDimmer = null;
    lastClosedFrame = Time.frameCount;
  }

  private static (GameObject, Transform) BuildDimmerAndPanel(Canvas canvas, TMPro.TMP_FontAsset font,
                                                            string message) {
    var dimmer = new GameObject("ConfirmationDialogDimmer", typeof(RectTransform));
    // Only the most recently built dialog is recorded as open.
    openDimmer = dimmer;
    dimmer.transform.SetParent(canvas.transform, false);
    RectTransform dimmerRect = dimmer.GetComponent<RectTransform>();
    dimmerRect.anchorMin = Vector2.zero;
    dimmerRect.anchorMax = Vector2.one;
    dimmerRect.offsetMin = new Vector2(-4f, -4f);
    dimmerRect.offsetMax = new Vector2(4f, 4f);
    Image dimImage = dimmer.AddComponent<Image>();
    dimImage.color = new Color(0, 0, 0, 0.6f);

    var panel = new GameObject("ConfirmationDialogPanel", typeof(RectTransform));
    panel.transform.SetParent(dimmer.transform, false);
    RectTransform panelRect = panel.GetComponent<RectTransform>();
    panelRect.anchorMin = new Vector2(0.5f, 0.5f);
    panelRect.anchorMax = new Vector2(0.5f, 0.5f);
    panelRect.sizeDelta = PanelSize;
    panelRect.anchoredPosition = Vector2.zero;
    Image panelImage = panel.AddComponent<Image>();
    panelImage.color = new Color(0.16f, 0.16f, 0.18f, 1f);

    var messageObject = new GameObject("Message", typeof(RectTransform));
    messageObject.transform.SetParent(panel.transform, false);
    RectTransform messageRect = messageObject.GetComponent<RectTransform>();
    messageRect.anchorMin = new Vector2(0.05f, 0.4f);
    messageRect.anchorMax = new Vector2(0.95f, 0.92f);
    // Zero sizeDelta makes the rect match its anchors, filling that fraction of the panel.
    messageRect.sizeDelta = Vector2.zero;
    TMPro.TextMeshProUGUI messageText = messageObject.AddComponent<TMPro.TextMeshProUGUI>();
    messageText.font = font;
    messageText.text = message;
    messageText.color = Color.white;
    messageText.alignment = TMPro.TextAlignmentOptions.Center;
    messageText.fontSize = 28;
    messageText.enableWordWrapping = true;

    return (dimmer, panel.transform);
  }

  private static Button CreateButton(Transform parent, TMPro.TMP_FontAsset font, string label,
                                     Vector2 anchorMin, Color color) {
    var buttonObject = new GameObject(label + " Button", typeof(RectTransform));
    buttonObject.transform.SetParent(parent, false);
    RectTransform rect = buttonObject.GetComponent<RectTransform>();
    rect.anchorMin = anchorMin;
    // Width and height come from the anchor span, so every button is the same fraction of the
    // panel.
    rect.anchorMax = anchorMin + new Vector2(0.4f, 0.25f);
    rect.sizeDelta = Vector2.zero;

    Image image = buttonObject.AddComponent<Image>();
    image.color = color;
    Button button = buttonObject.AddComponent<Button>();
    button.targetGraphic = image;
    buttonObject.AddComponent<ButtonHoverScript>();

    var textObject = new GameObject("Text", typeof(RectTransform));
    textObject.transform.SetParent(buttonObject.transform, false);
    RectTransform textRect = textObject.GetComponent<RectTransform>();
    textRect.anchorMin = Vector2.zero;
    textRect.anchorMax = Vector2.one;
    textRect.sizeDelta = Vector2.zero;
    TMPro.TextMeshProUGUI buttonText = textObject.AddComponent<TMPro.TextMeshProUGUI>();
    buttonText.font = font;
    buttonText.text = label;
    buttonText.color = Color.white;
    buttonText.alignment = TMPro.TextAlignmentOptions.Center;
    buttonText.fontSize = 22;

    return button;
  }

  private class EscapeClicksButton : MonoBehaviour {
    public Button button;
    private void Update() {
      if (InputInfo.QuitButtonClick()) {
        // Runs on the dimmer, so it stops when Close destroys the dimmer.
        button.onClick.Invoke();
      }
    }
  }
}
