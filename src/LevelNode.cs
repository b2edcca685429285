/*
 * Drives one level-select node's visuals: which of its three state objects is active, the picture
 * and number label on each state, a title on the rotating pivot, a hover tilt eased every frame,
 * and a timed unlock reveal with a fading white flash and sound. Outside code sets unlocked and
 * calls ApplyVisualState to pick a state. PlayUnlockReveal forces the locked look and later calls
 * ApplyVisualState(false) itself. Awake resolves rotatePivot, which Update and SetTitle rely on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelNode : MonoBehaviour
{
    public int levelID;

    public bool alwaysUnlocked;

    // The three state GameObjects present in every node.
    public GameObject lockedState;
    public GameObject unlockedState;
    public GameObject completedState;

    // Set by the manager for runtime stuff
    [HideInInspector] public bool unlocked;

    // Shown in place of "Day <number>" before the level name in the title when not empty.
    public string titlePrefix = "";

    /// <summary>
    /// Nodes this one links to, set in the Inspector; ConnectedNodes hands out this same list, not
    /// a copy.
    /// </summary>
    [SerializeField] private List<LevelNode> connectedNodes = new List<LevelNode>();
	public List<LevelNode> ConnectedNodes => connectedNodes;

    private const float HoverTiltDegrees = 6f;
    private const float TiltEaseSpeed = 10f;

    private bool hovered;
    private float currentTilt;
    private Transform rotatePivot;

    /// <summary>
    /// Local z given to the title in SetTitle, applied together with FrontmostSortingOrder on its
    /// renderer.
    /// </summary>
    private const float TitleZOffset = -0.04f;

    private const int FrontmostSortingOrder = 10;

    /// <summary>
    /// Both are kept so a repeated PlayUnlockReveal can stop the running reveal and remove its
    /// flash.
    /// </summary>
    private Coroutine unlockRevealRoutine;
    private SpriteRenderer activeUnlockFlash;

    /// <summary>
    /// Timeline of a reveal: the sound starts at 0.25 - 0.15 = 0.10 s, the states switch at 0.25 s,
    /// and the flash then fades over 1.5 s.
    /// </summary>
    private const float UnlockRevealHoldSeconds = 0.25f;
    private const float UnlockRevealFadeSeconds = 1.5f;
    private const float FlashSoundLeadSeconds = 0.15f;
    private const float FlashSoundVolume = 0.5f;
    private const float UnlockFlashZOffset = -0.001f;

    private void Awake()
    {
        ResolveRotatePivot();
    }

    // The "Rotate" child if there is one, otherwise the node itself.
    private void ResolveRotatePivot()
    {
        // Keeps a pivot that has already been resolved.
        if (rotatePivot != null) return;

        Transform pivot = transform.Find("Rotate");
        rotatePivot = pivot != null ? pivot : transform;
    }

    public void SetHovered(bool value)
    {
        hovered = value;
    }

    void Update()
    {
        float target = hovered ? HoverTiltDegrees : 0f;
        // Frame-rate dependent ease: at 60 fps the factor is about 10/60 ≈ 0.17, so the tilt
        // closes roughly a sixth of the remaining gap each frame.
        currentTilt = Mathf.Lerp(currentTilt, target, Time.deltaTime * TiltEaseSpeed);
        // Replaces the whole local rotation, so any x or y rotation on the pivot is reset to zero.
        rotatePivot.localRotation = Quaternion.Euler(0f, 0f, currentTilt);
    }

    // The locked state shows the blurred picture, the unlocked and completed states the normal one.
    public void SetPicture(Sprite normalPicture, Sprite blurredPicture)
    {
        // A null sprite or missing state or "Picture" child just skips that one state.
        SetPictureOn(lockedState, blurredPicture);
        SetPictureOn(unlockedState, normalPicture);
        SetPictureOn(completedState, normalPicture);
    }

    private void SetPictureOn(GameObject state, Sprite picture)
    {
        if (state == null || picture == null) return;
        Transform pictureTransform = state.transform.Find("Picture");
        if (pictureTransform == null) return;
        SpriteRenderer renderer = pictureTransform.GetComponent<SpriteRenderer>();
        if (renderer != null) renderer.sprite = picture;
    }

    // The title text: "Day <number> - <level name>", or "<titlePrefix> - <level name>" when a
    // prefix is set.
    public void SetTitle(string numberText, string levelName)
    {
        // Before Awake has resolved the pivot, the title is left unchanged.
        if (rotatePivot == null) return;
        Transform titleTransform = rotatePivot.Find("Text");
        if (titleTransform == null) return;

        TMP_Text text = titleTransform.GetComponent<TMP_Text>();
        if (text == null) return;

        Vector3 localPosition = titleTransform.localPosition;
        localPosition.z = TitleZOffset;
        titleTransform.localPosition = localPosition;
        SetFrontmostSortingOrder(text);

        // Example: numberText "3", levelName null and an empty titlePrefix give "Day 3 - ???";
        // titlePrefix "Tutorial" with levelName "Intro" gives "Tutorial - Intro".
        string safeName = string.IsNullOrEmpty(levelName) ? "???" : levelName;
        string safePrefix = string.IsNullOrEmpty(titlePrefix) ? "Day " + numberText : titlePrefix;
        text.text = safePrefix + " - " + safeName;
    }

    private static void SetFrontmostSortingOrder(TMP_Text text)
    {
        Renderer renderer = text.GetComponent<Renderer>();
        if (renderer != null) renderer.sortingOrder = FrontmostSortingOrder;
    }

    public void SetLabel(string text)
    {
        SetLabelOn(lockedState, text);
        SetLabelOn(unlockedState, text);
        SetLabelOn(completedState, text);
    }

    private void SetLabelOn(GameObject state, string text)
    {
        // Null when the state or its "NumberAnchor" child is missing, in which case nothing is
        // written.
        TMP_Text label = GetOrCreateLabel(state);
        if (label != null) label.text = text;
    }

    // Returns the state's "NumberAnchor" label, adding a centered black TextMeshPro there if it
    // has none yet.
    private TMP_Text GetOrCreateLabel(GameObject state)
    {
        if (state == null) return null;
        Transform anchorTransform = state.transform.Find("NumberAnchor");
        if (anchorTransform == null) return null;

        TMP_Text label = anchorTransform.GetComponent<TMP_Text>();
        if (label == null)
        {
            // Created only on the first call for a state; later calls find and reuse this
            // component.
            label = anchorTransform.gameObject.AddComponent<TextMeshPro>();
            label.alignment = TextAlignmentOptions.Center;
            label.fontSize = 3f;
            label.color = Color.black;
        }
        // Applied on every call, so preexisting labels are raised to the front as well.
        SetFrontmostSortingOrder(label);
        return label;
    }

    public void ApplyVisualState(bool completed)
    {
        // lockedState is shown exactly when the node is locked, whatever completed says; completed
        // only chooses between the other two once unlocked.
        if (lockedState != null) lockedState.SetActive(!unlocked);
        if (unlockedState != null) unlockedState.SetActive(unlocked && !completed);
        if (completedState != null) completedState.SetActive(unlocked && completed);
    }

    // Shows the locked state, then flashes over to the unlocked state.
    public void PlayUnlockReveal()
    {
        if (unlockRevealRoutine != null) StopCoroutine(unlockRevealRoutine);
        // The runtime sprite is destroyed together with the flash object.
        if (activeUnlockFlash != null) { Destroy(activeUnlockFlash.sprite); Destroy(activeUnlockFlash.gameObject); }

        // Forces the locked look regardless of unlocked until the coroutine switches states.
        if (lockedState != null) lockedState.SetActive(true);
        if (unlockedState != null) unlockedState.SetActive(false);
        if (completedState != null) completedState.SetActive(false);

        unlockRevealRoutine = StartCoroutine(UnlockRevealCoroutine());
    }

    private IEnumerator UnlockRevealCoroutine()
    {
        AudioClip flashClip = Resources.Load<AudioClip>("Sound/flash");
        // Loaded up front so the clip is ready when it plays 0.10 s later.
        if (flashClip != null) flashClip.LoadAudioData();

        yield return new WaitForSeconds(UnlockRevealHoldSeconds - FlashSoundLeadSeconds);
        PlayFlashSound(flashClip);
        yield return new WaitForSeconds(FlashSoundLeadSeconds);

        // Shows unlockedState only if unlocked is already true; otherwise the locked state stays.
        ApplyVisualState(false);
        SpriteRenderer flash = activeUnlockFlash = CreateUnlockFlash();
        // Without a sprite on the unlocked state's picture there is no flash, and the reveal ends
        // with the state switch alone.
        if (flash == null) yield break;

        float elapsed = 0f;
        while (elapsed < UnlockRevealFadeSeconds)
        {
            elapsed += Time.deltaTime;
            // Alpha falls linearly: after 0.75 s it is 0.5, and at 1.5 s it reaches 0.
            flash.color = new Color(1f, 1f, 1f, 1f - Mathf.Clamp01(elapsed / UnlockRevealFadeSeconds));
            yield return null;
        }

        // The flash's runtime sprite is destroyed with its object.
        Destroy(flash.sprite);
        Destroy(flash.gameObject);
        unlockRevealRoutine = null;
    }

    // A white quad covering the unlocked state's picture, drawn just in front of it.
    private SpriteRenderer CreateUnlockFlash()
    {
        Transform pictureTransform = unlockedState != null ? unlockedState.transform.Find("Picture") : null;
        SpriteRenderer picture = pictureTransform != null ? pictureTransform.GetComponent<SpriteRenderer>() : null;
        if (picture == null || picture.sprite == null) return null;

        // Parented to the picture with worldPositionStays false, so position and scale below are
        // in the picture's local space.
        GameObject flashObject = new GameObject("UnlockFlash");
        flashObject.transform.SetParent(pictureTransform, false);
        Bounds spriteBounds = picture.sprite.bounds;
        flashObject.transform.localPosition = new Vector3(spriteBounds.center.x, spriteBounds.center.y, UnlockFlashZOffset);
        // The flash sprite is one unit square, so scaling by the sprite's size covers it exactly;
        // a 2 × 3 unit picture gives scale (2, 3, 1).
        flashObject.transform.localScale = new Vector3(spriteBounds.size.x, spriteBounds.size.y, 1f);

        SpriteRenderer flash = flashObject.AddComponent<SpriteRenderer>();
        Texture2D white = Texture2D.whiteTexture;
        // Pixels-per-unit equal to the texture width makes the sprite exactly one unit wide and
        // high.
        flash.sprite = Sprite.Create(white, new Rect(0f, 0f, white.width, white.height), new Vector2(0.5f, 0.5f), white.width);
        flash.sortingLayerID = picture.sortingLayerID;
        // Same layer and order as the picture, so the small negative z offset is what places the
        // flash in front.
        flash.sortingOrder = picture.sortingOrder;
        flash.color = Color.white;
        return flash;
    }

    private void PlayFlashSound(AudioClip clip)
    {
        if (clip == null)
        {
            Debug.LogWarning("LevelNode: PlayFlashSound(): Could not find sound at Resources/Sound/flash.");
            return;
        }

        // A temporary, non-spatial source, destroyed 0.1 s after the clip's length so the one-shot
        // can finish.
        GameObject soundObject = new GameObject("FlashSound");
        AudioSource source = soundObject.AddComponent<AudioSource>();
        source.spatialBlend = 0f;
        // Scaled by the settings' effective SFX volume: 0.8 there plays the flash at 0.4.
        source.PlayOneShot(clip, SettingsManager.EffectiveSFXVolume * FlashSoundVolume);
        Destroy(soundObject, clip.length + 0.1f);
    }
}
