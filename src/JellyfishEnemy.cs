/*
 * Runs a jellyfish enemy that rises in pulses, alternates between a drifting phase and an attack
 * phase with a damaging electric burst, and plays death frames before removing itself. Initialize
 * must run after Awake; until it does, Update does nothing. Each full pass of the move sprites
 * switches to Attacking and shows a child burst whose trigger carries ElectricExplosionDamage, and
 * each full pass of the attack sprites switches back. Hits arrive through TakeHit, and Die awards
 * score and drops. The body is destroyed, with EnemyManager told, after the death frames or on
 * leaving the top of the playfield.
 */
using UnityEngine;

public class JellyfishEnemy : MonoBehaviour
{
    [Header("Movement Settings")]
    public float pulseUpSpeed = 4f;
    public float fallSpeed = 2.5f;
    public float repulseThreshold = -1.2f;

    [Header("Health Settings")]
    public int maxHP = 1;

    [Header("Score Settings")]
    public int scoreValue = 200;

    [Header("Animation Settings")]
    public float frameTime = 0.1f;
    /// <summary>
    /// The hit flash lasts 0.15 s and toggles visibility every 0.03 s, giving five alternating
    /// phases that start visible.
    /// </summary>
    private float flashDuration = 0.15f;
    private float flickerInterval = 0.03f;

    private Sprite[] moveSprites;
    private Sprite[] attackSprites;
    private Sprite[] dieSprites;
    private Sprite[] electricExplosionSprites;
    private JellyfishState currentState = JellyfishState.Moving;
    private int currentHP;
    private bool isInitialized = false;
    private SpriteRenderer spriteRenderer;
    private int currentFrame = 0;
    private float frameTimer = 0f;

    private GameObject explosionObj;
    private SpriteRenderer explosionRenderer;
    private CircleCollider2D explosionCollider;
    private int explosionFrame = 0;
    private float explosionFrameTimer = 0f;
    /// <summary>
    /// Seconds per burst frame. Initialize rescales it so one full burst loop matches one pass of
    /// the attack sprites.
    /// </summary>
    private float explosionFrameTime = 0.1f;

    private float timeAlive = 0f;
    private float velocityY = 0f;

    private float flashTimer = 0f;
    private bool isFlashing = false;

    private BoxCollider2D boxCollider;

    public enum JellyfishState
    {
        Moving,
        Attacking,
        Death
    }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();

        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider == null)
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        // A trigger collider plus a kinematic Rigidbody2D lets the body receive 2D trigger
        // contacts without being pushed by physics.
        boxCollider.size = new Vector2(0.2f, 0.25f);
        boxCollider.isTrigger = true;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null)
            rb = gameObject.AddComponent<Rigidbody2D>();
        rb.isKinematic = true;

        gameObject.tag = "Enemy";
        spriteRenderer.sortingOrder = 5;
        GameBoundaryClipMask.Register(spriteRenderer);

        HitboxVisualizer hitboxVisualizer = gameObject.AddComponent<HitboxVisualizer>();
        hitboxVisualizer.hitboxColor = Color.cyan;
    }

    public void Initialize(Sprite[] move, Sprite[] attack, Sprite[] die, Sprite[] electricExplosion, Vector3 spawnPos)
    {
        moveSprites = move;
        attackSprites = attack;
        dieSprites = die;
        electricExplosionSprites = electricExplosion;

        transform.position = spawnPos;
        transform.localScale = new Vector3(3.6f, 3.6f, 1f);

        currentHP = maxHP;
        currentState = JellyfishState.Moving;
        currentFrame = 0;
        frameTimer = 0f;
        timeAlive = 0f;
        // Each life starts on an upward pulse.
        velocityY = pulseUpSpeed;

        // Example: 6 attack sprites at 0.1 s make a 0.6 s attack, so 4 burst sprites get 0.15 s
        // each. With a null attack array, the default of 0.1 s stays.
        if (electricExplosionSprites != null && electricExplosionSprites.Length > 0 && attackSprites != null)
        {
            float attackDuration = attackSprites.Length * frameTime;
            explosionFrameTime = attackDuration / electricExplosionSprites.Length;
        }

        if (moveSprites != null && moveSprites.Length > 0)
            spriteRenderer.sprite = moveSprites[0];

        CreateExplosionChild();

        isInitialized = true;
    }

    private void CreateExplosionChild()
    {
        explosionObj = new GameObject("ElectricExplosion");
        // As a child, the burst follows the jellyfish and inherits its 3.6 scale. The 1.6 here and
        // the 0.15 radius therefore give a world radius of about 0.86.
        explosionObj.transform.SetParent(transform);
        explosionObj.transform.localPosition = Vector3.zero;
        explosionObj.transform.localScale = Vector3.one * 1.6f;

        explosionRenderer = explosionObj.AddComponent<SpriteRenderer>();
        // One order below the body, so the burst draws behind it.
        explosionRenderer.sortingOrder = spriteRenderer.sortingOrder - 1;
        GameBoundaryClipMask.Register(explosionRenderer);

        explosionCollider = explosionObj.AddComponent<CircleCollider2D>();
        explosionCollider.radius = 0.15f;
        explosionCollider.isTrigger = true;

        Rigidbody2D explosionRb = explosionObj.AddComponent<Rigidbody2D>();
        explosionRb.isKinematic = true;

        // The burst does not carry the Enemy tag that Awake sets on the body.
        explosionObj.tag = "Untagged";

        // 伤害组件需要响应触发器事件
        ElectricExplosionDamage damage = explosionObj.AddComponent<ElectricExplosionDamage>();
        damage.owner = this;

        // The burst stays hidden until StartAttacking. An inactive object raises no trigger
        // events, so the burst only hurts during attacks.
        explosionObj.SetActive(false);
    }

    private void Update()
    {
        if (!isInitialized)
            return;

        // The flash is updated before the death check, so a flash started by the killing hit keeps
        // running through the death frames.
        UpdateFlash();

        if (currentState == JellyfishState.Death)
        {
            UpdateDeathAnimation();
            return;
        }

        // 呼吸运动：velocityY 减去下沉后重置为上浮
        timeAlive += Time.deltaTime;
        velocityY -= fallSpeed * Time.deltaTime;

        // Example with defaults: velocity falls from 4 at 2.5 per second and resets on reaching
        // -1.2, so one rise-and-sink cycle lasts about 2.08 s. The average velocity is about 1.4
        // upward, so the jellyfish climbs overall.
        if (velocityY <= repulseThreshold)
        {
            velocityY = pulseUpSpeed;
        }

        // 直接竖直移动
        float newY = transform.position.y + velocityY * Time.deltaTime;
        // Z is forced to 0 on every move.
        transform.position = new Vector3(transform.position.x, newY, 0f);

        // 出界销毁
        if (IsOutOfBounds())
        {
            // Leaving the top removes the jellyfish without calling Die, so it gives no score and
            // no drops.
            DestroySelf();
            return;
        }

        UpdateStateAnimation();
    }

    private void UpdateStateAnimation()
    {
        // The array is chosen before any state switch below. On the frame a phase ends, the old
        // array's first sprite is drawn, and the new phase's sprites start on the next Update.
        Sprite[] currentSprites = (currentState == JellyfishState.Moving) ? moveSprites : attackSprites;

        if (currentSprites == null || currentSprites.Length == 0)
            return;

        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            // Resetting to zero instead of subtracting frameTime drops any leftover time, so at
            // low frame rates each frame lasts somewhat longer than frameTime.
            frameTimer = 0f;
            currentFrame++;

            if (currentFrame >= currentSprites.Length)
            {
                currentFrame = 0;
                if (currentState == JellyfishState.Moving)
                    StartAttacking();
                else
                    StopAttacking();
            }
        }

        if (currentFrame < currentSprites.Length && currentSprites[currentFrame] != null)
        {
            spriteRenderer.sprite = currentSprites[currentFrame];
        }

        if (currentState == JellyfishState.Attacking && explosionObj.activeSelf)
        {
            UpdateExplosionAnimation();
        }
    }

    private void StartAttacking()
    {
        currentState = JellyfishState.Attacking;
        currentFrame = 0;
        frameTimer = 0f;
        explosionFrame = 0;
        explosionFrameTimer = 0f;
        explosionObj.SetActive(true);
        // The burst restarts from its first sprite on each attack.
        if (electricExplosionSprites != null && electricExplosionSprites.Length > 0)
            explosionRenderer.sprite = electricExplosionSprites[0];
    }

    private void StopAttacking()
    {
        currentState = JellyfishState.Moving;
        currentFrame = 0;
        frameTimer = 0f;
        explosionObj.SetActive(false);
    }

    private void UpdateExplosionAnimation()
    {
        if (electricExplosionSprites == null || electricExplosionSprites.Length == 0)
            return;

        explosionFrameTimer += Time.deltaTime;
        if (explosionFrameTimer >= explosionFrameTime)
        {
            explosionFrameTimer = 0f;
            explosionFrame++;

            // Unlike the body animation, the burst loops on its own clock and never changes the
            // state.
            if (explosionFrame >= electricExplosionSprites.Length)
                explosionFrame = 0;

            if (explosionFrame < electricExplosionSprites.Length && electricExplosionSprites[explosionFrame] != null)
            {
                explosionRenderer.sprite = electricExplosionSprites[explosionFrame];
            }
        }
    }

    private void UpdateDeathAnimation()
    {
        // With no death sprites, the body is removed at once.
        if (dieSprites == null || dieSprites.Length == 0)
        {
            DestroySelf();
            return;
        }

        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            frameTimer = 0f;
            currentFrame++;
            // The last death sprite stays up for a full frameTime before removal, so n sprites
            // last about n × frameTime.
            if (currentFrame >= dieSprites.Length)
            {
                DestroySelf();
                return;
            }
            if (currentFrame < dieSprites.Length && dieSprites[currentFrame] != null)
            {
                spriteRenderer.sprite = dieSprites[currentFrame];
            }
        }
    }

    private void StartFlash()
    {
        isFlashing = true;
        flashTimer = 0f;
    }

    private void UpdateFlash()
    {
        if (!isFlashing)
            return;

        flashTimer += Time.deltaTime;
        if (flashTimer >= flashDuration)
        {
            isFlashing = false;
            // Visibility is restored at the end, so the flash never leaves the sprite hidden.
            spriteRenderer.enabled = true;
            return;
        }
        // Example: at a flashTimer of 0.04 the cycle is 1, which is odd, so the sprite is hidden;
        // at 0.07 the cycle is 2 and the sprite is visible again.
        int cycle = (int)(flashTimer / flickerInterval);
        spriteRenderer.enabled = (cycle % 2 == 0);
    }

    public void TakeHit(int damage = 1)
    {
        // Hits after death are ignored. A killing hit still starts the flash.
        if (currentState == JellyfishState.Death)
            return;

        currentHP -= damage;
        StartFlash();

        if (currentHP <= 0)
            Die();
    }

    public void Die()
    {
        // The object stays alive here; Update then plays the death frames, and DestroySelf removes
        // it.
        currentState = JellyfishState.Death;
        currentFrame = 0;
        frameTimer = 0f;

        // Disabling the body collider stops further trigger hits. The burst is hidden too, so a
        // dying jellyfish can't hurt the player.
        BoxCollider2D col = GetComponent<BoxCollider2D>();
        if (col != null)
            col.enabled = false;

        if (explosionObj != null)
            explosionObj.SetActive(false);

        if (dieSprites != null && dieSprites.Length > 0)
            spriteRenderer.sprite = dieSprites[0];

        GameUIManager uiManager = GameUIManager.Instance;

        float scoreMultiplier = 1f;
        // The score is scoreValue times the upgrade multiplier, rounded; for example, 200 at 1.25
        // gives 250.
        if (UpgradeSystem.Instance != null)
            scoreMultiplier*= UpgradeSystem.Instance.GetScoreBonusMultiplier(); 

        int finalScore = Mathf.RoundToInt(scoreValue*scoreMultiplier);
        if (uiManager != null)
            uiManager.AddScore(finalScore);

        if (RewardManager.Instance != null)
            RewardManager.Instance.OnEnemyKilled(finalScore);

        if (ComboSystem.Instance != null)
            ComboSystem.Instance.AddKill();

        // Drops are sized by the unscaled scoreValue, not by finalScore.
        if (ItemDropSystem.Instance != null)
            ItemDropSystem.Instance.SpawnItemsFromEnemy(transform.position, scoreValue);
    }


    private bool IsOutOfBounds()
    {
        // 出界上限为上边界 +1
        if (GameBoundary.Instance != null)
            return transform.position.y > GameBoundary.Instance.TopBound + 1f;

        // Without a GameBoundary, the fish is removed above y 10.
        return transform.position.y > 10f;
    }

    private void DestroySelf()
    {
        // Both removal paths, leaving the top and finishing the death frames, go through here, so
        // EnemyManager hears of the removal before the object is destroyed.
        if (EnemyManager.Instance != null)
            EnemyManager.Instance.OnJellyfishDestroyed(this);

        Destroy(gameObject);
    }

    public bool IsDead()
    {
        return currentState == JellyfishState.Death;
    }

    public JellyfishState GetState()
    {
        return currentState;
    }
}
