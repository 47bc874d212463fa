/*
 * Runs one standalone ghost enemy that drifts in a straight line toward where the player stood
 * when it spawned, fading in and out and looping a sprite animation. Awake makes sure the object
 * has a renderer, a trigger box collider, a kinematic rigidbody, the Enemy tag and a hitbox
 * visualizer. Update does nothing until Initialize has set the position, sprites, HP and
 * direction. Hits lower HP and start a short flicker; at zero HP, Die awards score, notifies the
 * game managers and destroys the object. Leaving the bounds removes the ghost through EnemyManager
 * without any score.
 */
using UnityEngine;

/// <summary>
/// 幽靈敵人：快速飄蕩，忽隱忽現
/// 不遵循編隊，朝生成時的玩家方向直線飄移
/// 使用精靈圖動畫
/// </summary>
public class GhostEnemy : MonoBehaviour
{
    [Header("Movement Settings")]
    public float driftSpeed = 5f;

    [Header("Phase Settings")]
    public float alphaMin = 0.45f;
    public float alphaMax = 1f;
    /// <summary>
    /// The alpha cycle lasts 2π divided by this frequency, about 4.2 seconds at 1.5.
    /// </summary>
    public float alphaFrequency = 1.5f;
    
    [Header("Health Settings")]
    public int maxHP = 1;
    
    [Header("Score Settings")]
    public int scoreValue = 250;

    // 飄蕩方向
    private Vector3 moveDirection;
    private float timeAlive = 0f;

    // 精靈渲染器和動畫
    private SpriteRenderer spriteRenderer;
    private Sprite[] moveSprites;  // 移動精靈圖
    private int currentFrame = 0;
    private float frameTimer = 0f;
    /// <summary>
    /// Each sprite frame stays up at least this long; the leftover time is dropped when the frame
    /// advances.
    /// </summary>
    private float frameTime = 0.12f;  // 每幀時間
    
    // 受傷閃爍效果
    private bool isFlashing = false;
    private float flashTimer = 0f;
    private float flashDuration = 0.15f;
    /// <summary>
    /// The renderer toggles every 0.03 seconds during the 0.15-second flash, giving five intervals:
    /// shown, hidden, shown, hidden, shown.
    /// </summary>
    private float flickerInterval = 0.03f;
    
    // HP系統
    private int currentHP;
    private bool isDead = false;

    // 初始化標記
    private bool isInitialized = false;

    // 碰撞器
    private BoxCollider2D boxCollider;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }

        // 確保有碰撞器
        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }
        // The size is in local units, so with the scale of 4 set in Initialize the hitbox covers
        // about 0.72 by 0.8 world units.
        boxCollider.size = new Vector2(0.18f, 0.2f);  // 碰撞體尺寸
        boxCollider.isTrigger = true;

        var rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        // Kinematic so physics does not move the ghost, while the rigidbody still lets trigger
        // contacts register.
        rb.isKinematic = true;

        gameObject.tag = "Enemy";
        spriteRenderer.sortingOrder = 5;

        var hitboxVis = gameObject.AddComponent<HitboxVisualizer>();
        hitboxVis.hitboxColor = new Color(0.6f, 0.8f, 1f);
    }

    /// <summary>
    /// 初始化幽靈敵人
    /// </summary>
    public void Initialize(Vector3 spawnPos, Sprite[] sprites)
    {
        transform.position = spawnPos;
        moveSprites = sprites;
        
        // 初始化HP
        currentHP = maxHP;
        isDead = false;
        isFlashing = false;

        timeAlive = 0;
        currentFrame = 0;
        frameTimer = 0;

        var player = GameObject.FindWithTag("Player");
        if (player != null)
        {
            // The direction is fixed at spawn and does not track the player later; if the ghost
            // spawns exactly on the player, normalizing gives a zero vector and it stays still.
            moveDirection = (player.transform.position - spawnPos).normalized;
        }
        else
        {
            moveDirection = Vector3.left;
        }

        transform.localScale = new Vector3(4.0f, 4.0f, 1f);

        if (moveSprites != null && moveSprites.Length > 0)
        {
            spriteRenderer.sprite = moveSprites[0];
        }

        isInitialized = true;
    }

    void Update()
    {
        // Guards against running before Initialize has set the direction and HP.
        if (!isInitialized) return;

        if (isDead) return;

        timeAlive += Time.deltaTime;

        // 更新受傷閃爍效果
        UpdateFlash();

        // 飄蕩移動
        transform.position += moveDirection * driftSpeed * Time.deltaTime;

        // 透明度變化
        if (!isFlashing)
        {
            // Maps the sine to 0..1 and then to alpha: at a sine of 0 the alpha is halfway between
            // 0.45 and 1, about 0.725.
            float alphaT = (Mathf.Sin(timeAlive * alphaFrequency) + 1f) / 2f;
            float alpha = Mathf.Lerp(alphaMin, alphaMax, alphaT);
            var c = spriteRenderer.color;
            c.a = alpha;
            spriteRenderer.color = c;
        }

        // 出界檢查
        if (IsOutOfBounds())
        {
            // Returns straight away so the object that is being destroyed is not animated in the
            // same frame.
            DestroySelf();
            return;
        }

        // 更新精靈動畫
        UpdateAnimation();
    }

    void UpdateAnimation()
    {
        if (moveSprites == null || moveSprites.Length == 0) return;

        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            // Resets to zero rather than subtracting, so a long frame does not skip sprites.
            frameTimer = 0;
            currentFrame++;
            if (currentFrame >= moveSprites.Length)
            {
                currentFrame = 0;
            }
        }

        // 設置當前幀精靈
        if (currentFrame < moveSprites.Length && moveSprites[currentFrame] != null)
        {
            spriteRenderer.sprite = moveSprites[currentFrame];
        }
    }
    
    /// <summary>
    /// 開始受傷閃爍效果
    /// </summary>
    private void StartFlash()
    {
        isFlashing = true;
        flashTimer = 0f;
    }
    
    /// <summary>
    /// 更新受傷閃爍效果
    /// </summary>
    private void UpdateFlash()
    {
        if (!isFlashing) return;
        
        flashTimer += Time.deltaTime;
        
        // Once the flash ends, the renderer is forced back on in case it stopped on a hidden
        // interval.
        if (flashTimer >= flashDuration)
        {
            isFlashing = false;
            spriteRenderer.enabled = true;
            return;
        }
        
        // 閃爍效果
        int flashIndex = (int)(flashTimer / flickerInterval);
        spriteRenderer.enabled = (flashIndex % 2 == 0);
    }
    
    /// <summary>
    /// 受到傷害（被子彈擊中）
    /// </summary>
    public void TakeHit(int damage = 1)
    {
        if (isDead) return;
        
        // The HP starts at maxHP in Initialize, so with the default of 1 any hit of 1 or more
        // kills.
        currentHP -= damage;
        
        // 受傷閃爍效果
        StartFlash();
        
        if (currentHP <= 0)
        {
            Die();
        }
    }
    
    /// <summary>
    /// 死亡（HP為0時）
    /// </summary>
    public void Die()
    {
        // Setting this first stops Update and trigger damage for the rest of the object's life.
        isDead = true;
        
        // 確保顯示
        var c = spriteRenderer.color;
        c.a = 1f;
        spriteRenderer.color = c;
        
        // 計算分數
        float multiplier = 1f;
        if (UpgradeSystem.Instance != null)
        {
            multiplier *= UpgradeSystem.Instance.GetScoreBonusMultiplier();
        }
        // The multiplier scales the base score and the result is rounded: 250 × 1.2 gives 300.
        int finalScore = Mathf.RoundToInt(scoreValue * multiplier);
        
        // 增加分數
        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.AddScore(finalScore);
        }
        
        // 通知獎勵管理器
        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnEnemyKilled(finalScore);
        }

        // 累積連擊計數
        if (ComboSystem.Instance != null)
        {
            ComboSystem.Instance.AddKill();
        }

        // 道具掉落
        if (ItemDropSystem.Instance != null)
        {
            // Drops are based on the unmultiplied base score, not finalScore.
            ItemDropSystem.Instance.SpawnItemsFromEnemy(transform.position, scoreValue);
        }

        // 通知管理器移除
        if (EnemyManager.Instance != null)
        {
            // EnemyManager is told about the removal here, just as in DestroySelf, so both exits
            // are reported.
            EnemyManager.Instance.OnGhostDestroyed(this);
        }
        
        Destroy(gameObject);
    }

    bool IsOutOfBounds()
    {
        float margin = 3f;
        Vector3 pos = transform.position;

        if (GameBoundary.Instance != null)
        {
            // Allows a 3-unit margin outside the playfield so the ghost leaves the view before it
            // is removed.
            return pos.x < GameBoundary.Instance.LeftBound - margin ||
                   pos.x > GameBoundary.Instance.RightBound + margin ||
                   pos.y < GameBoundary.Instance.BottomBound - margin ||
                   pos.y > GameBoundary.Instance.TopBound + margin;
        }

        // When no GameBoundary exists, a fixed box of ±12 by ±8 is used.
        return pos.x < -12 || pos.x > 12 || pos.y < -8 || pos.y > 8;
    }

    void DestroySelf()
    {
        if (EnemyManager.Instance != null)
        {
            // Leaving the bounds only notifies EnemyManager; no score, combo or drops are awarded.
            EnemyManager.Instance.OnGhostDestroyed(this);
        }
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 是否已死亡
    /// </summary>
    public bool IsDead()
    {
        return isDead;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (isDead) return;

        if (other.CompareTag("Player"))
        {
            var player = other.GetComponent<PlayerController>();
            // Invincible players take no damage, and the ghost is not destroyed by touching the
            // player.
            if (player != null && !player.IsInvincible())
            {
                player.TakeDamage("Ghost");
            }
        }
    }
}
