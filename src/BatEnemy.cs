/*
 * Flies one enemy leftward along a sine wave, fires at the player on a timer, flickers after hits
 * and animates its sprites. Initialize must run before Update does anything. Deaths report score,
 * reward, combo and drops to whichever singleton managers exist. isDead, set first in Die, stops
 * movement, further hits and contact damage.
 */
using UnityEngine;

public class BatEnemy : MonoBehaviour
{
    [Header("Movement Settings")]
    public float moveSpeed = 1.0f;
    public float sineAmplitude = 1.2f;
    public float sineFrequency = 2.5f;
    private Sprite[] moveSprites;
    private Vector3 startPosition;
    private float timeAlive;
    private SpriteRenderer spriteRenderer;

    private int currentFrame = 0;
    private float frameTimer = 0f;
    private float frameTime = 0.1f;

    private bool isFlashing = false;
    private float flashTimer = 0f;
    private float flashDuration = 0.15f;
    private float flickerInterval = 0.03f;

    [Header("Fire Settings")]
    public float fireInterval = 2.5f;
    public float bulletSpeed = 3f;
    private float fireTimer = 0f;
    public bool canFire = true;

    [Header("Health Settings")]
    public int maxHP = 1;
    private int currentHP;
    private bool isDead = false;

    [Header("Score Settings")]
    public int scoreValue = 120;

    private bool isInitialized = false;
    private BoxCollider2D boxCollider;

    /// <summary>
    /// Ensures a renderer, a trigger collider and a kinematic body exist even on a bare object, so
    /// Initialize can follow straight after creation.
    /// </summary>
    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }

        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }
        // The size is local, so once Initialize sets scale 4 the hitbox spans 0.72 world units.
        boxCollider.size = new Vector2(0.18f, 0.18f);
        boxCollider.isTrigger = true;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        rb.isKinematic = true;

        gameObject.tag = "Enemy";

        spriteRenderer.sortingOrder = 5;
        // The colour is set before the visualizer's Start builds its line, so the purple is what
        // the line picks up.
        gameObject.AddComponent<HitboxVisualizer>().hitboxColor = new Color(0.5f, 0.0f, 0.5f);
    }

    /// <summary>
    /// Resets all per-life state; the phase offset seeds timeAlive, which shifts x as well as the
    /// sine phase: with moveSpeed 1 and offset 0.5 the first Update puts the bat about 0.5 units
    /// left of spawnPos.
    /// </summary>
    public void Initialize(Vector3 spawnPos, Sprite[] sprites, float sinePhaseOffset = 0f)
    {
        startPosition = spawnPos;
        transform.position = spawnPos;
        moveSprites = sprites;
        currentHP = maxHP;
        isDead = false;
        isFlashing = false;
        timeAlive = sinePhaseOffset;

        currentFrame = 0;
        frameTimer = 0f;

        // A random start on the fire timer keeps bats spawned together from firing in unison.
        fireTimer = Random.Range(0f, fireInterval);

        transform.localScale = new Vector3(4f, 4f, 1f);

        if (moveSprites != null && moveSprites.Length > 0)
        {
            spriteRenderer.sprite = moveSprites[0];
        }

        isInitialized = true;
    }

    void Update()
    {
        if (!isInitialized || isDead)
        {
            return;
        }

        timeAlive += Time.deltaTime;

        UpdateFlash();

        // Position is recomputed from spawn point and elapsed time, not accumulated, so x falls
        // linearly and y swings by sineAmplitude around the spawn height.
        float newX = startPosition.x - moveSpeed * timeAlive;
        float newY = startPosition.y + Mathf.Sin(timeAlive * sineFrequency) * sineAmplitude;

        transform.position = new Vector3(newX, newY, 0);

        fireTimer += Time.deltaTime;
        if (fireTimer >= fireInterval)
        {
            fireTimer = 0f;
            FireAtPlayer();
        }

        // Bounds are checked after firing, and the return keeps a destroyed bat from touching its
        // renderer.
        if (IsOutOfBounds())
        {
            DestroySelf();
            return;
        }

        UpdateAnimation();
    }

    void UpdateAnimation()
    {
        if (moveSprites == null || moveSprites.Length == 0)
        {
            return;
        }

        // At most one frame advances per Update, and resetting to zero drops leftover time, so a
        // long frame never skips sprites.
        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            frameTimer = 0f;
            currentFrame++;
            if (currentFrame >= moveSprites.Length)
            {
                currentFrame = 0;
            }
        }

        if (currentFrame < moveSprites.Length && moveSprites[currentFrame] != null)
        {
            spriteRenderer.sprite = moveSprites[currentFrame];
        }
    }

    void FireAtPlayer()
    {
        if (!canFire) return;
        if (EnemyManager.Instance == null) return;

        // Bats in the leftmost 30% of the play area hold fire: with bounds -8 and 8 the limit is
        // -3.2.
        if (GameBoundary.Instance != null)
        {
            float limitX = GameBoundary.Instance.LeftBound + (GameBoundary.Instance.RightBound - GameBoundary.Instance.LeftBound) * 0.3f;
            if (transform.position.x < limitX) return;
        }

        // The shot aims as a unit vector at the object tagged Player, or straight left when none
        // is found.
        GameObject player = GameObject.FindWithTag("Player");
        Vector3 fireDirection;
        if (player != null)
        {
            fireDirection = (player.transform.position - transform.position).normalized;
        }
        else
        {
            fireDirection = Vector3.left;
        }

        EnemyManager.Instance.FireBullet(transform.position, fireDirection, bulletSpeed, "Bat (Bullet)");
    }

    void StartFlash()
    {
        isFlashing = true;
        flashTimer = 0f;
    }

    void UpdateFlash()
    {
        if (!isFlashing)
        {
            return;
        }

        flashTimer += Time.deltaTime;

        if (flashTimer >= flashDuration)
        {
            isFlashing = false;
            spriteRenderer.enabled = true;
            return;
        }

        // Visibility toggles every flickerInterval: at 0.04 s the count is 1 and the sprite is
        // hidden, at 0.07 s it is 2 and shown; the branch above re-enables it at the end.
        int flickerCount = (int)(flashTimer / flickerInterval);
        spriteRenderer.enabled = (flickerCount % 2 == 0);
    }

    public void TakeHit(int damage = 1)
    {
        if (isDead)
        {
            return;
        }

        currentHP -= damage;
        StartFlash();

        if (currentHP <= 0)
        {
            Die();
        }
    }

    public void Die()
    {
        // Marked dead first so hits and trigger contacts during reporting are ignored.
        isDead = true;

        float multiplier = 1f;
        if (UpgradeSystem.Instance != null)
        {
            multiplier *= UpgradeSystem.Instance.GetScoreBonusMultiplier();
        }

        // The upgrade multiplier is rounded to whole points, e.g. 120 × 1.25 gives 150; item drops
        // below receive the unmultiplied scoreValue.
        int finalScore = Mathf.RoundToInt(scoreValue * multiplier);
        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.AddScore(finalScore);
        }

        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnEnemyKilled(finalScore);
        }

        if (ComboSystem.Instance != null)
        {
            ComboSystem.Instance.AddKill();
        }

        // Drop items from chances
        if (ItemDropSystem.Instance != null)
        {
            ItemDropSystem.Instance.SpawnItemsFromEnemy(transform.position, scoreValue);
        }

        // The manager is told of removal on this death path and on the off-screen path in
        // DestroySelf.
        if (EnemyManager.Instance != null)
        {
            EnemyManager.Instance.OnBatDestroyed(this);
        }

        Destroy(gameObject);
    }

    bool IsOutOfBounds()
    {
        if (GameBoundary.Instance != null)
        {
            // Only the left edge is tested, with a 2-unit margin; without a boundary a fixed x of
            // -10 is used.
            float boundary = 2f;
            return transform.position.x < GameBoundary.Instance.LeftBound - boundary;
        }
        return transform.position.x < -10f;
    }

    void DestroySelf()
    {
        if (EnemyManager.Instance != null)
        {
            EnemyManager.Instance.OnBatDestroyed(this);
        }

        Destroy(gameObject);
    }

    public bool IsDead()
    {
        return isDead;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (isDead) return;

        if (other.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();
            if (player != null && !player.IsInvincible())
            {
                player.TakeDamage("Bat");
            }
        }
    }
}
