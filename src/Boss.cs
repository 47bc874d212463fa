/*
 * Runs a side-scrolling boss as a state machine. Each frame, Update calls the handler for
 * currentState and then UpdateAnimation, which advances sprite frames and also makes the
 * transitions that wait for a loop to end: spawn to enable to active, attack repeats, and death.
 * While Active, the boss bobs around startPosition and fires on a timer. It also switches bullet
 * pattern on a second timer and, when enabled, starts a tackle that runs through warning, tackle
 * and return back to Active. When attack sprites are set, firing only starts an attack animation;
 * the shark wave, water splash, shockwave bars or bullet pattern spawns once per completed loop.
 * Outside code sets the boss up through the public Set and Configure methods, and every state
 * transition puts currentFrame back to 0 so the new state's frames start from the first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boss : BaseBoss
{
    [Header("Animation Settings")]
    public Sprite[] idleSprites;
    public Sprite[] moveDirectionalSprites;
    public Sprite[] hitSprites;
    public Sprite[] deathSprites;
    public Sprite[] spawnSprites;
    public Sprite[] enableSprites;
    public Sprite[] attackSprites;
    /// <summary>
    /// Seconds each frame stays on screen. attackFrameTime replaces it whenever isPlayingAttackAnim
    /// is set, whatever the state.
    /// </summary>
    public float frameTime = 0.1f;
    public float attackFrameTime = 0.2f;
    public bool useDirectionalSprites = false;
    public bool useFlickerOnHit = false;

    private bool isFlickering = false;
    private bool isPlayingAttackAnim = false;
    /// <summary>
    /// Inclusive bounds for how many loops one attack animation plays. PlayAttackAnimation adds 1
    /// to the maximum because Random.Range on ints excludes its upper bound, so 3 and 5 give 3, 4
    /// or 5 loops.
    /// </summary>
    private int attackAnimMinRepeats = 3;
    private int attackAnimMaxRepeats = 5;
    private int attackAnimRepeatsLeft = 0;
    /// <summary>
    /// Seconds to wait after the last attack loop. During this wait fireTimer is frozen, and it is
    /// set back to 0 when the wait ends.
    /// </summary>
    private float attackCooldown = 2f;

    public bool useShockwave = false;

    [Header("Water Attack Tuning")]
    [Tooltip("Fine-tune splash position. Positive = up, negative = down. Adjust in Prefabs/Boss inspector.")]
    public float splashAlignOffset = -0.84f;

    /// <summary>
    /// One 1x1 white sprite shared by every Boss instance for shockwave bars, created on first use
    /// by GetShockwaveBarSprite.
    /// </summary>
    private static Sprite shockwaveBarSprite;

    public bool useWaterAttack = false;
    /// <summary>
    /// Private, so these arrays can only be filled through SetWaterAttackSprites and
    /// SetWaterNotificationSprites.
    /// </summary>
    Sprite[] waterNotificationSprites;
    Sprite[] waterStartupSprites;
    Sprite[] waterSplashSprites;

    public bool useSharkAttack = false;
    Sprite[] roarSprites;
    Sprite[] sharkSprites;
    /// <summary>
    /// Used only when both water and shark attacks are on. nextAttackIsShark picks the kind of the
    /// next attack session, and currentAttackIsShark holds the kind now playing. The burst fields
    /// count shark sessions against a target of 3 or 4, and a target of 0 means no burst is under
    /// way.
    /// </summary>
    bool nextAttackIsShark = false;
    bool currentAttackIsShark = false;
    int sharkBurstCount = 0;
    int sharkBurstTarget = 0;

    [Header("Scale Settings")]
    public float bossScale = 3f;

    [Header("Movement Settings")]
    public float enterSpeed = 2f;
    public float targetX = 3f;
    public float verticalSpeed = 1f;
    public float verticalRange = 2f;
    /// <summary>
    /// Spawning is entered only when spawn frames exist, and Enabling only when enable frames
    /// exist. Without them the boss goes straight to the next state.
    /// </summary>
    public enum BossState { Spawning, Entering, Enabling, Active, Hit, TackleWarning, Tackling, TackleReturn, Death }
    /// <summary>
    /// Start and SetSprites switch this to Spawning when spawn frames are present; otherwise the
    /// boss walks in.
    /// </summary>
    private BossState currentState = BossState.Entering;
    /// <summary>
    /// Holds +1 or -1. UpdateActive flips it to reverse the vertical bob.
    /// </summary>
    private float verticalDirection = 1f;

    [Header("Identity")]
    public string bossName = "Boss";

    [Header("Health Settings")]
    public int maxHP = 50;

    [Header("Fire Settings")]
    public float fireRate = 0.5f;

    public enum BossFirePattern
    {
        Circular,
        Spiral,
        Aimed,
        Spread,
        Random
    }
    public BossFirePattern currentFirePattern = BossFirePattern.Circular;
    public float patternChangeInterval = 5f;
    public int circularBulletCount = 12;
    public float spiralSpeed = 30f;
    public int spreadBulletCount = 5;
    public float spreadAngle = 60f;
    /// <summary>
    /// Multiplies the base speed of every bullet pattern; the base speeds range from 2.1 to 4.9.
    /// </summary>
    public float bulletSpeedMult = 1f;

    [Header("Tackle Settings")]
    public bool canTackle = false;
    public float tackleSpeed = 12f;
    public float tackleCooldown = 8f;
    /// <summary>
    /// Speed of the leftward walk back to targetX after a sweep tackle; the charge mode uses
    /// chargeReturnSpeed instead.
    /// </summary>
    private float tackleReturnSpeed = 5f;
    public float tackleYTracking = 2f;
    private float tackleTimer = 0f;
    /// <summary>
    /// The player's height captured by StartTackle. The sweep tackle steers toward this fixed value
    /// and does not follow the player live.
    /// </summary>
    private float tackleTargetY = 0f;

    /// <summary>
    /// Selects the tackle mode. False sweeps left across the screen and re-enters from the right;
    /// true charges straight at the player's recorded position and flies back to where it started.
    /// Only ConfigureTackle and ConfigureChargeAndReturn set it.
    /// </summary>
    private bool chargeAndReturn = false;
    private Vector3 chargeTargetPos;
    private Vector3 chargeStartPos;
    private float chargeReturnSpeed = 3.5f;

    private const float TackleWarningDuration = 2f;
    private float tackleWarningTimer = 0f;
    private GameObject warningObj;
    private TextMesh warningTextMesh;

    [Header("Collider Settings")]
    public Vector2 colliderSize = new Vector2(2f, 2f);
    [Tooltip("Hitbox center offset. If the sprite has transparent padding, lower Y to a negative value.")]
    public Vector2 colliderOffset = Vector2.zero;
    /// <summary>
    /// Fraction of the sprite's bounds that the collider covers when RefitCollider has a sprite to
    /// measure.
    /// </summary>
    private float colliderScale = 0.6f; 
    private float colliderScaleY = -1f; // -1 = use colliderScale for both axes

    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;
    /// <summary>
    /// While true, UpdateAnimation returns at once, so the death frames wait until the pre-death
    /// explosions finish.
    /// </summary>
    private bool preDeathPlaying;
    private int currentFrame = 0;
    private float frameTimer = 0f;
    private float fireTimer = 0f;
    private float patternTimer = 0f;
    private float spiralAngle = 0f;
    private int currentHP;
    private bool inAttackCooldown = false;
    private float attackCooldownTimer = 0f;

    /// <summary>
    /// Anchor for the vertical bob. It is reset whenever the boss settles at targetX or returns
    /// from a charge.
    /// </summary>
    private Vector3 startPosition;

    void Awake()
    {
        // A missing renderer, body or collider is added, so the boss also works on a bare
        // GameObject.
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        // Kinematic so physics forces never move the boss; every movement below writes
        // transform.position directly.
        rb.bodyType = RigidbodyType2D.Kinematic;

        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }
        // A trigger, so contacts reach OnTriggerEnter2D without the bodies pushing each other.
        boxCollider.isTrigger = true;
        boxCollider.enabled = true;

        gameObject.tag = "Enemy";

        // Set here and again in Start. ConfigureForStage writes both maxHP and currentHP, so the
        // values agree whichever of them runs last.
        currentHP = maxHP;

        GameBoundaryClipMask.Register(spriteRenderer);

        HitboxVisualizer visualizer = gameObject.AddComponent<HitboxVisualizer>();
        visualizer.hitboxColor = Color.yellow;
    }

    void Start()
    {
        // Applies bossScale. ConfigureForStage also writes bossScale, so a stage scale set before
        // Start is kept.
        transform.localScale = Vector3.one * bossScale;

        currentHP = maxHP;
        startPosition = transform.position;

        // Runs before the sprite below is assigned, so it fits whatever sprite the renderer
        // already holds, or falls back to colliderSize. The fit is redone when the boss becomes
        // Active.
        RefitCollider();

        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = 5;
        }

        // With spawn frames, the boss appears in place at targetX and skips the Entering walk.
        // Without them, it stays in Entering and walks in from where it was placed.
        if (spawnSprites != null && spawnSprites.Length > 0)
        {
            currentState = BossState.Spawning;
            currentFrame = 0;
            frameTimer = 0f;

            transform.position = new Vector3(targetX, transform.position.y, 0f);
            startPosition = transform.position;

            spriteRenderer.sprite = spawnSprites[0];
        }
        else if (idleSprites != null && idleSprites.Length > 0)
        {
            spriteRenderer.sprite = idleSprites[0];
        }
    }

    /// <summary>
    /// Sizes the trigger from the sprite's local bounds, so the transform scale applies to collider
    /// and sprite alike. For example, a 4 x 6 sprite with colliderScale 0.6 and colliderScaleY -1
    /// gives a 2.4 x 3.6 box centred on the bounds centre plus colliderOffset. With no sprite, the
    /// inspector's colliderSize and colliderOffset are used unchanged.
    /// </summary>
    void RefitCollider()
    {
        if (spriteRenderer != null && spriteRenderer.sprite != null)
        {
            Vector2 spriteSize = spriteRenderer.sprite.bounds.size;
            float finalScaleY = colliderScaleY >= 0 ? colliderScaleY : colliderScale;
            boxCollider.size = new Vector2(
                spriteSize.x * colliderScale,
                spriteSize.y * finalScaleY
            );
            boxCollider.offset = (Vector2)spriteRenderer.sprite.bounds.center + colliderOffset;
        }
        else
        {
            boxCollider.size = colliderSize;
            boxCollider.offset = colliderOffset;
        }
    }

    public override void SetColliderScale(float scale)
    {
        colliderScale = scale;
        RefitCollider();
    }

    /// <summary>
    /// Any negative value makes the height follow colliderScale again, because RefitCollider only
    /// honours values of 0 or more.
    /// </summary>
    public void SetColliderScaleY(float scaleY)
    {
        colliderScaleY = scaleY;
        RefitCollider();
    }

    /// <summary>
    /// The state handler runs before UpdateAnimation, so a transition made by a handler is drawn
    /// with the new state's frames in the same frame.
    /// </summary>
    void Update()
    {
        switch (currentState)
        {
            case BossState.Entering:
                UpdateEntering();
                break;
            case BossState.Active:
                UpdateActive();
                break;
            case BossState.Hit:
                UpdateHit();
                break;
            case BossState.TackleWarning:
                UpdateTackleWarning();
                break;
            case BossState.Tackling:
                UpdateTackling();
                break;
            case BossState.TackleReturn:
                UpdateTackleReturn();
                break;
            case BossState.Death:
                UpdateDeath();
                break;
            // Spawning, and Enabling (which has no case), need no per-state work. UpdateAnimation
            // ends both when their frames complete a loop.
            case BossState.Spawning:
                break;
        }

        UpdateAnimation();
    }

    private void UpdateEntering()
    {
        // The boss moves left until x reaches targetX, then snaps there so it never ends short or
        // past that point.
        transform.position += Vector3.left * enterSpeed * Time.deltaTime;

        if (transform.position.x <= targetX)
        {
            transform.position = new Vector3(targetX, transform.position.y, 0f);
            // Becomes the anchor that UpdateActive bobs around.
            startPosition = transform.position;

            if (enableSprites != null && enableSprites.Length > 0)
            {
                currentState = BossState.Enabling;
                currentFrame = 0;
                frameTimer = 0f;
                Debug.Log("Boss: Reached position, playing enable animation!");
            }
            else
            {
                currentState = BossState.Active;
                currentFrame = 0;
                // Refits against the sprite now shown, since the collider was sized in Start
                // before any state frames played.
                RefitCollider();
                Debug.Log("Boss: Entered arena, now active!");
            }
        }
    }

    /// <summary>
    /// Shared by Active and Hit. Bobbing, firing, pattern changes and tackle timing each run on
    /// their own timer, so several can trigger in the same frame.
    /// </summary>
    private void UpdateActive()
    {
        // For example, with verticalSpeed 1 and verticalRange 2, the boss travels about 2 units
        // up, turns, passes the anchor and turns again about 2 units below, so a full swing takes
        // roughly 8 seconds.
        transform.position += Vector3.up * verticalDirection * verticalSpeed * Time.deltaTime;

        // The direction flips once the distance from the anchor passes verticalRange. The step
        // that crossed it is kept, so the turn point can be slightly beyond the range.
        if (Mathf.Abs(transform.position.y - startPosition.y) > verticalRange)
        {
            verticalDirection *= -1f;
        }

        // The cooldown starts only when an attack animation ends, so boss types without attack
        // frames never enter it.
        if (inAttackCooldown)
        {
            attackCooldownTimer += Time.deltaTime;
            if (attackCooldownTimer >= attackCooldown)
            {
                inAttackCooldown = false;
                fireTimer = 0f;
            }
        }
        else
        {
            fireTimer += Time.deltaTime;
            // While an attack animation plays, fireTimer keeps growing but cannot fire. The
            // cooldown that follows the animation sets it back to 0.
            if (fireTimer >= fireRate && !isPlayingAttackAnim)
            {
                fireTimer = 0f;
                FireCurrentPattern();
            }
        }

        // The pattern timer keeps running during attack animations and cooldowns, so the pattern
        // can change mid-attack. FireAttackOnCycle reads the new pattern on its next loop.
        patternTimer += Time.deltaTime;
        if (patternTimer >= patternChangeInterval)
        {
            patternTimer = 0f;
            ChangeFirePattern();
        }

        // The tackle timer ignores attack state, so a tackle can start while an attack animation
        // is still looping. StartTackle leaves isPlayingAttackAnim set, so the remaining loops
        // keep counting down on the tackle states' frames.
        if (canTackle)
        {
            tackleTimer += Time.deltaTime;
            if (tackleTimer >= tackleCooldown)
            {
                tackleTimer = 0f;
                StartTackle();
            }
        }
    }

    /// <summary>
    /// Hit moves and fires exactly like Active; only UpdateAnimation treats it differently, ending
    /// it after one frame loop.
    /// </summary>
    private void UpdateHit()
    {
        UpdateActive();
    }

    /// <summary>
    /// Death needs no per-frame work: BossPreDeathCoroutine and UpdateAnimation carry it through to
    /// OnDeathComplete.
    /// </summary>
    private void UpdateDeath()
    {
    }

    /// <summary>
    /// Captures the target when the warning begins, not when the tackle starts. A player who moves
    /// during the 2-second warning is not followed.
    /// </summary>
    private void StartTackle()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");

        if (chargeAndReturn)
        {
            chargeStartPos = transform.position;
            // With no player, the target is the boss's own position. The charge then ends on its
            // first Tackling frame, because the distance is already under 0.15.
            chargeTargetPos = player != null ? player.transform.position : transform.position;
        }
        else
        {
            tackleTargetY = player != null ? player.transform.position.y : transform.position.y;
        }

        tackleWarningTimer = 0f;
        currentState = BossState.TackleWarning;
        currentFrame = 0;
        frameTimer = 0f;
        // The warning marker shows while the boss stands still, since UpdateTackleWarning never
        // calls UpdateActive.
        ShowTackleWarning(true);
        Debug.Log("Boss: Tackle warning started!");
    }

    /// <summary>
    /// Counts up to TackleWarningDuration (2 s) with the marker shown. Only then does movement
    /// begin.
    /// </summary>
    private void UpdateTackleWarning()
    {
        tackleWarningTimer += Time.deltaTime;
        if (tackleWarningTimer >= TackleWarningDuration)
        {
            ShowTackleWarning(false);
            currentState = BossState.Tackling;
            currentFrame = 0;
            frameTimer = 0f;
            Debug.Log("Boss: Starting tackle attack!");
        }
    }

    /// <summary>
    /// Creates the marker once, as a child 1.2 units above the boss at z -1, and afterwards only
    /// toggles it active. Calling with false before the marker exists does nothing.
    /// </summary>
    private void ShowTackleWarning(bool show)
    {
        if (show && warningObj == null)
        {
            warningObj = new GameObject("TackleWarning");
            warningObj.transform.SetParent(transform);
            warningObj.transform.localPosition = new Vector3(0f, 1.2f, -1f);
            warningTextMesh = warningObj.AddComponent<TextMesh>();
            warningTextMesh.text = "!";
            warningTextMesh.color = Color.red;
            warningTextMesh.fontSize = 80;
            warningTextMesh.fontStyle = FontStyle.Bold;
            warningTextMesh.anchor = TextAnchor.MiddleCenter;
            warningTextMesh.alignment = TextAlignment.Center;
            warningTextMesh.characterSize = 0.15f;
        }
        if (warningObj != null)
        {
            warningObj.SetActive(show);
        }
    }

    private void UpdateTackling()
    {
        if (chargeAndReturn)
        {
            Vector3 toTarget = chargeTargetPos - transform.position;
            // Arrival uses a 0.15-unit radius, since fixed-speed steps rarely land exactly on the
            // target point.
            if (toTarget.magnitude < 0.15f)
            {
                currentState = BossState.TackleReturn;
                currentFrame = 0;
                frameTimer = 0f;
                Debug.Log("Boss: Charge reached target, returning!");
            }
            else
            {
                transform.position += toTarget.normalized * tackleSpeed * Time.deltaTime;
            }
            return;
        }

        // The sweep moves left at tackleSpeed every frame, whatever the player does.
        Vector3 moveLeft = Vector3.left * tackleSpeed * Time.deltaTime;
        transform.position += moveLeft;

        float yDiff = tackleTargetY - transform.position.y;
        // The vertical pull toward the recorded target is clamped to tackleYTracking units per
        // second, so the steer is gradual.
        float yTrack = Mathf.Clamp(yDiff, -tackleYTracking, tackleYTracking) * Time.deltaTime;
        // For example, with tackleYTracking 2 and the target 3 units above, the pull is clamped to
        // 2 units per second, about 0.033 units per frame at 60 fps.
        transform.position += new Vector3(0f, yTrack, 0f);

        Camera cam = Camera.main;
        if (cam != null)
        {
            // Viewport x 0 and 1 give the camera's left and right world edges. Once the pivot is a
            // unit past the left edge, the boss reappears a unit past the right edge at its anchor
            // height, and TackleReturn walks it back in.
            float screenLeftEdge = cam.ViewportToWorldPoint(new Vector3(0f, 0f, 0f)).x;
            if (transform.position.x < screenLeftEdge - 1f)
            {
                float screenRightEdge = cam.ViewportToWorldPoint(new Vector3(1f, 0f, 0f)).x;
                transform.position = new Vector3(screenRightEdge + 1f, startPosition.y, 0f);
                currentState = BossState.TackleReturn;
                currentFrame = 0;
                frameTimer = 0f;
                Debug.Log("Boss: Tackle complete, returning to position!");
            }
        }
    }

    /// <summary>
    /// Ends every tackle by putting the boss back into Active with a fresh bob anchor.
    /// </summary>
    private void UpdateTackleReturn()
    {
        if (chargeAndReturn)
        {
            Vector3 toStart = chargeStartPos - transform.position;
            if (toStart.magnitude < 0.15f)
            {
                transform.position = chargeStartPos;
                // The anchor moves to wherever the charge began, which may be anywhere within the
                // bob range.
                startPosition = chargeStartPos;
                currentState = BossState.Active;
                currentFrame = 0;
                frameTimer = 0f;
                Debug.Log("Boss: Returned to start position!");
            }
            else
            {
                transform.position += toStart.normalized * chargeReturnSpeed * Time.deltaTime;
            }
            return;
        }
        // Sweep mode walks in from the right at tackleReturnSpeed and snaps to targetX, the same
        // way UpdateEntering does.
        Vector3 moveLeft = Vector3.left * tackleReturnSpeed * Time.deltaTime;
        transform.position += moveLeft;

        if (transform.position.x <= targetX)
        {
            transform.position = new Vector3(targetX, transform.position.y, 0f);
            startPosition = transform.position;
            currentState = BossState.Active;
            currentFrame = 0;
            frameTimer = 0f;
            Debug.Log("Boss: Returned to active position!");
        }
    }

    /// <summary>
    /// Advances one frame each time frameTimer passes the frame time. When a loop wraps, the state
    /// decides what happens: hold, leave the state, fire an attack, or restart the loop.
    /// </summary>
    private void UpdateAnimation()
    {
        // Frozen while pre-death explosions play, so the death frames begin only afterwards.
        if (preDeathPlaying) return;

        Sprite[] currentSprites = GetCurrentStateSprites();

        if (currentSprites == null || currentSprites.Length == 0) return;

        frameTimer += Time.deltaTime;
        float effectiveFrameTime = isPlayingAttackAnim ? attackFrameTime : frameTime;

        if (frameTimer >= effectiveFrameTime)
        {
            // The timer is set to 0 rather than reduced, so leftover time is dropped and each
            // frame lasts at least one full frame time.
            frameTimer = 0f;
            currentFrame++;

            if (currentFrame >= currentSprites.Length)
            {
                // The last death frame is held, and OnDeathComplete is scheduled 0.5 s later to
                // finish the boss.
                if (currentState == BossState.Death)
                {
                    currentFrame = currentSprites.Length - 1;
                    Invoke(nameof(OnDeathComplete), 0.5f);
                }
                else if (currentState == BossState.Hit && !isPlayingAttackAnim)
                {
                    currentState = BossState.Active;
                    currentFrame = 0;
                }
                else if (currentState == BossState.Spawning)
                {
                    if (enableSprites != null && enableSprites.Length > 0)
                    {
                        currentState = BossState.Enabling;
                        currentFrame = 0;
                        Debug.Log("Boss: Spawn animation complete, enabling!");
                    }
                    else
                    {
                        currentState = BossState.Active;
                        currentFrame = 0;
                        RefitCollider();
                        Debug.Log("Boss: Spawn animation complete, now active!");
                    }
                }
                else if (currentState == BossState.Enabling)
                {
                    currentState = BossState.Active;
                    currentFrame = 0;
                    RefitCollider();
                    Debug.Log("Boss: Enable animation complete, now active!");
                }
                else if (isPlayingAttackAnim)
                {
                    FireAttackOnCycle();

                    attackAnimRepeatsLeft--;
                    if (attackAnimRepeatsLeft <= 0)
                    {
                        isPlayingAttackAnim = false;
                        inAttackCooldown = true;
                        attackCooldownTimer = 0f;
                        Debug.Log("Boss: Attack animation complete, cooldown started");
                    }
                    currentFrame = 0;
                }
                else
                {
                    currentFrame = 0;
                }
            }
        }

        // The bounds and null checks stop a short or gappy array from throwing; a null entry
        // leaves the previous sprite shown.
        if (spriteRenderer != null && currentFrame < currentSprites.Length && currentSprites[currentFrame] != null)
        {
            spriteRenderer.sprite = currentSprites[currentFrame];
        }

        // flipX is forced on every frame while directional frames are in use, and nothing here
        // sets it back to false.
        if (useDirectionalSprites && spriteRenderer != null)
        {
            spriteRenderer.flipX = true;
        }
    }

    /// <summary>
    /// Chooses the frame array for the current state, falling back to idleSprites when a state's
    /// own array is empty. TackleWarning has no case, so it shows idle frames through the default
    /// branch.
    /// </summary>
    private Sprite[] GetCurrentStateSprites()
    {
        switch (currentState)
        {
            case BossState.Spawning:
                return spawnSprites != null && spawnSprites.Length > 0 ? spawnSprites : idleSprites;
            case BossState.Enabling:
                return enableSprites != null && enableSprites.Length > 0 ? enableSprites : idleSprites;
            case BossState.Active:
            case BossState.Hit:
                // During an attack, shark sessions show the roar frames when present; other
                // sessions show attackSprites.
                if (isPlayingAttackAnim)
                {
                    if (currentAttackIsShark && roarSprites != null && roarSprites.Length > 0)
                        return roarSprites;
                    if (attackSprites != null && attackSprites.Length > 0)
                        return attackSprites;
                }
                if (useDirectionalSprites && moveDirectionalSprites != null && moveDirectionalSprites.Length > 0)
                {
                    return moveDirectionalSprites;
                }
                return idleSprites;
            case BossState.Entering:
                return idleSprites;
            case BossState.Tackling:
            case BossState.TackleReturn:
                if (useDirectionalSprites && moveDirectionalSprites != null && moveDirectionalSprites.Length > 0)
                {
                    return moveDirectionalSprites;
                }
                return idleSprites;
            case BossState.Death:
                return deathSprites != null && deathSprites.Length > 0 ? deathSprites : idleSprites;
            default:
                return idleSprites;
        }
    }

    /// <summary>
    /// Picks one attack for the loop that just ended, with a fixed priority: shark wave (only in
    /// shark sessions), then water splash, then shockwave bars, then the current bullet pattern.
    /// </summary>
    private void FireAttackOnCycle()
    {
        Vector3 firePosition = transform.position;

        if (currentAttackIsShark && useSharkAttack) { SpawnSharkWave(); return; }
        if (useWaterAttack) { SpawnWaterAttack(); return; }
        if (useShockwave) { FireShockwave(firePosition); return; }

        // Only the bullet patterns need EnemyManager; the three attacks above are built directly.
        if (EnemyManager.Instance == null) return;

        switch (currentFirePattern)
        {
            case BossFirePattern.Circular: FireCircularPattern(firePosition); break;
            case BossFirePattern.Spiral: FireSpiralPattern(firePosition); break;
            case BossFirePattern.Aimed: FireAimedPattern(firePosition); break;
            case BossFirePattern.Spread: FireSpreadPattern(firePosition); break;
            case BossFirePattern.Random: FireRandomPattern(firePosition); break;
        }
    }

    /// <summary>
    /// Builds a 1x1 white texture once. At one pixel per unit the sprite is one world unit square,
    /// so each child's localScale sets its size directly and the renderer colour tints it.
    /// </summary>
    static Sprite GetShockwaveBarSprite()
    {
        if (shockwaveBarSprite == null)
        {
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();
            shockwaveBarSprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        }
        return shockwaveBarSprite;
    }

    /// <summary>
    /// Lays a horizontal row of bars from x -3 to 3, half a unit below the boss, with one or two
    /// 1-unit gaps to pass through. Each bar gets a trigger collider, a kinematic body and a
    /// ShockwaveBar script that receives the move speed and the bar's edges.
    /// </summary>
    private void FireShockwave(Vector3 origin)
    {
        float screenLeft = -3f;
        float screenRight = 3f;
        float gapWidth = 1f;
        float barMoveSpeed = 1.8f;
        float barY = origin.y - 0.5f;

        // Random.Range on ints excludes the maximum, so this gives 1 or 2 gaps.
        int gapCount = Random.Range(1, 3);
        float[] gapCenters = new float[gapCount];
        if (gapCount == 1)
        {
            gapCenters[0] = Random.Range(screenLeft + 1f, screenRight - 1f);
        }
        else
        {
            // The two gap centres fall on opposite sides of x = 0, within [-2, -0.3] and [0.3, 2].
            gapCenters[0] = Random.Range(screenLeft + 1f, -0.3f);
            gapCenters[1] = Random.Range(0.3f, screenRight - 1f);
        }
        System.Array.Sort(gapCenters);

        // The bounds are consumed in pairs as solid segments. One gap centred at 0.5 gives -3, 0,
        // 1, 3, which makes the bars [-3, 0] and [1, 3].
        var segBounds = new System.Collections.Generic.List<float>();
        segBounds.Add(screenLeft);
        for (int g = 0; g < gapCount; g++)
        {
            segBounds.Add(gapCenters[g] - gapWidth / 2);
            segBounds.Add(gapCenters[g] + gapWidth / 2);
        }
        segBounds.Add(screenRight);

        Sprite barSprite = GetShockwaveBarSprite();

        for (int i = 0; i < segBounds.Count; i += 2)
        {
            float segLeft = segBounds[i];
            float segRight = segBounds[i + 1];
            float segWidth = segRight - segLeft;
            // Gaps can overlap. With centres at -0.3 and 0.3, the middle pair is 0.2 and -0.2,
            // which has negative width and is skipped, so the two gaps merge into one open span
            // from -0.8 to 0.8.
            if (segWidth < 0.05f) continue;

            float centerX = (segLeft + segRight) / 2;

            GameObject barObj = new GameObject("ShockwaveBar");
            barObj.transform.position = new Vector3(centerX, barY, 0f);

            // --- Core beam (bright center) ---
            GameObject core = new GameObject("Core");
            core.transform.SetParent(barObj.transform, false);
            SpriteRenderer coreRenderer = core.AddComponent<SpriteRenderer>();
            coreRenderer.sprite = barSprite;
            coreRenderer.color = new Color(0.7f, 1f, 1f, 0.95f);
            coreRenderer.sortingOrder = 12;
            // Sorting orders 10 to 12 stack the halo, the glow and then the core and rims, so the
            // brighter layers draw over the fainter ones.
            core.transform.localScale = new Vector3(segWidth, 0.08f, 1f);

            // --- Inner glow (medium layer) ---
            GameObject inner = new GameObject("InnerGlow");
            inner.transform.SetParent(barObj.transform, false);
            SpriteRenderer innerRenderer = inner.AddComponent<SpriteRenderer>();
            innerRenderer.sprite = barSprite;
            innerRenderer.color = new Color(0.3f, 0.7f, 1f, 0.4f);
            innerRenderer.sortingOrder = 11;
            inner.transform.localScale = new Vector3(segWidth, 0.25f, 1f);

            // --- Outer glow (wide faint halo) ---
            GameObject outer = new GameObject("OuterGlow");
            outer.transform.SetParent(barObj.transform, false);
            SpriteRenderer outerRenderer = outer.AddComponent<SpriteRenderer>();
            outerRenderer.sprite = barSprite;
            outerRenderer.color = new Color(0.2f, 0.5f, 1f, 0.15f);
            outerRenderer.sortingOrder = 10;
            outer.transform.localScale = new Vector3(segWidth, 0.6f, 1f);

            // --- Top edge line (bright white rim) ---
            GameObject topEdge = new GameObject("TopEdge");
            topEdge.transform.SetParent(barObj.transform, false);
            topEdge.transform.localPosition = new Vector3(0, 0.15f, 0);
            SpriteRenderer topRenderer = topEdge.AddComponent<SpriteRenderer>();
            topRenderer.sprite = barSprite;
            topRenderer.color = new Color(1f, 1f, 1f, 0.6f);
            topRenderer.sortingOrder = 12;
            topEdge.transform.localScale = new Vector3(segWidth, 0.02f, 1f);

            // --- Bottom edge line ---
            GameObject botEdge = new GameObject("BotEdge");
            botEdge.transform.SetParent(barObj.transform, false);
            botEdge.transform.localPosition = new Vector3(0, -0.15f, 0);
            SpriteRenderer botRenderer = botEdge.AddComponent<SpriteRenderer>();
            botRenderer.sprite = barSprite;
            botRenderer.color = new Color(1f, 1f, 1f, 0.6f);
            botRenderer.sortingOrder = 12;
            botEdge.transform.localScale = new Vector3(segWidth, 0.02f, 1f);

            // --- Trigger ---
            BoxCollider2D col = barObj.AddComponent<BoxCollider2D>();
            col.isTrigger = true;
            col.size = new Vector2(segWidth, 0.2f);
            Rigidbody2D rb = barObj.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic;

            // --- Script ---
            ShockwaveBar bar = barObj.AddComponent<ShockwaveBar>();
            bar.Init(barMoveSpeed, segLeft, segRight);
        }

        Debug.Log($"Boss shockwave: {gapCount} gaps");
    }

    /// <summary>
    /// Needs both startup and splash frames. The notification frames may still be null and are
    /// passed on as they are.
    /// </summary>
    private void SpawnWaterAttack()
    {
        if (waterStartupSprites == null || waterSplashSprites == null) return;

        // Without a GameBoundary, fixed bounds of -4 to 4 are used.
        float screenLeft = GameBoundary.Instance != null ? GameBoundary.Instance.LeftBound : -4f;
        float screenRight = GameBoundary.Instance != null ? GameBoundary.Instance.RightBound : 4f;
        float screenBottom = GameBoundary.Instance != null ? GameBoundary.Instance.BottomBound : -4f;
        // With the fallback bounds, the width is 8, so attackX lands between -4 and 0.8.
        float screenWidth = screenRight - screenLeft;

        // random x in left 60% of screen, splash bottom-left
        float attackX = screenLeft + Random.Range(0f, 0.6f) * screenWidth;
        float attackY = screenBottom;

        GameObject obj = new GameObject("WaterAttack");
        obj.transform.position = new Vector3(attackX, attackY, 0f);
        WaterAttack wa = obj.AddComponent<WaterAttack>();
        // The fixed numeric and bool arguments go to WaterAttack.Init unchanged, and
        // splashAlignOffset comes from the inspector field.
        wa.Init(waterNotificationSprites, waterStartupSprites, waterSplashSprites, 3f, 3f, 12f, true, splashAlignOffset);

        Debug.Log($"Boss: Water attack spawned at x={attackX:F1}");
    }

    /// <summary>
    /// Supplying water frames also turns the water attack on.
    /// </summary>
    public void SetWaterAttackSprites(Sprite[] startup, Sprite[] splash)
    {
        waterStartupSprites = startup;
        waterSplashSprites = splash;
        useWaterAttack = true;
    }

    public void SetWaterNotificationSprites(Sprite[] notification)
    {
        waterNotificationSprites = notification;
    }

    /// <summary>
    /// Supplying shark frames also turns the shark attack on, and roar frames replace the attack
    /// frames during shark sessions.
    /// </summary>
    public void SetSharkAttackSprites(Sprite[] roar, Sprite[] shark)
    {
        roarSprites = roar;
        sharkSprites = shark;
        useSharkAttack = true;
    }

    /// <summary>
    /// Spreads five evenly spaced lanes half a unit inside the top and bottom bounds. With the
    /// fallback bounds of 3.5 and -3.5, the spacing is 1.75, giving lanes at -3.5, -1.75, 0, 1.75
    /// and 3.5. Sharks start in 3 or 4 distinct lanes at the boss's x.
    /// </summary>
    private void SpawnSharkWave()
    {
        if (sharkSprites == null || sharkSprites.Length == 0) return;

        float screenTop = GameBoundary.Instance != null ? GameBoundary.Instance.TopBound - 0.5f : 3.5f;
        float screenBottom = GameBoundary.Instance != null ? GameBoundary.Instance.BottomBound + 0.5f : -3.5f;
        int totalSlots = 5;
        float spacing = (screenTop - screenBottom) / (totalSlots - 1);
        int count = Random.Range(3, 5);

        List<int> selectedSlots = PickUniqueSlots(totalSlots, count);

        float spawnX = transform.position.x;

        foreach (int slot in selectedSlots)
        {
            float spawnY = screenBottom + slot * spacing;
            Vector3 pos = new Vector3(spawnX, spawnY, 0f);

            GameObject shark = new GameObject("SharkMinion");
            shark.transform.position = pos;
            SharkMinion sm = shark.AddComponent<SharkMinion>();
            sm.Init(sharkSprites, 2f);
        }
    }

    /// <summary>
    /// Draws without replacement by removing each chosen index from the pool, so no slot repeats.
    /// count is capped at totalSlots, and the result is sorted, so 5 slots and 3 picks drawn as 3,
    /// 0, 4 return [0, 3, 4].
    /// </summary>
    private List<int> PickUniqueSlots(int totalSlots, int count)
    {
        List<int> available = new List<int>();
        for (int i = 0; i < totalSlots; i++) available.Add(i);

        List<int> picked = new List<int>();
        count = Mathf.Min(count, totalSlots);
        while (picked.Count < count && available.Count > 0)
        {
            int idx = Random.Range(0, available.Count);
            picked.Add(available[idx]);
            available.RemoveAt(idx);
        }
        picked.Sort();
        return picked;
    }

    /// <summary>
    /// Called when fireTimer expires. With attack frames, it only picks the session kind and starts
    /// the attack animation; the projectiles come later from FireAttackOnCycle. Without attack
    /// frames, it fires the current pattern at once.
    /// </summary>
    private void FireCurrentPattern()
    {
        // With no EnemyManager, nothing starts, not even the sprite-based attacks that do not use
        // it themselves.
        if (EnemyManager.Instance == null) return;

        if (attackSprites != null && attackSprites.Length > 0 && !isPlayingAttackAnim)
        {
            if (useSharkAttack && useWaterAttack)
            {
                // alternate: water, then 3-4 sharks
                if (nextAttackIsShark)
                {
                    // sharks come in bursts: pick the burst size at the start of a burst
                    if (sharkBurstTarget == 0)
                        sharkBurstTarget = Random.Range(3, 5);
                    // For example, with a target of 3, shark sessions 1, 2 and 3 run. The third
                    // clears the counters and marks water as next, and one water session then
                    // flips back to sharks.
                    currentAttackIsShark = true;
                    sharkBurstCount++;
                    if (sharkBurstCount >= sharkBurstTarget)
                    {
                        sharkBurstCount = 0;
                        sharkBurstTarget = 0;
                        nextAttackIsShark = false;
                    }
                }
                else
                {
                    currentAttackIsShark = false;
                    nextAttackIsShark = true;
                }
            }
            else if (useSharkAttack)
            {
                currentAttackIsShark = true;
            }
            else
            {
                // Non-shark sessions end up as water, shockwave or bullets, depending on the flags
                // FireAttackOnCycle checks.
                currentAttackIsShark = false;
            }
            PlayAttackAnimation();
            return;
        }

        // This path sets no cooldown, so shots come every fireRate seconds.
        Vector3 firePosition = transform.position;
        Debug.Log($"Boss firing from position: {firePosition}");

        switch (currentFirePattern)
        {
            case BossFirePattern.Circular:
                FireCircularPattern(firePosition);
                break;
            case BossFirePattern.Spiral:
                FireSpiralPattern(firePosition);
                break;
            case BossFirePattern.Aimed:
                FireAimedPattern(firePosition);
                break;
            case BossFirePattern.Spread:
                FireSpreadPattern(firePosition);
                break;
            case BossFirePattern.Random:
                FireRandomPattern(firePosition);
                break;
        }
    }

    /// <summary>
    /// Evenly spaced ring starting at +x: 12 bullets are 30 degrees apart.
    /// </summary>
    private void FireCircularPattern(Vector3 position)
    {
        float angleStep = 360f / circularBulletCount;
        for (int i = 0; i < circularBulletCount; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad;
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            EnemyManager.Instance.FireBullet(position, direction, 2.8f * bulletSpeedMult, GetBossName() + " (Bullet)");
        }
    }

    /// <summary>
    /// Fires two opposite bullets and turns the pair by spiralSpeed degrees per shot. With
    /// spiralSpeed 30, the pairs go 0/180, then 30/210, and so on, and the angle is kept below 360.
    /// </summary>
    private void FireSpiralPattern(Vector3 position)
    {
        int bulletsPerShot = 2;
        for (int i = 0; i < bulletsPerShot; i++)
        {
            float angle = (spiralAngle + i * 180f) * Mathf.Deg2Rad;
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            EnemyManager.Instance.FireBullet(position, direction, 3.5f * bulletSpeedMult, GetBossName() + " (Bullet)");
        }
        spiralAngle += spiralSpeed;
        if (spiralAngle >= 360f)
        {
            spiralAngle -= 360f;
        }
    }

    /// <summary>
    /// Without a player, a single leftward bullet is fired. Otherwise a faster centre shot goes at
    /// the player, flanked by two slower shots 15 degrees to either side, which use the FireBullet
    /// overload without a name.
    /// </summary>
    private void FireAimedPattern(Vector3 position)
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null)
        {
            EnemyManager.Instance.FireBullet(position, Vector3.left, 3.5f * bulletSpeedMult, GetBossName() + " (Bullet)");
            return;
        }

        Vector3 aimDirection = (player.transform.position - position).normalized;
        EnemyManager.Instance.FireBullet(position, aimDirection, 4.2f * bulletSpeedMult, GetBossName() + " (Bullet)");

        Vector3 leftDir = Quaternion.Euler(0, 0, 15f) * aimDirection;
        Vector3 rightDir = Quaternion.Euler(0, 0, -15f) * aimDirection;
        EnemyManager.Instance.FireBullet(position, leftDir, 3.5f * bulletSpeedMult);
        EnemyManager.Instance.FireBullet(position, rightDir, 3.5f * bulletSpeedMult);
    }

    /// <summary>
    /// Fans bullets around straight left. With spreadAngle 60 and 5 bullets, the step is 15, giving
    /// -30, -15, 0, 15 and 30 degrees.
    /// </summary>
    private void FireSpreadPattern(Vector3 position)
    {
        float angleStep = spreadAngle / (spreadBulletCount - 1);
        float startAngle = -spreadAngle / 2f;

        for (int i = 0; i < spreadBulletCount; i++)
        {
            float angle = startAngle + angleStep * i;
            Vector3 direction = Quaternion.Euler(0, 0, angle) * Vector3.left;
            EnemyManager.Instance.FireBullet(position, direction, 3.5f * bulletSpeedMult, GetBossName() + " (Bullet)");
        }
    }

    /// <summary>
    /// Fires 3 to 7 bullets (the int maximum is exclusive), each at a random angle between 120 and
    /// 240 degrees, a cone facing left, with a random float speed from 2.1 to 4.9 before the
    /// multiplier.
    /// </summary>
    private void FireRandomPattern(Vector3 position)
    {
        int bulletCount = Random.Range(3, 8);
        for (int i = 0; i < bulletCount; i++)
        {
            float randomAngle = Random.Range(120f, 240f) * Mathf.Deg2Rad;
            Vector3 direction = new Vector3(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle), 0f);
            float speed = Random.Range(2.1f, 4.9f) * bulletSpeedMult;
            EnemyManager.Instance.FireBullet(position, direction, speed, GetBossName() + " (Bullet)");
        }
    }

    /// <summary>
    /// Rerolls until the pick differs from the current pattern. With five values, each roll
    /// succeeds four times in five.
    /// </summary>
    private void ChangeFirePattern()
    {
        BossFirePattern[] patterns = (BossFirePattern[])System.Enum.GetValues(typeof(BossFirePattern));
        BossFirePattern newPattern;
        do
        {
            newPattern = patterns[Random.Range(0, patterns.Length)];
        } while (newPattern == currentFirePattern);

        currentFirePattern = newPattern;
        Debug.Log($"Boss: Changed fire pattern to {currentFirePattern}");
    }

    /// <summary>
    /// Ignores damage in the same states that IsHittable rejects. During the tackle states, damage
    /// counts but the state is left alone.
    /// </summary>
    public override void TakeHit(int damage = 1)
    {
        if (currentState == BossState.Death || currentState == BossState.Entering || currentState == BossState.Spawning || currentState == BossState.Enabling)
        {
            return;
        }

        // HP is not clamped, so 3 damage at 2 HP leaves -1, which still triggers Die. Later hits
        // are then ignored by the Death guard.
        currentHP -= damage;
        Debug.Log($"Boss HP: {currentHP}/{maxHP}");

        if (currentHP <= 0)
        {
            Die();
        }
        else
        {
            // The flicker path never enters Hit, and a hit during a running flicker deals damage
            // without restarting it.
            if (useFlickerOnHit)
            {
                if (!isFlickering)
                    StartCoroutine(FlickerEffect());
            }
            else if (currentState == BossState.Active || currentState == BossState.Hit)
            {
                // Hit still runs UpdateActive, so movement, firing and tackling continue. It
                // returns to Active after one loop of the idle or directional frames, because
                // hitSprites is not used for any state. A tackle in progress is not interrupted.
                currentState = BossState.Hit;
                currentFrame = 0;
                frameTimer = 0f;
            }
        }
    }

    private void Die()
    {
        currentState = BossState.Death;
        currentFrame = 0;
        frameTimer = 0f;
        preDeathPlaying = true;

        // Disabling the collider stops further trigger contacts. The cleanup below searches the
        // whole scene, so it removes every WaterAttack, SharkMinion and ShockwaveBar present, not
        // only this boss's.
        if (boxCollider != null)
        {
            boxCollider.enabled = false;
        }

        // destroy leftover projectiles and minions
        foreach (WaterAttack wa in FindObjectsByType<WaterAttack>(FindObjectsSortMode.None))
            Destroy(wa.gameObject);
        foreach (SharkMinion sm in FindObjectsByType<SharkMinion>(FindObjectsSortMode.None))
            Destroy(sm.gameObject);
        foreach (ShockwaveBar sb in FindObjectsByType<ShockwaveBar>(FindObjectsSortMode.None))
            Destroy(sb.gameObject);

        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnBossKilled();
        }

        if (ItemDropSystem.Instance != null)
        {
            ItemDropSystem.Instance.SpawnItemsFromBoss(transform.position);
        }

        // Explosions run after rewards and drops. Until they finish, preDeathPlaying keeps the
        // animation still.
        StartCoroutine(BossPreDeathCoroutine());
        Debug.Log("Boss defeated!");
    }

    /// <summary>
    /// Waits for PlayPreDeathExplosions to finish, then restarts UpdateAnimation at frame 0 so the
    /// death frames play. Their end schedules OnDeathComplete.
    /// </summary>
    private IEnumerator BossPreDeathCoroutine()
    {
        yield return StartCoroutine(PlayPreDeathExplosions());
        preDeathPlaying = false;
        currentFrame = 0;
        frameTimer = 0f;
    }

    /// <summary>
    /// Raises OnBossDefeated, if anything is subscribed, before destroying the boss.
    /// </summary>
    private void OnDeathComplete()
    {
        OnBossDefeated?.Invoke();
        Destroy(gameObject);
    }

    /// <summary>
    /// Alternates 30% alpha and full white every 0.05 s. Each pass adds 0.1 s to elapsed, so about
    /// three passes fill the 0.3 s. The colour always ends on white.
    /// </summary>
    private IEnumerator FlickerEffect()
    {
        isFlickering = true;

        float flickerDuration = 0.3f;
        float flickerInterval = 0.05f;
        float elapsed = 0f;

        while (elapsed < flickerDuration)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.color = new Color(1, 1, 1, 0.3f);
            }
            yield return new WaitForSeconds(flickerInterval);

            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.white;
            }
            yield return new WaitForSeconds(flickerInterval);

            elapsed += flickerInterval * 2;
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }
        isFlickering = false;
    }

    /// <summary>
    /// Contacts are ignored in the same states where TakeHit refuses damage.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (currentState == BossState.Death || currentState == BossState.Entering || currentState == BossState.Spawning || currentState == BossState.Enabling)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();
            if (player != null && !player.IsInvincible())
            {
                // Damage passes through the player's own invincibility check, so repeated contact
                // while the player is invincible does nothing.
                player.TakeDamage(GetBossName());
            }
        }
        else if (other.CompareTag("PlayerBullet"))
        {
            // Damage comes from PlayerFireSystem, or is 1 without it. The bullet object is not
            // touched here.
            int dmg = PlayerFireSystem.Instance != null ? PlayerFireSystem.Instance.GetCurrentDamage() : 1;
                TakeHit(dmg);
        }
    }

    /// <summary>
    /// hSpeed and hRange feed the vertical bob. Setting currentHP too keeps the boss at full health
    /// for the new stage.
    /// </summary>
    public override void ConfigureForStage(int hp, float rate, float hSpeed, float hRange, float scale, float eSpeed, float patInterval)
    {
        maxHP = hp;
        currentHP = hp;
        fireRate = rate;
        verticalSpeed = hSpeed;
        verticalRange = hRange;
        bossScale = scale;
        enterSpeed = eSpeed;
        patternChangeInterval = patInterval;
        // Applies the scale immediately, and bossScale carries it into Start if Start has not run
        // yet.
        transform.localScale = Vector3.one * scale;
    }

    /// <summary>
    /// Replaces the frame sets and recomputes the directional flag from moveDir. With spawn frames,
    /// it restarts the Spawning state whatever state the boss is in.
    /// </summary>
    public void SetSprites(Sprite[] idle, Sprite[] moveDir, Sprite[] die, Sprite[] spawn, Sprite[] enable, bool flickerHit)
    {
        idleSprites = idle;
        moveDirectionalSprites = moveDir;
        // hitSprites is cleared; no state reads it.
        hitSprites = null;
        deathSprites = die;
        spawnSprites = spawn;
        enableSprites = enable;
        useDirectionalSprites = moveDir != null && moveDir.Length > 0;
        useFlickerOnHit = flickerHit;

        if (spawnSprites != null && spawnSprites.Length > 0)
        {
            currentState = BossState.Spawning;
            currentFrame = 0;
            frameTimer = 0f;
            // Spawning happens in place, so the boss is moved to targetX and the bob anchor
            // follows.
            transform.position = new Vector3(targetX, transform.position.y, 0f);
            startPosition = transform.position;
            if (spriteRenderer != null) spriteRenderer.sprite = spawnSprites[0];
        }
        else if (idleSprites != null && idleSprites.Length > 0)
        {
            if (spriteRenderer != null) spriteRenderer.sprite = idleSprites[0];
        }
        // Refits against whichever first frame was just assigned, or the inspector box when there
        // is none.
        RefitCollider();
    }

    /// <summary>
    /// Resetting tackleTimer means the first tackle comes a full cooldown after this call.
    /// </summary>
    public void ConfigureTackle(bool enabled, float cooldown, float speed)
    {
        canTackle = enabled;
        tackleCooldown = cooldown;
        tackleSpeed = speed;
        tackleTimer = 0f;
        chargeAndReturn = false;
    }

    /// <summary>
    /// Same as ConfigureTackle but in charge mode, with its own return speed.
    /// </summary>
    public void ConfigureChargeAndReturn(bool enabled, float cooldown, float speed, float returnSpeed)
    {
        canTackle = enabled;
        tackleCooldown = cooldown;
        tackleSpeed = speed;
        chargeReturnSpeed = returnSpeed;
        tackleTimer = 0f;
        chargeAndReturn = true;
    }

    /// <summary>
    /// A non-empty array moves firing onto the attack-animation path in FireCurrentPattern.
    /// </summary>
    public void SetAttackSprites(Sprite[] sprites)
    {
        attackSprites = sprites;
    }

    public void ConfigureAttackAnimation(int minRepeats, int maxRepeats)
    {
        attackAnimMinRepeats = minRepeats;
        attackAnimMaxRepeats = maxRepeats;
    }

    /// <summary>
    /// Picks the loop count from the inclusive configured range and restarts frames, so the attack
    /// frames begin at once.
    /// </summary>
    private void PlayAttackAnimation()
    {
        isPlayingAttackAnim = true;
        attackAnimRepeatsLeft = Random.Range(attackAnimMinRepeats, attackAnimMaxRepeats + 1);
        currentFrame = 0;
        frameTimer = 0f;
        Debug.Log($"Boss: Playing attack animation ({attackAnimRepeatsLeft} repeats)");
    }

    public override int GetCurrentHP() { return currentHP; }
    public override int GetMaxHP() { return maxHP; }
    public override string GetBossName() { return bossName; }

    public BossState GetState() { return currentState; }

    public override Sprite GetIdleSprite()
    {
        if (idleSprites == null || idleSprites.Length == 0) return null;
        return idleSprites[0];
    }

    /// <summary>
    /// Mirrors the guard in TakeHit and OnTriggerEnter2D: only the Death, Entering, Spawning and
    /// Enabling states refuse hits.
    /// </summary>
    public override bool IsHittable()
    {
        return currentState != BossState.Death && currentState != BossState.Entering && currentState != BossState.Spawning && currentState != BossState.Enabling;
    }
}
