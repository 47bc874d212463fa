/*
 * Runs the player ship: each frame it reads WASD or arrow keys, moves the ship at a capped speed
 * inside the game boundary, picks an up, down or level sprite, animates three engine-flame
 * children and fires while Space or Z is held. Hits arrive through TakeDamage, which lowers the
 * life count, notifies the other game systems and then either starts a timed invincibility window
 * or begins the death sequence. GrantShield uses the same invincibility state but shows an
 * animated overlay instead of a flicker. UpdateInvincibility counts both kinds down and
 * EndInvincibility clears them. Start builds the sprites, collider and flame objects that Update
 * and Die later rely on.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance, so other scripts can reach the player
    /// without a reference.
    /// </summary>
    public static PlayerController Instance { get; private set; }

    [Header("Movement Settings")]
    public float moveSpeed = 3.5f;

    /// <summary>
    /// Holds the inspector speed captured in Awake. SetMoveSpeedBonus always scales from this
    /// value, so repeated bonus calls replace each other instead of compounding.
    /// </summary>
    private float baseMoveSpeed;

    public float shipScale = 1.2f;

    [Header("Engine Animation")]
    public float engineFrameRate = 16f;
    public Vector2 engineFireOffset = new Vector2(-0.56f, 0f);

    [Header("Death Explosion")]
    public float explosionFrameRate = 6f;
    /// <summary>
    /// Also acts as the death flag: Update does nothing once this reaches zero or below.
    /// </summary>
    private int currentLives;

    [Header("Rotation Settings")]
    public float maxTiltAngle = 20f;
    public float rotationSpeed = 10f;

    [Header("Collider Settings")]
    public Vector2 colliderSize = new Vector2(0.37f, 0.15f);

    [Header("Invincibility Settings")]
    public float invincibilityDuration = 2f;
    public float flickerInterval = 0.1f;

    [Header("Lives Settings")]
    public int maxLives = 3;

    /// <summary>
    /// Static, so it outlives this instance. It is written only on the hit that takes the last life
    /// and is read by Die's log line.
    /// </summary>
    public static string LastKilledBy = "";

    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;
    private float targetRotation = 0f;

    /// <summary>
    /// Invincibility state shared by the hit flicker and the shield: the timer counts down in
    /// UpdateInvincibility, and isVisible tracks the current flicker phase.
    /// </summary>
    private bool isInvincible;
    private float invincibilityTimer;
    private float flickerTimer;
    private bool isVisible = true;

    /// <summary>
    /// The overlay object exists only while a shield is up and is destroyed in EndInvincibility.
    /// The loaded overlay frames stay cached for later shields.
    /// </summary>
    private bool isShieldActive;
    private GameObject shieldOverlayObj;
    private SpriteRenderer shieldOverlaySR;
    private Sprite[] shieldOverlaySprites;
    private int shieldFrameIndex;
    private float shieldFrameTimer;
    /// <summary>
    /// One twelfth of a second per overlay frame, which is 12 frames per second.
    /// </summary>
    private const float ShieldFrameTime = 1f / 12f;

    private Sprite shipNormalSprite;
    private Sprite shipDamagedSprite;
    private Sprite shipUpSprite;
    private Sprite shipDownSprite;

    private GameObject engineFireObj;
    private SpriteRenderer engineFireRenderer;
    private GameObject engineFireTopObj;
    private SpriteRenderer engineFireTopRenderer;
    private GameObject engineFireBottomObj;
    private SpriteRenderer engineFireBottomRenderer;

    private Sprite[] simpleFlightSprites;
    private Sprite[] turboFlightSprites;
    private int engineFrameIndex;
    private float engineFrameTimer;
    private bool isTurbo;

    /// <summary>
    /// Pixels per unit for the hull sprites. Flame frames are created at 125, so at equal texture
    /// size a flame pixel draws twice as large as a hull pixel.
    /// </summary>
    private const float NEW_SHIP_PPU = 250f;

    void Awake()
    {
        Instance = this;
        // Captured before Start applies any upgrade bonus to moveSpeed.
        baseMoveSpeed = moveSpeed;

        // Ensures a fire system exists, loading its bullet prefab from Resources when this object
        // has to add one itself.
        if (PlayerFireSystem.Instance == null)
        {
            var fireSystem = gameObject.AddComponent<PlayerFireSystem>();
            fireSystem.bulletPrefab = Resources.Load<GameObject>("Prefabs/PlayerBullet");
        }
    }

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }
        colliderSize = new Vector2(0.37f, 0.15f);
        boxCollider.size = colliderSize;
        // A trigger collider reports overlaps without physically pushing the ship.
        boxCollider.isTrigger = true;

        // Hitbox outline, green and hidden unless toggled.
        var hitboxViz = gameObject.AddComponent<HitboxVisualizer>();
        hitboxViz.hitboxColor = Color.green;
        hitboxViz.alwaysShow = false;

        if (!gameObject.CompareTag("Player"))
        {
            gameObject.tag = "Player";
        }

        engineFireOffset = new Vector2(-0.56f, 0f);

        // The sprites must be loaded before the normal sprite is assigned below. CreateEngineFire
        // copies its sorting settings from spriteRenderer, so that renderer must exist on this
        // object.
        LoadShipSprites();
        CreateEngineFire();

        if (shipNormalSprite != null)
        {
            spriteRenderer.sprite = shipNormalSprite;
        }

        shipScale = 1.4f;
        transform.localScale = new Vector3(shipScale, shipScale, 1f);

        // Runs after baseMoveSpeed is captured, so the bonus is applied to the inspector speed.
        if (UpgradeSystem.Instance != null)
        {
            SetMoveSpeedBonus(UpgradeSystem.Instance.GetMoveSpeedBonus());
        }

        maxLives = 3;
        // Lives reset to the full count on every Start and are pushed to the UI straight away.
        currentLives = maxLives;
        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.SetLives(currentLives);
        }

        if (GameBoundary.Instance != null)
        {
            // The ship spawns 1.5 units in from the left edge, at vertical centre.
            float initialX = GameBoundary.Instance.LeftBound + 1.5f;
            transform.position = new Vector3(initialX, 0f, 0f);
        }
    }

    void Update()
    {
        // These early returns skip the whole frame, so the invincibility timer also stops counting
        // during blocked input, pause, story screens and dialogue.
        if (StageManager.IsInputBlocked)
            return;

        if (OptionTestLayout.IsPaused)
            return;

        if (StageStoryViewer.Instance != null && StageStoryViewer.Instance.IsActive)
            return;

        if (DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue())
            return;

        // The dead ship neither moves nor fires while its explosion plays.
        if (currentLives <= 0)
            return;

        UpdateInvincibility();

        Vector2 input = Vector2.zero;
        var kb = UnityEngine.InputSystem.Keyboard.current;
        if (kb != null)
        {
            // Each key adds its own step. Holding W and Up gives y = 2, which the clamp below
            // reduces to 1. Holding W and S cancels to 0.
            if (kb.wKey.isPressed) input.y += 1f;
            if (kb.sKey.isPressed) input.y -= 1f;
            if (kb.aKey.isPressed) input.x -= 1f;
            if (kb.dKey.isPressed) input.x += 1f;

            if (kb.upArrowKey.isPressed) input.y += 1f;
            if (kb.downArrowKey.isPressed) input.y -= 1f;
            if (kb.leftArrowKey.isPressed) input.x -= 1f;
            if (kb.rightArrowKey.isPressed) input.x += 1f;

            // Fire is called on every frame that either key is held.
            if (kb.spaceKey.isPressed || kb.zKey.isPressed)
                Fire();
        }

        input.x = Mathf.Clamp(input.x, -1f, 1f);
        input.y = Mathf.Clamp(input.y, -1f, 1f);

        // A diagonal such as (1, 1) has magnitude about 1.414. It becomes about (0.707, 0.707), so
        // diagonal travel is no faster than straight travel.
        if (input.magnitude > 1f)
        {
            input = input.normalized;
        }

        Vector3 movement = new Vector3(input.x, input.y, 0f);
        transform.position += movement * moveSpeed * Time.deltaTime;

        if (GameBoundary.Instance != null)
        {
            var bounds = GameBoundary.Instance;
            Vector3 pos = transform.position;

            // The margin is 30% of the renderer's half-size, so part of the sprite may pass the
            // bounds. With extents.x = 0.5, halfWidth is 0.15. Without a renderer the margin falls
            // back to 0.15 units.
            SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
            float halfWidth = (sr != null) ? sr.bounds.extents.x * 0.3f : 0.15f;
            float halfHeight = (sr != null) ? sr.bounds.extents.y * 0.3f : 0.15f;

            pos.x = Mathf.Clamp(pos.x, bounds.LeftBound + halfWidth, bounds.RightBound - halfWidth);
            pos.y = Mathf.Clamp(pos.y, bounds.BottomBound + halfHeight, bounds.TopBound - halfHeight);

            transform.position = pos;
        }

        // Horizontal input picks the flame set and vertical input picks the hull sprite.
        UpdateEngineAnimation(input.x);
        UpdateRotation(input.y);
    }

    /// <summary>
    /// Uses a 0.1 dead zone on vertical input to choose the up or down sprite. If that sprite
    /// failed to load it falls back to the normal one. The rotation is reset each frame, so tilting
    /// is shown only through sprites.
    /// </summary>
    private void UpdateRotation(float verticalInput)
    {
        if (spriteRenderer == null) return;

        if (verticalInput > 0.1f && shipUpSprite != null)
            spriteRenderer.sprite = shipUpSprite;
        else if (verticalInput < -0.1f && shipDownSprite != null)
            spriteRenderer.sprite = shipDownSprite;
        else if (shipNormalSprite != null)
            spriteRenderer.sprite = shipNormalSprite;

        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Builds centre-pivoted hull sprites from three textures. Any texture that is missing leaves
    /// its sprite null, and UpdateRotation then falls back to the normal sprite. The damaged sprite
    /// is simply the normal one.
    /// </summary>
    private void LoadShipSprites()
    {
        Texture2D idleTex = Resources.Load<Texture2D>("ShootingTextures/ZERO MARUO/ZERO MARUO 1");
        Texture2D upTex = Resources.Load<Texture2D>("ShootingTextures/ZERO MARUO/ZERO MARUO 2");
        Texture2D downTex = Resources.Load<Texture2D>("ShootingTextures/ZERO MARUO/ZERO MARUO 3");

        if (idleTex != null)
            shipNormalSprite = Sprite.Create(idleTex, new Rect(0, 0, idleTex.width, idleTex.height),
                new Vector2(0.5f, 0.5f), NEW_SHIP_PPU);
        else
            Debug.LogWarning("PlayerController: NewShip/Ship_Idle not found");

        if (upTex != null)
            shipUpSprite = Sprite.Create(upTex, new Rect(0, 0, upTex.width, upTex.height),
                new Vector2(0.5f, 0.5f), NEW_SHIP_PPU);

        if (downTex != null)
            shipDownSprite = Sprite.Create(downTex, new Rect(0, 0, downTex.width, downTex.height),
                new Vector2(0.5f, 0.5f), NEW_SHIP_PPU);

        shipDamagedSprite = shipNormalSprite;

        simpleFlightSprites = LoadFrameSprites("ShootingTextures/PlayerShips/Ship3/simple_flight");
        turboFlightSprites = LoadFrameSprites("ShootingTextures/PlayerShips/Ship3/turbo_flight");
    }

    /// <summary>
    /// Returns an empty array, never null, when the folder has no textures, so callers only need to
    /// check Length.
    /// </summary>
    private Sprite[] LoadFrameSprites(string resourceFolder)
    {
        Texture2D[] texs = Resources.LoadAll<Texture2D>(resourceFolder);
        if (texs == null || texs.Length == 0)
        {
            Debug.LogWarning("PlayerController: No frames found at Resources/" + resourceFolder);
            return new Sprite[0];
        }

        // Frames play in name order. This is a string comparison, so "frame10" sorts before
        // "frame2" unless the numbers are zero-padded.
        System.Array.Sort(texs, (a, b) => a.name.CompareTo(b.name));

        Sprite[] sprites = new Sprite[texs.Length];
        for (int i = 0; i < texs.Length; i++)
        {
            Texture2D tex = texs[i];
            sprites[i] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), 125f);
        }

        return sprites;
    }

    /// <summary>
    /// Creates three flame children behind the hull at one sorting order below it: the main flame
    /// at the offset, a top flame 0.1 units higher, and a bottom flame 0.08 units lower at 70%
    /// scale.
    /// </summary>
    private void CreateEngineFire()
    {
        engineFireObj = new GameObject("EngineFire");
        engineFireObj.transform.SetParent(transform, false);
        engineFireObj.transform.localPosition = new Vector3(engineFireOffset.x, engineFireOffset.y, 0f);

        engineFireRenderer = engineFireObj.AddComponent<SpriteRenderer>();
        engineFireRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
        engineFireRenderer.sortingOrder = spriteRenderer.sortingOrder - 1;

        engineFireTopObj = new GameObject("EngineFireTop");
        engineFireTopObj.transform.SetParent(transform, false);
        engineFireTopObj.transform.localPosition = new Vector3(engineFireOffset.x, engineFireOffset.y + 0.1f, 0f);
        engineFireTopRenderer = engineFireTopObj.AddComponent<SpriteRenderer>();
        engineFireTopRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
        engineFireTopRenderer.sortingOrder = spriteRenderer.sortingOrder - 1;

        engineFireBottomObj = new GameObject("EngineFireBottom");
        engineFireBottomObj.transform.SetParent(transform, false);
        engineFireBottomObj.transform.localPosition = new Vector3(engineFireOffset.x, engineFireOffset.y - 0.08f, 0f);
        engineFireBottomObj.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
        engineFireBottomRenderer = engineFireBottomObj.AddComponent<SpriteRenderer>();
        engineFireBottomRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
        engineFireBottomRenderer.sortingOrder = spriteRenderer.sortingOrder - 1;
    }

    /// <summary>
    /// Moving right (inputX above 0.1) switches to the turbo frames, and any switch restarts from
    /// frame 0. The timer accumulates, so at 16 fps (0.0625 s per frame) a 0.15 s frame advances
    /// two frames and carries 0.025 s forward. All three flames show the same frame.
    /// </summary>
    private void UpdateEngineAnimation(float inputX)
    {
        if (engineFireRenderer == null) return;

        bool wantTurbo = inputX > 0.1f;

        if (wantTurbo != isTurbo)
        {
            isTurbo = wantTurbo;
            engineFrameIndex = 0;
            engineFrameTimer = 0f;
        }

        Sprite[] frames = isTurbo ? turboFlightSprites : simpleFlightSprites;
        if (frames == null || frames.Length == 0) return;

        engineFrameTimer += Time.deltaTime;
        float frameTime = 1f / engineFrameRate;
        while (engineFrameTimer >= frameTime)
        {
            engineFrameTimer -= frameTime;
            engineFrameIndex = (engineFrameIndex + 1) % frames.Length;
        }

        if (engineFrameIndex < frames.Length)
        {
            engineFireRenderer.sprite = frames[engineFrameIndex];
            if (engineFireTopRenderer != null)
                engineFireTopRenderer.sprite = frames[engineFrameIndex];
            if (engineFireBottomRenderer != null)
                engineFireBottomRenderer.sprite = frames[engineFrameIndex];
        }
    }

    private void UpdateInvincibility()
    {
        if (!isInvincible) return;

        invincibilityTimer -= Time.deltaTime;

        // While shielded the ship stays fully visible and only the overlay animates. Otherwise the
        // ship flickers.
        if (isShieldActive)
        {
            if (shieldOverlaySR != null && shieldOverlaySprites != null && shieldOverlaySprites.Length > 0)
            {
                shieldFrameTimer -= Time.deltaTime;
                // GrantShield zeroes this timer, so the first tick moves straight to overlay frame
                // 1.
                if (shieldFrameTimer <= 0f)
                {
                    shieldFrameTimer = ShieldFrameTime;
                    shieldFrameIndex = (shieldFrameIndex + 1) % shieldOverlaySprites.Length;
                    shieldOverlaySR.sprite = shieldOverlaySprites[shieldFrameIndex];
                }
            }
        }
        else
        {
            flickerTimer -= Time.deltaTime;

            // The flicker toggles alpha between 1 and 0.2 every flickerInterval.
            // StartInvincibility zeroes the timer, so the first tick after a hit already dims the
            // ship.
            if (flickerTimer <= 0f)
            {
                flickerTimer = flickerInterval;
                isVisible = !isVisible;

                if (spriteRenderer != null)
                {
                    spriteRenderer.color = isVisible ? Color.white : new Color(1f, 1f, 1f, 0.2f);
                }
            }
        }

        if (invincibilityTimer <= 0f)
        {
            EndInvincibility();
        }
    }

    /// <summary>
    /// Ignored during any invincibility, including a shield, and in the infinite-lives test mode.
    /// On the killing hit every listener below is still notified, with the life count already at 0.
    /// </summary>
    public void TakeDamage(string killerTag = "")
    {
        if (isInvincible) return;
        if (TestModeManager.InfiniteLivesAndBombs) return;

        currentLives--;

        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.ShakeOnPlayerHit();
        }

        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnPlayerTakeDamage();
        }

        if (ComboSystem.Instance != null)
        {
            ComboSystem.Instance.OnPlayerDamaged();
        }

        if (CharacterExpressionSystem.Instance != null)
        {
            CharacterExpressionSystem.Instance.OnPlayerDamaged();
            // Also true at zero lives, so low-health fires on the fatal hit too.
            if (currentLives <= 1)
            {
                CharacterExpressionSystem.Instance.OnLowHealth();
            }
        }

        if (StageManager.Instance != null)
        {
            StageManager.Instance.OnPlayerDamaged();
        }

        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.SetLives(currentLives);
            GameUIManager.Instance.OnPlayerHit();
        }

        // The killer tag is recorded only on death. A surviving hit grants a fresh invincibility
        // window instead.
        if (currentLives <= 0)
        {
            LastKilledBy = killerTag;
            Die();
        }
        else
        {
            StartInvincibility();
        }
    }

    /// <summary>
    /// Hides the hull and flames and disables the collider so no further hits register. The ship
    /// object itself stays active so the coroutine can run.
    /// </summary>
    private void Die()
    {
        Debug.Log("Player died! Killed by: " + (string.IsNullOrEmpty(LastKilledBy) ? "Unknown" : LastKilledBy));

        spriteRenderer.enabled = false;

        if (engineFireObj != null)
            engineFireObj.SetActive(false);
        if (engineFireTopObj != null)
            engineFireTopObj.SetActive(false);
        if (engineFireBottomObj != null)
            engineFireBottomObj.SetActive(false);

        if (boxCollider != null)
            boxCollider.enabled = false;

        AudioClip explosionClip = Resources.Load<AudioClip>("Sounds/sampleaudio-large-underwater-explosion-190270");
        if (explosionClip != null)
        {
            AudioSource.PlayClipAtPoint(explosionClip, transform.position, UISound.EffectsVolume);
        }

        StartCoroutine(PlayExplosionThenGameOver());
    }

    /// <summary>
    /// Tries each of the 7 frame paths as a single sprite, then as the first sub-sprite. Missing
    /// frames are skipped and the rest are packed to the front by the loaded counter. At 6 fps each
    /// frame lasts 1/6 s, so 7 frames take about 1.17 s. If no frames load, it goes straight to
    /// game over.
    /// </summary>
    private System.Collections.IEnumerator PlayExplosionThenGameOver()
    {
        Sprite[] frames = new Sprite[7];
        int loaded = 0;
        for (int i = 1; i <= 7; i++)
        {
            string path = string.Format("ShootingTextures/ExplodeSprites/F -{0}", i);
            Sprite s = Resources.Load<Sprite>(path);
            if (s == null)
            {
                var sprites = Resources.LoadAll<Sprite>(path);
                if (sprites != null && sprites.Length > 0)
                    s = sprites[0];
            }
            if (s != null)
                frames[loaded++] = s;
        }

        if (loaded > 0)
        {
            GameObject explosionObj = new GameObject("PlayerExplosion");
            explosionObj.transform.position = transform.position;
            explosionObj.transform.localScale = transform.localScale;
            SpriteRenderer expRenderer = explosionObj.AddComponent<SpriteRenderer>();
            expRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
            // Drawn one order above the hull so the explosion covers the spot where the ship was.
            expRenderer.sortingOrder = spriteRenderer.sortingOrder + 1;

            explosionFrameRate = 6f;
            float frameTime = 1f / explosionFrameRate;
            for (int i = 0; i < loaded; i++)
            {
                expRenderer.sprite = frames[i];
                yield return new WaitForSeconds(frameTime);
            }

            Destroy(explosionObj);
        }

        // Deactivating the ship stops Update and input before the game-over screen is shown.
        gameObject.SetActive(false);
        GameOverScreen.Show();
    }

    public void SetMoveSpeedBonus(float bonus)
    {
        // The multiplier is 0.7 plus the bonus. For example, base 3.5 with bonus 0 gives 2.45, and
        // with bonus 0.3 gives 3.5.
        moveSpeed = baseMoveSpeed * (0.7f + bonus);
    }

    public int GetCurrentLives()
    {
        return currentLives;
    }

    public int GetMaxLives()
    {
        return maxLives;
    }

    public void AddLife()
    {
        // At full lives the call does nothing, so extra lives beyond maxLives are lost.
        if (currentLives >= maxLives) return;
        currentLives++;
        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.SetLives(currentLives);
        }
    }

    private void StartInvincibility()
    {
        isInvincible = true;
        invincibilityTimer = invincibilityDuration;
        // A zero timer makes the first UpdateInvincibility tick toggle the flicker immediately.
        flickerTimer = 0f;
        isVisible = true;
    }

    /// <summary>
    /// Restores the normal sprite and full opacity and destroys the overlay. The cached overlay
    /// frames are kept for the next shield.
    /// </summary>
    private void EndInvincibility()
    {
        isInvincible = false;
        isVisible = true;
        isShieldActive = false;

        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = shipNormalSprite;
            spriteRenderer.color = Color.white;
        }

        if (shieldOverlayObj != null)
        {
            Destroy(shieldOverlayObj);
            shieldOverlayObj = null;
            shieldOverlaySR = null;
        }
    }

    public bool IsInvincible()
    {
        return isInvincible;
    }

    public void GrantShield(float duration)
    {
        isInvincible = true;
        isShieldActive = true;
        // Keeps whichever window is longer. With 1.2 s left and a 5 s grant the timer becomes 5.
        // With 8 s left it stays 8. During a hit's flicker this switches to the shield branch and
        // restores full opacity.
        invincibilityTimer = Mathf.Max(invincibilityTimer, duration);
        flickerTimer = 0f;
        isVisible = true;

        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = shipNormalSprite;
            spriteRenderer.color = Color.white;
        }

        if (shieldOverlaySprites == null || shieldOverlaySprites.Length == 0)
        {
            // Loaded once. Frames are ordered by the number at the end of each name, names without
            // one count as 0, and at most the first 17 are kept.
            Sprite[] allShields = Resources.LoadAll<Sprite>("EnergyShield_Sprite");
            if (allShields != null && allShields.Length > 0)
            {
                System.Array.Sort(allShields, (a, b) =>
                {
                    int na = int.TryParse(System.Text.RegularExpressions.Regex.Match(a.name, @"\d+$").Value, out int numA) ? numA : 0;
                    int nb = int.TryParse(System.Text.RegularExpressions.Regex.Match(b.name, @"\d+$").Value, out int numB) ? numB : 0;
                    return na.CompareTo(nb);
                });

                int count = Mathf.Min(17, allShields.Length);
                shieldOverlaySprites = new Sprite[count];
                System.Array.Copy(allShields, shieldOverlaySprites, count);
            }
        }

        // Created once per shield period as a child at 3.5 times the ship's scale, drawn above the
        // hull.
        if (shieldOverlayObj == null)
        {
            shieldOverlayObj = new GameObject("ShieldOverlay");
            shieldOverlayObj.transform.SetParent(transform, false);
            shieldOverlayObj.transform.localPosition = Vector3.zero;
            shieldOverlayObj.transform.localScale = new Vector3(3.5f, 3.5f, 1f);

            shieldOverlaySR = shieldOverlayObj.AddComponent<SpriteRenderer>();
            shieldOverlaySR.sortingLayerName = spriteRenderer.sortingLayerName;
            shieldOverlaySR.sortingOrder = spriteRenderer.sortingOrder + 1;
        }

        // Overlay shown at 40% opacity.
        shieldOverlaySR.color = new Color(1f, 1f, 1f, 0.4f);
        shieldFrameIndex = 0;
        shieldFrameTimer = 0f;
        if (shieldOverlaySprites != null && shieldOverlaySprites.Length > 0)
        {
            shieldOverlaySR.sprite = shieldOverlaySprites[0];
        }
        shieldOverlayObj.SetActive(true);
    }

    private void Fire()
    {
        // Bullets spawn at the ship's current position. If no fire system exists, nothing happens.
        if (PlayerFireSystem.Instance != null)
        {
            PlayerFireSystem.Instance.Fire(transform.position);
        }
    }
}
