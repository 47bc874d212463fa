/*
 * Spawns, pools and applies pickup items dropped by defeated enemies and bosses. Start loads the
 * sprite frames from Resources and builds a fallback circle sprite before it pre-creates 30
 * inactive DroppedItem objects, so each pooled item receives those sprites when it is created.
 * Enemy and boss kills call the spawn methods, which roll an item type by weight, take the first
 * inactive pooled object and configure it with that type's color, value and duration. When a
 * DroppedItem reports that it was collected, CollectItem shows floating UI text, applies the
 * effect through other singleton systems and deactivates the object, which makes it available for
 * reuse.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;

/// <summary>
/// Manages item drops throughout the game
/// Handles spawning, movement, collection, and lifetime of dropped items
/// Items use animated sprites from CoinSprite, HeartSpinning, EnergyShield_Sprite, and Energy_Item folders
/// </summary>
public class ItemDropSystem : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance and cleared in OnDestroy. Enemies, bosses and items reach
    /// the spawn and collect methods through this reference.
    /// </summary>
    public static ItemDropSystem Instance { get; private set; }

    [Header("Drop Settings")]
    public float baseDropChance = 0.15f;  // 15% chance from enemies
    public float bossDropChance = 1f;     // 100% chance from bosses
    /// <summary>
    /// SpawnItemsFromBoss rolls this many weighted items and then adds one Health drop, so the
    /// default of 5 yields six pickups.
    /// </summary>
    public int bossDropCount = 5;          // Items dropped by boss on death

    [Header("Item Values")]
    public int coinValue = 10;
    public float energyValue = 5f;
    /// <summary>
    /// Carried as a float item value and cast back to int both for AddScore and for the "+500
    /// SCORE" text.
    /// </summary>
    public int scoreBonusValue = 500;
    /// <summary>
    /// Only PowerUp and Shield read a duration. GetItemDuration returns 0 for every other type.
    /// </summary>
    public float powerUpDuration = 10f;
    public float shieldDuration = 5f;

    [Header("Item Colors")]
    public Color coinColor = new Color(1f, 0.85f, 0.2f);      // Gold
    public Color energyColor = new Color(1f, 0.4f, 0.8f);     // Pink
    public Color healthColor = new Color(1f, 0.3f, 0.3f);     // Red
    public Color scoreBonusColor = new Color(0.3f, 1f, 0.5f); // Green
    public Color powerUpColor = new Color(0.3f, 0.7f, 1f);    // Blue
    public Color shieldColor = new Color(0.8f, 0.8f, 1f);     // White-blue

    [Header("Drop Probabilities")]
    [Range(0f, 1f)] public float coinDropRate = 0.50f;      // 50% - plentiful money
    [Range(0f, 1f)] public float energyDropRate = 0.40f;    // 40% - frequent
    [Range(0f, 1f)] public float healthDropRate = 0.04f;    // 4% - rare
    [Range(0f, 1f)] public float scoreBonusDropRate = 0.05f; // 5% - rare
    /// <summary>
    /// Defaults to 0, so DetermineItemType never picks PowerUp unless this weight is raised.
    /// SpawnItem can still create a PowerUp directly.
    /// </summary>
    [Range(0f, 1f)] public float powerUpDropRate;
    [Range(0f, 1f)] public float shieldDropRate = 0.06f;    // 6% - rare

    [Header("Movement")]
    public float itemMoveSpeed = 2f;

    /// <summary>
    /// Inactive entries are free slots. The list grows in GetItemFromPool when every entry is
    /// active, and it never shrinks.
    /// </summary>
    private List<DroppedItem> itemPool = new List<DroppedItem>();
    private const int POOL_SIZE = 30;
    private Transform itemContainer;
    /// <summary>
    /// Holds the first Canvas found. The lookup is repeated on each collection until a Canvas
    /// exists.
    /// </summary>
    private Canvas cachedCanvas;

    // Cached animated sprites for items
    private Sprite[] coinSprites;
    private Sprite[] heartSprites;
    private Sprite[] shieldSprites;
    private Sprite[] energySprites;
    private Sprite scoreBonusSprite; // Single sprite for score bonus
    /// <summary>
    /// Assigned as the initial sprite of every pooled item.
    /// </summary>
    private Sprite defaultItemSprite; // Fallback for generic items

    [Serializable]
    public class ItemData
    {
        public ItemType type;
        public Color color;
        public float value;
        public float duration;
        public float dropChance;
    }

    public enum ItemType
    {
        Coin,               // Currency
        Energy,             // Boost meter refill
        Health,             // +1 Life
        ScoreBonus,         // Large score bonus
        PowerUp,            // Rapid fire temporary
        Shield              // Temporary invulnerability
    }

    void Awake()
    {
        // Keeps the first instance. A later duplicate destroys its whole GameObject, so that
        // object's Start never builds a second pool.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Load animated sprites for items
        LoadCoinSprites();
        // The order matters. Every sprite and the fallback must exist before CreateItemPool,
        // because CreateItem hands these references to each item it builds. Items added later when
        // the pool grows receive the same references.
        LoadHeartSprites();
        LoadShieldSprites();
        LoadEnergySprites();
        LoadScoreBonusSprite();

        // Create default sprite as fallback (for PowerUp)
        CreateDefaultSprite();

        // Initialize item pool
        CreateItemPool();
    }

    /// <summary>
    /// Loads CoinSprite animated frames from Resources
    /// </summary>
    void LoadCoinSprites()
    {
        // Loads every Sprite stored under this Resources path, including the slices of a sliced
        // sheet.
        Sprite[] allSprites = Resources.LoadAll<Sprite>("CoinSprite");

        if (allSprites != null && allSprites.Length > 0)
        {
            // Sort by name to ensure correct frame order
            System.Array.Sort(allSprites, (a, b) => a.name.CompareTo(b.name));

            // Reorder frames: swap frames 5 and 6 to fix the animation sequence
            int[] frameOrder = { 0, 1, 2, 3, 4, 6, 5, 7 };
            // The array is sized to the loaded count, and frameOrder chooses the sorted frame for
            // each position. With eight frames, position 5 takes sorted frame 6 and position 6
            // takes sorted frame 5.
            coinSprites = new Sprite[allSprites.Length];
            for (int i = 0; i < allSprites.Length && i < frameOrder.Length; i++)
            {
                coinSprites[i] = allSprites[frameOrder[i]];
            }
        }
        else
        {
            Debug.LogWarning("ItemDropSystem: CoinSprite not found in Resources!");
        }
    }

    /// <summary>
    /// Loads HeartSpinning animated frames from Resources
    /// </summary>
    void LoadHeartSprites()
    {
        // Frames are ordered by comparing their full name strings.
        Sprite[] allSprites = Resources.LoadAll<Sprite>("HeartSpinning-Sprite");

        if (allSprites != null && allSprites.Length > 0)
        {
            heartSprites = allSprites;
            // Sort by name to ensure correct frame order
            System.Array.Sort(heartSprites, (a, b) => a.name.CompareTo(b.name));
        }
        else
        {
            Debug.LogWarning("ItemDropSystem: HeartSpinning not found in Resources!");
        }
    }

    /// <summary>
    /// Loads EnergyShield animated frames from Resources
    /// </summary>
    void LoadShieldSprites()
    {
        Sprite[] allSprites = Resources.LoadAll<Sprite>("EnergyShield_Sprite");

        if (allSprites != null && allSprites.Length > 0)
        {
            // The loaded array is sorted in place and kept as the shield animation.
            shieldSprites = allSprites;
            // Sort numerically (not alphabetically) to preserve animation order
            System.Array.Sort(shieldSprites, (a, b) =>
            {
                // Parses the text after the last underscore, so a frame ending in "_10" sorts
                // after "_9" and not after "_1". int.Parse throws if any frame name lacks a
                // numeric suffix there.
                int numA = int.Parse(a.name.Substring(a.name.LastIndexOf('_') + 1));
                int numB = int.Parse(b.name.Substring(b.name.LastIndexOf('_') + 1));
                return numA.CompareTo(numB);
            });
        }
        else
        {
            Debug.LogWarning("ItemDropSystem: EnergyShield_Sprite not found in Resources!");
        }
    }

    /// <summary>
    /// Loads Energy_Item animated frames from Resources
    /// </summary>
    void LoadEnergySprites()
    {
        Sprite[] allSprites = Resources.LoadAll<Sprite>("Energy_Item");

        if (allSprites != null && allSprites.Length > 0)
        {
            // Frames are ordered by comparing their name strings, in the same way as the hearts.
            energySprites = allSprites;
            // Sort by name to ensure correct frame order
            System.Array.Sort(energySprites, (a, b) => a.name.CompareTo(b.name));
        }
        else
        {
            Debug.LogWarning("ItemDropSystem: Energy_Item not found in Resources!");
        }
    }

    /// <summary>
    /// Loads ScoreBonus sprite from item_spritesheet
    /// </summary>
    void LoadScoreBonusSprite()
    {
        // Load from item_spritesheet
        Sprite[] allSprites = Resources.LoadAll<Sprite>("item_spritesheet");

        if (allSprites != null && allSprites.Length > 0)
        {
            // Matches the exact slice name and stops at the first hit. scoreBonusSprite stays null
            // when no slice matches.
            foreach (Sprite sprite in allSprites)
            {
                if (sprite.name == "item_spritesheet_4")
                {
                    scoreBonusSprite = sprite;
                    Debug.Log("ItemDropSystem: Loaded ScoreBonus sprite (item_spritesheet_4)");
                    break;
                }
            }

            if (scoreBonusSprite == null)
            {
                Debug.LogWarning("ItemDropSystem: item_spritesheet_18 not found in spritesheet!");
            }
        }
        else
        {
            Debug.LogWarning("ItemDropSystem: item_spritesheet not found in Resources!");
        }
    }

    /// <summary>
    /// Creates a default sprite as fallback for items without loaded sprites
    /// </summary>
    void CreateDefaultSprite()
    {
        // Draws a 32×32 disc by hand, so items still have a visible sprite when no sprite asset
        // applies.
        Texture2D texture = new Texture2D(32, 32);
        Color[] pixels = new Color[32 * 32];

        Vector2 center = new Vector2(16, 16);
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), center);

                // Pixels nearer than 12 to the centre are opaque white. A ring from 12 to 14 fades
                // linearly, so a pixel at distance 13 gets alpha 0.5. Everything beyond that is
                // transparent.
                if (distance < 12)
                {
                    pixels[y * 32 + x] = Color.white;
                }
                else if (distance < 14)
                {
                    // Glow effect
                    float glow = 1f - (distance - 12) / 2f;
                    pixels[y * 32 + x] = new Color(1, 1, 1, glow);
                }
                else
                {
                    pixels[y * 32 + x] = Color.clear;
                }
            }
        }

        texture.SetPixels(pixels);
        texture.Apply();
        // Point filtering keeps the pixels hard-edged when scaled. With 100 pixels per unit, the
        // sprite spans 0.32 world units.
        texture.filterMode = FilterMode.Point;

        defaultItemSprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100);
    }

    void CreateItemPool()
    {
        // Create container
        itemContainer = new GameObject("ItemContainer").transform;
        // The container sits under the manager, so destroying the manager's GameObject also
        // destroys every pooled item.
        itemContainer.SetParent(transform);

        // Pre-create items
        for (int i = 0; i < POOL_SIZE; i++)
        {
            DroppedItem item = CreateItem();
            // Deactivation marks the object as free for GetItemFromPool.
            item.gameObject.SetActive(false);
            itemPool.Add(item);
        }
    }

    DroppedItem CreateItem()
    {
        GameObject itemObj = new GameObject("DroppedItem");
        itemObj.transform.SetParent(itemContainer);

        var sr = itemObj.AddComponent<SpriteRenderer>();
        sr.sortingOrder = 5; // Above background, below player
        sr.sprite = defaultItemSprite;

        // Register with the playfield clip mask so items don't show outside the game boundary
        GameBoundaryClipMask.Register(sr);

        // Add physics
        var rb = itemObj.AddComponent<Rigidbody2D>();
        // Kinematic with zero gravity, so physics forces never move the item. The Rigidbody2D
        // still lets the trigger collider report overlaps.
        rb.isKinematic = true;
        rb.gravityScale = 0f;

        var col = itemObj.AddComponent<CircleCollider2D>();
        // A trigger radius of 0.6 is larger than the 0.16-unit half-width of the fallback sprite,
        // which makes pickup overlap more forgiving.
        col.radius = 0.6f;
        col.isTrigger = true;

        var item = itemObj.AddComponent<DroppedItem>();
        // Passes the arrays as they are at this moment. Any array that failed to load is passed as
        // null.
        item.Initialize(this, coinSprites, heartSprites, shieldSprites, energySprites, scoreBonusSprite);

        return item;
    }

    /// <summary>
    /// Calculates drop chance based on enemy data
    /// </summary>
    public void SpawnItemsFromEnemy(Vector3 position, int scoreValue)
    {
        // Higher value enemies have better drop chance
        float dropChance = baseDropChance + (scoreValue / 1000f) * 0.1f;
        // The chance rises by 0.1 per 1000 score. A 1000-point enemy gets 0.15 + 0.1 = 0.25, and a
        // 5000-point enemy computes 0.65, which is capped to 0.5.
        dropChance = Mathf.Min(dropChance, 0.5f); // Cap at 50%

        // Random.value lies in [0, 1], and the method returns when the roll is above the chance.
        // Each enemy therefore yields at most one item.
        if (UnityEngine.Random.value > dropChance)
            return;

        ItemType itemType = DetermineItemType();
        SpawnItem(position, itemType);
    }

    /// <summary>
    /// Spawns boss reward items
    /// </summary>
    public void SpawnItemsFromBoss(Vector3 position)
    {
        for (int i = 0; i < bossDropCount; i++)
        {
            ItemType itemType = DetermineItemType();
            // Scatters boss drops up to 1 unit sideways and 0.5 units vertically so they do not
            // stack on one point.
            Vector3 offset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-0.5f, 0.5f), 0);
            SpawnItem(position + offset, itemType);
        }

        // Always guarantee health drop from boss
        SpawnItem(position, ItemType.Health);
    }

    /// <summary>
    /// Spawns a specific item type at a position
    /// </summary>
    public void SpawnItem(Vector3 position, ItemType type)
    {
        // Takes a free pooled object, or a newly created one when every pooled object is active.
        DroppedItem item = GetItemFromPool();
        if (item == null) return;

        // The item is positioned and configured while still inactive, and activated only as the
        // last step.
        item.transform.position = position;
        item.Setup(
            type,
            GetItemColor(type),
            GetItemValue(type),
            GetItemDuration(type)
        );

        item.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns an item to the pool
    /// </summary>
    public void ReturnItemToPool(DroppedItem item)
    {
        // The object stays in itemPool. Being inactive is all that makes it reusable.
        item.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles player collecting an item
    /// </summary>
    public void CollectItem(DroppedItem item)
    {
        // Show collection text first (before returning to pool)
        SpawnCollectionText(item.transform.position, item.Type, item.Value);

        // Apply effect
        ApplyItemEffect(item.Type, item.Value, item.Duration);

        // Award XP for collecting item
        if (RewardManager.Instance != null)
        {
            // XP is granted for every collected item, whatever its type.
            RewardManager.Instance.OnItemCollected();
        }

        // Return to pool
        ReturnItemToPool(item);
    }

    /// <summary>
    /// Each case does nothing when its target system or player is absent, but PlayCollectionEffect
    /// still runs afterwards.
    /// </summary>
    void ApplyItemEffect(ItemType type, float value, float duration)
    {
        switch (type)
        {
            case ItemType.Coin:
                // Currency with upgrade coin bonus
                if (RewardManager.Instance != null)
                {
                    float coinBonus = UpgradeSystem.Instance != null
                        ? UpgradeSystem.Instance.GetCoinBonusMultiplier()
                        : 1f;
                    // The rounded product is awarded. For example, a value of 10 with a 1.2
                    // multiplier gives 12 coins.
                    RewardManager.Instance.AddCoins(Mathf.RoundToInt(value * coinBonus));
                }
                break;

            case ItemType.Energy:
                // Boost refill
                if (RightUIDecorator.Instance != null)
                {
                    RightUIDecorator.Instance.AddPower(value);
                }
                break;

            case ItemType.Health:
                // The player is searched for on every Health or Shield pickup instead of being
                // cached.
                PlayerController player = FindObjectOfType<PlayerController>();
                if (player != null)
                {
                    // The expression fires only if the life count actually rose. If AddLife leaves
                    // the count unchanged, no happy reaction plays.
                    int prevLives = player.GetCurrentLives();
                    player.AddLife();
                    // Happy expression for gaining health
                    if (player.GetCurrentLives() > prevLives && CharacterExpressionSystem.Instance != null)
                    {
                        CharacterExpressionSystem.Instance.OnHealthRestored();
                    }
                }
                break;

            case ItemType.ScoreBonus:
                if (GameUIManager.Instance != null)
                {
                    // The value was stored as a float, so it is cast back to int for the score.
                    GameUIManager.Instance.AddScore((int)value);
                }
                break;

            case ItemType.PowerUp:
                if (PlayerFireSystem.Instance != null)
                {
                    PlayerFireSystem.Instance.ActivatePowerUp(duration);
                }
                break;

            case ItemType.Shield:
                // Reuses the player variable declared in the Health case, because all switch
                // sections share one scope.
                player = FindObjectOfType<PlayerController>();
                if (player != null)
                {
                    player.GrantShield(duration);
                }
                break;
        }

        // Play screen shake effect
        PlayCollectionEffect(type);
    }

    /// <summary>
    /// Only Health, PowerUp and Shield shake the camera. Coins, energy and score bonuses pass
    /// through with no effect here.
    /// </summary>
    void PlayCollectionEffect(ItemType type)
    {
        switch (type)
        {
            case ItemType.Health:
            case ItemType.PowerUp:
            case ItemType.Shield:
                // Screen shake feedback for important items
                if (CameraShake.Instance != null)
                {
                    CameraShake.Instance.Shake(0.1f, 0.05f);
                }
                break;
        }
    }

    void SpawnCollectionText(Vector3 worldPos, ItemType type, float value)
    {
        // Cache canvas reference - FindObjectOfType is expensive
        if (cachedCanvas == null)
        {
            // Searched only while nothing is cached. Once a Canvas is found, it is reused until it
            // is destroyed.
            cachedCanvas = FindObjectOfType<Canvas>();
        }
        // Without a Canvas, no text is shown, but CollectItem still applies the effect.
        if (cachedCanvas == null)
            return;

        string text;
        Color color;

        switch (type)
        {
            case ItemType.Coin:
                // The int cast truncates the float value, so a value of 10 prints "+10 COINS".
                text = "+" + (int)value + " COINS";
                color = coinColor;
                break;
            case ItemType.Energy:
                text = "+ENERGY";
                color = energyColor;
                break;
            case ItemType.Health:
                text = "+1 HP";
                color = healthColor;
                break;
            case ItemType.ScoreBonus:
                text = "+" + (int)value + " SCORE";
                color = scoreBonusColor;
                break;
            case ItemType.PowerUp:
                text = "POWER UP!";
                color = powerUpColor;
                break;
            case ItemType.Shield:
                text = "SHIELD!";
                color = shieldColor;
                break;
            default:
                text = "ITEM";
                color = Color.white;
                break;
        }

        // Create text object
        GameObject textObj = new GameObject("CollectionText");
        // Passing false keeps the new object's local layout instead of preserving a world position
        // under the canvas.
        textObj.transform.SetParent(cachedCanvas.transform, false);

        Text collectionText = textObj.AddComponent<Text>();
        collectionText.text = text;
        collectionText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        collectionText.fontSize = 20;
        collectionText.fontStyle = FontStyle.Bold;
        collectionText.color = color;
        collectionText.alignment = TextAnchor.MiddleCenter;
        collectionText.raycastTarget = false;

        // Add outline for visibility
        Outline outline = textObj.AddComponent<Outline>();
        outline.effectColor = new Color(0, 0, 0, 0.7f);
        outline.effectDistance = new Vector2(1.5f, -1.5f);

        // Position in the left part of the screen around the vertical center
        RectTransform rect = textObj.GetComponent<RectTransform>();
        float jitter = UnityEngine.Random.Range(-0.03f, 0.03f); // slight vertical variance

        // The text box spans the left 27.5% of the canvas and 6% of its height. It is centred on
        // the vertical midpoint, shifted by up to ±3%.
        rect.anchorMin = new Vector2(0f, 0.47f + jitter);
        rect.anchorMax = new Vector2(0.275f, 0.53f + jitter);

        // With zero offsets, the rect exactly fills its anchor box.
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        // Start fade animation
        StartCoroutine(FloatAndFade(textObj, 1f));
    }

    /// <summary>
    /// Moves the text up 80 units with a quadratic ease-out and fades it only in the second half of
    /// the animation. At t = 0.5 it has risen 60 units at full alpha. At t = 0.75 it has risen 75
    /// units at alpha 0.5.
    /// </summary>
    IEnumerator FloatAndFade(GameObject textObj, float duration)
    {
        if (textObj == null) yield break;

        Text text = textObj.GetComponent<Text>();
        RectTransform rect = textObj.GetComponent<RectTransform>();

        Vector2 startPos = rect.anchoredPosition;
        Color startColor = text.color;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Rechecked every frame because the text can be destroyed elsewhere, for example along
            // with its Canvas.
            if (textObj == null) yield break;

            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            // Float upward with ease-out
            float easeOut = 1 - (1 - t) * (1 - t);
            rect.anchoredPosition = startPos + Vector2.up * 80f * easeOut;

            // Fade out after 50%
            Color newColor = startColor;
            newColor.a = t < 0.5f ? 1f : 1f - ((t - 0.5f) * 2f);
            text.color = newColor;

            yield return null;
        }

        // Guard against the text object having already been destroyed
        if (textObj != null)
        {
            Destroy(textObj);
        }
    }

    /// <summary>
    /// Scans linearly for the first inactive object. When every object is active, it creates and
    /// keeps a new one, so the pool grows with peak demand.
    /// </summary>
    DroppedItem GetItemFromPool()
    {
        foreach (var item in itemPool)
        {
            if (!item.gameObject.activeInHierarchy)
            {
                return item;
            }
        }

        // Create new if pool exhausted
        DroppedItem newItem = CreateItem();
        itemPool.Add(newItem);
        return newItem;
    }

    /// <summary>
    /// This is a weighted pick over the normalized rates. With the defaults (total 1.05), a roll
    /// below about 0.476 gives Coin, below 0.857 gives Energy, below 0.905 gives ScoreBonus and
    /// below 0.943 gives Health. PowerUp's range is empty, and the rest (about 0.057) gives Shield.
    /// </summary>
    ItemType DetermineItemType()
    {
        float roll = UnityEngine.Random.value;
        float cumulative = 0f;

        // Weighted random selection
        float totalWeight = coinDropRate + energyDropRate + healthDropRate +
                          scoreBonusDropRate + powerUpDropRate + shieldDropRate;

        cumulative += coinDropRate / totalWeight;
        if (roll < cumulative) return ItemType.Coin;

        cumulative += energyDropRate / totalWeight;
        if (roll < cumulative) return ItemType.Energy;

        // ScoreBonus is tested before Health here, so the bands follow this order and not the
        // field order.
        cumulative += scoreBonusDropRate / totalWeight;
        if (roll < cumulative) return ItemType.ScoreBonus;

        cumulative += healthDropRate / totalWeight;
        if (roll < cumulative) return ItemType.Health;

        cumulative += powerUpDropRate / totalWeight;
        if (roll < cumulative) return ItemType.PowerUp;

        // Shield takes every roll left over, including a roll of exactly 1.
        return ItemType.Shield;
    }

    Color GetItemColor(ItemType type)
    {
        switch (type)
        {
            case ItemType.Coin: return coinColor;
            case ItemType.Energy: return energyColor;
            case ItemType.Health: return healthColor;
            case ItemType.ScoreBonus: return scoreBonusColor;
            case ItemType.PowerUp: return powerUpColor;
            case ItemType.Shield: return shieldColor;
            default: return Color.white;
        }
    }

    float GetItemValue(ItemType type)
    {
        switch (type)
        {
            case ItemType.Coin: return coinValue;
            case ItemType.Energy: return energyValue;
            // Health, PowerUp and Shield ignore the amount in ApplyItemEffect. Their value of 1
            // only fills the Setup argument.
            case ItemType.Health: return 1f;
            case ItemType.ScoreBonus: return scoreBonusValue;
            case ItemType.PowerUp: return 1f;
            case ItemType.Shield: return 1f;
            default: return 0f;
        }
    }

    float GetItemDuration(ItemType type)
    {
        switch (type)
        {
            // Only the two timed effects get a nonzero duration.
            case ItemType.PowerUp: return powerUpDuration;
            case ItemType.Shield: return shieldDuration;
            default: return 0f;
        }
    }

    /// <summary>
    /// Deactivates every pooled item, including those added when the pool grew. Floating texts
    /// already shown are left to finish.
    /// </summary>
    public void ResetItems()
    {
        foreach (var item in itemPool)
        {
            item.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // Clears the reference only when this object is the registered instance, so a destroyed
        // duplicate cannot clear the live one.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
