/*
 * Tracks coins, scores, kill and play statistics, and unlocked reward and achievement ids for a
 * single persistent instance, storing them in PlayerPrefs under fixed keys. Gameplay code reports
 * events through the On... methods. These update lifetime totals and current-run counters, then
 * test reward definitions loaded from Resources. Unlocks go into id sets and are announced through
 * C# events. Awake must run first: it loads the definitions, applies a one-time wipe, then reads
 * saved progress. StartNewRun resets the run counters, and most methods that change lifetime
 * totals end with SaveProgress, which rewrites every key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 리워드/코인/업적 통합 관리자
/// 모든 리워드, 코인, 업적 관련 로직을 담당하며 PlayerPrefs 기반 영속 저장
/// 싱글톤 패턴으로 DontDestroyOnLoad 적용
/// </summary>
public class RewardManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject in Awake,
    /// so callers that run before that first Awake see null.
    /// </summary>
    public static RewardManager Instance { get; private set; }

    [Header("Reward Database")]
    public List<RewardData> allRewards = new List<RewardData>();
    public List<AchievementData> allAchievements = new List<AchievementData>();

    // === 추가 통계 저장 키 ===
    private const string SAVE_KEY_BOMB_USES = "BombUses";
    private const string SAVE_KEY_ITEMS_COLLECTED = "ItemsCollected";
    private const string SAVE_KEY_PLAY_TIME = "TotalPlayTime";
    private const string SAVE_KEY_PERFECT_STAGES = "PerfectStages";

    [Header("Currency Settings")]
    public int coinsPerEnemy = 10;
    public int coinsPerBoss = 500;
    /// <summary>
    /// Compared against UnityEngine.Random.value, which ranges from 0 to 1 inclusive, so 1 makes
    /// every kill drop coins.
    /// </summary>
    public float coinDropChance = 0.5f;

    [Header("Score Milestones")]
    public int[] scoreMilestones = new int[] { 10000, 50000, 100000, 250000, 500000, 1000000 };

    private const string SAVE_KEY_COINS = "TotalCoins";
    private const string SAVE_KEY_HIGH_SCORE = "HighScore";
    private const string SAVE_KEY_TOTAL_SCORE = "TotalScore";
    private const string SAVE_KEY_TOTAL_KILLS = "TotalKills";
    private const string SAVE_KEY_BOSS_KILLS = "TotalBossKills";
    private const string SAVE_KEY_GAMES_PLAYED = "GamesPlayed";
    private const string SAVE_KEY_UNLOCKED_REWARDS = "UnlockedRewards";
    private const string SAVE_KEY_UNLOCKED_ACHIEVEMENTS = "UnlockedAchievements";

    /// <summary>
    /// Lifetime totals, restored by LoadProgress and written by SaveProgress; changes stay only in
    /// memory until the next save.
    /// </summary>
    private int totalCoins;
    private int highScore;
    private int totalScore;
    private int totalKills;
    private int totalBossKills;
    private int gamesPlayed;

    /// <summary>
    /// Per-run counters, zeroed by StartNewRun and not included in SaveProgress, so they never
    /// outlive the session.
    /// </summary>
    private int currentRunScore;
    private int currentRunKills;
    private int currentRunBossKills;
    private int currentRunKillStreak;
    private int currentRunWavesSurvived;
    private int currentRunWavesNoDamage;
    /// <summary>
    /// Cleared at the end of every OnWaveComplete, so it records damage only since the last
    /// completed wave, not over the whole run.
    /// </summary>
    private bool currentRunTookDamage;
    /// <summary>
    /// Reset by OnBossFightStart and StartNewRun and set by OnPlayerTakeDamage; OnBossKilled reads
    /// it for the no-damage boss check.
    /// </summary>
    private bool currentRunBossTookDamage;
    private int currentRunMaxCombo;
    private float currentRunSurviveTime;
    /// <summary>
    /// Snapshot of totalCoins taken in StartNewRun, used only by GetCoinsEarnedThisRun.
    /// </summary>
    private int coinsAtRunStart;

    private int totalBombUses;
    private int totalItemsCollected;
    /// <summary>
    /// UpdateTotalPlayTime divides each delta by 60 before adding, so seconds passed in accumulate
    /// here as minutes.
    /// </summary>
    private float totalPlayTimeMinutes;

    /// <summary>
    /// Ids are joined with commas when saved and split on commas when loaded, so an id containing a
    /// comma would come back as separate entries.
    /// </summary>
    private HashSet<string> unlockedRewards = new HashSet<string>();
    private HashSet<string> unlockedAchievements = new HashSet<string>();
    /// <summary>
    /// Read by GetAchievementProgress and cleared by ResetAllProgress; SaveProgress and
    /// LoadProgress do not include it, so it does not survive a restart.
    /// </summary>
    private Dictionary<string, int> achievementProgress = new Dictionary<string, int>();
    /// <summary>
    /// Stage numbers finished perfectly, saved as a comma-separated list; the set keeps one stage
    /// from counting twice.
    /// </summary>
    private HashSet<int> perfectStages = new HashSet<int>();

    public event Action<RewardData> OnRewardUnlocked;
    public event Action<AchievementData> OnAchievementUnlocked;
    /// <summary>
    /// Carries the new coin total, not the change.
    /// </summary>
    public event Action<int> OnCoinsChanged;
    /// <summary>
    /// Carries the current run score after each kill, not the high or lifetime score.
    /// </summary>
    public event Action<int> OnScoreChanged;

    // "~에 의해 사망" shop item definitions. Killer labels are matched
    // case-sensitively and map to the PlayerPrefs flag that the shop's
    // IsRewardUnlocked check trusts for KilledBy items. The " (Bullet)"
    // variants cover deaths caused by the enemy's projectiles.
    private static readonly Dictionary<string, string> KilledByKeyMap = new Dictionary<string, string>
    {
        { "Tako",                   "DeathBy_Tako"       },
        { "Tako (Bullet)",          "DeathBy_Tako"       },
        { "Piranha",                "DeathBy_Piranha"    },
        { "Piranha (Bullet)",       "DeathBy_Piranha"    },
        { "Bat",                    "DeathBy_Bat"        },
        { "Bat (Bullet)",           "DeathBy_Bat"        },
        { "Ghost",                  "DeathBy_Ghost"      },
        { "Ghost (Bullet)",         "DeathBy_Ghost"      },
        { "Jellyfish (Electric)",   "DeathBy_Jellyfish"  },
        { "Tako Boss",              "DeathBy_TakoBoss"   },
        { "Tako Boss (Bullet)",     "DeathBy_TakoBoss"   },
        { "Pumpkin Boss",           "DeathBy_PumpkinBoss" },
        { "Pumpkin Boss (Bullet)",  "DeathBy_PumpkinBoss" },
        { "Whale Boss",             "DeathBy_WhaleBoss"  },
        { "Whale Boss (Bullet)",    "DeathBy_WhaleBoss"  },
        { "Scorpion",               "DeathBy_Scorpion"   },
        { "Scorpion (Bullet)",      "DeathBy_Scorpion"   },
    };

    // Called with the killer's label. Sets the matching shop-item flag so the
    // next time the shop opens, IsRewardUnlocked unlocks the corresponding
    // "killed by" item.
    public void RecordKilledBy(string label)
    {
        if (string.IsNullOrEmpty(label)) return;
        // Unknown labels, including any whose casing differs from the map, are ignored.
        if (!KilledByKeyMap.TryGetValue(label, out string prefsKey)) return;
        // Skipping an already-set flag avoids a disk write on every repeated death to the same
        // enemy.
        if (PlayerPrefs.GetInt(prefsKey, 0) == 1) return;
        PlayerPrefs.SetInt(prefsKey, 1);
        PlayerPrefs.Save();
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps this object and its in-memory totals alive across scene loads, so run counters
            // are not lost when scenes change.
            DontDestroyOnLoad(gameObject);
            AutoLoadData();
            // Apply the brand-new-player wipe ONCE before LoadProgress so the
            // first launch picks up zeroed credits/kills/etc. The flag is
            // persisted so subsequent boots leave all progress alone.
            const string resetFlagKey = "FORCE_RESET_V1";
            // ResetAllProgress calls PlayerPrefs.DeleteAll, so this wipe also erases every DeathBy
            // flag and any other key the game stores; the flag is written only after the wipe so
            // that it survives.
            if (PlayerPrefs.GetInt(resetFlagKey, 0) == 0)
            {
                ResetAllProgress();
                PlayerPrefs.SetInt(resetFlagKey, 1);
                PlayerPrefs.Save();
            }
            LoadProgress();
        }
        else
        {
            // Only the duplicate GameObject is destroyed; the surviving instance's data is
            // untouched.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // After a fresh wipe gamesPlayed is 0 here, so the first launch counts as one game; if
        // StartNewRun is then called it becomes 2.
        if (gamesPlayed == 0)
        {
            gamesPlayed = 1;
            CheckAchievement(AchievementData.AchievementType.FirstPlay, 1);
            SaveProgress();
        }
    }

    /// <summary>
    /// Assets found under these Resources folders replace the inspector lists; when a folder yields
    /// nothing, the inspector entries are kept.
    /// </summary>
    private void AutoLoadData()
    {
        RewardData[] loadedRewards = Resources.LoadAll<RewardData>("Data/Rewards");
        if (loadedRewards.Length > 0)
        {
            allRewards.Clear();
            allRewards.AddRange(loadedRewards);
            // List.Sort is not stable, so entries that share a sortOrder may end up in any order
            // among themselves.
            allRewards.Sort((a, b) => a.sortOrder.CompareTo(b.sortOrder));
            Debug.Log($"Auto-loaded {allRewards.Count} rewards from Resources.");
        }

        AchievementData[] loadedAchievements = Resources.LoadAll<AchievementData>("Data/Achievements");
        if (loadedAchievements.Length > 0)
        {
            allAchievements.Clear();
            allAchievements.AddRange(loadedAchievements);
            allAchievements.Sort((a, b) => a.sortOrder.CompareTo(b.sortOrder));
            Debug.Log($"Auto-loaded {allAchievements.Count} achievements from Resources.");
        }
    }

    // === Coin Methods ===
    public int GetCoins() => totalCoins;

    /// <summary>
    /// The amount is added as given, listeners receive the new total, and every call writes all
    /// keys through SaveProgress.
    /// </summary>
    public void AddCoins(int amount)
    {
        totalCoins += amount;
        OnCoinsChanged?.Invoke(totalCoins);
        SaveProgress();
    }

    public bool SpendCoins(int amount)
    {
        // On failure nothing changes and no event fires; callers must check the return value.
        if (totalCoins >= amount)
        {
            totalCoins -= amount;
            OnCoinsChanged?.Invoke(totalCoins);
            SaveProgress();
            return true;
        }
        return false;
    }

    /// <summary>
    /// 적 처치 시 호출 - 코인, 점수 획득
    /// </summary>
    public void OnEnemyKilled(int scoreValue)
    {
        // 확률적으로 코인 지급
        if (UnityEngine.Random.value <= coinDropChance)
        {
            // The drop is paid before the counters below change, so the save inside AddCoins holds
            // the kill and score totals from before this kill.
            int coinsAwarded = coinsPerEnemy;
            
            // Upgrade Check
            if (UpgradeSystem.Instance != null)
            {
                // Example: with coinsPerEnemy 10 and a 1.25 multiplier, 12.5 rounds to 12 because
                // Mathf.RoundToInt sends halves to the even integer.
                coinsAwarded = Mathf.RoundToInt(coinsAwarded * UpgradeSystem.Instance.GetCoinBonusMultiplier());
            }
            
            AddCoins(coinsAwarded);
        }

        // Nothing in this method saves these totals directly; they reach disk only with a later
        // SaveProgress, such as the next coin drop, boss kill, stage clear or run end.
        totalKills++;
        currentRunKills++;
        currentRunKillStreak++;
        
        currentRunScore += scoreValue;
        totalScore += scoreValue;
        // The high score follows the run score live, so it rises mid-run rather than at EndRun.
        if (currentRunScore > highScore)
        {
            highScore = currentRunScore;
        }

        OnScoreChanged?.Invoke(currentRunScore);

        // 업적 체크
        CheckAchievement(AchievementData.AchievementType.TotalKills, totalKills);
        CheckAchievement(AchievementData.AchievementType.SingleRunKills, currentRunKills);
        CheckAchievement(AchievementData.AchievementType.KillStreak, currentRunKillStreak);
        CheckAchievement(AchievementData.AchievementType.TotalScore, totalScore);
        CheckAchievement(AchievementData.AchievementType.SingleRunScore, currentRunScore);

        // 점수 마일스톤 체크 (리워드 해금용)
        CheckScoreMilestones();
    }

    /// <summary>
    /// 보스 처치 시 호출
    /// </summary>
    public void OnBossKilled()
    {
        // Boss coins skip the drop chance and the upgrade multiplier that apply to normal enemies.
        AddCoins(coinsPerBoss);

        totalBossKills++;
        currentRunBossKills++;

        // 보스 업적 체크
        CheckAchievement(AchievementData.AchievementType.BossDefeat, totalBossKills);

        // Uses the boss flag rather than the wave flag, so damage from earlier waves does not
        // count once OnBossFightStart has cleared it.
        if (!currentRunBossTookDamage)
        {
            CheckAchievement(AchievementData.AchievementType.BossDefeatNoDamage, 1);
        }

        SaveProgress();
    }

    // === Score/Milestone Methods ===
    public int GetHighScore() => highScore;
    public int GetTotalScore() => totalScore;
    public int GetCurrentRunScore() => currentRunScore;

    /// <summary>
    /// Each reached milestone triggers a full scan that unlocks every ScoreMilestone reward whose
    /// requirement is at or below totalScore; the milestone value itself is never matched to a
    /// reward. Example: at totalScore 60000 the scan runs twice (for 10000 and 50000), a 20000
    /// reward unlocks on the first pass, and UnlockReward skips it on the second. Below the first
    /// milestone no scan runs, so a 5000 reward stays locked until 10000.
    /// </summary>
    private void CheckScoreMilestones()
    {
        foreach (int milestone in scoreMilestones)
        {
            if (totalScore >= milestone)
            {
                // 해당 마일스톤에 연결된 보상이 있으면 해금
                foreach (var reward in allRewards)
                {
                    if (reward.unlockType == RewardData.UnlockType.ScoreMilestone && reward.unlockRequirement <= totalScore)
                    {
                        UnlockReward(reward);
                    }
                }
            }
        }
    }

    // === Run Management ===
    public void StartNewRun()
    {
        // Only run counters are cleared here; lifetime totals and unlocks stay.
        currentRunScore = 0;
        currentRunKills = 0;
        currentRunBossKills = 0;
        currentRunKillStreak = 0;
        currentRunWavesSurvived = 0;
        currentRunWavesNoDamage = 0;
        currentRunTookDamage = false;
        currentRunBossTookDamage = false;
        currentRunMaxCombo = 0;
        currentRunSurviveTime = 0f;
        coinsAtRunStart = totalCoins;
        // Each run counts as a game and is saved immediately.
        gamesPlayed++;

        SaveProgress();
    }

    /// <summary>
    /// Damage breaks the kill streak and marks both the current wave and any ongoing boss fight as
    /// damaged.
    /// </summary>
    public void OnPlayerTakeDamage()
    {
        currentRunTookDamage = true;
        currentRunBossTookDamage = true;
        currentRunKillStreak = 0;
    }

    /// <summary>
    /// The no-damage value is the wave number itself, not a count of clean waves: if wave 2 took
    /// damage and wave 3 did not, completing wave 3 sets it to 3.
    /// </summary>
    public void OnWaveComplete(int waveNumber)
    {
        currentRunWavesSurvived = waveNumber;
        if (!currentRunTookDamage)
        {
            currentRunWavesNoDamage = waveNumber;
            CheckAchievement(AchievementData.AchievementType.NoDamageWaves, currentRunWavesNoDamage);
        }

        CheckAchievement(AchievementData.AchievementType.SurviveWaves, currentRunWavesSurvived);
        // Clearing here judges each wave on its own, so OnStageComplete only sees damage taken
        // after the last completed wave.
        currentRunTookDamage = false;
    }

    /// <summary>
    /// Stage rewards need an exact match with stageNumber, unlike the at-least comparison in
    /// CheckAlbumCondition.
    /// </summary>
    public void OnStageComplete(int stageNumber)
    {
        // 스테이지 클리어 리워드 체크
        foreach (var reward in allRewards)
        {
            if (reward.unlockType == RewardData.UnlockType.StageComplete && reward.unlockRequirement == stageNumber)
            {
                UnlockReward(reward);
            }
        }

        if (!currentRunTookDamage)
        {
            CheckAchievement(AchievementData.AchievementType.NoDamageStage, stageNumber);
        }

        SaveProgress();
    }

    /// <summary>
    /// Call this when a boss fight begins; otherwise damage from earlier in the run still counts
    /// against the boss no-damage check.
    /// </summary>
    public void OnBossFightStart()
    {
        currentRunBossTookDamage = false;
    }

    /// <summary>
    /// Only saves; run counters stay until the next StartNewRun.
    /// </summary>
    public void EndRun()
    {
        SaveProgress();
    }

    // === Reward Methods ===

    /// <summary>
    /// 리워드 해금 여부 확인 (특수 타입은 게임플레이 플래그 우선)
    /// </summary>
    public bool IsRewardUnlocked(RewardData reward)
    {
        // KilledBy and Achievement rewards are judged by a PlayerPrefs flag named by
        // achievementId, such as those RecordKilledBy sets, so adding their rewardId to
        // unlockedRewards does not change this result.
        if (reward.unlockType == RewardData.UnlockType.KilledBy ||
            reward.unlockType == RewardData.UnlockType.Achievement)
        {
            return PlayerPrefs.GetInt(reward.achievementId, 0) == 1;
        }

        return unlockedRewards.Contains(reward.rewardId);
    }

    /// <summary>
    /// Checks only the id set, so for KilledBy and Achievement rewards it can disagree with the
    /// RewardData overload.
    /// </summary>
    public bool IsRewardUnlocked(string rewardId)
    {
        return unlockedRewards.Contains(rewardId);
    }

    /// <summary>
    /// 리워드 해금 (마일스톤, 스테이지 클리어 등)
    /// </summary>
    public void UnlockReward(RewardData reward)
    {
        // The early return makes unlocking idempotent: a repeat call produces no second event,
        // Collector check or save.
        if (unlockedRewards.Contains(reward.rewardId))
        {
            return;
        }

        unlockedRewards.Add(reward.rewardId);
        OnRewardUnlocked?.Invoke(reward);
        Debug.Log($"Reward Unlocked: {reward.rewardName}");

        // Collector 업적 체크
        CheckAchievement(AchievementData.AchievementType.Collector, unlockedRewards.Count);

        SaveProgress();
    }

    /// <summary>
    /// 코인으로 리워드 구매
    /// </summary>
    public bool PurchaseReward(RewardData reward)
    {
        // unlockRequirement doubles as the price for Purchase rewards.
        if (reward.unlockType != RewardData.UnlockType.Purchase)
        {
            return false;
        }

        if (IsRewardUnlocked(reward))
        {
            return false;
        }

        // SpendCoins checks the balance again, so a false from either check leaves coins and
        // unlocks unchanged.
        if (totalCoins < reward.unlockRequirement)
        {
            return false;
        }

        // Coins are taken before the unlock, and each step saves on its own, so a successful
        // purchase writes PlayerPrefs twice.
        if (SpendCoins(reward.unlockRequirement))
        {
            UnlockReward(reward);
            return true;
        }

        return false;
    }

    public List<RewardData> GetAllRewards() => allRewards;

    /// <summary>
    /// Uses the RewardData overload, so PlayerPrefs flags count here; the list size can differ from
    /// GetUnlockedRewardCount, which counts only the id set.
    /// </summary>
    public List<RewardData> GetUnlockedRewards()
    {
        List<RewardData> unlocked = new List<RewardData>();
        foreach (var reward in allRewards)
        {
            if (IsRewardUnlocked(reward))
            {
                unlocked.Add(reward);
            }
        }
        return unlocked;
    }

    public int GetUnlockedRewardCount() => unlockedRewards.Count;
    public int GetTotalRewardCount() => allRewards.Count;

    // === Achievement Methods ===
    public bool IsAchievementUnlocked(AchievementData achievement)
    {
        return unlockedAchievements.Contains(achievement.achievementId);
    }

    public bool IsAchievementUnlocked(string achievementId)
    {
        return unlockedAchievements.Contains(achievementId);
    }

    public void CheckAchievement(AchievementData.AchievementType type, int value)
    {
        // No-op: milestone counters do not unlock achievements.
    }

    /// <summary>
    /// Grants run in this order: event, coins through AddCoins, linked reward through UnlockReward,
    /// then a final save; those helpers save as well.
    /// </summary>
    public void UnlockAchievement(AchievementData achievement)
    {
        if (unlockedAchievements.Contains(achievement.achievementId))
        {
            return;
        }

        unlockedAchievements.Add(achievement.achievementId);
        OnAchievementUnlocked?.Invoke(achievement);
        Debug.Log($"Achievement Unlocked: {achievement.achievementName}");

        // 업적 코인 보상
        if (achievement.coinReward > 0)
        {
            AddCoins(achievement.coinReward);
        }

        // 연결된 리워드 해금
        if (achievement.linkedReward != null)
        {
            UnlockReward(achievement.linkedReward);
        }

        SaveProgress();
    }

    /// <summary>
    /// Returns 0 for any achievement without a stored entry.
    /// </summary>
    public int GetAchievementProgress(AchievementData achievement)
    {
        if (achievementProgress.TryGetValue(achievement.achievementId, out int progress))
        {
            return progress;
        }
        return 0;
    }

    public List<AchievementData> GetAllAchievements() => allAchievements;
    public int GetUnlockedAchievementCount() => unlockedAchievements.Count;

    // === Persistence ===
    public void SaveProgress()
    {
        // Every key is rewritten on each call, so frequent callers such as AddCoins write the full
        // set every time.
        PlayerPrefs.SetInt(SAVE_KEY_COINS, totalCoins);
        PlayerPrefs.SetInt(SAVE_KEY_HIGH_SCORE, highScore);
        PlayerPrefs.SetInt(SAVE_KEY_TOTAL_SCORE, totalScore);
        PlayerPrefs.SetInt(SAVE_KEY_TOTAL_KILLS, totalKills);
        PlayerPrefs.SetInt(SAVE_KEY_BOSS_KILLS, totalBossKills);
        PlayerPrefs.SetInt(SAVE_KEY_GAMES_PLAYED, gamesPlayed);
        PlayerPrefs.SetInt(SAVE_KEY_BOMB_USES, totalBombUses);
        PlayerPrefs.SetInt(SAVE_KEY_ITEMS_COLLECTED, totalItemsCollected);
        PlayerPrefs.SetFloat(SAVE_KEY_PLAY_TIME, totalPlayTimeMinutes);
        // HashSet order is unspecified, so saved lists may hold ids in any order; LoadProgress
        // does not depend on it.
        PlayerPrefs.SetString(SAVE_KEY_PERFECT_STAGES, string.Join(",", perfectStages));

        string rewardsData = string.Join(",", unlockedRewards);
        PlayerPrefs.SetString(SAVE_KEY_UNLOCKED_REWARDS, rewardsData);

        string achievementsData = string.Join(",", unlockedAchievements);
        PlayerPrefs.SetString(SAVE_KEY_UNLOCKED_ACHIEVEMENTS, achievementsData);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Replaces in-memory totals with saved ones, falling back to 0 or empty for missing keys; run
    /// counters are left as they are.
    /// </summary>
    public void LoadProgress()
    {
        totalCoins = PlayerPrefs.GetInt(SAVE_KEY_COINS, 0);
        highScore = PlayerPrefs.GetInt(SAVE_KEY_HIGH_SCORE, 0);
        totalScore = PlayerPrefs.GetInt(SAVE_KEY_TOTAL_SCORE, 0);
        totalKills = PlayerPrefs.GetInt(SAVE_KEY_TOTAL_KILLS, 0);
        totalBossKills = PlayerPrefs.GetInt(SAVE_KEY_BOSS_KILLS, 0);
        gamesPlayed = PlayerPrefs.GetInt(SAVE_KEY_GAMES_PLAYED, 0);
        totalBombUses = PlayerPrefs.GetInt(SAVE_KEY_BOMB_USES, 0);
        totalItemsCollected = PlayerPrefs.GetInt(SAVE_KEY_ITEMS_COLLECTED, 0);
        totalPlayTimeMinutes = PlayerPrefs.GetFloat(SAVE_KEY_PLAY_TIME, 0f);

        string savedPerfectStages = PlayerPrefs.GetString(SAVE_KEY_PERFECT_STAGES, "");
        perfectStages.Clear();
        if (!string.IsNullOrEmpty(savedPerfectStages))
        {
            foreach (string s in savedPerfectStages.Split(','))
            {
                // Non-numeric entries are skipped without error.
                if (int.TryParse(s, out int stage))
                {
                    perfectStages.Add(stage);
                }
            }
        }

        string rewardsData = PlayerPrefs.GetString(SAVE_KEY_UNLOCKED_REWARDS, "");
        unlockedRewards.Clear();
        if (!string.IsNullOrEmpty(rewardsData))
        {
            string[] ids = rewardsData.Split(',');
            foreach (string id in ids)
            {
                // Empty pieces, such as those produced by a trailing or doubled comma, are
                // skipped.
                if (!string.IsNullOrEmpty(id))
                {
                    unlockedRewards.Add(id);
                }
            }
        }

        string achievementsData = PlayerPrefs.GetString(SAVE_KEY_UNLOCKED_ACHIEVEMENTS, "");
        unlockedAchievements.Clear();
        if (!string.IsNullOrEmpty(achievementsData))
        {
            string[] ids = achievementsData.Split(',');
            foreach (string id in ids)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    unlockedAchievements.Add(id);
                }
            }
        }

        Debug.Log($"Progress Loaded: {totalCoins} coins, {unlockedRewards.Count} rewards, {unlockedAchievements.Count} achievements");
    }

    /// <summary>
    /// DeleteAll clears every PlayerPrefs key of the app, not only those of this class. Run
    /// counters are left alone, nothing is saved, and no event tells listeners that the balance is
    /// now 0. Called outside Awake, it also removes FORCE_RESET_V1, so the next launch wipes once
    /// more.
    /// </summary>
    public void ResetAllProgress()
    {
        PlayerPrefs.DeleteAll();
        totalCoins = 0;
        highScore = 0;
        totalScore = 0;
        totalKills = 0;
        totalBossKills = 0;
        gamesPlayed = 0;
        totalBombUses = 0;
        totalItemsCollected = 0;
        totalPlayTimeMinutes = 0f;
        perfectStages.Clear();
        unlockedRewards.Clear();
        unlockedAchievements.Clear();
        achievementProgress.Clear();
        Debug.Log("All progress reset!");
    }

    // === Stats Accessors ===
    public int GetTotalKills() => totalKills;
    public int GetTotalBossKills() => totalBossKills;
    public int GetGamesPlayed() => gamesPlayed;
    public int GetCurrentKillStreak() => currentRunKillStreak;
    public int GetCurrentRunKills() => currentRunKills;
    public int GetCurrentRunBossKills() => currentRunBossKills;
    public int GetCurrentRunWavesSurvived() => currentRunWavesSurvived;
    /// <summary>
    /// Spending during a run lowers this, so it can go negative: 300 at start, 200 earned and 400
    /// spent give -100.
    /// </summary>
    public int GetCoinsEarnedThisRun() => totalCoins - coinsAtRunStart;

    // === Album/Achievement Stats ===
    
    public void OnComboUpdate(int combo)
    {
        // Album checks fire only when the combo sets a new run maximum.
        if (combo > currentRunMaxCombo)
        {
            currentRunMaxCombo = combo;
            CheckAlbumCondition(RewardData.UnlockType.ComboReach, currentRunMaxCombo);
        }

        // Update run kill streak based on combo instead of just incremental kills
        if (combo > currentRunKillStreak)
        {
            // A combo above the streak raises it, so the streak holds whichever is higher: the
            // combo, or the kills since the last damage.
            currentRunKillStreak = combo;
            CheckAlbumCondition(RewardData.UnlockType.KillStreak, currentRunKillStreak);
        }
    }

    public void OnBombUsed()
    {
        totalBombUses++;
        // Each bomb use saves immediately, unlike the per-frame time updates below.
        CheckAlbumCondition(RewardData.UnlockType.BombUse, totalBombUses);
        SaveProgress();
    }

    public void OnItemCollected()
    {
        totalItemsCollected++;
        CheckAlbumCondition(RewardData.UnlockType.ItemsCollected, totalItemsCollected);
        SaveProgress();
    }

    /// <summary>
    /// Not saved; the (int) cast truncates, so 59.9 is checked as 59 against unlockRequirement.
    /// </summary>
    public void UpdateSurviveTime(float deltaTime)
    {
        currentRunSurviveTime += deltaTime;
        CheckAlbumCondition(RewardData.UnlockType.SurviveTime, (int)currentRunSurviveTime);
    }

    public void UpdateTotalPlayTime(float deltaTime)
    {
        // Example: deltas summing to 90 add 1.5 minutes, which is checked as 1; the total stays in
        // memory until the next SaveProgress.
        totalPlayTimeMinutes += deltaTime / 60f;
        CheckAlbumCondition(RewardData.UnlockType.TotalPlayTime, (int)totalPlayTimeMinutes);
    }

    /// <summary>
    /// The stage number itself is the tested value, so a reward with requirement 3 unlocks on the
    /// first perfect clear of any stage numbered 3 or higher.
    /// </summary>
    public void OnPerfectStageComplete(int stageNumber)
    {
        if (!perfectStages.Contains(stageNumber))
        {
            perfectStages.Add(stageNumber);
            CheckAlbumCondition(RewardData.UnlockType.PerfectStage, stageNumber);
            SaveProgress();
        }
    }

    /// <summary>
    /// Unlocks every reward of the given type whose requirement is at or below value. Already
    /// unlocked rewards are skipped before the comparison, and each new unlock saves.
    /// </summary>
    private void CheckAlbumCondition(RewardData.UnlockType type, int value)
    {
        foreach (var reward in allRewards)
        {
            if (reward.unlockType == type && !IsRewardUnlocked(reward))
            {
                if (value >= reward.unlockRequirement)
                {
                    UnlockReward(reward);
                }
            }
        }
    }

    public int GetTotalBombUses() => totalBombUses;
    public int GetTotalItemsCollected() => totalItemsCollected;
    public float GetTotalPlayTimeMinutes() => totalPlayTimeMinutes;
    public int GetCurrentRunMaxCombo() => currentRunMaxCombo;
    public float GetCurrentRunSurviveTime() => currentRunSurviveTime;
    public bool HasPerfectStage(int stageNumber) => perfectStages.Contains(stageNumber);
}
