using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// Level button for the select map, also used for the hourglass child of a spawned time-traveler
/// prefab, which carries timeTraveler = true and gets its level ID through InitTimeTraveler instead
/// of Start.
/// </summary>
public class LevelSelect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public int levelID = 0; //set 0 for the restart/endless button
    public bool timeTraveler; //to be toggled by the time traveler symbol
    public GameObject selectorGameObject;
    Button button;
    Image image;

    /// <summary>
    /// Static so one music source and one decision marker are shared by every button in every menu
    /// scene.
    /// </summary>
    static AudioSource menuMusicSource;
    /// <summary>
    /// Never destroyed or reset here, and not marked DontDestroyOnLoad, so it lives only until the
    /// next scene load; from then on the null check lets the next menu scene make the decision
    /// again.
    /// </summary>
    static GameObject menuMusicDecisionMarker;

    public GameObject timeTravelerInstance;
    GameObject spawnedTimeTraveler;

    bool validLevel;
    bool unlocked;

    // When true, the next menu-music decision skips starting the track once
    // and clears the flag.
    public static bool suppressNextMenuMusic = false;

    // Scenes where we want the menu track to keep playing on mount.
    static readonly string[] MenuMusicScenes = {
        "LevelSelect",
        "CustomLevelSelectMenu",
        "InfoScene"
    };

    // A scene-load listener that destroys the menu music GameObject whenever
    // we navigate somewhere that shouldn't have it playing. Runs regardless of
    // whether LevelSelect.cs ever calls PlayMenuMusicIfNeeded on the new
    // scene (e.g. Credits roll has no song), so leaving the menu scenes
    // always silences it.
    [RuntimeInitializeOnLoadMethod]
    private static void RegisterMenuMusicSceneCleanup() {
        SceneManager.sceneLoaded += OnAnySceneLoaded;
    }

    private static void OnAnySceneLoaded(Scene scene, LoadSceneMode mode) {
        if (menuMusicSource == null) return;
        // Menu scenes keep the running track; any other scene destroys it.
        if (System.Array.IndexOf(MenuMusicScenes, scene.name) >= 0) return;
        Object.Destroy(menuMusicSource.gameObject);
        menuMusicSource = null;
    }

    // Called once per menu-scene instantiation. Plays the menu track unless
    // another instance already did or unless playback was explicitly
    // suppressed.
    public static void PlayMenuMusicIfNeeded() {
        // A track that is already playing survives into the new menu scene and is not restarted.
        if (menuMusicSource != null) return;
        // Another instance already made the decision; don't make it twice.
        if (menuMusicDecisionMarker != null) return;
        // The marker is created before the suppression check, so a suppressed scene still counts
        // as decided and its other buttons don't start the track.
        menuMusicDecisionMarker = new GameObject("MenuMusicDecisionMarker");
        if (suppressNextMenuMusic) {
            suppressNextMenuMusic = false;
            return;
        }
        AudioClip menuClip = Resources.Load<AudioClip>("Sound/menu");
        if (menuClip == null) {
            Debug.LogError("LevelSelect: PlayMenuMusicIfNeeded(): Could not find music at Resources/Sound/menu.");
            return;
        }
        // Separate GameObject from LevelSelect: this one survives scene
        // transitions (DontDestroyOnLoad) instead of getting freshly
        // restarted whenever a menu scene loads.
        GameObject musicHolder = new GameObject("MenuMusic");
        DontDestroyOnLoad(musicHolder);
        menuMusicSource = musicHolder.AddComponent<AudioSource>();
        menuMusicSource.clip = menuClip;
        menuMusicSource.loop = true;
        menuMusicSource.spatialBlend = 0f;
        // Volume comes from settings at start; later changes reach it only through
        // ApplyMusicVolume.
        menuMusicSource.volume = SettingsManager.EffectiveMusicVolume;
        menuMusicSource.Play();
    }

    // Applies the current music volume to the playing menu track right away
    // instead of waiting for a track to restart.
    public static void ApplyMusicVolume() {
        if (menuMusicSource == null) return;
        menuMusicSource.volume = SettingsManager.EffectiveMusicVolume;
    }

    public static void LoadLevel(int levelID, bool timeTraveler) {
        LevelInfo.LoadLevel(levelID, timeTraveler);
    }

    public static void OnLevelButtonClicked(int levelID, bool timeTraveler) {
        WorldLevelGraph.levelToFocusOnReturn = levelID;
        // With caps lock held, a mainline level (ID 1 or above) opens in the editor instead; ID 0
        // always loads normally.
        if (InputInfo.CapsLockButton() && levelID >= 1) {
            LevelEditor.LoadMainlineLevelForEditing(levelID);
            return;
        }
        LoadLevel(levelID, timeTraveler);
    }

    void Start()
    {
        // Time-traveler buttons skip Refresh because they have no hover state or colour of their
        // own; InitTimeTraveler wires their click.
        if (!timeTraveler) {
            button = GetComponent<Button>();
            if (levelID > 0) {
                image = GetComponent<Image>();
                TMP_Text text = GetComponentInChildren<TMP_Text>(includeInactive: true);
                if (text != null)
                    text.text = levelID.ToString();
            }
            Refresh();
        }
        PlayMenuMusicIfNeeded();
    }

    // called when we switch between normal and TT to make sure the button
    // still loads the right level and the colours and time traveler symbol
    // are accurate
    public void Refresh()
    {
        // IDs at or past the level count are shown as dark placeholder tiles and never get a click
        // listener.
        validLevel = levelID < LevelInfo.GetLevelCount();
        unlocked = ProgressMeownager.GetUnlocked(levelID);

        // Refresh can run many times, so old listeners are cleared first; otherwise one click
        // would load the level once for each earlier refresh.
        button.onClick.RemoveAllListeners();
        // grab an existing button hover script if present.
        ButtonHoverScript hoverScript = GetComponent<ButtonHoverScript>();
        if (unlocked && validLevel) {
            button.onClick.AddListener(() => OnLevelButtonClicked(levelID, timeTraveler));
            if (hoverScript != null) {
                hoverScript.enabled = true;
            }
        }
        else {
            if (hoverScript != null) {
                hoverScript.enabled = false;
            }
        }

        // Any earlier hourglass is removed before deciding again, so switching modes never stacks
        // two of them.
        if (spawnedTimeTraveler != null) {
            Destroy(spawnedTimeTraveler);
            spawnedTimeTraveler = null;
        }

        // The restart/endless button (ID 0) and anything negative has no colour or hourglass;
        // image is only fetched in Start for IDs above 0.
        if (levelID <= 0) return;

        if (!validLevel) {
            image.color = new Color(0.15f, 0.15f, 0.15f, 1f);
        }
        else {
            // Either kind of completion turns the tile green, and that takes priority over locked
            // grey.
            if (ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.NormalDone)
                || ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.TimeTravelerDone))
                image.color = new Color(0.55f, 0.85f, 0.55f, 1f);
            else if (!unlocked)
                // Locked levels are grey so the player can tell at a glance
                // which levels they can't try yet
                image.color = new Color(0.35f, 0.35f, 0.35f, 1f);
            else
                image.color = Color.white;

            // Only instantiate the TT button when there's something for it to do:
            // either all levels are unlocked and this level can hold the time
            // traveler, or the player has found that it's needed / cloned it (done).
            bool showTimeTraveler =
                (ProgressMeownager.GetAllLevelsUnlocked()
                 && LevelInfo.LevelBlueprint.UnserializeLevel(levelID)?.GetTimeTravelerCouldBeInLevel() == true)
                || ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.TimeTravelerNeeded)
                || ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.TimeTravelerDone);
            if (showTimeTraveler && timeTravelerInstance != null) {
                // Parented without keeping world position, so the prefab's local layout places it
                // on this tile.
                spawnedTimeTraveler = Instantiate(timeTravelerInstance, transform, false);
                spawnedTimeTraveler.transform.Find("HourGlassButton")
                    .GetComponent<LevelSelect>()
                    .InitTimeTraveler(levelID);
            }
        }
    }

    void InitTimeTraveler(int levelID)
    {
        this.levelID = levelID;
        button = GetComponent<Button>();

        button.onClick.RemoveAllListeners();
        // The lambda uses the parameter, which equals this.levelID, and timeTraveler is read from
        // the prefab's field when clicked.
        button.onClick.AddListener(() => OnLevelButtonClicked(levelID, timeTraveler));
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // unlocked and validLevel are set only by Refresh, so an hourglass button (which never
        // runs Refresh) never moves the selector.
        if (unlocked && validLevel)
        {
            if (levelID != 0)
            {
                // Only objects whose name starts with "B (" move the selector; other buttons using
                // this script are skipped.
                if (gameObject.name.StartsWith("B (")) {
                    if (selectorGameObject != null) {
                        selectorGameObject.transform.position = transform.position;
                        selectorGameObject.transform.rotation = transform.rotation;
                        selectorGameObject.transform.localScale = transform.localScale * 1.6f;
                        selectorGameObject.SetActive(true);
                    }
                }
            }

        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (selectorGameObject != null) {
            selectorGameObject.SetActive(false);
        }
    }


    public void GotoInfoScreen()
    {
        SceneManager.LoadScene("InfoScene");
    }

    public void GotoSettingsScreen()
    {
        SceneManager.LoadScene("SettingsScene");
    }

    public void GotoCreditsScreen()
    {
        StartCoroutine(FadeToCreditsCoroutine());
    }

    // Fade the overlay's alpha from 0 to 1 over two seconds while fading
    // out the menu music, then hand off to the credits scene once
    // we're fully faded out.
    IEnumerator FadeToCreditsCoroutine() {
        Image overlay = CreateFadeOverlay();
        // With no music playing, the fade only animates the overlay.
        float startVolume = menuMusicSource != null ? menuMusicSource.volume : 0f;
        float elapsed = 0f;
        while (elapsed < 2f) {
            elapsed += Time.deltaTime;
            // Clamped because the last frame's deltaTime can push elapsed past 2; for example,
            // elapsed 2.03 gives t = 1, not 1.015.
            float t = Mathf.Clamp01(elapsed / 2f);
            Color c = overlay.color;
            c.a = t;
            overlay.color = c;
            if (menuMusicSource != null)
                menuMusicSource.volume = Mathf.Lerp(startVolume, 0f, t);
            yield return null;
        }
        SceneManager.LoadScene("Credits");
    }

    // Build a transient full-screen quad on its own canvas so the
    // overlay sits above everything else.
    static Image CreateFadeOverlay() {
        GameObject canvasGo = new GameObject("CreditsFadeCanvas");
        Canvas canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // short.MaxValue is the highest sorting order a canvas can hold, so no other canvas draws
        // above the overlay.
        canvas.sortingOrder = short.MaxValue;
        canvasGo.AddComponent<CanvasScaler>();

        GameObject imageGo = new GameObject("Overlay");
        imageGo.transform.SetParent(canvasGo.transform, false);
        Image img = imageGo.AddComponent<Image>();
        // Starts in the credits background colour at alpha 0, so the fade ends on the same colour
        // the credits open with.
        Color c = CreditsRoll.BackgroundColor;
        c.a = 0f;
        img.color = c;

        // Full-screen stretch, with a few px of bleed so the edges don't
        // flash if the window resizes during the fade.
        RectTransform rt = img.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(-4f, -4f);
        rt.offsetMax = new Vector2(4f, 4f);
        return img;
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
