/*
 * Drives a boss enemy through a state machine. It descends to targetY, patrols left and right
 * between fixed bounds, and every patternChangeInterval seconds launches the next of four attack
 * coroutines in a fixed rotation. Each attack sets attackInProgress, may switch the state to the
 * slide phases, and finishes by calling EndAttack, which returns the boss to Patrolling and
 * restarts the pattern timer. Update moves the boss by state and calls a shared sprite animation
 * every frame, with a shorter frame time during slide states. Player bullets deal damage through
 * OnTriggerEnter2D and TakeHit; at zero HP the running attack is stopped, wall bars are removed
 * and a death sequence plays before the object is destroyed.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Frozen Penguin Boss — 5 SpriteSheets
///
/// Spawn: enters from top, centers.
/// Patrol: moves left-right at boss height.
/// Attack 1 — Ice Dash Slam:   renders Slide Start/Loop/End while zooming across the arena.
/// Attack 2 — Blizzard Wall:   spawns ice wall bars just below the boss with a random gap the player must pass through.
/// Attack 3 — Ice Slide:       slides across the arena, firing downward bullet spreads.
/// Attack 4 — Icicle Rain:     rises, then drops rows of icicles straight down in waves.
/// Boss never leaves the play area.
/// </summary>
public class PenguinBoss : BaseBoss
{
    [Header("Boss Config")]
    public int maxHP = 180;
    public float fireRate = 0.25f;
    public float horizontalSpeed = 2.5f;
    public float horizontalRange = 3.5f;
    public float enterSpeed = 2f;
    public float targetY = 3f;
    public float bossScale = 3.9f;
    /// <summary>
    /// Seconds of free patrolling that must build up before the next attack; EndAttack zeroes the
    /// timer, so the full interval is waited again after every attack.
    /// </summary>
    public float patternChangeInterval = 2.5f;  // Very fast attack switching!
    /// <summary>
    /// Fraction of the current sprite's bounds that RefitCollider uses for the box collider;
    /// SetColliderScale changes it.
    /// </summary>
    private float colliderScale = 0.6f;

    [Header("Idle (Row 0 of Idle sheet, 4 frames)")]
    public Sprite[] idleSprites;

    [Header("Move Sprites")]
    public Sprite[] moveFrontSprites;
    public Sprite[] moveLeftSprites;
    public Sprite[] moveRightSprites;

    [Header("Slide Start Sprites")]
    public Sprite[] slideStartLeftSprites;
    public Sprite[] slideStartRightSprites;

    [Header("Slide Loop Sprites")]
    public Sprite[] slideLoopLeftSprites;
    public Sprite[] slideLoopRightSprites;

    [Header("Slide End Sprites")]
    public Sprite[] slideEndLeftSprites;
    public Sprite[] slideEndRightSprites;

    // ---- Private state ----
    private int currentHP;
    /// <summary>
    /// Entering and Death make the boss ignore hits and contact; Update moves the boss itself only
    /// in Entering, Patrolling and Hit, and attack coroutines move it in the slide states.
    /// </summary>
    private PenguinState state = PenguinState.Entering;

    private SpriteRenderer sr;
    private BoxCollider2D bc;
    private Vector3 startPos;
    /// <summary>
    /// +1 moves right and -1 moves left; it flips at the patrol bounds, and the dash and slide
    /// attacks reset it before patrolling resumes.
    /// </summary>
    private float horizontalDir = 1f;

    // Animation
    private Sprite[] currentAnimSprites;
    private int animFrame = 0;
    private float animTimer = 0f;
    private const float FRAME_TIME = 0.10f;
    /// <summary>
    /// Seconds per frame during slide states, so a 6-frame slide phase lasts 6 × 0.07 = 0.42 s,
    /// against 0.6 s at FRAME_TIME.
    /// </summary>
    private const float SLIDE_FRAME_TIME = 0.07f;

    // Pattern
    private float patternTimer = 0f;
    /// <summary>
    /// Counts launched attacks; taking it modulo 4 gives the repeating order Dash Slam, Blizzard
    /// Wall, Ice Slide, Icicle Rain.
    /// </summary>
    private int attackIndex = 0;
    /// <summary>
    /// True from LaunchNextAttack until EndAttack; while set, UpdatePatrolling returns at once, so
    /// patrol movement and the pattern timer both stop.
    /// </summary>
    private bool attackInProgress = false;
    /// <summary>
    /// Kept so Die can stop the running attack coroutine.
    /// </summary>
    private Coroutine currentAttackCoroutine;

    // ---- Direct movement bounds ----
    private const float SLIDE_SPEED = 9f;
    private const float SLIDE_LEFT_BOUND = -3f;
    private const float SLIDE_RIGHT_BOUND = 3f;
    private const float PATROL_LEFT  = -3f;
    private const float PATROL_RIGHT =  3f;
    /// <summary>
    /// Upper height limit for random dash rows and for the icicle rise.
    /// </summary>
    private const float PATROL_TOP   =  4.5f;
    // ---- Cache white pixel for walls ----
    private static Sprite cachedWhitePixel;

    public enum PenguinState
    {
        Entering,
        Patrolling,
        AttackSlideStart,
        AttackSlideLoop,
        AttackSlideEnd,
        Hit,
        Death
    }

    // ======================================================
    // INIT
    // ======================================================

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        if (sr == null) sr = gameObject.AddComponent<SpriteRenderer>();
        sr.sortingOrder = 5;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody2D>();
        // Kinematic, because the position is set directly every frame and physics must not push
        // the boss.
        rb.bodyType = RigidbodyType2D.Kinematic;

        bc = GetComponent<BoxCollider2D>();
        if (bc == null) bc = gameObject.AddComponent<BoxCollider2D>();
        // Trigger only; contacts with the player and player bullets are handled in
        // OnTriggerEnter2D.
        bc.isTrigger = true;
        // Starting size, used until RefitCollider can measure a sprite.
        bc.size = new Vector2(2f, 2f);
        gameObject.tag = "Enemy";

        // Start sets HP again, and ConfigureForStage overrides both maxHP and currentHP.
        currentHP = maxHP;
        GameBoundaryClipMask.Register(sr);

        HitboxVisualizer viz = gameObject.AddComponent<HitboxVisualizer>();
        viz.hitboxColor = new Color(0.5f, 0.8f, 1f, 0.8f);
    }

    void Start()
    {
        currentHP = maxHP;
        // bossScale may already have been changed by ConfigureForStage, so the stage's scale is
        // the one applied here.
        transform.localScale = Vector3.one * bossScale;
        startPos = transform.position;
        state = PenguinState.Entering;
        SetAnim(idleSprites);
        // SetAnim does not assign sr.sprite, so this measures whatever sprite the renderer already
        // holds; with none, the collider keeps the 2×2 size from Awake.
        RefitCollider();
    }

    // ======================================================
    // UPDATE
    // ======================================================

    void Update()
    {
        // Slide and Death states have no case, because attack and death coroutines drive the boss
        // then.
        switch (state)
        {
            case PenguinState.Entering:
                UpdateEntering();
                break;

            case PenguinState.Patrolling:
            case PenguinState.Hit:
                UpdatePatrolling();
                break;
        }

        UpdateAnimation();
    }

    void UpdateEntering()
    {
        transform.position += Vector3.down * enterSpeed * Time.deltaTime;
        if (transform.position.y <= targetY)
        {
            // Snaps x to 0 whatever the spawn x was, so patrolling always starts centered. For
            // example, with enterSpeed 2 the boss falls from y = 7 to 3 in about 2 s.
            transform.position = new Vector3(0f, targetY, 0f);
            state = PenguinState.Patrolling;
            SetAnim(moveFrontSprites);
            RefitCollider();
            Debug.Log("PenguinBoss: Entered arena, now patrolling.");
        }
    }

    void UpdatePatrolling()
    {
        // Attacks that keep the Patrolling state (Blizzard Wall, Icicle Rain) hold the boss still.
        if (attackInProgress) return;

        // --- HORIZONTAL MOVEMENT ONLY ---
        // Di chuyển left-right
        transform.position += Vector3.right * horizontalDir * horizontalSpeed * Time.deltaTime;

        // Bounce off horizontal bounds only
        if (transform.position.x >= PATROL_RIGHT)
        {
            // Clamps before reversing so an overshoot never carries past the bound. For example,
            // at speed 2.5 and a frame of 0.016 s, x = 2.98 would reach 3.02; it is set to 3 and
            // the direction becomes -1.
            transform.position = new Vector3(PATROL_RIGHT, transform.position.y, 0f);
            horizontalDir = -1f;
        }
        else if (transform.position.x <= PATROL_LEFT)
        {
            transform.position = new Vector3(PATROL_LEFT, transform.position.y, 0f);
            horizontalDir = 1f;
        }

        // --- HORIZONTAL ANIMATION ---
        if (horizontalDir > 0f)
            SetAnimIfDifferent(moveRightSprites);
        else
            SetAnimIfDifferent(moveLeftSprites);

        // --- ATTACK PATTERN ---
        if (state == PenguinState.Patrolling && !attackInProgress)
        {
            // Only Patrolling advances the timer, so in the Hit state the boss patrols but never
            // starts an attack.
            patternTimer += Time.deltaTime;
            if (patternTimer >= patternChangeInterval)
            {
                patternTimer = 0f;
                LaunchNextAttack();
            }
        }
    }

    void LaunchNextAttack()
    {
        if (state == PenguinState.Death) return;

        // For example, attackIndex 5 gives 5 % 4 = 1, which is Blizzard Wall, and the index moves
        // on to 6.
        int attackType = attackIndex % 4;
        attackIndex++;
        attackInProgress = true;

        switch (attackType)
        {
            case 0:
                currentAttackCoroutine = StartCoroutine(AttackIceDashSlam());
                break;
            case 1:
                currentAttackCoroutine = StartCoroutine(AttackBlizzardWall());
                break;
            case 2:
                currentAttackCoroutine = StartCoroutine(AttackSlide());
                break;
            case 3:
                currentAttackCoroutine = StartCoroutine(AttackIcicleRain());
                break;
        }
    }

    // ======================================================
    // ATTACK 1 — Ice Dash Slam
    // ======================================================

    IEnumerator AttackIceDashSlam()
    {
        Debug.Log("PenguinBoss: [Pattern 0] Ice Dash Slam!");

        // Six dashes in a row, each from a randomly chosen side at a random height between -1 and
        // 4.2.
        for (int i = 0; i < 6; i++)
        {
            if (state == PenguinState.Death) yield break;

            bool dashFromLeft = Random.value < 0.5f;
            float startX = dashFromLeft ? PATROL_LEFT : PATROL_RIGHT;
            float endX = dashFromLeft ? PATROL_RIGHT : PATROL_LEFT;
            float dashDir = dashFromLeft ? 1f : -1f;
            float dashY = Random.Range(-1.0f, PATROL_TOP - 0.3f);

            // Teleports to the starting edge instead of moving there, so every dash crosses the
            // full 6-unit width.
            transform.position = new Vector3(startX, dashY, 0f);

            // Start dash phase
            state = PenguinState.AttackSlideStart;
            SetAnim(dashDir > 0f ? slideStartRightSprites : slideStartLeftSprites);
            yield return new WaitForSeconds(0.18f);

            // Loop dash phase
            state = PenguinState.AttackSlideLoop;
            SetAnim(dashDir > 0f ? slideLoopRightSprites : slideLoopLeftSprites);
            while (true)
            {
                if (state == PenguinState.Death) yield break;
                // 14 units per second, so a 6-unit dash takes about 0.43 s.
                float nextX = transform.position.x + (dashDir * 14f * Time.deltaTime);
                bool reached = dashDir > 0f ? nextX >= endX : nextX <= endX;
                // Snapping to endX on the final step keeps the boss from overshooting the opposite
                // bound.
                if (reached) nextX = endX;
                transform.position = new Vector3(nextX, dashY, 0f);
                if (reached) break;
                yield return null;
            }

            // End dash phase
            state = PenguinState.AttackSlideEnd;
            SetAnim(dashDir > 0f ? slideEndRightSprites : slideEndLeftSprites);
            yield return new WaitForSeconds(0.22f);
        }

        // Return softly to mid-arena height
        Vector3 returnTarget = new Vector3(0f, targetY, 0f);
        // Yielding on the nested coroutine holds the attack until the return move finishes.
        yield return StartCoroutine(MoveToPosition(transform.position, returnTarget, 0.4f));

        horizontalDir = 1f;
        yield return new WaitForSeconds(0.2f);

        EndAttack();
    }

    // ======================================================
    // ATTACK 2 — Blizzard Wall (shockwave bar)
    // ======================================================

    IEnumerator AttackBlizzardWall()
    {
        Debug.Log("PenguinBoss: [Pattern 1] Blizzard Wall!");

        SetAnim(idleSprites);
        yield return new WaitForSeconds(0.4f);

        // Two walls 1 s apart, then 1.5 s more, so the attack lasts about 4.9 s including the 0.4
        // s wind-up.
        int waves = 2;
        for (int wave = 0; wave < waves; wave++)
        {
            if (state == PenguinState.Death) yield break;

            SpawnIceWallWave();
            yield return new WaitForSeconds(1.0f); // Thời gian chờ giữa 2 bức tường
        }

        yield return new WaitForSeconds(1.5f);
        EndAttack();
    }

    void SpawnIceWallWave()
    {
        // Threat lands at player's feet level (slightly below boss)
        float threatY = transform.position.y - 0.4f;

        // The gap center stays at least 1.3 units inside each bound, so neither wall segment can
        // vanish.
        float gapCenterX = Random.Range(-1.7f, 1.7f);

        // ---- 2 Segments with big gap ----
        float[] bl = new float[] { PATROL_LEFT, gapCenterX + 0.65f };
        // Segment 0 runs from the left bound to gapCenter - 0.65 and segment 1 from gapCenter +
        // 0.65 to the right bound, leaving a 1.3-unit gap. For example, gapCenter = 1.0 gives -3
        // to 0.35 (width 3.35) and 1.65 to 3 (width 1.35).
        float[] br = new float[] { gapCenterX - 0.65f, PATROL_RIGHT };

        Sprite pixel = GetWhitePixelSprite();

        for (int s = 0; s < 2; s++)
        {
            float left = bl[s];
            float right = br[s];
            float w = right - left;
            // With the current ranges the narrowest segment is 3 - 1.7 - 0.65 = 0.65 wide, so this
            // skip only matters if the bounds or the gap change.
            if (w < 0.05f) continue;
            
            float cx = (left + right) * 0.5f;

            GameObject wallGroup = new GameObject("IceWallBar");
            // The group sits at the segment center, so children at local x = 0 that are stretched
            // to width w cover exactly left to right.
            wallGroup.transform.position = new Vector3(cx, threatY, 0f);

            // Hiệu ứng nổi bần bật
            // Core: Cốt lõi trắng sáng
            CreateChild(wallGroup, "Core",      pixel, new Color(0.85f, 0.97f, 1f, 0.95f), 12, new Vector3(w, 0.08f, 1f), Vector3.zero);
            
            // Inner Glow: Phát quang xanh ngọc
            CreateChild(wallGroup, "InnerGlow", pixel, new Color(0.40f, 0.80f, 1f, 0.40f), 11, new Vector3(w, 0.28f, 1f), Vector3.zero);

            // Outer Glow: Hào quang diện rộng
            CreateChild(wallGroup, "OuterGlow", pixel, new Color(0.20f, 0.60f, 1f, 0.15f), 10, new Vector3(w, 0.65f, 1f), Vector3.zero);

            // Soft edges: Cạnh trên và dưới phát sáng
            CreateChild(wallGroup, "TopEdge",   pixel, new Color(1f, 1f, 1f, 0.60f), 12, new Vector3(w, 0.02f, 1f), new Vector3(0f,  0.15f, 0f));
            // The edge lines sit at ±0.15, just outside the inner glow's half-height of 0.14 and
            // inside the outer glow's 0.325.
            CreateChild(wallGroup, "BotEdge",   pixel, new Color(1f, 1f, 1f, 0.60f), 12, new Vector3(w, 0.02f, 1f), new Vector3(0f, -0.15f, 0f));

            // Trigger collider -- thin band at floor level
            BoxCollider2D wbc = wallGroup.AddComponent<BoxCollider2D>();
            wbc.isTrigger = true;
            // The collider is centered on the group and is 0.2 tall, thinner than the 0.65 outer
            // glow.
            wbc.size = new Vector2(w, 0.2f);

            Rigidbody2D wrb = wallGroup.AddComponent<Rigidbody2D>();
            // A kinematic body lets the trigger report contacts without physics moving the bar.
            wrb.bodyType = RigidbodyType2D.Kinematic;

            ShockwaveBar wall = wallGroup.AddComponent<ShockwaveBar>();
            wall.Init(2.2f,  left, right);
        }
    }

    static void CreateChild(GameObject parent, string name, Sprite sprite,
                             Color color, int order, Vector3 localScale, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        // Passing false keeps the given scale and position relative to the parent rather than to
        // the world.
        go.transform.SetParent(parent.transform, false);
        go.transform.localScale = localScale;
        go.transform.localPosition = localPos;
        SpriteRenderer r = go.AddComponent<SpriteRenderer>();
        r.sprite = sprite;
        r.color = color;
        // Core and edges at 12 draw over the glows at 11 and 10, and all of them draw over the
        // boss at 5.
        r.sortingOrder = order;
    }

    static Sprite GetWhitePixelSprite()
    {
        if (cachedWhitePixel != null) return cachedWhitePixel;
        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();
        // One pixel per unit makes the sprite 1×1 world units, so a child's localScale is its size
        // in units.
        cachedWhitePixel = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        return cachedWhitePixel;
    }

    // ======================================================
    // ATTACK 3 — Ice Slide with downward bullet spreads
    // ======================================================

    IEnumerator AttackSlide()
    {
        Debug.Log("PenguinBoss: [Pattern 3] Ice Slide!");
        // Determine slide direction FIRST, before animation changes frames
        float slideDir; float slideTarget;
        // Slides toward the far side; at exactly x = 0 the boss goes right.
        if (transform.position.x > 0f)
        { slideDir = -1f; slideTarget = PATROL_LEFT; }
        else
        { slideDir = +1f; slideTarget = PATROL_RIGHT; }

        // ---- PHASE 1: Slide Start (play ONCE, sweat sprites) ----
        state = PenguinState.AttackSlideStart;
        Sprite[] startSprs = slideDir < 0f ? slideStartLeftSprites : slideStartRightSprites;
        SetAnim(startSprs);
        animFrame = 0;
        // Waiting one frame time per start sprite plays the start animation once; with no sprites
        // it waits as if there were 6 frames (0.42 s).
        int startFrameCount = (startSprs != null && startSprs.Length > 0) 
                            ? startSprs.Length 
                            : 6;
        yield return new WaitForSeconds(startFrameCount * SLIDE_FRAME_TIME);

        // ---- PHASE 2: Slide Loop (movement + attacks) ----
        state = PenguinState.AttackSlideLoop;
        Sprite[] loopSprs = slideDir < 0f ? slideLoopLeftSprites : slideLoopRightSprites;
        SetAnim(loopSprs);
        animFrame = 0;

        float bulletTimer = 0f;

        while (true)
        {
            if (state == PenguinState.Death) yield break;

            // --- HORIZONTAL ONLY SLIDE - direct position ---
            transform.position += new Vector3(slideDir * SLIDE_SPEED * Time.deltaTime, 0f, 0f);

            // --- BULLET POCKETS while sliding horizontally ---
            bulletTimer += Time.deltaTime;
            // A spread every 0.12 s while sliding. For example, from x = 0.5 to -3 is 3.5 units at
            // 9 u/s, about 0.39 s, so three spreads.
            if (bulletTimer >= 0.12f && EnemyManager.Instance != null)
            {
                bulletTimer = 0f;
                FireDownwardSpread(3, 25f, 3.0f);
            }

            // Check for end of slide
            bool hitLeft  = slideDir < 0f && transform.position.x <= slideTarget;
            bool hitRight = slideDir > 0f && transform.position.x >= slideTarget;

            if (hitLeft || hitRight)
            {
                // Pulls an overshoot back onto the bound it passed.
                float snappedX = Mathf.Clamp(transform.position.x, PATROL_LEFT, PATROL_RIGHT);
                transform.position = new Vector3(snappedX, transform.position.y, 0f);
                break;
            }

            yield return null;
        }

        // ---- PHASE 3: Slide End (play ONCE) ----
        state = PenguinState.AttackSlideEnd;
        Sprite[] endSprs = slideDir < 0f ? slideEndLeftSprites : slideEndRightSprites;
        SetAnim(endSprs);
        animFrame = 0;

        int endFrameCount = (endSprs != null && endSprs.Length > 0) 
                            ? endSprs.Length 
                            : 6;
        yield return new WaitForSeconds(endFrameCount * SLIDE_FRAME_TIME);

        // Patrolling resumes heading away from the side where the slide ended.
        horizontalDir = transform.position.x >= 0f ? -1f : 1f;
        yield return new WaitForSeconds(0.3f);

        EndAttack();
    }
    // ======================================================
    // ATTACK 4 — Icicle Rain
    // ======================================================

    IEnumerator AttackIcicleRain()
    {
        Debug.Log("PenguinBoss: [Pattern 4] Icicle Rain!");

        SetAnim(idleSprites);

        Vector3 origPos = transform.position;
        // Rises 0.9 units but never above PATROL_TOP; from y = 3 the boss goes to 3.9.
        float highY = Mathf.Min(origPos.y + 0.9f, PATROL_TOP);
        Vector3 risePos = new Vector3(origPos.x, highY, 0f);
        yield return StartCoroutine(MoveToPosition(origPos, risePos, 0.35f));

        int waves = 3;
        for (int wave = 0; wave < waves; wave++)
        {
            if (state == PenguinState.Death) yield break;

            // The integer overload excludes the maximum, so each wave has 5 to 7 icicles.
            int count = Random.Range(5, 8);
            float startX = PATROL_LEFT;
            float endX = PATROL_RIGHT;
            // Even spacing across the arena. For example, count 5 gives step 1.5 and x = -3, -1.5,
            // 0, 1.5, 3 before jitter.
            float step = (count > 1) ? (endX - startX) / (count - 1) : 0f;

            for (int i = 0; i < count; i++)
            {
                // Mỗi viên rơi xuống ở 1 điểm ngẫu nhiên (vị trí X cách đều + nhiễu ngẫu nhiên bù trừ 0.25f)
                float spawnX = startX + (step * i) + Random.Range(-0.25f, 0.25f);
                // Keeps jitter on the end icicles from pushing them past the bounds.
                spawnX = Mathf.Clamp(spawnX, startX, endX);

                Vector3 spawnPos = new Vector3(spawnX, transform.position.y, 0f);
                if (EnemyManager.Instance != null)
                    EnemyManager.Instance.FireBullet(spawnPos, Vector3.down, 5.5f, GetBossName() + " (Bullet)");
            }

            yield return new WaitForSeconds(0.45f);
        }

        // Moves back to the height recorded before the rise.
        yield return StartCoroutine(MoveToPosition(transform.position, origPos, 0.35f));

        yield return new WaitForSeconds(0.4f);
        EndAttack();
    }

    // ---- Helpers ----

    void EndAttack()
    {
        // Every attack must end here; leaving this flag set would stop patrolling and further
        // attacks.
        attackInProgress = false;
        patternTimer = 0f;
        // A death that came mid-attack keeps the Death state instead of returning to patrol.
        if (state != PenguinState.Death)
        {
            state = PenguinState.Patrolling;
            SetAnim(moveFrontSprites);
        }
    }

    void FireDownwardSpread(int count, float halfAngleDeg, float speed)
    {
        if (EnemyManager.Instance == null) return;
        // Angles are spaced evenly across ±halfAngleDeg. For example, count 3 and 25° give step 25
        // and bullets at -25°, 0° and 25°.
        float step = count > 1 ? (halfAngleDeg * 2f) / (count - 1) : 0f;
        for (int i = 0; i < count; i++)
        {
            float angle = -halfAngleDeg + (step * i);
            // Rotating the down vector about z tilts each bullet to either side of straight down.
            Vector3 dir = Quaternion.Euler(0f, 0f, angle) * Vector3.down;
            EnemyManager.Instance.FireBullet(transform.position, dir, speed, GetBossName() + " (Bullet)");
        }
    }

    IEnumerator MoveToPosition(Vector3 from, Vector3 to, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            transform.position = Vector3.Lerp(from, to, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        // The loop ends before the lerp fraction reaches 1, so this final set lands exactly on the
        // target; with zero duration the loop is skipped and the boss jumps there.
        transform.position = to;
    }

    // ---- Animation ----

    void SetAnim(Sprite[] sprites)
    {
        // A null or empty array leaves the current animation playing; a valid one always restarts
        // at frame 0.
        if (sprites == null || sprites.Length == 0) return;
        currentAnimSprites = sprites;
        animFrame = 0;
        animTimer = 0f;
    }

    void SetAnimIfDifferent(Sprite[] sprites)
    {
        if (sprites == null || sprites.Length == 0) return;
        // Compares array references, so calling this every patrol frame does not keep resetting
        // the animation to frame 0.
        if (currentAnimSprites == sprites) return;
        currentAnimSprites = sprites;
        animFrame = 0;
        animTimer = 0f;
    }

    void UpdateAnimation()
    {
        if (currentAnimSprites == null || currentAnimSprites.Length == 0) return;

        bool isSlidePhase = (state == PenguinState.AttackSlideStart ||
                              state == PenguinState.AttackSlideLoop ||
                              state == PenguinState.AttackSlideEnd);
        float ft = isSlidePhase ? SLIDE_FRAME_TIME : FRAME_TIME;
        
        animTimer += Time.deltaTime;

        if (animTimer >= ft)
        {
            animTimer = 0f;
            // At most one frame advance per Update, wrapping back to 0 after the last sprite.
            animFrame = (animFrame + 1) % currentAnimSprites.Length;
        }

        // A null entry in the array leaves the previous sprite showing.
        if (animFrame < currentAnimSprites.Length && currentAnimSprites[animFrame] != null)
            sr.sprite = currentAnimSprites[animFrame];
    }

    // ---- Hit ----

    public override void TakeHit(int damage = 1)
    {
        // Hits are ignored while dead or still entering, matching IsHittable.
        if (state == PenguinState.Death) return;
        if (state == PenguinState.Entering) return;

        currentHP -= damage;
        Debug.Log($"PenguinBoss HP: {currentHP}/{maxHP}");

        // Using <= also catches damage that drops HP below zero.
        if (currentHP <= 0)
        {
            Die();
            return;
        }

        StartCoroutine(FlickerEffect());
    }

    void Die()
    {
        state = PenguinState.Death;
        // Turning off the collider stops any more contact damage or hits during the death
        // sequence.
        bc.enabled = false;

        if (currentAttackCoroutine != null) StopCoroutine(currentAttackCoroutine);

        if (RewardManager.Instance != null)
            RewardManager.Instance.OnBossKilled();

        // Spawn item drops
        if (ItemDropSystem.Instance != null)
            ItemDropSystem.Instance.SpawnItemsFromBoss(transform.position);

        // Removes every ShockwaveBar in the scene so no wall outlasts the boss.
        ShockwaveBar[] allShockwaves = Object.FindObjectsByType<ShockwaveBar>(FindObjectsSortMode.None);
        foreach (var sw in allShockwaves)
            Destroy(sw.gameObject);

        Debug.Log("PenguinBoss: Defeated!");
        StartCoroutine(DeathSequence());
    }

    IEnumerator DeathSequence()
    {
        // ---- PHASE 1: Pre-Death Explosions ----
        yield return StartCoroutine(PlayPreDeathExplosions());

        // ---- PHASE 2: Final Flash & Freeze ----
        for (float t = 0; t < 1.5f; t += Time.deltaTime)
        {
            // The sine changes sign every π/22 ≈ 0.14 s, so the flash blinks about five times in
            // 1.5 s.
            bool on = Mathf.Sin(t * 22f) > 0f;
            sr.color = on ? new Color(0.7f, 0.9f, 1f, 1f)
                          : new Color(1f, 1f, 1f, 0.15f);
            yield return null;
        }

        for (float t = 0; t < 0.5f; t += Time.deltaTime)
        {
            // Alpha falls linearly from 1 to 0 over 0.5 s.
            sr.color = new Color(0.8f, 0.95f, 1f, 1f - t / 0.5f);
            yield return null;
        }

        // Listeners are told about the defeat before the object is destroyed.
        OnBossDefeated?.Invoke();
        Destroy(gameObject);
    }

    IEnumerator FlickerEffect()
    {
        // Three tinted and white cycles of 0.1 s each, about 0.3 s in all, ending on white.
        for (int i = 0; i < 3; i++)
        {
            sr.color = new Color(0.5f, 0.8f, 1f, 0.35f);
            yield return new WaitForSeconds(0.05f);
            sr.color = Color.white;
            yield return new WaitForSeconds(0.05f);
        }
        sr.color = Color.white;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (state == PenguinState.Death) return;
        if (state == PenguinState.Entering) return;

        if (other.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();
            // Invincible players take no contact damage.
            if (player != null && !player.IsInvincible())
            {
                player.TakeDamage(GetBossName());
            }
        }
        else if (other.CompareTag("PlayerBullet"))
        {
            // Falls back to 1 damage when no fire system instance exists.
            int dmg = (PlayerFireSystem.Instance != null)
                        ? PlayerFireSystem.Instance.GetCurrentDamage() : 1;
            TakeHit(dmg);
        }
    }

    void RefitCollider()
    {
        // Size is taken in local space, so the boss's transform scale still applies. For example,
        // sprite bounds of 2×2 at scale 0.6 give a 1.2×1.2 collider.
        if (sr != null && sr.sprite != null)
            bc.size = sr.sprite.bounds.size * colliderScale;
    }

    public override void SetColliderScale(float scale)
    {
        colliderScale = scale;
        RefitCollider();
    }

    public override void ConfigureForStage(int hp, float rate, float hSpeed, float hRange, float scale, float eSpeed, float patInterval)
    {
        maxHP = hp;
        currentHP = hp;
        fireRate = rate;
        horizontalSpeed = hSpeed;
        horizontalRange = hRange;
        bossScale = scale;
        enterSpeed = eSpeed;
        patternChangeInterval = patInterval;
        // bossScale is updated as well, so if Start runs after this it applies the same scale and
        // resets HP to the new maxHP.
        transform.localScale = Vector3.one * scale;
    }

    public override int   GetCurrentHP() { return currentHP; }
    public override int   GetMaxHP()     { return maxHP; }
    public override string GetBossName() { return "Frozen Penguin"; }
    public PenguinState GetState()     { return state; }

    // ======================================================
    // BaseBoss interface — FSM-driven public API
    // ======================================================

    public override bool IsHittable()
    {
        // Same gate as TakeHit and OnTriggerEnter2D.
        return state != PenguinState.Death && state != PenguinState.Entering;
    }

    public override Sprite GetIdleSprite()
    {
        // Returns the first idle frame, or null when no idle sprites are assigned.
        if (idleSprites == null || idleSprites.Length == 0) return null;
        return idleSprites[0];
    }
}
