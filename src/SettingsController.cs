/*
 * Builds the settings panel's tab buttons and row layout once, on its first enable, then on every
 * enable re-shows the remembered tab and reloads each control from SettingsManager without firing
 * its change event. The public On... handlers are wired to those controls' events and pass each
 * new value to SettingsManager; master and music volume changes also reapply music volume through
 * LevelSelect. The resolution list built on enable is what OnResolutionChanged indexes into, so
 * each dropdown index means the entry at the same position. Unlocking levels and clearing save
 * data refresh any open level select views, then close the panel through the back button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class SettingsController : MonoBehaviour {
    // One "tab" = its own rows of controls, stacked toward the top of the panel in
    // this order; switching tabs just shows a different set of rows.
    private readonly string[] tabNames = new[] { "Display", "Audio", "Gameplay" };
    /// <summary>
    /// Outer index matches tabNames, the middle arrays are rows from top to bottom, and each
    /// innermost array names the direct children that share that row's height; names with no
    /// matching child are skipped everywhere they are used.
    /// </summary>
    private readonly string[][][] tabRows = new[]
    {
        new[] { new[] { "FrameRateLabel", "FrameRateDropdown" }, new[] { "DisplayModeLabel", "DisplayModeDropdown" }, new[] { "ResolutionLabel", "ResolutionDropdown" }, new[] { "FPSCounterToggle" }, new[] { "CameraSwayToggle" } },
        new[] { new[] { "MasterVolumeLabel", "MasterVolumeSlider" }, new[] { "MusicVolumeLabel", "MusicVolumeSlider" }, new[] { "SFXVolumeLabel", "SFXVolumeSlider" } },
        new[] { new[] { "UnlockAllLevelsButton" }, new[] { "ClearSaveDataButton" } },
    };

    // The selected tab is a solid white fill with a dark label, the unselected ones
    // a 0.4-opacity fill with a white label.
    private static readonly Color SelectedTabColor = Color.white;
    private static readonly Color UnselectedTabColor = new Color(1f, 1f, 1f, 0.4f);
    private static readonly Color SelectedTabTextColor = new Color(0.15f, 0.15f, 0.15f, 1f);
    private static readonly Color UnselectedTabTextColor = Color.white;

    [SerializeField]
    Dropdown frameRateDropdown;
    [SerializeField]
    Dropdown resolutionDropdown;
    [SerializeField]
    Dropdown displayModeDropdown;
    [SerializeField]
    Slider masterVolumeSlider;
    [SerializeField]
    Slider musicVolumeSlider;
    [SerializeField]
    Slider sfxVolumeSlider;
    [SerializeField]
    Toggle fpsCounterToggle;
    [SerializeField]
    Toggle cameraSwayToggle;

    List<Resolution> resolutions;

    /// <summary>
    /// Stays null until BuildTabsIfNeeded runs, so it is both the "tabs already built" flag and the
    /// guard SelectTab checks before recoloring.
    /// </summary>
    Image[] tabButtonImages;
    TMPro.TMP_Text[] tabButtonLabels;
    /// <summary>
    /// Kept across disable and enable, so reopening the panel shows the tab that was last selected.
    /// </summary>
    int activeTabIndex = 0;
    Button backButton;

    private void OnEnable() {
        if (backButton == null)
        {
            // Looked up by child name once and cached; Update and the unlock and clear handlers
            // close the panel by invoking its onClick, the same path as a real click.
            backButton = transform.Find("BackButton").GetComponent<Button>();
        }

        // Tabs must exist before SelectTab runs, or the selected tab's colors would not be applied
        // on the first open.
        BuildTabsIfNeeded();
        SelectTab(activeTabIndex);
        PopulateFrameRateOptions();
        PopulateResolutions();
        PopulateDisplayModeOptions();

        // SetValueWithoutNotify keeps restoring saved values from calling the On...Changed
        // handlers, which would write the same values straight back to SettingsManager.
        masterVolumeSlider.SetValueWithoutNotify(SettingsManager.MasterVolume);
        musicVolumeSlider.SetValueWithoutNotify(SettingsManager.MusicVolume);
        sfxVolumeSlider.SetValueWithoutNotify(SettingsManager.SFXVolume);
        fpsCounterToggle.SetIsOnWithoutNotify(SettingsManager.ShowFPSCounter);
        cameraSwayToggle.SetIsOnWithoutNotify(SettingsManager.EnableCameraSway);
    }

    private void Update() {
        // The quit input is ignored while ConfirmationDialog reports it is open or just closed, so
        // that press is not also taken as a request to leave this panel.
        if (InputInfo.QuitButtonClick() && !ConfirmationDialog.IsOpenOrJustClosed) {
            backButton.onClick.Invoke();
        }
    }

    // Builds the tab buttons at runtime as children of this panel, then stacks every
    // tab's rows from the top in the order tabRows defines; SelectTab() shows only
    // the active tab's rows.
    void BuildTabsIfNeeded()
    {
        if (tabButtonImages != null)
        {
            return;
        }

        var tabRoot = transform;
        // The font comes from the first text component under this panel, so the generated tab
        // labels match the existing text.
        var font = GetComponentInChildren<TMPro.TMP_Text>().font;

        tabButtonImages = new Image[tabNames.Length];
        tabButtonLabels = new TMPro.TMP_Text[tabNames.Length];

        var tabButtonWidth = 85f;
        var tabButtonSpacing = 90f;
        // With three tabs and a spacing of 90, startX is -90*2/2 = -90, so the buttons sit at x =
        // -90, 0 and 90, centred on the panel; a width of 85 leaves a gap of 5 between them.
        var startX = -tabButtonSpacing * (tabNames.Length - 1) / 2f;

        for (int tabIndex = 0; tabIndex < tabNames.Length; tabIndex++)
        {
            // A for loop shares one variable across iterations, so without this copy every tab's
            // click lambda would see the final value 3 and call SelectTab(3).
            var capturedIndex = tabIndex;

            var buttonObject = new GameObject("Tab" + tabNames[tabIndex] + "Button", typeof(RectTransform));
            buttonObject.transform.SetParent(tabRoot, false);
            var buttonRect = buttonObject.GetComponent<RectTransform>();
            buttonRect.anchorMin = new Vector2(0.5f, 0.5f);
            buttonRect.anchorMax = new Vector2(0.5f, 0.5f);
            buttonRect.pivot = new Vector2(0.5f, 0.5f);
            // The tabs sit at y = 150, above the first content row at y = 110 set in
            // StackTabContentFromTop.
            buttonRect.anchoredPosition = new Vector2(startX + (tabIndex * tabButtonSpacing), 150f);
            buttonRect.sizeDelta = new Vector2(tabButtonWidth, 24f);

            var tabImage = buttonObject.AddComponent<Image>();
            var tabButton = buttonObject.AddComponent<Button>();
            tabButton.targetGraphic = tabImage;
            tabButton.onClick.AddListener(() => SelectTab(capturedIndex));
            // Added here, so ApplyHoverCursorToControls finds the tab buttons already covered and
            // adds no second copy.
            buttonObject.AddComponent<ButtonHoverScript>();
            tabButtonImages[tabIndex] = tabImage;

            var labelObject = new GameObject("Label", typeof(RectTransform));
            labelObject.transform.SetParent(buttonObject.transform, false);
            var labelRect = labelObject.GetComponent<RectTransform>();
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = Vector2.zero;
            labelRect.offsetMax = Vector2.zero;
            // the label's color is set per selection state in SelectTab
            var label = labelObject.AddComponent<TMPro.TextMeshProUGUI>();
            label.font = font;
            label.fontSize = 16;
            label.alignment = TMPro.TextAlignmentOptions.Center;
            label.text = tabNames[tabIndex];
            tabButtonLabels[tabIndex] = label;
        }

        StackTabContentFromTop();
        ApplyHoverCursorToControls();
    }

    // Every interactive control in this panel gets the same hover behaviour the
    // rest of the UI uses (see ButtonHoverScript), tabs included.
    void ApplyHoverCursorToControls()
    {
        // Passing true includes inactive controls, so rows of hidden tabs get the hover behaviour
        // too.
        foreach (var selectable in GetComponentsInChildren<Selectable>(true))
        {
            if (selectable.GetComponent<ButtonHoverScript>() == null)
            {
                selectable.gameObject.AddComponent<ButtonHoverScript>();
            }
        }
    }

    void StackTabContentFromTop()
    {
        var rowSpacing = 45f;
        var topY = 110f;

        for (int tabIndex = 0; tabIndex < tabRows.Length; tabIndex++)
        {
            for (int rowIndex = 0; rowIndex < tabRows[tabIndex].Length; rowIndex++)
            {
                // Each tab restarts at row 0, so all tabs share the same space; for Display's five
                // rows y runs 110, 65, 20, -25, -70, and SelectTab keeps the other tabs' rows
                // hidden.
                var y = topY - (rowIndex * rowSpacing);
                foreach (var controlName in tabRows[tabIndex][rowIndex])
                {
                    var controlTransform = transform.Find(controlName);
                    if (controlTransform == null)
                    {
                        continue;
                    }
                    var controlRect = (RectTransform)controlTransform;
                    // only the vertical position is stacked; the horizontal
                    // layout is left as it is
                    controlRect.anchoredPosition = new Vector2(controlRect.anchoredPosition.x, y);
                }
            }
        }
    }

    /// <summary>
    /// Shows only the rows listed for the chosen tab, hides every other tab's rows, and recolors
    /// the tab buttons to match.
    /// </summary>
    void SelectTab(int index)
    {
        activeTabIndex = index;

        for (int tabIndex = 0; tabIndex < tabRows.Length; tabIndex++)
        {
            var isActive = tabIndex == index;
            foreach (var row in tabRows[tabIndex])
            {
                foreach (var controlName in row)
                {
                    var controlTransform = transform.Find(controlName);
                    if (controlTransform != null)
                    {
                        // Transform.Find also finds inactive children, which is what lets a row
                        // hidden by an earlier selection be found and shown again.
                        controlTransform.gameObject.SetActive(isActive);
                    }
                }
            }

            // Before the tabs are built this only changes which rows are visible.
            if (tabButtonImages != null)
            {
                tabButtonImages[tabIndex].color = isActive ? SelectedTabColor : UnselectedTabColor;
                tabButtonLabels[tabIndex].color = isActive ? SelectedTabTextColor : UnselectedTabTextColor;
            }
        }
    }

    void PopulateFrameRateOptions() {
        // Options are rebuilt from SettingsManager's labels on every enable, and the saved index
        // is selected without notification so SetFrameRateOptionIndex is not called again.
        frameRateDropdown.ClearOptions();
        frameRateDropdown.AddOptions(SettingsManager.FrameRateLabels.ToList());
        frameRateDropdown.SetValueWithoutNotify(SettingsManager.FrameRateOptionIndex);
    }

    void PopulateDisplayModeOptions() {
        displayModeDropdown.ClearOptions();
        displayModeDropdown.AddOptions(SettingsManager.FullScreenModeLabels.ToList());
        displayModeDropdown.SetValueWithoutNotify(SettingsManager.FullScreenModeIndex);
    }

    void PopulateResolutions() {
        // Unity reports the same width/height with several refresh rates, so
        // dedupe by width/height (keeping the last entry of each) and list them
        // from the smallest to the largest area
        resolutions = Screen.resolutions
            .GroupBy(resolution => (resolution.width, resolution.height))
            .Select(group => group.Last())
            .OrderBy(resolution => resolution.width * resolution.height)
            .ToList();

        // The dropdown's options are built from the list in the same order, so option i is
        // resolutions[i].
        resolutionDropdown.ClearOptions();
        resolutionDropdown.AddOptions(
            resolutions.Select(resolution => $"{resolution.width} x {resolution.height}").ToList()
        );

        var currentIndex = resolutions.FindIndex(resolution =>
            resolution.width == Screen.width && resolution.height == Screen.height);
        // If the current screen size is in the list it is selected; otherwise FindIndex gives -1
        // and the last entry, the one with the largest area, is shown.
        resolutionDropdown.SetValueWithoutNotify(currentIndex >= 0 ? currentIndex : resolutions.Count - 1);
    }

    public void OnFrameRateOptionChanged(int index) {
        SettingsManager.SetFrameRateOptionIndex(index);
    }

    public void OnResolutionChanged(int index) {
        // Indexes outside the list built by PopulateResolutions are ignored rather than passed to
        // SettingsManager.
        if (index < 0 || index >= resolutions.Count) {
            return;
        }

        SettingsManager.SetResolution(resolutions[index]);
    }

    public void OnDisplayModeChanged(int index) {
        SettingsManager.SetFullScreenModeIndex(index);
    }

    public void OnMasterVolumeChanged(float value) {
        SettingsManager.SetMasterVolume(value);
        // Master volume also scales the music, so both master and music changes reapply it; the
        // SFX handler does not.
        LevelSelect.ApplyMusicVolume();
    }

    public void OnMusicVolumeChanged(float value) {
        SettingsManager.SetMusicVolume(value);
        LevelSelect.ApplyMusicVolume();
    }

    public void OnSFXVolumeChanged(float value) {
        SettingsManager.SetSFXVolume(value);
    }

    public void OnFPSCounterToggled(bool show) {
        SettingsManager.SetShowFPSCounter(show);
    }

    public void OnCameraSwayToggled(bool enable) {
        SettingsManager.SetEnableCameraSway(enable);
    }

    public void OnUnlockAllLevelsPressed() {
        ProgressMeownager.UnlockAllLevels();
        // Refreshing before closing lets the level select show the newly unlocked levels as soon
        // as the panel is gone.
        RefreshLevelSelectTiles();
        backButton.onClick.Invoke();
    }

    public void OnClearSaveDataPressed() {
        var canvasInScene = GetComponentInParent<Canvas>();
        var dialogFont = GetComponentInChildren<TMPro.TMP_Text>().font;
        // The delete and everything after it run only from this callback, that is, only once the
        // "Clear" button is confirmed.
        ConfirmationDialog.Show(canvasInScene, dialogFont, "Clear all save data?\nThis cannot be undone.", "Clear", () => {
            ProgressMeownager.DeleteAllData();
            if (OverlayManager.Instance != null) {
                // Inside an overlay: forget the saved focus and camera position
                // and quit, so the level select is rebuilt from the empty save.
                WorldLevelGraph.levelToFocusOnReturn = -1;
                LevelSelectCameraPan.ForgetSavedPosition();
                Main.QuitButtonClicked();
                return;
            }
            // Outside an overlay the level select is refreshed in place, recentred on the first
            // level, and then the panel is closed.
            RefreshLevelSelectTiles();
            WorldLevelGraph.CenterOnFirstLevelAfterReset();
            backButton.onClick.Invoke();
        });
    }

    void RefreshLevelSelectTiles() {
        // Lets newly unlocked or relocked levels show immediately, without
        // leaving and re-entering the level select screen.
        foreach (var levelSelect in FindObjectsOfType<LevelSelect>()) {
            // Level select components flagged timeTraveler are left as they are; every
            // WorldLevelGraph found is refreshed.
            if (!levelSelect.timeTraveler) {
                levelSelect.Refresh();
            }
        }
        foreach (var graph in FindObjectsOfType<WorldLevelGraph>()) {
            graph.Refresh();
        }
    }
}
