using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

public class ProgressMeownager
{
    /// <summary>
    /// Values are stored by enum name, so renaming a member orphans saved progress.
    /// </summary>
    public enum CompletedState { Not, TimeTravelerNeeded, TimeTravelerDone, NormalDone}

    private const string LevelProgressKey = "LEVEL_PROGRESS";
    private const string UnlockAllLevelsKey = "DATA_UnlockAllLevels";

    private const string SeenUnlockedLevelsKey = "DATA_SeenUnlockedLevelIDs";

    // Bump this and add a matching branch below any time a save-format change would misinterpret data written by an older build.
    // v1: any pre-existing save data discarded.
    private const string SaveVersionKey = "LEVEL_PROGRESS_VERSION";
    private const int CurrentSaveVersion = 1;

    private static Dictionary<string, string> progressCache;

    // Runs once per cold launch, before any scene loads, so reads below it always see post-migration state.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void RunMigrationsOnBoot()
    {
        int storedVersion = PlayerPrefs.GetInt(SaveVersionKey, 0);
        // A version newer than this build knows about is left as it is.
        if (storedVersion >= CurrentSaveVersion) return;

        // v0 -> v1: wipe all saved data.
        if (storedVersion < 1) {
            // DeleteAll also wipes settings and every other PlayerPrefs key, not just progress.
            PlayerPrefs.DeleteAll();
            storedVersion = 1;
        }

        PlayerPrefs.SetInt(SaveVersionKey, storedVersion);
        PlayerPrefs.Save();
    }

    private static Dictionary<string, string> GetProgress()
    {
        // Loaded from prefs once and cached; anything that writes LEVEL_PROGRESS around this class
        // is not seen until the cache is reset.
        if (progressCache != null) return progressCache;

        string progressJson = PlayerPrefs.GetString(LevelProgressKey, "");
        progressCache = string.IsNullOrEmpty(progressJson)
            ? new Dictionary<string, string>()
            : JsonConvert.DeserializeObject<Dictionary<string, string>>(progressJson) ?? new Dictionary<string, string>();

        return progressCache;
    }

    private static void SaveProgress()
    {
        // Called only after GetProgress has filled the cache, so it never serializes null.
        PlayerPrefs.SetString(LevelProgressKey, JsonConvert.SerializeObject(progressCache));
        PlayerPrefs.Save();
    }

    public static bool GetLevelCompleted(int levelID, CompletedState completedState)
    {
        return GetLevelCompleted(LevelInfo.GetLevelName(levelID), completedState);
    }

    public static bool GetLevelCompleted(string levelName, CompletedState completedState)
    {
        string levelCompletedState = GetProgress().TryGetValue(levelName, out string stored)
            ? stored
            : CompletedState.Not.ToString();
        // A level with no entry counts as Not, so asking for Not returns true for levels never
        // played.
        return completedState.ToString() == levelCompletedState;
    }

    public static int GetCompletedLevelsCount()
    {
        int levelsCompletedCount = 0;
        foreach (string levelName in LevelInfo.GetLevelNames()) {
            // TimeTravelerNeeded counts as completed: it is recorded when the level was finished
            // but needs the time traveler.
            if (GetLevelCompleted(levelName, CompletedState.NormalDone)
                || GetLevelCompleted(levelName, CompletedState.TimeTravelerNeeded)
                || GetLevelCompleted(levelName, CompletedState.TimeTravelerDone)) {
                levelsCompletedCount++;
            }
        }

        return levelsCompletedCount;
    }

    public static bool GetUnlocked(int levelID)
    {
        if (levelID == 0) return true;
        if (GetAllLevelsUnlocked()) return true;

        // Extra tiles on top of the completed count: normally 2, but only 1
        // while the player has completed two levels or fewer.
        int extraUnlockedLevels = 2;

        int completedLevelsCount = GetCompletedLevelsCount();
        if (completedLevelsCount <= 2) {
            extraUnlockedLevels = 1;
        }
        
        // For example, with 0 to 2 completed, levels up to count + 1 are open; with 3 completed,
        // levels 1 to 5 are open.
        return levelID <= completedLevelsCount + extraUnlockedLevels;
    }

    public static bool GetAllLevelsUnlocked() {
        return PlayerPrefs.GetString(UnlockAllLevelsKey, "false") == "true";
    }

    // Level IDs the player has already seen unlocked, stored under their own
    // key rather than as a level completion state.
    public static HashSet<int> GetSeenUnlockedLevelIDs() {
        string json = PlayerPrefs.GetString(SeenUnlockedLevelsKey, "");
        if (string.IsNullOrEmpty(json)) return new HashSet<int>();
        // Duplicate IDs collapse in the set, so marking a level seen more than once is harmless.
        return JsonConvert.DeserializeObject<HashSet<int>>(json) ?? new HashSet<int>();
    }

    public static void SetLevelCompleted(int levelID, CompletedState completedState)
    {
        SetLevelCompleted(LevelInfo.GetLevelName(levelID), completedState);
    }

    public static void SetLevelCompleted(string levelName, CompletedState completedState)
    {
        var progress = GetProgress();

        // Don't downgrade a level already marked TimeTravelerDone to TimeTravelerNeeded.
        if (completedState == CompletedState.TimeTravelerNeeded
            && progress.TryGetValue(levelName, out string currentState)
            && currentState == CompletedState.TimeTravelerDone.ToString()) {
            return;
        }

        progress[levelName] = completedState.ToString();
        SaveProgress();
    }

    public static void UnlockAllLevels() {
        PlayerPrefs.SetString(UnlockAllLevelsKey, "true");
        PlayerPrefs.Save();
        Debug.Log("<color=#44ff77>Unlocked all levels.</color>");
    }

    public static void MarkLevelsSeenUnlocked(IEnumerable<int> levelIDs) {
        var seen = GetSeenUnlockedLevelIDs();
        seen.UnionWith(levelIDs);
        PlayerPrefs.SetString(SeenUnlockedLevelsKey, JsonConvert.SerializeObject(seen));
        PlayerPrefs.Save();
    }

    // Clears level progress, the unlock-all flag and the seen-unlocked levels.
    public static void DeleteAllData() {
        // The cache is replaced along with the keys; otherwise reads would keep returning the
        // deleted progress.
        progressCache = new Dictionary<string, string>();
        PlayerPrefs.DeleteKey(LevelProgressKey);
        PlayerPrefs.DeleteKey(UnlockAllLevelsKey);
        PlayerPrefs.DeleteKey(SeenUnlockedLevelsKey);
        PlayerPrefs.Save();
        Debug.Log("<color=#FF1133>Deleted all save data.</color>");
    }
}
