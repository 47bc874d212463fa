using System;

using System.Collections.Generic;

using UnityEngine;



/// <summary>

/// Permanent upgrade system that persists across sessions

/// </summary>

public class UpgradeSystem : MonoBehaviour

{

    public static UpgradeSystem Instance { get; private set; }



    [Header("Upgrades")]

    public List<UpgradeData> upgrades = new List<UpgradeData>();



    private const string SAVE_KEY_PREFIX = "Upgrade_";

    public event Action<UpgradeType, int> OnUpgradePurchased;

    public event Action OnUpgradesChanged;



    [Serializable]

    public class UpgradeData

    {

        public UpgradeType type;

        public string name;

        public string description;

        public int maxLevel;

        public int[] costs; // Cost for each level

        public float[] values; // Value for each level

        public int currentLevel;



        public int GetNextCost()

        {

            // costs[currentLevel] is the price of the next level. -1 means nothing left to buy,
            // and callers treat any negative cost as not purchasable.
            if (currentLevel >= maxLevel || currentLevel >= costs.Length)

                return -1;

            return costs[currentLevel];

        }



        public float GetCurrentValue()

        {

            // Level n reads values[n - 1], and level 0 means no bonus. The index is clamped to the
            // last entry, so a saved level above the table length still reads the top value.
            // Example: Damage at level 2 gives 2.
            if (currentLevel == 0) return 0f;

            return values[Mathf.Min(currentLevel - 1, values.Length - 1)];

        }



        public float GetNextValue()

        {

            if (currentLevel >= maxLevel)

                return GetCurrentValue();

            return values[Mathf.Min(currentLevel, values.Length - 1)];

        }



        public bool IsMaxed()

        {

            return currentLevel >= maxLevel;

        }

    }



    public enum UpgradeType

    {

        FireRate,       // +% shoot speed

        Damage,         // +% damage

        MoveSpeed,      // +% movement speed

        BombPower,      // +bomb damage to boss

        /// <summary>
        /// Despite the name, this slot stores the power-up duration upgrade, and its save key still
        /// uses "MaxHealth".
        /// </summary>
        MaxHealth,      // Power-up Duration

        CoinBonus,      // +% coins earned

        ScoreBonus      // +% score earned

    }



    private void Awake()

    {

        if (Instance == null)

        {

            Instance = this;

            DontDestroyOnLoad(gameObject);

            // Definitions replace whatever the inspector list held, then saved levels are loaded
            // onto them. The order matters because LoadUpgrades walks this list.
            DefineUpgrades();

            LoadUpgrades();

        }

        else

        {

            Destroy(gameObject);

        }

    }



    private void Start()

    {

        // Applied in Start rather than Awake so other singletons have had their Awake and set
        // their Instance first.
        ApplyAllUpgrades();

    }



    /// <summary>

    /// Define all available upgrades

    /// </summary>

    private void DefineUpgrades()

    {

        upgrades.Clear();



        // Fire Rate Upgrade

        upgrades.Add(new UpgradeData

        {

            type = UpgradeType.FireRate,

            name = "Fire Rate",

            description = "Increase shooting speed",

            maxLevel = 5,

            costs = new int[] { 500, 2000, 10000, 50000, 200000 },

            values = new float[] { 1.2f, 1.4f, 1.6f, 1.8f, 2.0f }

        });



        // Damage Upgrade

        upgrades.Add(new UpgradeData

        {

            type = UpgradeType.Damage,

            name = "Damage",

            description = "Increase bullet damage",

            maxLevel = 5,

            costs = new int[] { 500, 2000, 10000, 50000, 200000 },

            values = new float[] { 1f, 2f, 3f, 4f, 5f }

        });



        // Move Speed Upgrade

        upgrades.Add(new UpgradeData

        {

            type = UpgradeType.MoveSpeed,

            name = "Move Speed",

            description = "Move faster",

            maxLevel = 3,

            costs = new int[] { 10000, 50000, 200000 },

            values = new float[] { 0.1f, 0.2f, 0.3f }

        });



        // Bomb Power Upgrade

        upgrades.Add(new UpgradeData

        {

            type = UpgradeType.BombPower,

            name = "Bomb Power",

            description = "Increase bomb damage to bosses",

            maxLevel = 3,

            costs = new int[] { 10000, 50000, 200000 },

            values = new float[] { 10f, 20f, 30f }

        });



        // Max Health Upgrade

        upgrades.Add(new UpgradeData
        {
            type = UpgradeType.MaxHealth,
            name = "Power Up Duration",
            description = "Increase power-up duration",
            maxLevel = 5,
            costs = new int[] { 5000, 7500, 10000, 12500, 15000 },
            values = new float[] { 1f, 2f, 3f, 4f, 5f }
        });



        // Coin Bonus Upgrade

        upgrades.Add(new UpgradeData

        {

            type = UpgradeType.CoinBonus,

            name = "Coin Bonus",

            description = "Earn more coins",

            maxLevel = 5,

            costs = new int[] { 500, 2000, 10000, 50000, 200000 },

            values = new float[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f }

        });



        // Score Bonus Upgrade

        upgrades.Add(new UpgradeData

        {

            type = UpgradeType.ScoreBonus,

            name = "Score Bonus",

            description = "Earn more score",

            maxLevel = 5,

            costs = new int[] { 500, 2000, 10000, 50000, 200000 },

            values = new float[] { 0.05f, 0.1f, 0.15f, 0.2f, 0.25f }

        });

    }



    /// <summary>

    /// Check if player can purchase upgrade (max level + affordable)

    /// </summary>

    public bool CanPurchaseUpgrade(UpgradeType type)

    {

        UpgradeData upgrade = GetUpgrade(type);

        if (upgrade == null || upgrade.IsMaxed()) return false;



        int cost = upgrade.GetNextCost();

        if (cost < 0) return false;



        return RewardManager.Instance != null && RewardManager.Instance.GetCoins() >= cost;

    }



    /// <summary>

    /// Purchase an upgrade

    /// </summary>

    public bool PurchaseUpgrade(UpgradeType type)

    {

        if (!CanPurchaseUpgrade(type)) return false;



        UpgradeData upgrade = GetUpgrade(type);
        int cost = upgrade.GetNextCost();



        // CanPurchaseUpgrade has already confirmed RewardManager.Instance is non-null. The level
        // only rises if the coins were actually taken.
        if (RewardManager.Instance.SpendCoins(cost))

        {

            upgrade.currentLevel++;

            ApplyUpgrade(type);

            SaveUpgrades();



            OnUpgradePurchased?.Invoke(type, upgrade.currentLevel);

            OnUpgradesChanged?.Invoke();



            Debug.Log($"Purchased {upgrade.name} Level {upgrade.currentLevel}");

            return true;

        }



        return false;

    }



    /// <summary>

    /// Get upgrade data

    /// </summary>

    public UpgradeData GetUpgrade(UpgradeType type)

    {

        return upgrades.Find(u => u.type == type);

    }



    /// <summary>

    /// Get current level of an upgrade

    /// </summary>

    public int GetUpgradeLevel(UpgradeType type)

    {

        var upgrade = GetUpgrade(type);

        return upgrade != null ? upgrade.currentLevel : 0;

    }



    /// <summary>

    /// Get current value of an upgrade

    /// </summary>

    public float GetUpgradeValue(UpgradeType type)

    {

        var upgrade = GetUpgrade(type);

        return upgrade != null ? upgrade.GetCurrentValue() : 0f;

    }



    /// <summary>

    /// Get all upgrades

    /// </summary>

    public List<UpgradeData> GetAllUpgrades()

    {

        // Returns the live list, so changes made by callers alter the system's own state.
        return upgrades;

    }



    /// <summary>

    /// Apply all upgrades to the game

    /// </summary>

    public void ApplyAllUpgrades()

    {

        foreach (var upgrade in upgrades)

        {

            ApplyUpgrade(upgrade.type);

        }

    }



    /// <summary>

    /// Apply specific upgrade effect

    /// </summary>

    private void ApplyUpgrade(UpgradeType type)

    {

        float value = GetUpgradeValue(type);



        switch (type)

        {

            case UpgradeType.FireRate:

                // Level 0 has no multiplier yet: 1 keeps the base interval.
                if (PlayerFireSystem.Instance != null)
                    PlayerFireSystem.Instance.ApplyFireRateUpgrade(value == 0 ? 1f : value);
                break;

            case UpgradeType.Damage:

                // Damage values are whole numbers, so the int cast loses nothing.
                if (PlayerFireSystem.Instance != null)
                    PlayerFireSystem.Instance.ApplyDamageUpgrade((int)value);
                break;

            case UpgradeType.MoveSpeed:

                if (PlayerController.Instance != null)
                    PlayerController.Instance.SetMoveSpeedBonus(value);
                break;

            case UpgradeType.BombPower:

                // A flat base of 20 plus the upgrade value. Example: Bomb Power level 2 gives 20 +
                // 20 = 40.
                if (BombSystem.Instance != null)
                    BombSystem.Instance.bombDamage = 20 + (int)value;
                break;

            // These are applied at the point of use

            case UpgradeType.MaxHealth:
                break;
            case UpgradeType.CoinBonus:

                // Applied at the point of coin collection

                break;
            case UpgradeType.ScoreBonus:

                // Applied at the point of score gain

                break;
        }
    }



    /// <summary>

    /// Get move speed bonus from upgrades (now already applied, kept for compatibility)

    /// </summary>

    public float GetMoveSpeedBonus()

    {

        return GetUpgradeValue(UpgradeType.MoveSpeed);

    }



    /// <summary>

    /// Get max health bonus from upgrades

    /// </summary>

    public int GetMaxHealthBonus()
    {
        return (int)GetUpgradeValue(UpgradeType.MaxHealth);
    }



    /// <summary>

    /// Get coin bonus multiplier

    /// </summary>

    public float GetCoinBonusMultiplier()

    {

        // Example: Coin Bonus level 3 gives 1 + 0.3 = 1.3.
        return 1f + GetUpgradeValue(UpgradeType.CoinBonus);

    }



    /// <summary>

    /// Get score bonus multiplier

    /// </summary>

    public float GetScoreBonusMultiplier()

    {

        return 1f + GetUpgradeValue(UpgradeType.ScoreBonus);

    }



    private void SaveUpgrades()

    {

        foreach (var upgrade in upgrades)

        {

            // Keys are built from enum names, for example "Upgrade_FireRate". Renaming an enum
            // member orphans its saved level.
            PlayerPrefs.SetInt(SAVE_KEY_PREFIX + upgrade.type.ToString(), upgrade.currentLevel);

        }

        PlayerPrefs.Save();

    }



    /// <summary>
    /// Stored levels are not clamped to maxLevel here. It must run after DefineUpgrades, because it
    /// only fills in entries that already exist.
    /// </summary>
    private void LoadUpgrades()

    {

        foreach (var upgrade in upgrades)

        {

            upgrade.currentLevel = PlayerPrefs.GetInt(SAVE_KEY_PREFIX + upgrade.type.ToString(), 0);

        }

    }



    /// <summary>

    /// Reset all upgrades (for testing/new game)

    /// </summary>

    public void ResetAllUpgrades()

    {

        foreach (var upgrade in upgrades)

        {

            PlayerPrefs.DeleteKey(SAVE_KEY_PREFIX + upgrade.type.ToString());

            upgrade.currentLevel = 0;

        }

        PlayerPrefs.Save();

        ApplyAllUpgrades();

        OnUpgradesChanged?.Invoke();

    }



    /// <summary>

    /// Calculates the total amount of Coins spent on upgrades.

    /// </summary>

    /// <returns>The total Coin cost accumulated across all upgrades.</returns>

    public int CalculateTotalSpent()
    {
        int total = 0;
        foreach (var upgrade in upgrades)
        {
            // Sums the costs of every level bought so far, skipping any level past the cost table.
            // Example: Fire Rate at level 3 gives 500 + 2000 + 10000 = 12500. All upgrades at max
            // total 1,620,000, which fits in an int.
            for (int i = 0; i < upgrade.currentLevel; i++)
            {
                if (i < upgrade.costs.Length)
                {
                    total += upgrade.costs[i];
                }
            }
        }
        return total;
    }



    /// <summary>
    /// Resets all upgrades and refunds paid Coins to the player.
    /// </summary>
    public void ResetSkillsAndRefund()
    {
        // The refund must be computed before the reset, because resetting zeroes the levels it is
        // based on. If RewardManager is absent, no coins are added back.
        int refund = CalculateTotalSpent();
        ResetAllUpgrades();
        if (RewardManager.Instance != null && refund > 0)
        {
            RewardManager.Instance.AddCoins(refund);
        }
        Debug.Log($"[UpgradeSystem] Skills reset. Refunded {refund} coins.");
    }



    private void OnDestroy()
    {
        // A duplicate destroyed in Awake must not clear the reference held by the surviving
        // instance.
        if (Instance == this)
            Instance = null;
    }
}
