using UnityEngine;

/// <summary>
/// Data for a single achievement.
/// Create instances via Create > Shooting Game > Achievement Data.
/// </summary>
[CreateAssetMenu(fileName = "NewAchievement", menuName = "Shooting Game/Achievement Data")]
public class AchievementData : ScriptableObject
{
    /// <summary>
    /// Enum values are stored by index in serialized assets, so new entries belong at the end to
    /// keep existing assets pointing at the same type.
    /// </summary>
    public enum AchievementType
    {
        // Kill achievements
        TotalScore,         // Total lifetime score
        SingleRunScore,     // Score in single run
        TotalKills,         // Total enemies killed
        SingleRunKills,     // Kills in single run
        KillStreak,         // Kills without taking damage

        // Boss achievements
        BossDefeat,         // Defeat a specific boss
        BossDefeatNoDamage, // Defeat boss without taking damage
        BossDefeatFast,     // Defeat boss quickly

        // Survival achievements
        SurviveWaves,       // Survive N waves
        NoDamageWaves,      // Complete N waves without damage
        NoDamageStage,      // Complete stage without damage

        // Special achievements
        FirstPlay,          // Play for the first time
        Collector,          // Unlock N rewards
        CoinCollector,      // Collect N coins in single run
    }

    [Header("Basic Info")]
    public string achievementId;
    public string achievementName;
    [TextArea(2, 4)]
    public string description;

    [Header("Icon")]
    public Sprite icon;
    public Sprite lockedIcon;  // Optional icon when locked

    [Header("Requirement")]
    public AchievementType achievementType;
    /// <summary>
    /// Must be nonzero: GetProgress divides by it, and a zero gives NaN or infinity before
    /// clamping.
    /// </summary>
    public int requirement;     // Target value to complete
    /// <summary>
    /// Which stage or boss the requirement applies to; unused by the shown code.
    /// </summary>
    public int stageNumber;     // For boss/stage specific achievements

    [Header("Reward")]
    public int coinReward;      // Bonus coins on completion
    public RewardData linkedReward;  // Optional: unlocks a cosmetic reward

    [Header("Display")]
    public int sortOrder;       // Display order
    /// <summary>
    /// A secret achievement shows "???" and a placeholder description until unlocked.
    /// </summary>
    public bool isSecret;       // Hidden until unlocked

    /// <summary>
    /// Get formatted progress text for display
    /// </summary>
    public string GetProgressText(int current)
    {
        // Not clamped, so 12 against a requirement of 10 reads "12/10".
        return $"{current}/{requirement}";
    }

    /// <summary>
    /// Get progress as a 0-1 float for progress bars
    /// </summary>
    public float GetProgress(int current)
    {
        // Float division so partial progress survives: 3 of 10 gives 0.3, and 15 of 10 clamps to
        // 1.
        return Mathf.Clamp01((float)current / requirement);
    }
}
