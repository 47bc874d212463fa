/*
 * Runs a piranha that swims in a straight line toward where the player was at spawn, weaving
 * sideways on a sine wave and turning to face its instantaneous heading. Initialize fixes the
 * path. Each frame, Update rebuilds the position from the start point and elapsed time, removes
 * the fish past the playfield margin, and times the hurt animation. A non-fatal hit plays the hurt
 * sprites for hurtDuration. A fatal hit awards score and drops and destroys the fish at once, and
 * touching the player deals damage.
 */
using UnityEngine;

public class PiranhaEnemy : MonoBehaviour
{
    [Header("Movement Settings")]
    public float crossSpeed = 0.945f;
    public float sineAmplitude = 0.3f;
    public float sineFrequency = 5f;

    [Header("Health Settings")]
    public int maxHP = 1;

    [Header("Score Settings")]
    public int scoreValue = 150;

    private Sprite[] idleSprites;
    private Sprite[] hitSprites;
    private float frameTime = 0.1f;
    /// <summary>
    /// Seconds the hurt sprites play after a non-fatal hit.
    /// </summary>
    private float hurtDuration = 0.6f;

    /// <summary>
    /// moveDir is the unit direction of travel. perpDir is that direction turned 90 degrees
    /// counterclockwise, the axis of the sideways weave.
    /// </summary>
    private Vector2 moveDir; 
    private Vector2 perpDir; 
    private Vector3 startPosition;
    private float timeAlive = 0f;

    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;

    private int currentFrame = 0;
    private float frameTimer = 0f;
    private bool isHurt = false;
    private float hurtTimer = 0f;
    private int currentHP = 0;

    private bool isDead = false;
    private bool isInitialized = false;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();

        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider == null)
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        boxCollider.size = new Vector2(0.18f, 0.18f);
        boxCollider.isTrigger = true;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null)
            rb = gameObject.AddComponent<Rigidbody2D>();
        rb.isKinematic = true;

        gameObject.tag = "Enemy";
        spriteRenderer.sortingOrder = 5;
        GameBoundaryClipMask.Register(spriteRenderer);

        HitboxVisualizer hitboxVisualizer = gameObject.AddComponent<HitboxVisualizer>();
        hitboxVisualizer.hitboxColor = Color.red;
    }

    public void Initialize(Vector3 spawnPos, Vector3 playerPos, Sprite[] idle, Sprite[] hurt)
    {
        startPosition = spawnPos;
        transform.position = spawnPos;
        idleSprites = idle;
        hitSprites = hurt;

        currentHP = maxHP;
        isDead = false;
        isHurt = false;

        timeAlive = 0f;
        currentFrame = 0;
        frameTimer = 0f;

        // 朝向玩家方向直线游动
        moveDir = ((Vector2)(playerPos - spawnPos)).normalized;
        // A spawn exactly on the player gives a zero vector, so the fish then swims left.
        if (moveDir == Vector2.zero)
            moveDir = Vector2.left; // 兜底方向
        perpDir = new Vector2(-moveDir.y, moveDir.x); // 横向摆动方向

        // 图片朝右水平，游动方向左右对倾，镜像一侧并按角度旋转
        float angle = Mathf.Atan2(moveDir.y, moveDir.x) * Mathf.Rad2Deg;
        spriteRenderer.flipX = false;
        // The sprite art faces right, and rotating it toward a leftward heading would turn it
        // upside down, so flipY mirrors it back upright.
        spriteRenderer.flipY = moveDir.x < 0f; // 朝左时镜像
        transform.rotation = Quaternion.Euler(0f, 0f, angle);

        transform.localScale = new Vector3(3.2f, 3.2f, 1f);

        if (idleSprites != null && idleSprites.Length > 0)
            spriteRenderer.sprite = idleSprites[0];

        isInitialized = true;
    }

    private void Update()
    {
        if (!isInitialized || isDead)
            return;

        timeAlive += Time.deltaTime;

        // 主方向匀速 + 横向正弦摆动
        float offset = Mathf.Sin(timeAlive * sineFrequency) * sineAmplitude;

        // The position is rebuilt from startPosition each frame rather than accumulated. After 2 s
        // with defaults, the fish is 1.89 units along moveDir, offset sideways by 0.3·sin(10),
        // about -0.16.
        Vector3 newPos = startPosition
            + (Vector3)moveDir * (crossSpeed * timeAlive)
            + (Vector3)perpDir * offset;

        transform.position = newPos;

        // 朝向跟随瞬时速度方向（加入横向摆动的影响）
        Vector2 velocity = moveDir * crossSpeed
            + perpDir * (Mathf.Cos(timeAlive * sineFrequency) * sineFrequency * sineAmplitude);
        // When velocity is almost zero, the last rotation and flip are kept rather than taken from
        // a meaningless Atan2.
        if (velocity.sqrMagnitude > 0.0001f)
        {
            spriteRenderer.flipY = velocity.x < 0f; // 朝左时镜像
            float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }

        // 出界销毁
        if (GameBoundary.Instance != null)
        {
            // Removal happens 2 units beyond any playfield edge. Without a GameBoundary, the
            // fallback box is |x| > 15 or |y| > 12.
            float margin = 2f;
            if (newPos.x < GameBoundary.Instance.LeftBound - margin ||
                newPos.x > GameBoundary.Instance.RightBound + margin ||
                newPos.y < GameBoundary.Instance.BottomBound - margin ||
                newPos.y > GameBoundary.Instance.TopBound + margin)
            {
                // Leaving the area removes the fish without score or drops.
                DestroySelf();
                return;
            }
        }
        else if (Mathf.Abs(newPos.x) > 15f || Mathf.Abs(newPos.y) > 12f)
        {
            DestroySelf();
            return;
        }

        // The hurt timer runs before UpdateAnimation, so the idle sprites resume from frame 0 in
        // the same Update that the hurt state ends.
        if (isHurt)
        {
            hurtTimer += Time.deltaTime;
            if (hurtTimer >= hurtDuration)
            {
                isHurt = false;
                currentFrame = 0;
                frameTimer = 0f;
            }
        }

        UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        Sprite[] currentSprites = isHurt ? hitSprites : idleSprites;

        if (currentSprites == null || currentSprites.Length == 0)
            return;

        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            frameTimer = 0f;
            // Both animations loop, with the modulo wrapping back to frame 0.
            currentFrame = (currentFrame + 1) % currentSprites.Length;
        }

        if (currentFrame < currentSprites.Length && currentSprites[currentFrame] != null)
        {
            spriteRenderer.sprite = currentSprites[currentFrame];
        }
    }

    public void TakeHit(int damage = 1)
    {
        if (isDead)
            return;

        currentHP -= damage;

        // A fatal hit goes straight to Die and skips the hurt state. With the default maxHP of 1,
        // every first hit is fatal.
        if (currentHP <= 0)
        {
            Die();
            return;
        }

        // A hit while already hurt restarts the hurt animation and its timer.
        isHurt = true;
        hurtTimer = 0f;
        currentFrame = 0;
        frameTimer = 0f;
    }

    public void Die()
    {
        // Set first so that Update, TakeHit and the trigger ignore the fish for the rest of this
        // frame, before Destroy takes effect at frame end.
        isDead = true;

        GameUIManager uiManager = GameUIManager.Instance;

        float scoreMultiplier = 1f;
        // The score is scoreValue times the upgrade multiplier, rounded. Drops are sized by the
        // unscaled scoreValue.
        if (UpgradeSystem.Instance != null)
            scoreMultiplier = UpgradeSystem.Instance.GetScoreBonusMultiplier();

        int finalScore = Mathf.RoundToInt(scoreValue * scoreMultiplier);
        if (uiManager != null)
            uiManager.AddScore(finalScore);

        if (RewardManager.Instance != null)
            RewardManager.Instance.OnEnemyKilled(finalScore);

        if (ComboSystem.Instance != null)
            ComboSystem.Instance.AddKill();

        if (ItemDropSystem.Instance != null)
            ItemDropSystem.Instance.SpawnItemsFromEnemy(transform.position, scoreValue);

        // EnemyManager is told on this path as well as in DestroySelf.
        if (EnemyManager.Instance != null)
            EnemyManager.Instance.OnPiranhaDestroyed(this);

        Destroy(gameObject);
    }

    private void DestroySelf()
    {
        if (EnemyManager.Instance != null)
            EnemyManager.Instance.OnPiranhaDestroyed(this);

        Destroy(gameObject);
    }

    public bool IsDead()
    {
        return isDead;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isDead)
            return;

        if (other.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();
            if (player != null && !player.IsInvincible())
                player.TakeDamage("Piranha");
        }
    }
}
