using UnityEngine;

/// <summary>
/// Player bullet behavior with two states: Moving and Splash.
/// Animates forward sprite cycle while moving, then splash animation on hit.
/// </summary>
public class PlayerBullet : MonoBehaviour
{
    /// <summary>
    /// State machine for bullet behavior.
    /// </summary>
    public enum BulletState
    {
        Moving,  // Flying toward target, animating bolt sprites
        Splash   // Impact animation, playing hit sprites
    }

    [Header("Movement Settings")]
    public float speed = 10f;
    public float lifetime = 5f;  // Despawn after this time if no hit
    public float bulletScale = 1.5f;

    [HideInInspector] // Set at runtime by PlayerFireSystem
    public Vector3 direction = Vector3.right;

    [Header("Moving Animation")]
    public Sprite[] movingSprites;
    public float movingFrameTime = 0.1f; // Time per frame

    [Header("Splash Animation")]
    public Sprite[] splashSprites;

    [Tooltip("Reorder sprites from column-order (0,4,8,1,5,9...) to row-order (0,1,2,3,4,5...)")]
    public bool reorderSplashSprites = true;
    public int splashColumns = 4; // Fire sprites layout
    public int splashRows = 3;

    public float splashFrameTime = 0.05f; // Fast splash

    [Header("Collider Settings")]
    public float colliderRadius = 0.2f;

    // Runtime state
    private SpriteRenderer spriteRenderer;
    private CircleCollider2D circleCollider;
    private BulletState currentState;
    private int currentFrame;
    private float frameTimer;
    private float lifeTimer;

    void Awake()
    {
        // Get components (prefab should have them pre-configured)
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }

        // Ensure bullets clip at game boundary (cloned via Instantiate, so even
        // the prefab-authored bullet needs this registration at runtime).
        GameBoundaryClipMask.Register(spriteRenderer);

        circleCollider = GetComponent<CircleCollider2D>();
        if (circleCollider == null)
        {
            circleCollider = gameObject.AddComponent<CircleCollider2D>();
        }

        // Set collider properties
        circleCollider.radius = colliderRadius;
        circleCollider.isTrigger = true;
        gameObject.tag = "PlayerBullet";

        // Load runtime sprites from Resources (config‑free)
        LoadBoltSprites();
        // This must run before the reorder check below, because it replaces splashSprites and
        // clears reorderSplashSprites.
        LoadHitSprites();
        // Local scale multiplies the PPU-derived sprite size and the collider radius alike, so the
        // effective hit radius is colliderRadius * bulletScale, for example 0.2 * 1.5 = 0.3.
        transform.localScale = new Vector3(bulletScale, bulletScale, 1f);

        // Ensure horizontal flip is disabled (angles handle direction)
        spriteRenderer.flipX = false;

        // Reorder splash sprites from column-order to row-order if needed
        if (reorderSplashSprites && splashSprites != null && splashSprites.Length == splashColumns * splashRows)
        {
            // This runs only when the sprite count equals splashColumns * splashRows.
            // LoadHitSprites sets reorderSplashSprites to false whenever it loads textures, so
            // this only reorders when no hit textures are found in Resources.
            ReorderSplashSprites();
        }
    }

    /// <summary>
    /// Load the bolt bullet frames from Resources and populate movingSprites.
    /// Locked to PPU=200.
    /// </summary>
    void LoadBoltSprites()
    {
        Texture2D[] tex = Resources.LoadAll<Texture2D>("ShootingTextures/bullet/Bullet");
        if (tex == null || tex.Length == 0)
        {
            Debug.LogWarning("PlayerBullet: No bullet sprites found at Resources/ShootingTextures/bullet/Bullet");
            return;
        }

        // Ensure sorted order by name
        System.Array.Sort(tex, (a, b) => a.name.CompareTo(b.name));

        // At 200 pixels per unit, a 100-pixel-wide frame spans 0.5 world units before bulletScale.
        const float PPU = 200f;
        movingSprites = new Sprite[tex.Length];
        for (int i = 0; i < tex.Length; i++)
        {
            var t = tex[i];
            movingSprites[i] = Sprite.Create(
                t,
                new Rect(0, 0, t.width, t.height),
                new Vector2(0.5f, 0.5f),
                PPU
            );
        }
    }

    /// <summary>
    /// Load the hit sprites from Resources and populate splashSprites.
    /// Locked to PPU=100.
    /// </summary>
    void LoadHitSprites()
    {
        Texture2D[] fireTextures = Resources.LoadAll<Texture2D>("ShootingTextures/PlayerBulletHit");
        if (fireTextures == null || fireTextures.Length == 0)
        {
            Debug.LogWarning("PlayerBullet: No hit sprites found at Resources/ShootingTextures/PlayerBulletHit");
            return;
        }

        // Ensure sorted order by name
        System.Array.Sort(fireTextures, (a, b) => a.name.CompareTo(b.name));

        // Hit frames use half the PPU of the bolt frames, so an equal-sized texture appears twice
        // as large.
        const float PPU = 100f;
        splashSprites = new Sprite[fireTextures.Length];
        for (int i = 0; i < fireTextures.Length; i++)
        {
            var t = fireTextures[i];
            splashSprites[i] = Sprite.Create(
                t,
                new Rect(0, 0, t.width, t.height),
                new Vector2(0.5f, 0.5f),
                PPU
            );
        }
        
        // Disable runtime reordering since the loaded set is already in order
        reorderSplashSprites = false;
    }

    /// <summary>
    /// Reorder splash sprites from column-major order to row-major order.
    /// </summary>
    void ReorderSplashSprites()
    {
        Sprite[] reordered = new Sprite[splashSprites.Length];
        for (int row = 0; row < splashRows; row++)
        {
            for (int col = 0; col < splashColumns; col++)
            {
                // Column-major source: column 0 (all rows), then column 1...
                // For 4x3: Column 0 = [0,4,8], Column 1 = [1,5,9], etc.
                int sourceIndex = col * splashRows + row; // Column-major source
                int targetIndex = row * splashColumns + col; // Row-major target
                reordered[targetIndex] = splashSprites[sourceIndex];
            }
        }
        splashSprites = reordered;
    }

    /// <summary>
    /// Initialize bullet for shooting (called by PlayerFireSystem).
    /// </summary>
    public void Initialize()
    {
        // Reset state
        currentState = BulletState.Moving;
        currentFrame = 0;
        frameTimer = 0f;
        lifeTimer = 0f;

        // Align bullet visually to direction (sprites face RIGHT by art convention)
        float deg = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0, 0, deg);  // Rotate only around Z for 2D

        // Enable components
        if (circleCollider != null)
        {
            circleCollider.enabled = true;
        }

        // Set initial moving sprite
        if (spriteRenderer != null && movingSprites != null && movingSprites.Length > 0)
        {
            spriteRenderer.sprite = movingSprites[0];
        }
    }

    void Update()
    {
        // State machine
        switch (currentState)
        {
            case BulletState.Moving:
                UpdateMoving();
                break;

            case BulletState.Splash:
                UpdateSplash();
                break;
        }
    }

    /// <summary>
    /// Update moving state: movement and forward sprite cycle animation.
    /// </summary>
    void UpdateMoving()
    {
        // Move bullet forward
        transform.position += direction * speed * Time.deltaTime;

        // Animate forward sprite cycle
        if (movingSprites != null && movingSprites.Length > 0)
        {
            frameTimer += Time.deltaTime;
            if (frameTimer >= movingFrameTime)
            {
                frameTimer = 0f;
                // Looping is done by modulo. frameTimer resets to zero rather than subtracting, so
                // any leftover time is dropped and a long frame never skips frames.
                currentFrame = (currentFrame + 1) % movingSprites.Length;

                if (spriteRenderer != null)
                {
                    spriteRenderer.sprite = movingSprites[currentFrame];
                }
            }
        }

        // Check lifetime
        lifeTimer += Time.deltaTime;
        // The lifetime check comes first, so when both limits are reached in the same frame, the
        // bullet is returned only once.
        if (lifeTimer >= lifetime)
        {
            ReturnToPool();
        }
        else if (IsOutOfBounds())
        {
            ReturnToPool();
        }
    }

    /// <summary>
    /// Update splash state: play splash animation, return to pool at end.
    /// </summary>
    void UpdateSplash()
    {
        if (splashSprites != null && splashSprites.Length > 0)
        {
            frameTimer += Time.deltaTime;
            if (frameTimer >= splashFrameTime)
            {
                frameTimer = 0f;
                // splashSprites[0] is shown by StartSplash, so advancing starts at frame 1. After
                // the last frame, one more splashFrameTime passes before the bullet is returned.
                currentFrame++;

                // End of splash animation
                if (currentFrame >= splashSprites.Length)
                {
                    // The state stays Splash after return, and Initialize must reset it before the
                    // next use.
                    ReturnToPool();
                }
                else
                {
                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sprite = splashSprites[currentFrame];
                    }
                }
            }
        }
        else
        {
            // No sprites, end immediately
            ReturnToPool();
        }
    }

    /// <summary>
    /// Transition to splash state at hit position.
    /// </summary>
    void StartSplash(Vector3 hitPosition)
    {
        transform.position = hitPosition;
        currentState = BulletState.Splash;
        currentFrame = 0;
        frameTimer = 0f;

        // Disable collider during splash
        if (circleCollider != null)
        {
            // With the collider off, no further trigger hits register during the splash. The state
            // check in OnTriggerEnter2D also guards against this.
            circleCollider.enabled = false;
        }

        // Set first splash sprite
        if (spriteRenderer != null && splashSprites != null && splashSprites.Length > 0)
        {
            spriteRenderer.sprite = splashSprites[0];
        }
    }

    /// <summary>
    /// Check if bullet has exceeded game boundary bounds.
    /// </summary>
    bool IsOutOfBounds()
    {
        float x = transform.position.x;
        float y = transform.position.y;

        // Check global boundary if available
        if (GameBoundary.Instance != null)
        {
            // The margin lets a bullet fully leave the visible area before it is recycled.
            const float margin = 2f; // Extra margin before despawning
            return x < GameBoundary.Instance.LeftBound - margin ||
                   x > GameBoundary.Instance.RightBound + margin ||
                   y < GameBoundary.Instance.BottomBound - margin ||
                   y > GameBoundary.Instance.TopBound + margin;
        }
        
        // Fallback to hardcoded bounds
        return y < -10f || y > 10f || x < -15f || x > 15f;
    }

    /// <summary>
    /// Return bullet to pool (PlayerFireSystem).
    /// </summary>
    void ReturnToPool()
    {
        if (PlayerFireSystem.Instance != null)
        {
            // When a pool owner exists, cleanup belongs to it, and the bullet never deactivates
            // itself.
            PlayerFireSystem.Instance.DespawnBullet(this);
        }
        else
        {
            // Fallback: deactivate
            gameObject.SetActive(false);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // COLLISION HANDLING
        // Only process collisions while the bullet is in active Moving state.
        // If the bullet is already in Splash or has returned to the pool, ignore any hits.
        if (currentState != BulletState.Moving)
        {
            return;
        }
        
        if (other.CompareTag("Enemy"))
        {
            // Reject hits outside the screen-center play area (e.g. in an off-screen
            // piranha slot column). Bullets near such slots would otherwise damage the
            // pending enemy until it was spawned.
            if (GameBoundary.Instance != null &&
                !GameBoundary.Instance.IsInsidePlayArea(other.transform.position))
            {
                return;
            }

            // ALIGN BULLET TO CENTER OF IMPACT
            // We compute the closest point on the enemy's collider to the bullet,
            // then pull it inward toward the collider center so the splash animation
            // starts inside the enemy sprite.
            
            // Handle Enemy (Normal)
            Enemy enemy = other.GetComponent<Enemy>();
            if (enemy != null)
            {
                // IMMUNITY CHECK
                if (enemy.GetState() == Enemy.EnemyState.Death)
                {
                    // Returning here also skips the splash, so the bullet keeps flying through an
                    // enemy in its Death state.
                    return; // Met death immunity window — pass through.
                }

                // Apply 1 point of damage
                enemy.TakeHit(1);
            }
            
            // Handle Piranha
            PiranhaEnemy piranha = other.GetComponent<PiranhaEnemy>();
            // The enemy-type checks are independent, not else-if. An object carrying several of
            // these components takes one hit from each.
            if (piranha != null && !piranha.IsDead())
            {
                piranha.TakeHit(1);
            }
            
            // Handle Jellyfish
            JellyfishEnemy jelly = other.GetComponent<JellyfishEnemy>();
            if (jelly != null && !jelly.IsDead())
            {
                jelly.TakeHit(1);
            }
            
            // Handle Bat
            BatEnemy bat = other.GetComponent<BatEnemy>();
            if (bat != null && !bat.IsDead())
            {
                 bat.TakeHit(1);
            }

            // Handle Ghost
            GhostEnemy ghost = other.GetComponent<GhostEnemy>();
            if (ghost != null && !ghost.IsDead())
            {
                 ghost.TakeHit(1);
            }

            // Step 1: Find the closest point on the enemy's collider to the bullet
            // This gives us the exact impact location where the collision occurred.
            Vector3 closestPoint = other.ClosestPoint(transform.position);
            
            // Step 2: Get the collider's center in world space.
            Vector3 colliderCenter = other.bounds.center;
            
            // Step 3: Clamp the offset from the center to 65% of the collider's extents,
            // so the splash starts inside the enemy but still toward the impact side.
            const float extentFraction = 0.65f;

            // Worked example: bounds extents (1, 0.5) give a clamp box of ±0.65 by ±0.325, so a
            // closest point 1.0 right of center becomes an offset of 0.65, and the splash lands
            // inside the sprite.
            Vector3 clampExtents = other.bounds.extents*extentFraction;
            Vector3 deltaP = closestPoint - colliderCenter;
            deltaP.x = Mathf.Clamp(deltaP.x, -clampExtents.x, clampExtents.x);
            deltaP.y = Mathf.Clamp(deltaP.y, -clampExtents.y, clampExtents.y);
            // Z offset is dropped so the splash keeps the collider center's depth rather than the
            // bullet's.
            deltaP.z = 0;
            StartSplash(colliderCenter + deltaP);
        }
    }
}
