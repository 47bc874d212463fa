/*
 * Defines a reward as a ScriptableObject asset, created from the editor's Create menu, holding
 * display text, artwork, an unlock rule and grid ordering. unlockType decides how
 * unlockRequirement is read, and GetUnlockDescription turns the pair into the text the gallery
 * shows for locked, non-secret rewards.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewReward", menuName = "Shooting Game/Reward Data")]
public class RewardData : ScriptableObject
{
    [Header("Basic Info")]
    public string rewardId;
    public string rewardName;
    [TextArea(2, 4)]
    public string description;

    [Header("Artwork")]
    public Sprite artwork;
    /// <summary>
    /// GalleryUI uses artwork for a tile when this is unassigned.
    /// </summary>
    public Sprite thumbnail;

    [Header("Unlock Condition")]
    public UnlockType unlockType;
    public int unlockRequirement; // Score milestone, defeat count, etc.
    public string achievementId; // For achievement-based unlocks

    [Header("Display")]
    public int sortOrder;
    /// <summary>
    /// GalleryUI shows "???" for the name of a secret reward while it is still locked.
    /// </summary>
    public bool isSecret; // Hidden until unlocked

    /// <summary>
    /// Unity stores enum fields as their integer value, so inserting or reordering members changes
    /// what existing assets' unlockType means; new members belong at the end.
    /// </summary>
    public enum UnlockType
    {
        ScoreMilestone,
        Achievement,
        Purchase,
        StageComplete,
        BossDefeat,
        Free,
        ComboReach,
        BombUse,
        ItemsCollected,
        SurviveTime,
        PerfectStage,
        KillStreak,
        TotalPlayTime,
        KilledBy
    }

    public string GetUnlockDescription()
    {
        // Only ScoreMilestone and Purchase format the number with N0; 50000 gives "Reach 50,000
        // points" under en-US, while StageComplete with 50000 gives "Complete Stage 50000".
        switch (unlockType)
        {
            case UnlockType.ScoreMilestone:
                return $"Reach {unlockRequirement:N0} points";
            case UnlockType.Achievement:
                return $"Complete achievement: {achievementId}";
            case UnlockType.Purchase:
                return $"Purchase for {unlockRequirement:N0} coins";
            case UnlockType.StageComplete:
                return $"Complete Stage {unlockRequirement}";
            case UnlockType.BossDefeat:
                return $"Defeat Boss {unlockRequirement}";
            // Free and KilledBy ignore unlockRequirement entirely.
            case UnlockType.Free:
                return "Free";
            case UnlockType.ComboReach:
                return $"Reach {unlockRequirement}x combo";
            case UnlockType.BombUse:
                return $"Use Bomb {unlockRequirement} times";
            case UnlockType.ItemsCollected:
                return $"Collect {unlockRequirement} items";
            case UnlockType.SurviveTime:
                return $"Survive for {unlockRequirement} seconds";
            case UnlockType.PerfectStage:
                return $"Complete Stage {unlockRequirement} without damage";
            case UnlockType.KillStreak:
                return $"Achieve {unlockRequirement} kill streak";
            case UnlockType.TotalPlayTime:
                return $"Play for {unlockRequirement} minutes total";
            case UnlockType.KilledBy:
                return "Get defeated by this enemy once";
            default:
                // Reached only for values outside the declared members, such as an integer cast to
                // UnlockType.
                return "???";
        }
    }
}
