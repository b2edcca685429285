/*
 * Advances level time at PlayRate times speedMultiplier, easing the rate in when play starts or
 * the speed changes. Each time the value passes 1 it wraps and starts and runs one level update
 * pass. Conveyor time follows level time plus an eased offset while playing, and runs at its own
 * speed otherwise.
 */
using UnityEngine;

/*
 * Conveyor speed is tied to level time with an offset that persists across time stops
 * Conveyor offset changes smoothly when starting/stopping the level
 * Build mode conveyors animate always (but are replaced by level render when in playstate)
 */
public static class TimeManager
{
    public static float time = 0.5f;
    public static float prevTime = 0.5f;
    public static float speedMultiplier = 1.0f;
    public static float conveyorTime { get; private set; } = 0.5f;

    private const float BuildModeConveyorSpeed = 0.3f;
    private const float RampDuration = 0.25f;
    private const float PlayRate = 2f;
    /// <summary>
    /// Caps the leftover after a wrap: time 1.3 resumes at 0.2, so a long frame yields one tick
    /// only.
    /// </summary>
    private const float MaxTickCarryOver = 0.2f;

    /// <summary>
    /// Set by UpdateConveyorTime whenever not playing, so the next IncrementTime ramps from a
    /// standstill.
    /// </summary>
    private static bool rampPending = true;
    private static float currentRate = 0f;
    private static float rampFromRate = 0f;
    private static float rampToRate = 0f;
    private static float rampElapsed = 0f;

    private static float conveyorOffsetStart = 0f;
    private static float conveyorOffsetElapsed = RampDuration;

    public static string SpeedButtonLabel => speedMultiplier >= 2.0f ? "2×" : "1×";

    public static void ToggleSpeed()
    {
        speedMultiplier = speedMultiplier >= 2.0f ? 1.0f : 2.0f;
    }

    public static void IncrementTime()
    {
        float targetRate = PlayRate * speedMultiplier;

        if (rampPending)
        {
            rampPending = false;
            StartRamp(0f, targetRate);
            const float anim = 1f / 3f;
            // Keeps the conveyor's phase within a 1/3 cycle: conveyorTime 0.9 and time 0.5 give
            // Repeat(0.5667, 0.3333) − 0.1667 = 0.0667.
            conveyorOffsetStart = Mathf.Repeat(conveyorTime - time + anim / 2f, anim) - anim / 2f;
            conveyorOffsetElapsed = 0f;
        }
        else if (targetRate != rampToRate)
        {
            StartRamp(currentRate, targetRate);
        }

        rampElapsed += Time.deltaTime;
        // SmoothStep clamps, so after 0.25 s the rate equals the target, for example 4 at double
        // speed.
        currentRate = Mathf.Lerp(rampFromRate, rampToRate, Mathf.SmoothStep(0f, 1f, rampElapsed / RampDuration));

        conveyorOffsetElapsed += Time.deltaTime;

        prevTime = time;
        time += currentRate * Time.deltaTime;

        if (time > 1.0f)
        {
            time = Mathf.Min(time - 1.0f, MaxTickCarryOver);
            LevelInfo.GameUpdateStart();
            LevelInfo.GameUpdatePass();
        }
    }

    private static void StartRamp(float fromRate, float toRate)
    {
        rampFromRate = fromRate;
        rampToRate = toRate;
        rampElapsed = 0f;
    }

    private static float GetConveyorOffset()
    {
        float t = Mathf.Clamp01(conveyorOffsetElapsed / RampDuration);
        // f rises from 0 to 0.5 with easing, so the offset grows by 0.0375 over the ramp.
        float f = t - (t * t) / 2f;
        return conveyorOffsetStart + 0.075f * f;
    }

    public static void ResetTime()
    {
        time = 0.5f;
        prevTime = 0.5f;
    }

    public static void UpdateConveyorTime()
    {
        if (Main.playing && !rampPending)
        {
            conveyorTime = Mathf.Repeat(time + GetConveyorOffset(), 1f);
        }
        else
        {
            rampPending = true;
            // Build-mode conveyors cycle once every 1/0.3, about 3.3 seconds, independent of level
            // time.
            conveyorTime = (conveyorTime + BuildModeConveyorSpeed * Time.deltaTime) % 1f;
        }
    }
}
