/*
 * Drives a boss that slides in from the right, patrols up and down and fires a six-shot fan of
 * projectiles every few seconds, together with the projectile component it spawns. Update
 * dispatches on the state field: Entering moves left until targetX, Patrolling and Hit bounce
 * between vertical bounds and count down patternTimer, and LaunchAttack switches to Attacking and
 * runs a coroutine that fires mid-animation and then returns to Patrolling through EndAttack.
 * TakeHit, reached from player bullets in OnTriggerEnter2D, lowers currentHP and either flickers
 * or runs Die, which disables both colliders and plays a coroutine that fades out before
 * destroying the object.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 蠍子 Boss
/// 進場方式：從畫面右方滑入，到定點後上下巡邏
/// [0] Venom Shot：毒液射擊，朝玩家方向扇形發射 6 發毒液
/// </summary>
public class ScorpionBoss : BaseBoss
{
    /// <summary>
    /// Attacking has no case in the Update switch, so the boss holds its position while an attack
    /// runs; Entering and Death both block damage and contact hits.
    /// </summary>
    public enum ScorpionState { Entering, Patrolling, Attacking, Hit, Death }

    [Header("Sprites (baked by CreateScorpionBossPrefab editor tool)")]
    public Sprite[] idleSprites;
    public Sprite[] moveSprites;
    public Sprite[] attackSprites;
    public Sprite[] fxSprites;
    public Sprite[] venomBulletSprites;

    [Header("Boss Config")]
    public int   maxHP             = 120;
    public float patternInterval   = 3.5f;
    public float patrolSpeed       = 2f;

    public float bossScale         = 4.5f;
    public float enterSpeed        = 2.5f;
    public float targetX           = 2.5f;
    /// <summary>
    /// Multiplies the sprite bounds before RefitCollider splits them into body and tail boxes.
    /// </summary>
    public float colliderScaleVal  = 0.55f;   // fraction of sprite bounds for collider

    [Header("Patrol Bounds (fallback when GameBoundary unavailable)")]
    public float patrolTop    =  3.5f;
    public float patrolBottom = -3.5f;

    private int           currentHP;
    private ScorpionState state;
    private SpriteRenderer sr;
    private Sprite[]      purpleExplosionSprites;
    /// <summary>
    /// Two trigger boxes on one object: the body reuses an existing BoxCollider2D if one is
    /// present, and the tail is always added fresh in Awake.
    /// </summary>
    private BoxCollider2D bcBody, bcTail;
    private float         patrolDir     = 1f;
    private float         patternTimer  = 0f;
    /// <summary>
    /// Stops UpdatePatrolling from advancing patternTimer while the venom coroutine is running.
    /// </summary>
    private bool          attackInProgress = false;
    private Coroutine     attackCoroutine;
    private Sprite[]      currentAnim;
    private int           animFrame     = 0;
    private float         animTimer     = 0f;
    private const float   FRAME_TIME    = 0.12f;

    // ── Lifecycle ──────────────────────────────────────────────────────────────

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        if (sr == null) sr = gameObject.AddComponent<SpriteRenderer>();
        sr.sortingOrder = 10;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;

        bcBody = GetComponent<BoxCollider2D>();
        if (bcBody == null) bcBody = gameObject.AddComponent<BoxCollider2D>();
        bcBody.isTrigger = true;

        // A second AddComponent on the same object is allowed in Unity, which is what keeps bcTail
        // separate from bcBody.
        bcTail = gameObject.AddComponent<BoxCollider2D>();
        bcTail.isTrigger = true;
        gameObject.tag = "Enemy";

        // Set again in Start and in ConfigureForStage, so a stage configuration applied between
        // Awake and Start keeps its HP.
        currentHP = maxHP;
        GameBoundaryClipMask.Register(sr);

        HitboxVisualizer viz = gameObject.AddComponent<HitboxVisualizer>();
        viz.hitboxColor = new Color(0.9f, 0.5f, 0.1f, 0.8f);

        // Prefer baked sprite; fall back to placeholder
        if (idleSprites != null && idleSprites.Length > 0)
        {
            sr.sprite  = idleSprites[0];
            currentAnim = idleSprites;
        }
        else
        {
            ApplyPlaceholderSprite();
        }
    }

    private void Start()
    {
        currentHP = maxHP;
        // Applies bossScale, which may have been replaced by ConfigureForStage after Awake.
        transform.localScale = Vector3.one * bossScale;
        state = ScorpionState.Entering;
        // Fitted here against the idle sprite and again on reaching the arena against the first
        // move sprite.
        RefitCollider();
    }

    private void ApplyPlaceholderSprite()
    {
        Texture2D tex = new Texture2D(4, 4);
        Color orange  = new Color(0.9f, 0.5f, 0.1f, 1f);
        Color[] pix   = new Color[16];
        for (int i = 0; i < 16; i++) pix[i] = orange;
        tex.SetPixels(pix); tex.Apply();
        // The 4x4 texture at 1 pixel per unit gives a 4-unit square before bossScale is applied.
        sr.sprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.one * 0.5f, 1f);
        Debug.LogWarning("[ScorpionBoss] Sprites not found in Resources/BossSprites/Scorpion/ — showing placeholder.");
    }

    // ── Update ─────────────────────────────────────────────────────────────────

    private void Update()
    {
        switch (state)
        {
            case ScorpionState.Entering:    UpdateEntering();    break;
            case ScorpionState.Patrolling:
            case ScorpionState.Hit:         UpdatePatrolling();  break;
        }
        UpdateAnimation();
    }

    private void UpdateEntering()
    {
        // No bound other than targetX stops this, so a boss spawned left of targetX snaps there on
        // its first frame.
        transform.position += Vector3.left * enterSpeed * Time.deltaTime;
        if (transform.position.x <= targetX)
        {
            // Y is forced to 0, so the vertical spawn position is discarded and patrolling always
            // starts from the centre line.
            transform.position = new Vector3(targetX, 0f, 0f);
            state = ScorpionState.Patrolling;
            SetAnim(moveSprites);
            RefitCollider();
            Debug.Log("ScorpionBoss: Entered arena, now patrolling.");
        }
    }

    private void UpdatePatrolling()
    {
        transform.position += Vector3.up * patrolDir * patrolSpeed * Time.deltaTime;
        // With a boundary TopBound of 5 the boss turns at 4.5; without one it turns at patrolTop.
        float top    = GameBoundary.Instance != null ? GameBoundary.Instance.TopBound    - 0.5f : patrolTop;
        float bottom = GameBoundary.Instance != null ? GameBoundary.Instance.BottomBound + 0.5f : patrolBottom;
        if (transform.position.y >= top)
        {
            // Clamping to the limit before flipping patrolDir keeps a large deltaTime from
            // carrying the boss past the bound.
            transform.position = new Vector3(transform.position.x, top, 0f);
            patrolDir = -1f;
        }
        else if (transform.position.y <= bottom)
        {
            transform.position = new Vector3(transform.position.x, bottom, 0f);
            patrolDir = 1f;
        }

        // Hit shares this movement but never advances the timer, so only Patrolling can start an
        // attack.
        if (state == ScorpionState.Patrolling && !attackInProgress)
        {
            patternTimer += Time.deltaTime;
            if (patternTimer >= patternInterval)
            {
                patternTimer = 0f;
                LaunchAttack();
            }
        }
    }

    // ── Attack ─────────────────────────────────────────────────────────────────

    private void LaunchAttack()
    {
        if (state == ScorpionState.Death) return;
        attackInProgress = true;
        state            = ScorpionState.Attacking;
        // The handle is kept so Die can stop the coroutine before it fires or calls EndAttack.
        attackCoroutine  = StartCoroutine(AttackVenomShot());
    }

    private IEnumerator AttackVenomShot()
    {
        Debug.Log("ScorpionBoss: [Pattern 0] Venom Shot!");

        SetAnim(attackSprites);
        // Use attackSprites frame count for timing if available
        int   frameCount  = (attackSprites != null && attackSprites.Length > 0) ? attackSprites.Length : 6;
        // With six attack frames at 0.12 s the animation lasts 0.72 s; shots leave at 0.432 s and
        // EndAttack follows 0.388 s later, about 0.82 s in total.
        float totalDur    = frameCount * FRAME_TIME;

        // Fire at 60% into animation (attack wind-up)
        yield return new WaitForSeconds(totalDur * 0.6f);

        // Guards against the boss dying during the wind-up; Die also stops this coroutine, so this
        // check is a second layer.
        if (state != ScorpionState.Death)
            FireVenomShots();

        yield return new WaitForSeconds(totalDur * 0.4f + 0.1f);
        EndAttack();
    }

    private void FireVenomShots()
    {
        const int   bulletCount = 6;
        const float totalArc    = 100f;
        GameObject  playerObj   = GameObject.FindWithTag("Player");
        Vector3     playerPos   = playerObj != null
                                  ? playerObj.transform.position
                                  : transform.position + Vector3.left * 5f;
        // With no Player-tagged object the fan aims straight left, since the fallback target is 5
        // units to the left.
        Vector3 aimDir = (playerPos - transform.position).normalized;

        // Six shots over 100 degrees gives a 20-degree step starting at -50, so the angles are
        // -50, -30, -10, 10, 30 and 50 about the aim direction.
        float step  = totalArc / (bulletCount - 1);
        float first = -(totalArc / 2f);
        for (int i = 0; i < bulletCount; i++)
        {
            float angle    = first + i * step;
            Vector3 dir    = Quaternion.Euler(0f, 0f, angle) * aimDir;
            SpawnVenomProjectile(transform.position, dir, 4f);
        }
    }

    private void SpawnVenomProjectile(Vector3 pos, Vector3 dir, float speed)
    {
        GameObject p = new GameObject("ScorpionVenom") { tag = "EnemyBullet" };
        p.transform.position   = pos;
        // The collider radius set below is in local units, so it is multiplied by this scale of 6;
        // the fallback radius of 0.08 becomes 0.48 world units.
        p.transform.localScale = Vector3.one * 6f;

        float zAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        // Subtracting 90 points the sprite's up axis along the travel direction; a shot heading
        // left (atan2 gives 180) ends up rotated 90 degrees.
        p.transform.rotation = Quaternion.Euler(0f, 0f, zAngle - 90f);

        SpriteRenderer psr = p.AddComponent<SpriteRenderer>();
        psr.sortingOrder = 6;
        Sprite[] bulletSp = GetPurpleExplosionSprites();
        if (bulletSp != null && bulletSp.Length > 0)
            psr.sprite = bulletSp[0];

        Rigidbody2D rb = p.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;

        CircleCollider2D col = p.AddComponent<CircleCollider2D>();
        col.isTrigger = true;
        if (bulletSp != null && bulletSp.Length > 0 && bulletSp[0] != null)
            col.radius = Mathf.Max(bulletSp[0].bounds.extents.x,
                                   bulletSp[0].bounds.extents.y) * 0.8f;
        else
            col.radius = 0.08f;

        ScorpionVenomProjectile proj = p.AddComponent<ScorpionVenomProjectile>();
        // The whole purple frame array is passed so the projectile can cycle it at the boss's
        // frame rate.
        proj.Init(dir * speed, bulletSp, FRAME_TIME);
    }

    private Sprite[] GetPurpleExplosionSprites()
    {
        if (purpleExplosionSprites != null && purpleExplosionSprites.Length > 0)
            return purpleExplosionSprites;

        // Loaded once and cached in purpleExplosionSprites; a failed load leaves the cache null
        // and retries on the next shot.
        Sprite[] loaded = Resources.LoadAll<Sprite>("ShootingTextures/ExplosionEffect_Purple");
        if (loaded != null && loaded.Length > 0)
        {
            // Sorting by name fixes the frame order regardless of the order LoadAll returns.
            System.Array.Sort(loaded, (a, b) => a.name.CompareTo(b.name));
            purpleExplosionSprites = loaded;
        }

        return purpleExplosionSprites;
    }

    private void EndAttack()
    {
        attackInProgress = false;
        // Resetting here means the next attack waits a full patternInterval measured from the end
        // of this one.
        patternTimer     = 0f;
        if (state != ScorpionState.Death)
        {
            state = ScorpionState.Patrolling;
            SetAnim(moveSprites);
        }
    }

    // ── Animation ──────────────────────────────────────────────────────────────

    private void SetAnim(Sprite[] sprites)
    {
        // A null or empty array leaves the current animation running, for example when moveSprites
        // was never baked.
        if (sprites == null || sprites.Length == 0) return;
        currentAnim = sprites;
        animFrame   = 0;
        animTimer   = 0f;
        if (sr != null) sr.sprite = sprites[0];
    }

    private void UpdateAnimation()
    {
        if (currentAnim == null || currentAnim.Length == 0 || sr == null) return;
        animTimer += Time.deltaTime;
        if (animTimer >= FRAME_TIME)
        {
            // The leftover time past FRAME_TIME is dropped, so frames run slightly slower than one
            // per 0.12 s at low frame rates.
            animTimer = 0f;
            animFrame = (animFrame + 1) % currentAnim.Length;
        }
        if (animFrame < currentAnim.Length && currentAnim[animFrame] != null)
            sr.sprite = currentAnim[animFrame];
    }

    // ── Hit / Death ────────────────────────────────────────────────────────────

    public override void TakeHit(int damage = 1)
    {
        // Damage is rejected until the boss reaches targetX, and after death so Die cannot run
        // twice.
        if (state == ScorpionState.Death || state == ScorpionState.Entering) return;
        currentHP -= damage;
        Debug.Log($"ScorpionBoss HP: {currentHP}/{maxHP}");

        // Any damage that takes HP to zero or below kills; there is no lower clamp, so currentHP
        // can show negative in the log.
        if (currentHP <= 0) Die();
        else StartCoroutine(FlickerEffect());
    }

    private void Die()
    {
        state = ScorpionState.Death;
        bcBody.enabled = false;
        bcTail.enabled = false;
        // Stopping the attack prevents EndAttack from switching the state back to Patrolling after
        // death.
        if (attackCoroutine != null) StopCoroutine(attackCoroutine);

        if (RewardManager.Instance != null) RewardManager.Instance.OnBossKilled();
        if (ItemDropSystem.Instance != null) ItemDropSystem.Instance.SpawnItemsFromBoss(transform.position);
        Debug.Log("ScorpionBoss: Defeated!");
        StartCoroutine(DeathSequence());
    }

    private IEnumerator DeathSequence()
    {
        // Waits for the pre-death explosion coroutine to finish before the blink starts.
        yield return StartCoroutine(PlayPreDeathExplosions());
        float elapsed = 0f;
        while (elapsed < 1.5f)
        {
            // Sin(elapsed × 20) changes sign about every 0.157 s, giving an orange/faint blink for
            // 1.5 s.
            bool vis = Mathf.Sin(elapsed * 20f) > 0f;
            sr.color = vis ? new Color(1f, 0.7f, 0.2f, 1f)
                           : new Color(1f, 1f, 1f, 0.15f);
            elapsed += Time.deltaTime;
            yield return null;
        }
        elapsed = 0f;
        while (elapsed < 0.5f)
        {
            // Alpha falls linearly from 1 to 0 over 0.5 s before OnBossDefeated is raised and the
            // object destroyed.
            sr.color = new Color(1f, 0.8f, 0.3f, 1f - elapsed / 0.5f);
            elapsed += Time.deltaTime;
            yield return null;
        }
        OnBossDefeated?.Invoke();
        Destroy(gameObject);
    }

    private IEnumerator FlickerEffect()
    {
        for (int i = 0; i < 3; i++)
        {
            // Three cycles of 0.05 s tinted and 0.05 s white, about 0.3 s in all; the final
            // assignment leaves the sprite white.
            sr.color = new Color(1f, 0.5f, 0.1f, 0.35f);
            yield return new WaitForSeconds(0.05f);
            sr.color = Color.white;
            yield return new WaitForSeconds(0.05f);
        }
        sr.color = Color.white;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (state == ScorpionState.Death || state == ScorpionState.Entering) return;
        if (other.CompareTag("Player"))
        {
            PlayerController p = other.GetComponent<PlayerController>();
            // Contact damage is reported under the boss's name and skipped while the player is
            // invincible.
            if (p != null && !p.IsInvincible()) p.TakeDamage(GetBossName());
        }
        else if (other.CompareTag("PlayerBullet"))
        {
            // Damage follows the player's current weapon level, or 1 when PlayerFireSystem is
            // absent; the bullet is not destroyed here.
            int dmg = PlayerFireSystem.Instance != null
                      ? PlayerFireSystem.Instance.GetCurrentDamage() : 1;
            TakeHit(dmg);
        }
    }

    private void RefitCollider()
    {
        if (sr == null || sr.sprite == null || bcBody == null || bcTail == null) return;
        // For a 2×2 sprite at 0.55, b is 1.1×1.1, giving a body box of 0.825×0.462 offset (-0.055,
        // -0.088) and a tail box of 0.275×0.715 offset (0.33, 0.132), all in local space before
        // bossScale.
        Vector2 b = sr.sprite.bounds.size * colliderScaleVal;
        // Body: wide rectangle around the body; tail: narrow rectangle on the right side
        bcBody.size   = new Vector2(b.x * 0.75f, b.y * 0.42f);
        bcBody.offset = new Vector2(-b.x * 0.05f, -b.y * 0.08f);
        bcTail.size   = new Vector2(b.x * 0.25f, b.y * 0.65f);
        bcTail.offset = new Vector2(b.x * 0.30f,  b.y * 0.12f);
    }

    // ── BaseBoss interface ─────────────────────────────────────────────────────

    public override void ConfigureForStage(int hp, float rate, float hSpeed, float hRange, float scale, float eSpeed, float patInterval)
    {
        maxHP           = hp;
        currentHP       = hp;
        patrolSpeed     = hSpeed;
        // The range becomes symmetric limits of ±hRange; they apply only when GameBoundary is
        // missing.
        patrolTop       =  hRange;
        patrolBottom    = -hRange;
        bossScale       = scale;
        enterSpeed      = eSpeed;
        patternInterval = patInterval;
        // Applied immediately as well as in Start, so the scale is correct even if this runs after
        // Start.
        transform.localScale = Vector3.one * scale;
    }

    /// <summary>
    /// Refits at once, so the new fraction applies to whichever sprite is currently shown.
    /// </summary>
    public override void  SetColliderScale(float scale) { colliderScaleVal = scale; RefitCollider(); }
    public override int   GetCurrentHP() => currentHP;
    public override int   GetMaxHP()     => maxHP;
    public override string GetBossName() => "Scorpion";

    public override bool IsHittable()
    {
        return state != ScorpionState.Death && state != ScorpionState.Entering;
    }

    /// <summary>
    /// Returns null when no idle sprites were baked, even though a placeholder is displayed.
    /// </summary>
    public override Sprite GetIdleSprite()
    {
        if (idleSprites == null || idleSprites.Length == 0) return null;
        return idleSprites[0];
    }
}

/// <summary>
/// Scorpion venom projectile: animates using purple explosion frames, 
/// moves straight, destroys on boundary or player hit.
/// </summary>
public class ScorpionVenomProjectile : MonoBehaviour
{
    private Vector3   velocity;
    private Sprite[]  sprites;
    private float     frameTime;
    private int       frame      = 0;
    private float     frameTimer = 0f;
    private SpriteRenderer sr;
    /// <summary>
    /// Gates OnTriggerEnter2D for 0.05 s after Init, so a projectile spawned overlapping the player
    /// does not hit on its first contact.
    /// </summary>
    private bool      hitEnabled = false;

    /// <summary>
    /// Must be called right after the components are added; until then velocity is zero and the
    /// projectile does not move.
    /// </summary>
    public void Init(Vector3 vel, Sprite[] spr, float ft)
    {
        velocity  = vel;
        sprites   = spr;
        frameTime = ft;
        sr        = GetComponent<SpriteRenderer>();
        StartCoroutine(EnableHitAfterDelay());
    }

    private IEnumerator EnableHitAfterDelay()
    {
        yield return new WaitForSeconds(0.05f);
        hitEnabled = true;
    }

    private void Update()
    {
        transform.position += velocity * Time.deltaTime;

        // Animate
        if (sprites != null && sprites.Length > 0)
        {
            frameTimer += Time.deltaTime;
            if (frameTimer >= frameTime)
            {
                frameTimer = 0f;
                frame      = (frame + 1) % sprites.Length;
                if (sr != null && frame < sprites.Length)
                    sr.sprite = sprites[frame];
            }
        }

        // Boundary check
        if (IsOutOfBounds()) Destroy(gameObject);
    }

    private bool IsOutOfBounds()
    {
        Vector3 pos = transform.position;
        if (GameBoundary.Instance != null)
        {
            // A 2-unit margin lets projectiles leave the visible area fully before they are
            // removed.
            float m = 2f;
            return pos.x < GameBoundary.Instance.LeftBound   - m ||
                   pos.x > GameBoundary.Instance.RightBound  + m ||
                   pos.y < GameBoundary.Instance.BottomBound - m ||
                   pos.y > GameBoundary.Instance.TopBound    + m;
        }
        // Fixed box of ±15 by ±12 used when no GameBoundary exists.
        return pos.x < -15f || pos.x > 15f || pos.y < -12f || pos.y > 12f;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!hitEnabled) return;
        if (other.CompareTag("Player"))
        {
            PlayerController p = other.GetComponent<PlayerController>();
            if (p != null && !p.IsInvincible()) p.TakeDamage("Scorpion (Bullet)");
            // Only the player consumes a projectile; it is destroyed even when invincibility
            // blocked the damage.
            Destroy(gameObject);
        }
    }
}
