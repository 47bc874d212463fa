/*
 * Checks the difficulty formulas and one reward rule through direct calls, with no scene loaded.
 * Boss scaling is checked at levels 0 and 10, and the stage 4 normal and infinity wave profiles
 * are compared. A RewardManager with only two score-milestone rewards shows which one unlocks
 * after two kills.
 */
using UnityEngine;
using Xunit;

public class DifficultyTests
{
    [Fact]
    public void BossScalingRaisesLowLevelsAndFloorsTheIntervals()
    {
        // At level 0 the boss has 50 HP.
        Assert.Equal(50, DifficultySettings.ScaleBoss(0f).HP);
        DifficultySettings.BossProfile strong = DifficultySettings.ScaleBoss(10f);
        Assert.Equal(500, strong.HP);
        // At level 10 the fire rate and pattern interval sit at their floors of 0.2 and 2, while
        // HP has risen to 500.
        Assert.Equal(0.2f, strong.FireRate);
        Assert.Equal(2f, strong.PatternInterval);
        // Scaling leaves the boss's size at the base scale.
        Assert.Equal(DifficultySettings.BaseBossScale, strong.Scale);
    }

    [Fact]
    public void InfinityWavesHaveMoreEnemiesAndShorterDelays()
    {
        DifficultySettings.WaveProfile normal = DifficultySettings.NormalStage(4);
        DifficultySettings.WaveProfile infinity = DifficultySettings.InfinityStage(4);
        // For stage 4 a normal formation has 6 enemies and an infinity formation has 7.
        Assert.Equal(6, normal.EnemiesPerFormation);
        Assert.Equal(7, infinity.EnemiesPerFormation);
        Assert.True(infinity.WaveEndDelay < normal.WaveEndDelay);
        // Infinity keeps the base firing chance, so only the count and the delay differ.
        Assert.Equal(DifficultySettings.BaseWaveFiringChance, infinity.FiringChance);
    }
}

public class RewardRuleTests : EngineTest
{
    private static RewardData Reward(string id, RewardData.UnlockType type, int requirement)
    {
        // RewardData is a ScriptableObject, so Unity has to create it; the fields are then set as
        // a reward asset would hold them.
        var r = ScriptableObject.CreateInstance<RewardData>();
        r.rewardId = id;
        r.rewardName = id;
        r.unlockType = type;
        r.unlockRequirement = requirement;
        return r;
    }

    [Fact]
    public void ScoreRewardsUnlockOnlyFromTheFirstMilestone()
    {
        RewardManager rm = Make<RewardManager>();
        // Clearing the list removes whatever rewards the manager loaded, so only the two below can
        // unlock.
        rm.allRewards.Clear();
        rm.allRewards.Add(Reward("low", RewardData.UnlockType.ScoreMilestone, 5000));
        rm.allRewards.Add(Reward("high", RewardData.UnlockType.ScoreMilestone, 60000));
        // A kill worth 8000 alone leaves the 5000 reward locked. The next kill, worth 2000,
        // unlocks it, and the 60000 one stays locked.
        rm.OnEnemyKilled(8000);
        Assert.False(rm.IsRewardUnlocked("low"));
        rm.OnEnemyKilled(2000);
        Assert.True(rm.IsRewardUnlocked("low"));
        Assert.False(rm.IsRewardUnlocked("high"));
    }
}
