using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// Captures each mainline level's thumbnail: a normal picture for the unlocked/completed states
// and a blurred copy of it for the locked state.
public static class MainlineThumbnailGenerator
{
    /// <summary>
    /// Pixels per world unit used for the thumbnails.
    /// </summary>
    public const float ThumbnailPixelsPerUnit = 2048f;

    // Blur radius of the locked-state picture.
    public const int LockedBlurRadius = 44;

    public const string BlurredSuffix = " - Blurred";

    // Time given to the scene to settle before and after the capture.
    public const float SettleSeconds = 0.25f;

    // WordBubblePhotoRollDegrees: how far each customer's word bubble is rolled in photo mode.
    // StackedCustomerPhotoRollDegrees: a milder roll for customers that have another customer
    // directly above or below them in the same column.
    public const float WordBubblePhotoRollDegrees = 145f;
    public const float StackedCustomerPhotoRollDegrees = 35f;

    /// <summary>
    /// Sets the global word-bubble roll and gives each customer that has a vertical neighbour the
    /// milder roll, so stacked bubbles are rolled less.
    /// </summary>
    public static void EnterPhotoMode()
    {
        Billboard.PhotoModeRollDegrees = WordBubblePhotoRollDegrees;

        List<MachineManager.Customer> customers = LevelInfo.GetPlacedMachines().OfType<MachineManager.Customer>().ToList();
        foreach (MachineManager.Customer customer in customers)
        {
            // Only customers exactly one row apart in the same column count as stacked.
            bool isStacked = customers.Any(other =>
                other != customer && other.GetX() == customer.GetX() &&
                Mathf.Abs(other.GetY() - customer.GetY()) == 1);

            Billboard wordBubbleBillboard = customer.GetWordBubbleBillboard();
            if (wordBubbleBillboard == null) continue;

            // Null removes the override, so the customer uses the global roll.
            wordBubbleBillboard.SetPhotoModeRollOverride(
                isStacked ? StackedCustomerPhotoRollDegrees : (float?)null);
        }
    }

    /// <summary>
    /// Clears the global roll and every customer's override, undoing EnterPhotoMode.
    /// </summary>
    public static void ExitPhotoMode()
    {
        Billboard.PhotoModeRollDegrees = 0f;
        foreach (MachineManager.Customer customer in LevelInfo.GetPlacedMachines().OfType<MachineManager.Customer>())
        {
            customer.GetWordBubbleBillboard()?.SetPhotoModeRollOverride(null);
        }
    }

    // The locked-state ("Blurred") counterpart's path for a given normal picture path:
    // "X.png" -> "X - Blurred.png".
    public static string GetBlurredPath(string normalPath)
    {
        // For "Thumbs/Level 1.png" this gives "Thumbs/Level 1 - Blurred.png".
        return Path.Combine(Path.GetDirectoryName(normalPath), Path.GetFileNameWithoutExtension(normalPath) + BlurredSuffix + ".png");
    }

    public static void ConfigureAsSprite(string assetPath)
    {
    }

    // Loads one mainline level, captures its normal picture with photo mode applied, then writes
    // a blurred copy of it for the locked state.
    public static IEnumerator CaptureOne(int levelID, string outputPath)
    {
        // These statics set up the next Gameplay load to open levelID.
        Main.IsPocketInstance = false;
        Main.lastLoadedLevel = levelID;
        Main.lastLoadedLevelTimeTraveler = true;
        yield return SceneManager.LoadSceneAsync("Gameplay", LoadSceneMode.Single);
        // Waits one extra frame after loading so the level's start-up code runs before photo mode
        // is applied.
        yield return null;

        EnterPhotoMode();
        yield return new WaitForSeconds(SettleSeconds);
        yield return LevelScreenshotter.CaptureFromCamera(Camera.main, outputPath);
        yield return new WaitForSeconds(SettleSeconds);
        // Photo mode is left before the blur, and the blur is made from the PNG already written to
        // outputPath.
        ExitPhotoMode();

        GaussianBlur.CreateBlurredCopy(outputPath, GetBlurredPath(outputPath), LockedBlurRadius);
    }
}
