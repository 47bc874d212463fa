/*
 * Turns per-stage speed and enemy bonuses, or a boss level, into concrete spawn and combat
 * numbers. NormalStage and InfinityStage map a stage number to a fixed pair of bonuses and pass it
 * to ScaleWave. ScaleWave multiplies or divides the base constants and returns a WaveProfile
 * value. ScaleBoss does the same from a single level and returns a BossProfile. The class holds no
 * mutable state, so calls can come in any order.
 */
using UnityEngine;

/// <summary>
/// Central tuning table for the endless-wave difficulty scheme. Every formula
/// parameter lives here so designers can tweak numbers from one file.
///
/// Formulas (multipliers, 0-based):
///   speedMult = 1 + speedBonus
///   enemyMult = 1 + enemyBonus
///   firingChance      = base
///   enemiesPerFormation = round(base * enemyMult)
///   waveEndDelay     = base / speedMult; formationDelay = base / speedMult
///
/// Normal mode schedule:
///   stage 1: 0% everything
///   stage 2: +10% speed
///   stage 3: +15% speed
///   stage 4: +20% speed
///
/// Infinity mode schedule:
///   stage 1: +5% speed, +20% enemies
///   stage 2: +15% speed, +10% enemies
///   stage 3: +22% speed, +10% enemies
///   stage 4: +35% speed, +20% enemies
/// </summary>
public static class DifficultySettings
{
    /// <summary>
    /// Firing chance is copied unscaled into every wave profile, whatever the bonuses.
    /// </summary>
    public const float BaseWaveFiringChance = 0.15f;
    public const int BaseWaveEnemiesPerFormation = 6;
    public const float BaseWaveEndDelay = 4.3f;
    public const float BaseWaveFormationDelay = 2f;

    /// <summary>
    /// Floors that stop the divided delays from reaching zero. The scheduled bonuses never reach
    /// them: at +35% speed the delays are 4.3/1.35 ≈ 3.19 and 2/1.35 ≈ 1.48.
    /// </summary>
    private const float WaveEndDelayMin = 1f;
    private const float WaveFormationDelayMin = 0.5f;

    // ---------------- Boss ----------------
    public const int BaseBossHP = 50;
    public const float BaseBossFireRate = 1.11f;
    public const float BaseBossSpeed = 0.5f;
    public const float BaseBossRange = 1f;
    public const float BaseBossScale = 5.85f;      // ~ 0.45 * 13
    public const float BaseBossEnterSpeed = 1f;
    public const float BaseBossPatternInterval = 10f;

    private const float BossFireRateMin = 0.2f;
    private const float BossPatternIntervalMin = 2f;

    /// <summary>
    /// Enemy count is rounded to the nearest integer, so +20% gives round(7.2) = 7 and +10% gives
    /// round(6.6) = 7.
    /// </summary>
    public static WaveProfile ScaleWave(float speedBonus, float enemyBonus)
    {
        float speedMult = 1f + speedBonus;
        float enemyMult = 1f + enemyBonus;
        return new WaveProfile
        {
            SpeedBonus = speedBonus,
            EnemyBonus = enemyBonus,
            FiringChance = BaseWaveFiringChance,
            EnemiesPerFormation = Mathf.RoundToInt(BaseWaveEnemiesPerFormation * enemyMult),
            WaveEndDelay = Mathf.Max(WaveEndDelayMin, BaseWaveEndDelay / speedMult),
            FormationDelay = Mathf.Max(WaveFormationDelayMin, BaseWaveFormationDelay / speedMult),
        };
    }

    public static WaveProfile NormalStage(int stageNumber)
    {
        // Stage 1, and any number outside 2–4, falls to the default with zero bonuses.
        switch (stageNumber)
        {
            case 2: return ScaleWave(+0.10f, 0.00f);
            case 3: return ScaleWave(+0.15f, 0.00f);
            case 4: return ScaleWave(+0.20f, 0.00f);
            default: return ScaleWave(0f, 0f);
        }
    }

    public static WaveProfile InfinityStage(int stageNumber)
    {
        switch (stageNumber)
        {
            case 1: return ScaleWave(+0.05f, +0.20f);
            case 2: return ScaleWave(+0.15f, +0.10f);
            case 3: return ScaleWave(+0.22f, +0.10f);
            case 4: return ScaleWave(+0.35f, +0.20f);
            // Any stage number outside 1–4, including 0 or 5 and above, gets zero bonuses.
            default: return ScaleWave(0f, 0f);
        }
    }

    public static BossProfile ScaleBoss(float level)
    {
        // Levels below 1 are raised to 1, so the boss never falls below base stats. At level 2, HP
        // is 100, FireRate is about 0.555 and PatternInterval is 5. The FireRate floor is reached
        // from about level 5.55, the PatternInterval floor from level 5.
        if (level < 1f) level = 1f;
        return new BossProfile
        {
            Level = level,
            HP = Mathf.RoundToInt(BaseBossHP * level),
            FireRate = Mathf.Max(BossFireRateMin, BaseBossFireRate / level),
            Speed = BaseBossSpeed * level,
            Range = BaseBossRange * level,
            Scale = BaseBossScale,
            EnterSpeed = BaseBossEnterSpeed * level,
            PatternInterval = Mathf.Max(BossPatternIntervalMin, BaseBossPatternInterval / level),
        };
    }

    public struct WaveProfile
    {
        public float SpeedBonus;
        public float EnemyBonus;
        public float FiringChance;
        public int EnemiesPerFormation;
        public float WaveEndDelay;
        public float FormationDelay;
    }

    public struct BossProfile
    {
        public float Level;
        public int HP;
        public float FireRate;
        public float Speed;
        public float Range;
        public float Scale;
        public float EnterSpeed;
        public float PatternInterval;
    }
}
