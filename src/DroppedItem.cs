/*
 * Runs one dropped pickup: after Setup it drifts left at a constant speed, bounces inside the game
 * boundary, animates its sprite and scale, flickers late in its life, and then hands itself back
 * to the drop system. Initialize must run before Setup, because Setup reads
 * dropSystem.itemMoveSpeed and the sprite arrays. Setup resets all per-drop state, so a reused
 * instance starts fresh. Update drives timeout, movement and visuals each frame. Timeout goes to
 * ReturnItemToPool and player contact goes to CollectItem, so the item never removes itself.
 */
using UnityEngine;

/// <summary>
/// Dropped item controller - Falls after enemy death, player collects by touching
/// Supports item types: coin, energy, health, shield, scoreBonus, powerup
/// </summary>
public class DroppedItem : MonoBehaviour
{
    private ItemDropSystem dropSystem;
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Seconds since Setup; reaching MAX_LIFETIME sends the item back through ReturnItemToPool.
    /// </summary>
    private float lifetime;
    private const float MAX_LIFETIME = 20f;    // Disappear after 20 seconds
    /// <summary>
    /// Animation phase in radians, advanced at 3 per second; a random start keeps items from
    /// pulsing in step.
    /// </summary>
    private float bobTimer;
    private Vector2 velocity;                  // Self-moving velocity
    private float flickerTimer;
    /// <summary>
    /// After 10 of the 20 seconds the renderer toggles every 0.1 s, which gives five visible blinks
    /// per second until timeout.
    /// </summary>
    private const float FLICKER_START = 10f;
    private const float FLICKER_INTERVAL = 0.1f;

    // Sprite arrays for pickup animation
    private Sprite[] coinSprites;
    private Sprite[] heartSprites;
    private Sprite[] shieldSprites;
    private Sprite[] energySprites;
    /// <summary>
    /// 0.1 s per frame gives about 10 frames per second for the animated types.
    /// </summary>
    private float animFrameTime = 0.1f;
    private Sprite scoreBonusSprite;

    // Cached sprites for current item (set during Setup)
    private Sprite[] activeSprites;
    private int animFrame;
    private float animFrameTimer;

    public ItemDropSystem.ItemType Type { get; private set; }
    public float Value { get; private set; }
    public float Duration { get; private set; }

    /// <summary>
    /// Initializes the dropped item with sprite references
    /// </summary>
    public void Initialize(ItemDropSystem system,
                           Sprite[] coinSpriteFrames,
                           Sprite[] heartSpriteFrames,
                           Sprite[] shieldSpriteFrames,
                           Sprite[] energySpriteFrames,
                           Sprite scoreBonusSpr)
    {
        dropSystem = system;
        // May be null; Setup and Update check for that before touching the renderer.
        spriteRenderer = GetComponent<SpriteRenderer>();
        coinSprites = coinSpriteFrames;
        heartSprites = heartSpriteFrames;
        shieldSprites = shieldSpriteFrames;
        energySprites = energySpriteFrames;
        scoreBonusSprite = scoreBonusSpr;
    }

    public void Setup(ItemDropSystem.ItemType type, Color color, float value, float duration)
    {
        Type = type;
        Value = value;
        Duration = duration;
        lifetime = 0f;
        // Random phase in [0, 2π), one full cycle of the bob sine.
        bobTimer = Random.Range(0f, Mathf.PI * 2f);
        Vector2 launchDir = Random.insideUnitCircle.normalized;
        // Forces x negative with a magnitude of at least 0.2 before renormalising, so every drop
        // starts drifting left. For example, (0.1, 0.99) becomes (-0.2, 0.99), which normalises to
        // about (-0.198, 0.980).
        launchDir.x = -Mathf.Max(Mathf.Abs(launchDir.x), 0.2f);
        velocity = launchDir.normalized * dropSystem.itemMoveSpeed;
        flickerTimer = 0f;
        animFrame = 0;
        animFrameTimer = 0f;
        activeSprites = null;

        // Assign sprite based on item type
        if (spriteRenderer != null)
        {
            // Each animated type needs a non-empty frame array, otherwise it falls to the tint
            // branch. PowerUp always ends there. White keeps the sprite art untinted.
            if (type == ItemDropSystem.ItemType.Coin && coinSprites != null && coinSprites.Length > 0)
            {
                activeSprites = coinSprites;
                spriteRenderer.sprite = coinSprites[0];
                spriteRenderer.color = Color.white;
            }
            else if (type == ItemDropSystem.ItemType.Health && heartSprites != null && heartSprites.Length > 0)
            {
                activeSprites = heartSprites;
                spriteRenderer.sprite = heartSprites[0];
                spriteRenderer.color = Color.white;
            }
            else if (type == ItemDropSystem.ItemType.Shield && shieldSprites != null && shieldSprites.Length > 0)
            {
                activeSprites = shieldSprites;
                spriteRenderer.sprite = shieldSprites[0];
                spriteRenderer.color = Color.white;
            }
            else if (type == ItemDropSystem.ItemType.Energy && energySprites != null && energySprites.Length > 0)
            {
                activeSprites = energySprites;
                spriteRenderer.sprite = energySprites[0];
                spriteRenderer.color = Color.white;
            }
            else if (type == ItemDropSystem.ItemType.ScoreBonus
                     && scoreBonusSprite != null)
            {
                // The score bonus uses a single sprite, so nothing is queued for frame animation.
                activeSprites = null;
                spriteRenderer.sprite = scoreBonusSprite;
                spriteRenderer.color = Color.white;
            }
            else
            {
                spriteRenderer.color = color;
            }
        }

        // Set scale according to item type
        float baseScale = 1.8f;
        // The same size table is recomputed every frame in Update; this value only covers the time
        // before the first Update.
        switch (type)
        {
            case ItemDropSystem.ItemType.Health:
            case ItemDropSystem.ItemType.PowerUp:
            case ItemDropSystem.ItemType.Shield:
                baseScale = 2.4f;
                break;
            case ItemDropSystem.ItemType.ScoreBonus:
                baseScale = 2.8f;
                break;
            case ItemDropSystem.ItemType.Energy:
                baseScale = 0.068f;
                break;
        }
        transform.localScale = Vector3.one * baseScale;

        // Adjust collider radius to match item size
        CircleCollider2D col = GetComponent<CircleCollider2D>();
        if (col != null)
        {
            // Dividing by the scale keeps the world-space radius near 0.6. For example, Health at
            // 2.4 gets a local radius of 0.25 and Energy at 0.068 about 8.82. Update's pulse later
            // changes the scale without touching the radius.
            col.radius = 0.6f / transform.localScale.x;
        }

        // Ensure visible
        if (spriteRenderer != null)
        {
            // A pooled instance may come back with its renderer switched off mid-flicker, so it is
            // shown again at full alpha.
            spriteRenderer.enabled = true;
            Color c = spriteRenderer.color;
            c.a = 1f;
            spriteRenderer.color = c;
        }
    }

    private void Update()
    {
        // Lifetime countdown
        lifetime += Time.deltaTime;

        // Return to pool when lifetime exceeded
        if (lifetime >= MAX_LIFETIME)
        {
            if (dropSystem != null)
            {
                dropSystem.ReturnItemToPool(this);
            }
            // Skips movement and visuals once the item has been handed back.
            return;
        }

        // Bobbing animation + self-movement
        bobTimer += Time.deltaTime * 3f;
        // No gravity is applied: speed stays at itemMoveSpeed and only the direction changes at
        // walls.
        transform.position += (Vector3)(velocity * Time.deltaTime);

        // Bounce off boundaries
        if (GameBoundary.Instance != null)
        {
            GameBoundary b = GameBoundary.Instance;
            Vector3 pos = transform.position;

            // Velocity is reversed only while moving outward, so an item resting inside the 0.3
            // margin is not flipped back and forth every frame.
            if (pos.x <= b.LeftBound + 0.3f && velocity.x < 0)
            {
                velocity.x = -velocity.x;
            }
            if (pos.x >= b.RightBound - 0.3f && velocity.x > 0)
            {
                velocity.x = -velocity.x;
            }
            if (pos.y <= b.BottomBound + 0.3f && velocity.y < 0)
            {
                velocity.y = -velocity.y;
            }
            if (pos.y >= b.TopBound - 0.3f && velocity.y > 0)
            {
                velocity.y = -velocity.y;
            }

            // The clamp pulls the item back inside when a large frame step overshoots the margin.
            pos.x = Mathf.Clamp(pos.x, b.LeftBound + 0.3f, b.RightBound - 0.3f);
            pos.y = Mathf.Clamp(pos.y, b.BottomBound + 0.3f, b.TopBound - 0.3f);
            transform.position = pos;
        }

        // Sprite animation (coin, heart, shield, energy) at ~10Hz
        if (activeSprites != null && activeSprites.Length > 0)
        {
            animFrameTimer += Time.deltaTime;
            if (animFrameTimer >= animFrameTime)
            {
                animFrameTimer = 0f;
                // Wraps around; with 4 frames the order is 0,1,2,3,0. Resetting the timer to zero
                // drops any leftover time.
                animFrame = (animFrame + 1) % activeSprites.Length;
                if (spriteRenderer != null)
                {
                    spriteRenderer.sprite = activeSprites[animFrame];
                }
            }
        }

        // Calculate base scale by type
        float baseScale;
        if (Type == ItemDropSystem.ItemType.Health
            || Type == ItemDropSystem.ItemType.PowerUp
            || Type == ItemDropSystem.ItemType.Shield)
        {
            baseScale = 2.4f;
        }
        else if (Type == ItemDropSystem.ItemType.ScoreBonus)
        {
            baseScale = 2.8f;
        }
        else if (Type == ItemDropSystem.ItemType.Energy)
        {
            baseScale = 0.068f;
        }
        else
        {
            baseScale = 1.8f;
        }

        // Type-specific scale animation
        float sc;
        if (Type == ItemDropSystem.ItemType.ScoreBonus)
        {
            // Repeating double bounce
            float t = Mathf.Repeat(bobTimer * 1.5f, Mathf.PI * 2f);
            float sc1 = Mathf.Max(0f, Mathf.Sin(t * 3f))
                        * Mathf.Max(0f, 1f - t / 1.2f);
            float sc2 = Mathf.Max(0f, Mathf.Sin((t - 0.5f) * 3f))
                        * Mathf.Clamp01((t - 0.3f) / 0.3f)
                        * Mathf.Max(0f, 1f - t / 2f);
            float extra = Mathf.Max(sc1, sc2);
            sc = 1f + extra * 0.25f;
        }
        else if (Type == ItemDropSystem.ItemType.Energy)
        {
            // Sawtooth pulse: quick rise, slow fall
            float t = Mathf.Repeat(bobTimer * 1.4f, 1f);
            float pulse = t < 0.25f
                          ? t / 0.25f
                          : 1f - (t - 0.25f) / 0.75f;
            sc = 1f + pulse * 0.4f;
        }
        else
        {
            // Standard item sin bob (amplitude 0.1)
            sc = 1f + Mathf.Sin(bobTimer * 2f) * 0.1f;
        }

        transform.localScale = Vector3.one * baseScale * sc;

        // Flicker near lifetime end
        if (spriteRenderer != null)
        {
            if (lifetime > FLICKER_START)
            {
                flickerTimer += Time.deltaTime;
                if (flickerTimer >= FLICKER_INTERVAL)
                {
                    flickerTimer = 0f;
                    spriteRenderer.enabled = !spriteRenderer.enabled;
                }
            }
            else
            {
                // Before the flicker window the renderer is held on.
                spriteRenderer.enabled = true;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Colliders without the Player tag are ignored. The pickup effect and removal happen in
        // CollectItem.
        if (other.CompareTag("Player"))
        {
            if (dropSystem != null)
            {
                dropSystem.CollectItem(this);
            }
        }
    }
}
