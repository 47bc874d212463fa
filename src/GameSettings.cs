using System;
using UnityEngine;

/// <summary>
/// Shared game settings persisted in PlayerPrefs.
/// Subscribe to OnNSFWModeChanged to react when the player toggles content mode.
/// </summary>
public static class GameSettings
{
    /// <summary>Fired whenever NSFWMode is set.</summary>
    public static Action OnNSFWModeChanged;

    /// <summary>
    /// Global switch for achievements. Off.
    /// </summary>
    public const bool AchievementsEnabled = false;

    public static bool NSFWMode
    {
        // A missing key reads as 0, so the mode starts off on first run.
        get => PlayerPrefs.GetInt("NSFWMode", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("NSFWMode", value ? 1 : 0);
            // Saving on each set keeps the toggle even if the game exits without a normal quit.
            PlayerPrefs.Save();
            // Listeners fire on every assignment, including one that leaves the value unchanged.
            OnNSFWModeChanged?.Invoke();
        }
    }

    public static bool SkipOpening
    {
        get => PlayerPrefs.GetInt("SkipOpening", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("SkipOpening", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
