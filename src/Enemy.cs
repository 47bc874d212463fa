/*
 * Drives one pooled enemy: each frame it drifts left, stays inside the play area's vertical
 * bounds, fires on a jittered timer through EnemyManager and plays a sprite clip chosen by its
 * Idle, Hit or Death state. Initialize resets per-spawn state and OnDespawn clears it, so one
 * instance can be reused from a pool; Start falls back to the Single pattern only when nothing
 * initialized it first. Damage arrives through TakeHit, which either plays the hit clip or calls
 * Die. Die pays out score to several optional singletons and switches to Death, after which
 * ReturnToPool is scheduled. Touching the player damages them under enemyLabel.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    // 狀態枚舉
    public enum EnemyState
    {
        Idle,
        Hit,
        Death
    }

    [Header("Identity")]
    [Tooltip("Label recorded when this enemy kills the player (e.g. Tako, Piranha, Bat)")]
    public string enemyLabel = "Enemy";

    [Header("Animation Settings")]
    public Sprite[] idleSprites;
    public Sprite[] hitSprites;
    public Sprite[] deathSprites;
    public float frameTime = 0.1f;

    [Header("Movement Settings")]
    public float moveSpeed = 0.15f;
    /// <summary>
    /// Captured in Awake from the Inspector value so OnDespawn and RestoreMoveSpeed can undo any
    /// runtime change to moveSpeed.
    /// </summary>
    private float defaultMoveSpeed;

    [Header("Fire Settings")]
    public float fireRate = 10f;
    public float fireRateVariance = 1.5f;

    [Header("Collider Settings")]
    public Vector2 colliderSize = new Vector2(0.8f, 0.8f);

    [Header("Health Settings")]
    public int maxHP = 1;
    private int currentHP;

    [Header("Score Settings")]
    public int scoreValue = 100;

    // 組件引用
    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;

    // 狀態管理
    private EnemyState currentState = EnemyState.Idle;
    private int currentFrame = 0;
    private float frameTimer = 0f;
    private bool isDead = false;
    /// <summary>
    /// Set by Initialize so Start does not replace a pattern that a spawner assigned before the
    /// first frame.
    /// </summary>
    private bool isInitialized = false;

    // 發射系統
    private EnemyManager.FirePattern firePattern;
    private float fireTimer = 0f;
    private float nextFireTime = 0f;
    public bool canFire = true;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        defaultMoveSpeed = moveSpeed;

        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }
        // The collider is made a trigger so contacts with the player arrive through
        // OnTriggerEnter2D.
        boxCollider.size = colliderSize;
        boxCollider.isTrigger = true;

        HitboxVisualizer visualizer = gameObject.AddComponent<HitboxVisualizer>();
        visualizer.hitboxColor = Color.red;

        if (!gameObject.CompareTag("Enemy"))
        {
            gameObject.tag = "Enemy";
        }

        transform.localScale = new Vector3(2.828f, 2.828f, 1f);
    }

    void Start()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        if (spriteRenderer == null)
        {
            Debug.LogError("Enemy: SpriteRenderer component not found!");
            return;
        }

        GameBoundaryClipMask.Register(spriteRenderer);

        // A spawner may call Initialize between Awake and Start; this default applies only when it
        // has not.
        if (!isInitialized)
        {
            Initialize(EnemyManager.FirePattern.Single);
        }
    }

    void Update()
    {
        if (isDead)
        {
            UpdateAnimation();
            return;
        }

        // A moveSpeed of zero or below skips both the movement and the vertical clamp.
        if (moveSpeed > 0f)
        {
            transform.position += Vector3.left * moveSpeed * Time.deltaTime;

            if (GameBoundary.Instance != null)
            {
                Vector3 pos = transform.position;
                // Keeps the centre half a unit inside the top and bottom bounds.
                pos.y = Mathf.Clamp(pos.y,
                    GameBoundary.Instance.BottomBound + 0.5f,
                    GameBoundary.Instance.TopBound - 0.5f);
                transform.position = pos;
            }
        }

        // Without a GameBoundary the enemy despawns past x = -8; with one, one unit beyond the
        // left edge.
        float despawnX = -8f;
        if (GameBoundary.Instance != null)
            despawnX = GameBoundary.Instance.LeftBound - 1f;

        if (transform.position.x < despawnX)
        {
            // Returning here stops a despawned enemy from firing or animating this frame.
            ReturnToPool();
            return;
        }

        UpdateFiring();
        UpdateAnimation();
    }

    /// <summary>
    /// Resets HP, state, animation and the fire timer for a fresh spawn, and shows the first idle
    /// frame if it exists; moveSpeed is left as it is.
    /// </summary>
    public void Initialize(EnemyManager.FirePattern pattern)
    {
        isInitialized = true;
        firePattern = pattern;
        isDead = false;
        currentHP = maxHP;
        currentState = EnemyState.Idle;
        currentFrame = 0;
        frameTimer = 0f;
        fireTimer = 0f;

        // The first shot waits a full jittered interval, not zero.
        nextFireTime = fireRate + Random.Range(-fireRateVariance, fireRateVariance);

        if (spriteRenderer != null && idleSprites != null && idleSprites.Length > 0 && idleSprites[0] != null)
        {
            spriteRenderer.sprite = idleSprites[0];
        }
    }

    /// <summary>
    /// Clears per-life state and restores the Inspector move speed so a pooled enemy starts clean;
    /// isInitialized goes false, so Initialize is expected again before reuse.
    /// </summary>
    public void OnDespawn()
    {
        isInitialized = false;
        isDead = false;
        currentHP = maxHP;
        moveSpeed = defaultMoveSpeed;
        currentState = EnemyState.Idle;
        currentFrame = 0;
        frameTimer = 0f;
        fireTimer = 0f;
    }

    private void UpdateFiring()
    {
        if (EnemyManager.Instance == null)
            return;

        if (!canFire)
            return;

        // 只有當敵人在螢幕的右側 70% 區域才允許開火
        if (GameBoundary.Instance != null)
        {
            // With LeftBound -8 and RightBound 8 this is -8 + 16 * 0.3 = -3.2, so an enemy left of
            // x = -3.2 holds fire.
            float safeZoneX = GameBoundary.Instance.LeftBound + (GameBoundary.Instance.RightBound - GameBoundary.Instance.LeftBound) * 0.3f;
            if (transform.position.x < safeZoneX)
            {
                return; // 還在左側 30% 危險區域，不開火
            }
        }

        // The timer only runs while firing is allowed, so time spent in the left zone or with
        // canFire off does not count toward the next shot.
        fireTimer += Time.deltaTime;
        if (fireTimer >= nextFireTime)
        {
            fireTimer = 0f;
            nextFireTime = fireRate + Random.Range(-fireRateVariance, fireRateVariance);

            // Shots start half a unit ahead of the enemy's centre, and the label records a kill as
            // "<enemyLabel> (Bullet)".
            Vector3 firePosition = transform.position + Vector3.left * 0.5f;
            EnemyManager.Instance.FireWithPattern(firePosition, firePattern, $"{enemyLabel} (Bullet)");
        }
    }

    /// <summary>
    /// Also called by name through Invoke, so renaming it breaks those string-based calls.
    /// </summary>
    private void ReturnToPool()
    {
        if (EnemyManager.Instance != null)
        {
            EnemyManager.Instance.DespawnEnemy(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void UpdateAnimation()
    {
        Sprite[] currentSprites = GetCurrentStateSprites();
        if (currentSprites == null || currentSprites.Length == 0)
            return;

        // The timer resets to zero instead of subtracting frameTime, so leftover time is dropped
        // and at most one frame advances per Update.
        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            frameTimer = 0f;
            currentFrame++;

            if (currentFrame >= currentSprites.Length)
            {
                // The death clip holds its last frame and a single delayed return is queued; the
                // IsInvoking check stops further ticks from stacking more invokes.
                if (currentState == EnemyState.Death)
                {
                    currentFrame = currentSprites.Length - 1;
                    
                    if (!IsInvoking("ReturnToPool"))
                    {
                        Invoke("ReturnToPool", 0.5f);
                    }
                }
                else if (currentState == EnemyState.Hit)
                {
                    // SetState has already shown idle frame 0, so the return skips the sprite
                    // assignment below.
                    SetState(EnemyState.Idle);
                    return;
                }
                else
                {
                    currentFrame = 0;
                }
            }
        }

        // A null entry in the sprite array leaves the previous sprite on screen.
        if (spriteRenderer != null && currentFrame < currentSprites.Length && currentSprites[currentFrame] != null)
        {
            spriteRenderer.sprite = currentSprites[currentFrame];
        }
    }

    private Sprite[] GetCurrentStateSprites()
    {
        switch (currentState)
        {
            case EnemyState.Idle:
                return idleSprites;
            case EnemyState.Hit:
                return hitSprites;
            case EnemyState.Death:
                return deathSprites;
            default:
                return idleSprites;
        }
    }

    /// <summary>
    /// Once dead, only Death is accepted, so a late hit cannot restart the hit or idle clip.
    /// </summary>
    public void SetState(EnemyState newState)
    {
        if (isDead && newState != EnemyState.Death)
            return;

        currentState = newState;
        currentFrame = 0;
        frameTimer = 0f;

        if (newState == EnemyState.Death)
        {
            isDead = true;
            // Without death frames the clip never ends, so the return is scheduled here, once.
            if ((deathSprites == null || deathSprites.Length == 0) && !IsInvoking("ReturnToPool"))
                Invoke("ReturnToPool", 0.5f);
        }
        
        Sprite[] sprites = GetCurrentStateSprites();
        if (spriteRenderer != null && sprites != null && sprites.Length > 0 && sprites[0] != null)
        {
            spriteRenderer.sprite = sprites[0];
        }
    }

    /// <summary>
    /// With maxHP 3 and damage 1, HP goes 2 and 1 through the hit clip, then 0 calls Die; damage
    /// larger than the remaining HP also kills. Hits after death are ignored.
    /// </summary>
    public void TakeHit(int damage = 1)
    {
        if (isDead)
            return;

        currentHP -= damage;

        if (currentHP <= 0)
        {
            Die();
        }
        else
        {
            SetState(EnemyState.Hit);
        }
    }

    /// <summary>
    /// With scoreValue 100 and a 1.25 multiplier, 125 goes to the UI and reward manager, while item
    /// drops receive the unscaled 100. Each singleton is skipped when absent.
    /// </summary>
    public void Die()
    {
        // 應用分數加成
        float scoreBonus = 1.0f;
        if (UpgradeSystem.Instance != null)
        {
            scoreBonus = UpgradeSystem.Instance.GetScoreBonusMultiplier();
        }
        int finalScoreValue = Mathf.RoundToInt(scoreValue * scoreBonus);

        // 增加玩家分數
        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.AddScore(finalScoreValue);
        }

        // 通知獎勵管理器
        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnEnemyKilled(finalScoreValue);
        }

        // 增加連殺
        if (ComboSystem.Instance != null)
        {
            ComboSystem.Instance.AddKill();
        }

        // 觸發掉落
        if (ItemDropSystem.Instance != null)
        {
            ItemDropSystem.Instance.SpawnItemsFromEnemy(transform.position, scoreValue);
        }

        // Entering Death last sets isDead only after all rewards have been paid.
        SetState(EnemyState.Death);
    }

    public EnemyState GetState()
    {
        return currentState;
    }

    public EnemyManager.FirePattern GetFirePattern()
    {
        return firePattern;
    }

    public void SetFirePattern(EnemyManager.FirePattern pattern)
    {
        firePattern = pattern;
    }

    public void RestoreMoveSpeed()
    {
        moveSpeed = defaultMoveSpeed;
    }

    public int GetCurrentHP()
    {
        return currentHP;
    }

    public int GetMaxHP()
    {
        return maxHP;
    }

    /// <summary>
    /// Contact damage is skipped when this enemy is dead or the player is invincible; the enemy
    /// itself takes no damage from the contact.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isDead)
            return;

        if (other.CompareTag("Player"))
        {
            // 直接調用 PlayerController 的擊殺方法
            PlayerController playerController = other.GetComponent<PlayerController>();
            if (playerController != null && !playerController.IsInvincible())
            {
                playerController.TakeDamage(enemyLabel);
            }
        }
    }
}
