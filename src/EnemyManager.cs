/*
 * Spawns and recycles the enemies, enemy bullets and boss of a side-scrolling shooter, reached by
 * other scripts through the static Instance. Each frame Update runs one of three spawn schemes for
 * pooled standard enemies and separate timers for piranhas, jellyfish, bats and ghosts, which are
 * created fresh and not pooled. Standard enemies and bullets come from lists that only grow; a
 * scan finds an inactive object to reuse. Every spawn path adds to totalEnemiesSpawned, and the
 * two standard spawn paths bring in one boss once it reaches enemiesToSpawnBoss. While that boss
 * lives, the spawn paths that check for it are held back. Start must finish, loading prefabs,
 * pools and sprites, before spawning works.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages enemy spawning and firing patterns
/// Handles object pooling for enemies and bullets
/// Implements formations and advanced spawning strategies
/// </summary>
public class EnemyManager : MonoBehaviour
{
    /// <summary>
    /// Bullet layouts that FireWithPattern turns into one bullet, a fan of bullets, or one bullet
    /// aimed at the player.
    /// </summary>
    public enum FirePattern
    {
        Single,
        Spread,
        Aimed
    }

    /// <summary>
    /// Layouts SpawnFormation can build; Random hands off to SpawnRandomFormation, and the values
    /// from RotatingCircle to Pendulum go to a FormationController instead of fixed positions.
    /// </summary>
    public enum FormationType
    {
        Line,
        VShape,
        Circle,
        Diamond,
        Arrow,
        DoubleLine,
        Grid,
        Cross,
        Spiral,
        Pincer,
        RotatingCircle,
        RotatingEllipse,
        SineWave,
        ZigZag,
        Pulse,
        Figure8,
        Pendulum,
        Random
    }

    /// <summary>
    /// Selects the branch UpdateSpawning runs: Continuous spawns one enemy every spawnInterval,
    /// Formation spawns currentFormation every waveDelay, and Wave runs UpdateWaveSpawning.
    /// </summary>
    public enum SpawnPattern
    {
        Wave,
        Continuous,
        Formation
    }

    // Singleton
    public static EnemyManager Instance { get; private set; }

    /// <summary>
    /// Left empty in the Inspector, these are loaded from Resources in Start; pools can only be
    /// filled once enemyPrefab and bulletPrefab are set.
    /// </summary>
    [Header("Prefabs")]
    public GameObject enemyPrefab;
    public GameObject bulletPrefab;
    public GameObject bossPrefab;

    /// <summary>
    /// Sizes the pools built once in Start; they grow past these counts whenever every pooled
    /// object is in use.
    /// </summary>
    [Header("Pool Settings")]
    public int initialEnemyPoolSize = 10;
    public int initialBulletPoolSize = 50;

    [Header("Boss Settings")]
    public int enemiesToSpawnBoss = 100;
    /// <summary>
    /// Counts every spawn of every enemy kind; only SpawnEnemy and SpawnEnemyForFormation compare
    /// it with enemiesToSpawnBoss, so special enemies bring the boss closer but can't trigger it on
    /// their own.
    /// </summary>
    private int totalEnemiesSpawned = 0;
    private bool bossSpawned = false;
    private BaseBoss activeBoss;
    
    [Header("Stage Control")]
    /// <summary>When true, the internal boss spawn after enemiesToSpawnBoss enemies is skipped.</summary>
    public bool stageManagerControlled = false;
    /// <summary>When false, new wave/formation/piranha/jellyfish spawning is skipped while a boss is active (default stage flow).</summary>
    public bool allowSpawnDuringBoss = false;

    /// <summary>
    /// Pool lists own every pooled object ever created, active or not, while the active lists hold
    /// only those handed out; in the P key stats, pool count minus active count gives the idle
    /// count.
    /// </summary>
    private List<Enemy> enemyPool = new List<Enemy>();
    private List<EnemyBullet> bulletPool = new List<EnemyBullet>();
    private List<Enemy> activeEnemies = new List<Enemy>();
    private List<EnemyBullet> activeBullets = new List<EnemyBullet>();
    private List<FormationController> activeFormations = new List<FormationController>();

    [Header("Spawn Settings")]
    public SpawnPattern currentSpawnPattern = SpawnPattern.Continuous;
    /// <summary>
    /// Seconds between single spawns in Continuous mode.
    /// </summary>
    public float spawnInterval = 2f;
    public float waveDelay = 5f;
    public int enemiesPerWave = 5;
    public Vector2 spawnAreaMin = new Vector2(-7f, 6f);
    public Vector2 spawnAreaMax = new Vector2(7f, 8f);
    /// <summary>
    /// Cleared by StopSpawning and set again by StartWave; it gates every timed spawner in Update,
    /// while autoSpawn gates only the standard spawner.
    /// </summary>
    private bool isSpawning = true;
    private float spawnTimer;
    private int currentWave;
    private int enemiesSpawnedInWave;
    /// <summary>
    /// Wave state for UpdateWaveSpawning; both counters at zero means a new wave should start.
    /// </summary>
    private int formationsToSpawnThisWave;
    private int formationsSpawnedThisWave;
    private float formationTimer;

    [Header("Wave Formation Settings")]
    public int minFormationsPerWave = 1;
    public int maxFormationsPerWave = 3;
    public float formationSpawnInterval = 2f; // Time between formations in a wave
    public int enemiesPerFormation = 5;
    
    /// <summary>
    /// Layout used by the Formation spawn pattern; the debug keys change it.
    /// </summary>
    public FormationType currentFormation = FormationType.VShape;

    [Header("Rotating Formation Settings")]
    public float formationRadius = 1.5f;
    /// <summary>
    /// Copied onto each FormationController in SpawnMovingFormation (the radius scaled by 0.7).
    /// </summary>
    public float formationRotationSpeed = 90f; // degrees per second
    public float formationMoveSpeed = 2f;

    [Header("Fire Settings")]
    public FirePattern defaultFirePattern = FirePattern.Single;
    public float fireRate = 10f;
    public float bulletSpeed = 3f;
    /// <summary>
    /// Number of bullets in a Spread fan, which spans spreadAngle degrees.
    /// </summary>
    public int spreadBulletCount = 2;
    public float spreadAngle = 30f; // degrees (reduced for sparser pattern)

    [Header("Firing Chance")]
    public float firingChance = 0.15f; // 15% chance for each enemy to be able to fire - can be changed from inspector or code
    /// <summary>
    /// Infinite mode state: once active, Update rewrites firingChance every frame from the time
    /// since infiniteStartTime.
    /// </summary>
    private bool infiniteModeActive = false;
    private float infiniteStartTime;
    /// <summary>
    /// Seconds the firing chance takes to climb from 0.3 to 1.0 in infinite mode.
    /// </summary>
    private const float InfiniteRampDuration = 180f; // 3 minutes to go from 0.3 → 1.0

    [Header("Debug")]
    public bool autoSpawn = true;

    /// <summary>
    /// Cached once in Start; Aimed fire falls back to straight left while it is null.
    /// </summary>
    private Transform playerTransform;

    /// <summary>
    /// First instance claims the singleton; any later one destroys its whole GameObject, so only
    /// one manager stays in the scene.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Resolves prefabs, finds the player and fills the pools in that order, because
    /// CreatePooledEnemy and CreatePooledBullet read the prefab fields and return null while they
    /// are unset.
    /// </summary>
    void Start()
    {
        Debug.Log("EnemyManager: Started!");
        
        // Try to auto-load prefabs if not assigned
        if (enemyPrefab == null)
        {
            // Loaded only when the Inspector field is empty, so an assigned prefab takes
            // precedence.
            enemyPrefab = Resources.Load<GameObject>("Prefabs/Enemy");
        }
        if (bulletPrefab == null)
        {
            bulletPrefab = Resources.Load<GameObject>("Prefabs/EnemyBullet");
        }
        if (bossPrefab == null)
        {
            bossPrefab = Resources.Load<GameObject>("Prefabs/Boss");
        }
        
        // Validate prefabs
        if (enemyPrefab == null)
        {
            Debug.LogError("EnemyManager: Enemy prefab not found in Resources/Prefabs/Enemy!");
        }
        if (bulletPrefab == null)
        {
            Debug.LogError("EnemyManager: Bullet prefab not found in Resources/Prefabs/EnemyBullet!");
        }
        if (bossPrefab == null)
        {
            Debug.LogError("EnemyManager: Boss prefab not found in Resources/Prefabs/Boss!");
        }

        // Find player
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        // The player is looked up once by tag; a player created later is not picked up here.
        if (playerObj != null)
        {
            playerTransform = playerObj.transform;
            Debug.Log("EnemyManager: Player found.");
        }
        else
        {
            Debug.LogWarning("EnemyManager: Player not found!");
        }

        // Pools and sprite sets are built after prefab resolution; any missing sprite set leaves
        // its array null, and that enemy's spawner then logs a warning and spawns nothing.
        InitializePools();
        LoadPiranhaSprites();
        LoadJellyfishSprites();
        LoadBatSprites();
        LoadGhostSprites();
    }

    /// <summary>
    /// Runs the standard spawner, the firing hook, the infinite-mode ramp and the four special
    /// spawners each frame; the special spawners obey isSpawning and their own flags but not
    /// autoSpawn.
    /// </summary>
    void Update()
    {
        // Handle spawning
        if (autoSpawn && isSpawning)
        {
            UpdateSpawning();
        }

        // Handle enemy firing
        UpdateEnemyFiring();

        // Infinite mode: scale firing chance from 0.3 → 1.0 over first 3 minutes
        if (infiniteModeActive)
        {
            // Example: 90 seconds into infinite mode gives Lerp(0.3, 1, 0.5) = 0.65; Mathf.Lerp
            // clamps its factor, so from 180 seconds on the chance stays at 1.
            float elapsed = Time.time - infiniteStartTime;
            // This overwrites any value set from the Inspector or code for as long as infinite
            // mode is active.
            firingChance = Mathf.Lerp(0.3f, 1f, elapsed / InfiniteRampDuration);
        }

        // Handle special enemy spawning
        if (spawnPiranhas && isSpawning)
        {
            // Each special spawner keeps its own timer, so their intervals run independently of
            // one another and of the standard spawner.
            UpdatePiranhaSpawning();
        }

        if (spawnJellyfish && isSpawning)
        {
            UpdateJellyfishSpawning();
        }

        if (spawnBats && isSpawning)
        {
            UpdateBatSpawning();
        }

        if (spawnGhosts && isSpawning)
        {
            UpdateGhostSpawning();
        }
    }

    /// <summary>
    /// Handle keyboard input for testing
    /// </summary>
    void HandleDebugInput()
    {
        // Reads the Input System keyboard; with no keyboard present nothing changes.
        var keyboard = UnityEngine.InputSystem.Keyboard.current;
        if (keyboard == null) return;

        // Number keys 1-0 (digit0Key = 0)
        if (keyboard.digit1Key.wasPressedThisFrame)
        {
            currentSpawnPattern = SpawnPattern.Wave;
            Debug.Log("Spawn Pattern: Wave");
        }
        if (keyboard.digit2Key.wasPressedThisFrame)
        {
            currentSpawnPattern = SpawnPattern.Continuous;
            Debug.Log("Spawn Pattern: Continuous");
        }
        if (keyboard.digit3Key.wasPressedThisFrame)
        {
            currentSpawnPattern = SpawnPattern.Formation;
            Debug.Log("Spawn Pattern: Formation");
        }
        // With Shift held, keys 4, 5 and 6 choose moving formations; without it they choose static
        // ones.
        if (keyboard.digit4Key.wasPressedThisFrame)
        {
            // Check for Shift modifier
            if (keyboard.shiftKey.isPressed)
            {
                currentFormation = FormationType.RotatingCircle;
                Debug.Log("Formation: Rotating Circle");
            }
            else
            {
                currentFormation = FormationType.Line;
                Debug.Log("Formation: Line");
            }
        }
        if (keyboard.digit5Key.wasPressedThisFrame)
        {
            // Check for Shift modifier
            if (keyboard.shiftKey.isPressed)
            {
                currentFormation = FormationType.SineWave;
                Debug.Log("Formation: Sine Wave");
            }
            else
            {
                currentFormation = FormationType.VShape;
                Debug.Log("Formation: V-Shape");
            }
        }
        if (keyboard.digit6Key.wasPressedThisFrame)
        {
            // Check for Shift modifier
            if (keyboard.shiftKey.isPressed)
            {
                currentFormation = FormationType.ZigZag;
                Debug.Log("Formation: ZigZag");
            }
            else
            {
                currentFormation = FormationType.Circle;
                Debug.Log("Formation: Circle");
            }
        }
        if (keyboard.digit0Key.wasPressedThisFrame)
        {
            // Random formation shuffle
            currentFormation = FormationType.Random;
            Debug.Log("Formation: Random");
        }

        // F key - Cycle through moving formations
        if (keyboard.fKey.wasPressedThisFrame)
        {
            // F steps through the moving formations in a fixed loop; any formation outside the
            // loop, RotatingEllipse included, jumps to RotatingCircle.
            switch (currentFormation)
            {
                case FormationType.RotatingCircle:
                    currentFormation = FormationType.SineWave;
                    break;
                case FormationType.SineWave:
                    currentFormation = FormationType.ZigZag;
                    break;
                case FormationType.ZigZag:
                    currentFormation = FormationType.Pulse;
                    break;
                case FormationType.Pulse:
                    currentFormation = FormationType.Figure8;
                    break;
                case FormationType.Figure8:
                    currentFormation = FormationType.Pendulum;
                    break;
                case FormationType.Pendulum:
                    currentFormation = FormationType.RotatingCircle;
                    break;
                default:
                    currentFormation = FormationType.RotatingCircle;
                    break;
            }
            Debug.Log($"Formation: {currentFormation}");
        }

        // G key - Cycle through static formations
        if (keyboard.gKey.wasPressedThisFrame)
        {
            // G steps through the static formations from Line to Pincer and back; any other
            // current value jumps to Line.
            switch (currentFormation)
            {
                case FormationType.Line:
                    currentFormation = FormationType.VShape;
                    break;
                case FormationType.VShape:
                    currentFormation = FormationType.Circle;
                    break;
                case FormationType.Circle:
                    currentFormation = FormationType.Diamond;
                    break;
                case FormationType.Diamond:
                    currentFormation = FormationType.Arrow;
                    break;
                case FormationType.Arrow:
                    currentFormation = FormationType.DoubleLine;
                    break;
                case FormationType.DoubleLine:
                    currentFormation = FormationType.Grid;
                    break;
                case FormationType.Grid:
                    currentFormation = FormationType.Cross;
                    break;
                case FormationType.Cross:
                    currentFormation = FormationType.Spiral;
                    break;
                case FormationType.Spiral:
                    currentFormation = FormationType.Pincer;
                    break;
                case FormationType.Pincer:
                    currentFormation = FormationType.Line;
                    break;
                default:
                    currentFormation = FormationType.Line;
                    break;
            }
            Debug.Log($"Formation: {currentFormation}");
        }

        // Number keys 7-9 for fire pattern
        if (keyboard.digit7Key.wasPressedThisFrame)
        {
            defaultFirePattern = FirePattern.Single;
            Debug.Log("Fire Pattern: Single");
        }
        if (keyboard.digit8Key.wasPressedThisFrame)
        {
            defaultFirePattern = FirePattern.Spread;
            Debug.Log("Fire Pattern: Spread");
        }
        if (keyboard.digit9Key.wasPressedThisFrame)
        {
            defaultFirePattern = FirePattern.Aimed;
            Debug.Log("Fire Pattern: Aimed");
        }

        // R bypasses the timers but still goes through SpawnEnemy, so the boss gate and boss
        // counter still apply.
        if (keyboard.rKey.wasPressedThisFrame)
        {
            // Spawn 1 enemy instantly
            SpawnEnemy(GetRandomSpawnPosition(), defaultFirePattern);
            Debug.Log("Spawned 1 enemy");
        }
        if (keyboard.tKey.wasPressedThisFrame)
        {
            autoSpawn = !autoSpawn;
            Debug.Log($"Auto Spawn: {(autoSpawn ? "ON" : "OFF")}");
        }
        // P logs pool usage and boss progress; idle counts are derived as pool size minus active
        // size.
        if (keyboard.pKey.wasPressedThisFrame)
        {
            // Show pool stats
            Debug.Log($"Pool Stats - Enemies: {activeEnemies.Count} active, {enemyPool.Count - activeEnemies.Count} pooled | Bullets: {activeBullets.Count} active, {bulletPool.Count - activeBullets.Count} pooled");
            Debug.Log($"Total Enemies Spawned: {totalEnemiesSpawned}/{enemiesToSpawnBoss} | Boss Active: {bossSpawned}");
        }
    }

    /// <summary>
    /// Spawn multiple random enemies
    /// </summary>
    public void SpawnMultipleRandom(int count)
    {
        // Each enemy is placed independently by GetRandomSpawnPosition and counts toward the boss
        // threshold.
        for (int i = 0; i < count; i++)
        {
            SpawnEnemy(GetRandomSpawnPosition(), defaultFirePattern);
        }
    }

    ///<summary>
    /// Initialize object pools
    /// </summary>
    void InitializePools()
    {
        // Create enemy pool
        for (int i = 0; i < initialEnemyPoolSize; i++)
        {
            // A failed creation returns null without adding to the list, so a missing prefab
            // leaves the pool smaller than configured.
            CreatePooledEnemy();
        }

        // Create bullet pool
        for (int i = 0; i < initialBulletPoolSize; i++)
        {
            CreatePooledBullet();
        }

        Debug.Log($"EnemyManager: Initialized pools - {enemyPool.Count} enemies, {bulletPool.Count} bullets");
    }

    /// <summary>
    /// Create a new enemy for the pool
    /// </summary>
    Enemy CreatePooledEnemy()
    {
        // Returns null instead of throwing when the prefab or its Enemy component is missing;
        // callers check for null.
        if (enemyPrefab == null)
        {
            Debug.LogError("EnemyManager: Enemy prefab not assigned!");
            return null;
        }

        // Instantiated at the origin and disabled right away; SpawnEnemy sets the real position
        // before enabling it.
        GameObject obj = Instantiate(enemyPrefab, Vector3.zero, Quaternion.identity);
        Enemy enemy = obj.GetComponent<Enemy>();
        
        if (enemy == null)
        {
            Debug.LogError("EnemyManager: Enemy prefab doesn't have Enemy component!");
            Destroy(obj);
            return null;
        }
        
        // Inactive is what marks an enemy as free: GetPooledEnemy hands out any pooled enemy whose
        // GameObject is not active.
        obj.SetActive(false);
        // Parenting under the manager keeps pooled objects grouped in the hierarchy.
        obj.transform.SetParent(transform);
        enemyPool.Add(enemy);
        return enemy;
    }

    /// <summary>
    /// Create a new bullet for the pool
    /// </summary>
    EnemyBullet CreatePooledBullet()
    {
        // Same contract as CreatePooledEnemy: null on a missing prefab or component, otherwise an
        // inactive bullet added to bulletPool.
        if (bulletPrefab == null)
        {
            Debug.LogError("EnemyManager: Bullet prefab not assigned!");
            return null;
        }

        GameObject obj = Instantiate(bulletPrefab, Vector3.zero, Quaternion.identity);
        EnemyBullet bullet = obj.GetComponent<EnemyBullet>();
        
        if (bullet == null)
        {
            Debug.LogError("EnemyManager: Bullet prefab doesn't have EnemyBullet component!");
            Destroy(obj);
            return null;
        }
        
        // Left inactive so GetPooledBullet treats it as free until FireBullet enables it.
        obj.SetActive(false);
        obj.transform.SetParent(transform);
        bulletPool.Add(bullet);
        return bullet;
    }

    /// <summary>
    /// Get an inactive enemy from the pool
    /// </summary>
    Enemy GetPooledEnemy()
    {
        // Linear scan for the first inactive enemy; a returned enemy counts as taken only once the
        // caller activates it.
        foreach (Enemy enemy in enemyPool)
        {
            if (!enemy.gameObject.activeInHierarchy)
            {
                return enemy;
            }
        }

        // All enemies are active, create a new one
        return CreatePooledEnemy();
    }

    /// <summary>
    /// Get an inactive bullet from the pool
    /// </summary>
    EnemyBullet GetPooledBullet()
    {
        // Same scan as for enemies; when none is idle the pool grows by one bullet.
        foreach (EnemyBullet bullet in bulletPool)
        {
            if (!bullet.gameObject.activeInHierarchy)
            {
                return bullet;
            }
        }

        // All bullets are active, create a new one
        return CreatePooledBullet();
    }

    /// <summary>
    /// Update enemy spawning logic
    /// </summary>
    void UpdateSpawning()
    {
        // spawnTimer runs in every mode; Wave mode reads it for the pause between waves.
        spawnTimer += Time.deltaTime;

        // Continuous and Formation reset the timer to zero rather than subtracting, so the
        // overshoot of the frame that fired is dropped.
        switch (currentSpawnPattern)
        {
            case SpawnPattern.Continuous:
                // Old continuous spawning
                if (spawnTimer >= spawnInterval)
                {
                    // Example: with spawnInterval 2, an enemy appears about every 2 seconds, a
                    // little later on uneven frames.
                    spawnTimer = 0f;
                    SpawnEnemy(GetRandomSpawnPosition(), defaultFirePattern);
                }
                break;
            case SpawnPattern.Wave:
                UpdateWaveSpawning();
                break;
            case SpawnPattern.Formation:
                // Formation mode reuses waveDelay as its interval, building one currentFormation
                // every waveDelay seconds.
                if (spawnTimer >= waveDelay)
                {
                    spawnTimer = 0f;
                    SpawnFormation(currentFormation);
                }
                break;
        }
    }

    /// <summary>
    /// Handle wave spawning with multiple formations
    /// </summary>
    void UpdateWaveSpawning()
    {
        // Check if we need to start a new wave
        if (formationsToSpawnThisWave == 0 && formationsSpawnedThisWave == 0)
        {
            // Start new wave
            currentWave++;
            // Random.Range with ints excludes the upper bound, hence the +1: defaults 1 and 3 give
            // 1, 2 or 3 formations.
            formationsToSpawnThisWave = Random.Range(minFormationsPerWave, maxFormationsPerWave + 1);
            formationsSpawnedThisWave = 0;
            // Pre-filling the timer makes the first formation of the wave appear on the first
            // frame.
            formationTimer = formationSpawnInterval; // Spawn immediately
            Debug.Log($"Wave {currentWave} starting with {formationsToSpawnThisWave} formations!");
        }

        // Handle formation spawn timing
        if (formationsSpawnedThisWave < formationsToSpawnThisWave)
        {
            // Example: 3 formations at 2-second intervals spawn at about 0, 2 and 4 seconds into
            // the wave.
            formationTimer += Time.deltaTime;
            // The spawned count rises only here, so the wave ends after exactly
            // formationsToSpawnThisWave formations.
            if (formationTimer >= formationSpawnInterval)
            {
                formationTimer = 0f;
                SpawnRandomFormation();
                formationsSpawnedThisWave++;
            }
        }
        else
        {
            // Wait for wave delay before next wave
            if (spawnTimer >= waveDelay)
            {
                // spawnTimer kept counting while formations were spawning, so the pause is
                // measured from the last reset, not from the last formation: with waveDelay 5 and
                // formations done at 4 seconds, the next wave begins about 1 second later.
                spawnTimer = 0f;
                // Zeroing both counters is the signal the start-of-wave check looks for on the
                // next frame.
                formationsToSpawnThisWave = 0; // Trigger new wave
                formationsSpawnedThisWave = 0;
            }
        }
    }

    /// <summary>
    /// Spawn a random formation for wave patterns
    /// </summary>
    void SpawnRandomFormation()
    {
        // Choose random formation for wave (exclude Random type)
        FormationType[] waveFormations = {
            FormationType.Line,
            FormationType.VShape,
            FormationType.Circle,
            FormationType.Diamond,
            FormationType.Arrow,
            FormationType.DoubleLine,
            FormationType.Grid,
            FormationType.Cross,
            FormationType.Spiral,
            FormationType.Pincer,
            FormationType.RotatingCircle,
            FormationType.RotatingEllipse,
            FormationType.SineWave,
            FormationType.ZigZag,
            FormationType.Pulse,
            FormationType.Figure8,
            FormationType.Pendulum
        };

        // Random is left out of this list, so this choice never calls back into itself through
        // SpawnFormation.
        FormationType chosenFormation = waveFormations[Random.Range(0, waveFormations.Length)];
        SpawnFormation(chosenFormation);
        
        Debug.Log($"Spawned {chosenFormation} formation");
    }

    /// <summary>
    /// Get a random position within spawn area
    /// </summary>
    Vector3 GetRandomSpawnPosition()
    {
        // Use boundary spawn Y if available
        if (GameBoundary.Instance != null)
        {
            // With a GameBoundary present the boundary picks the point, given 1 and the spawn
            // area's lower y; spawnAreaMax is then unused.
            return GameBoundary.Instance.GetRandomSpawnPosition(1f, spawnAreaMin.y);
        }

        // Fallback box from the Inspector; with the defaults x lies in -7 to 7 and y in 6 to 8.
        float x = Random.Range(spawnAreaMin.x, spawnAreaMax.x);
        float y = Random.Range(spawnAreaMin.y, spawnAreaMax.y);
        return new Vector3(x, y, 0f);
    }

    /// <summary>
    /// Spawn an enemy at specified position
    /// </summary>
    public Enemy SpawnEnemy(Vector3 position, FirePattern pattern)
    {
        // While a boss is up, the spawn is refused and null returned unless allowSpawnDuringBoss
        // is set; a boss object destroyed without raising its event compares equal to null in
        // Unity, which reopens spawning.
        if (!allowSpawnDuringBoss && bossSpawned && activeBoss != null)
            return null;

        // Null here means the pool could not create an enemy, usually a missing prefab or Enemy
        // component.
        Enemy enemy = GetPooledEnemy();
        if (enemy == null)
        {
            Debug.LogError("SpawnEnemy: Failed to get enemy from pool! Is prefab assigned?");
            return null;
        }

        // Position is set while the object is still inactive, so it is enabled already in place.
        enemy.transform.position = position;
        // Initialize runs before canFire is rolled, so whatever it assigns to canFire is
        // overridden by the roll below.
        enemy.Initialize(pattern);
        // Each enemy rolls once at spawn: with firingChance 0.15 about 15 in 100 can fire, and
        // later changes to firingChance affect only enemies spawned afterwards.
        enemy.canFire = Random.value < firingChance;
        enemy.gameObject.SetActive(true);
        
        // Tracked as active only after it is enabled; DespawnEnemy removes it again.
        activeEnemies.Add(enemy);
        totalEnemiesSpawned++;
        
        // Check if boss can be spawned
        if (!stageManagerControlled && !bossSpawned && totalEnemiesSpawned >= enemiesToSpawnBoss)
        {
            // Checked after counting, so the spawn that reaches the threshold is the one that
            // calls the boss in; SpawnBoss ignores the call if a boss already exists.
            SpawnBoss();
        }
        
        return enemy;
    }

    /// <summary>
    /// Despawn an enemy and return to pool
    /// </summary>
    public void DespawnEnemy(Enemy enemy)
    {
        // Null is ignored; an enemy not in activeEnemies is still deactivated, and the list
        // removal is then a no-op.
        if (enemy == null)
            return;

        // OnDespawn runs before deactivation, so the enemy's own cleanup sees it still active.
        enemy.OnDespawn();
        enemy.gameObject.SetActive(false);
        // Once inactive, GetPooledEnemy can hand it out again.
        activeEnemies.Remove(enemy);
    }

    /// <summary>
    /// Spawn enemies in a formation pattern
    /// </summary>
    public void SpawnFormation(FormationType formation)
    {
        // Calculate center position (always from right side, at middle height)
        float spawnX = 8f; // Default fallback
        // Formations enter from 1.5 units past the right edge, or from x 8 with no boundary.
        if (GameBoundary.Instance != null)
        {
            // Every layout is built around this x; moving formations also start from it.
            spawnX = GameBoundary.Instance.RightBound + 1.5f; // Right side, off-screen
        }
        // Without a GameBoundary the formation is centred on y 0 with no jitter.
        float spawnY = 0f; // Middle of screen
        
        // Add slight random offset to Y position
        if (GameBoundary.Instance != null)
        {
            // The jitter is a quarter of the inner height: bounds 5 and -5 give (10 - 2) / 4 = 2,
            // so the centre y lies between -2 and 2.
            float maxYOffset = (GameBoundary.Instance.TopBound - GameBoundary.Instance.BottomBound - 2f) / 4f;
            spawnY = Random.Range(-maxYOffset, maxYOffset);
        }
        
        // Line and Pincer take their y span from the screen bounds rather than from this centre's
        // y.
        Vector3 center = new Vector3(spawnX, spawnY, 0);

        // Random is passed on before the switch; SpawnRandomFormation computes a fresh centre
        // through its own call back into this method.
        if (formation == FormationType.Random)
        {
            SpawnRandomFormation();
            return;
        }

        // Every layout is given enemiesPerFormation, but several build a count that differs from
        // it, as their own notes trace.
        switch (formation)
        {
            case FormationType.Line:
                SpawnLineFormation(center, enemiesPerFormation);
                break;
            case FormationType.VShape:
                SpawnVFormation(center, enemiesPerFormation);
                break;
            case FormationType.Circle:
                SpawnCircleFormation(center, enemiesPerFormation);
                break;
            case FormationType.Diamond:
                SpawnDiamondFormation(center, enemiesPerFormation);
                break;
            case FormationType.Arrow:
                SpawnArrowFormation(center, enemiesPerFormation);
                break;
            case FormationType.DoubleLine:
                SpawnDoubleLineFormation(center, enemiesPerFormation);
                break;
            case FormationType.Grid:
                SpawnGridFormation(center, enemiesPerFormation);
                break;
            case FormationType.Cross:
                SpawnCrossFormation(center, enemiesPerFormation);
                break;
            case FormationType.Spiral:
                SpawnSpiralFormation(center, enemiesPerFormation);
                break;
            case FormationType.Pincer:
                SpawnPincerFormation(center, enemiesPerFormation);
                break;
            // Moving formations
            case FormationType.RotatingCircle:
                SpawnMovingFormation(center, enemiesPerFormation, FormationController.FormationMovementType.RotatingCircle);
                break;
            case FormationType.RotatingEllipse:
                SpawnMovingFormation(center, enemiesPerFormation, FormationController.FormationMovementType.RotatingEllipse);
                break;
            case FormationType.SineWave:
                SpawnMovingFormation(center, enemiesPerFormation, FormationController.FormationMovementType.SineWave);
                break;
            case FormationType.ZigZag:
                SpawnMovingFormation(center, enemiesPerFormation, FormationController.FormationMovementType.ZigZag);
                break;
            case FormationType.Pulse:
                SpawnMovingFormation(center, enemiesPerFormation, FormationController.FormationMovementType.Pulse);
                break;
            case FormationType.Figure8:
                SpawnMovingFormation(center, enemiesPerFormation, FormationController.FormationMovementType.Figure8);
                break;
            case FormationType.Pendulum:
                SpawnMovingFormation(center, enemiesPerFormation, FormationController.FormationMovementType.Pendulum);
                break;
        }
    }

    /// <summary>
    /// Spreads the enemies evenly in one column at center.x over the inner screen height, using 0.5
    /// of padding at each end. Example: bounds 5 and -5 give height 8, and 5 enemies get spacing (8
    /// - 1) / 4 = 1.75 from y -3.5, so y is -3.5, -1.75, 0, 1.75 and 3.5. Mathf.Max keeps the
    /// divisor at 1 for a single enemy.
    /// </summary>
    void SpawnLineFormation(Vector3 center, int count)
    {
        // Calculate usable screen height for vertical spacing
        float screenHeight = 4f; // Default fallback
        if (GameBoundary.Instance != null)
        {
            screenHeight = GameBoundary.Instance.TopBound - GameBoundary.Instance.BottomBound - 2f; // 2 = margins (1 top + 1 bottom)
        }
        float spacing = (screenHeight - 1f) / Mathf.Max(count - 1, 1);
        float startY = -screenHeight / 2 + 0.5f;

        for (int i = 0; i < count; i++)
        {
            Vector3 spawnPos = new Vector3(center.x, startY + i * spacing, 0);
            SpawnEnemy(spawnPos, defaultFirePattern);
        }
    }

    /// <summary>
    /// One enemy sits at the tip and pairs fan out to the right, each step 0.8 right and 0.5 up or
    /// down. Only whole pairs are added, so 5 enemies make tip plus 2 pairs, while 4 make tip plus
    /// 1 pair for 3 in all.
    /// </summary>
    void SpawnVFormation(Vector3 center, int count)
    {
        // Reduced spacing for closer formation
        float spacing = 0.8f;
        float verticalSpacing = 0.5f;

        // Center enemy
        SpawnEnemy(center, defaultFirePattern);

        // Alternating up and down in V shape
        for (int i = 1; i <= (count - 1) / 2; i++)
        {
            Vector3 upPos = new Vector3(center.x + i * spacing, center.y + i * verticalSpacing, 0);
            Vector3 downPos = new Vector3(center.x + i * spacing, center.y - i * verticalSpacing, 0);
            
            SpawnEnemy(upPos, defaultFirePattern);
            SpawnEnemy(downPos, defaultFirePattern);
        }
    }

    /// <summary>
    /// Places the enemies evenly around an ellipse whose vertical radius is a third of the inner
    /// height and whose horizontal radius is half that. Example: height 8 gives radii 2.67 and
    /// 1.33, and 5 enemies sit 72 degrees apart starting on the right of the centre.
    /// </summary>
    void SpawnCircleFormation(Vector3 center, int count)
    {
        // Calculate usable screen height for circle radius
        float screenHeight = 4f; // Default fallback
        if (GameBoundary.Instance != null)
        {
            screenHeight = GameBoundary.Instance.TopBound - GameBoundary.Instance.BottomBound - 2f;
        }
        float maxRadius = screenHeight / 3f;
        float angleStep = 360f / count;

        for (int i = 0; i < count; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad;
            // Scale X less than Y so the circle is narrower horizontally
            float x = center.x + Mathf.Cos(angle) * maxRadius * 0.5f;
            float y = center.y + Mathf.Sin(angle) * maxRadius;
            
            Vector3 spawnPos = new Vector3(x, y, 0);
            SpawnEnemy(spawnPos, defaultFirePattern);
        }
    }

    /// <summary>
    /// Builds a diamond outline from a top point, mirrored left and right pairs that step down and
    /// out, and a bottom point. halfCount = max(1, (count - 1) / 4): 5 enemies give top at +0.6, a
    /// pair at the centre's height 0.6 to either side, and bottom at -0.6, which is 4 enemies; 9
    /// give halfCount 2 and 6 enemies.
    /// </summary>
    void SpawnDiamondFormation(Vector3 center, int count)
    {
        // Reduced spacing for closer formation
        float spacing = 0.6f;
        int halfCount = Mathf.Max(1, (count - 1) / 4);

        // Top
        SpawnEnemy(center + Vector3.up * spacing * halfCount, defaultFirePattern);

        // Left and right sides
        for (int i = 1; i <= halfCount; i++)
        {
            float yOffset = center.y + spacing * (halfCount - i);
            SpawnEnemy(new Vector3(center.x - spacing * i, yOffset, 0), defaultFirePattern);
            SpawnEnemy(new Vector3(center.x + spacing * i, yOffset, 0), defaultFirePattern);
        }

        // Bottom
        if (count > 1)
            SpawnEnemy(center + Vector3.down * spacing * halfCount, defaultFirePattern);
    }

    /// <summary>
    /// Same shape rule as the V layout with a tighter 0.45 horizontal step: one head at the centre
    /// and whole pairs of wing enemies trailing right, so even counts come out one short.
    /// </summary>
    void SpawnArrowFormation(Vector3 center, int count)
    {
        // Reduced spacing for closer formation
        float spacing = 0.45f;
        float verticalSpacing = 0.5f;

        // Arrow head
        SpawnEnemy(center, defaultFirePattern);

        // Arrow wings
        for (int i = 1; i <= (count - 1) / 2; i++)
        {
            Vector3 topWing = new Vector3(center.x + i * spacing, center.y + i * verticalSpacing, 0);
            Vector3 bottomWing = new Vector3(center.x + i * spacing, center.y - i * verticalSpacing, 0);
            
            SpawnEnemy(topWing, defaultFirePattern);
            SpawnEnemy(bottomWing, defaultFirePattern);
        }
    }

    /// <summary>
    /// Splits the enemies into two columns 1 unit apart over 80% of the inner height; the first
    /// gets count / 2 and the second the rest, shifted down the column by half a spacing. Example:
    /// height 8 gives span 6.4, and 5 enemies put 2 at centre y -3.2 and +3.2 in the first column
    /// and 3 in the second starting at centre y.
    /// </summary>
    void SpawnDoubleLineFormation(Vector3 center, int count)
    {
        // Use 80% of screen height, split between two lines
        float screenHeight = 3.2f; // Default fallback
        if (GameBoundary.Instance != null)
        {
            screenHeight = (GameBoundary.Instance.TopBound - GameBoundary.Instance.BottomBound - 2f) * 0.8f;
        }
        int halfCount = count / 2;
        float spacing = screenHeight / Mathf.Max(halfCount - 1, 1);
        float startY = center.y - screenHeight / 2f;
        float offsetX = 1f;

        // First line
        for (int i = 0; i < halfCount; i++)
        {
            Vector3 pos1 = new Vector3(center.x, startY + i * spacing, 0);
            SpawnEnemy(pos1, defaultFirePattern);
        }

        // Second line with offset
        for (int i = 0; i < count - halfCount; i++)
        {
            Vector3 pos2 = new Vector3(center.x + offsetX, startY + spacing / 2 + i * spacing, 0);
            SpawnEnemy(pos2, defaultFirePattern);
        }
    }

    /// <summary>
    /// Fills a near-square grid row by row from the top left at 0.6 spacing, centred on the given
    /// point. Example: 5 enemies give 3 columns and 2 rows, starting 0.6 left and 0.3 above the
    /// centre, with 3 in the top row and 2 below.
    /// </summary>
    void SpawnGridFormation(Vector3 center, int count)
    {
        // Reduced spacing for closer formation
        int cols = Mathf.CeilToInt(Mathf.Sqrt(count));
        int rows = Mathf.CeilToInt((float)count / cols);
        float spacing = 0.6f;

        float startX = center.x - (cols - 1) * spacing / 2;
        float startY = center.y + (rows - 1) * spacing / 2;

        int spawned = 0;
        for (int row = 0; row < rows && spawned < count; row++)
        {
            for (int col = 0; col < cols && spawned < count; col++, spawned++)
            {
                Vector3 pos = new Vector3(startX + col * spacing, startY - row * spacing, 0);
                SpawnEnemy(pos, defaultFirePattern);
            }
        }
    }

    /// <summary>
    /// Builds a plus sign from a centre enemy and four arms of equal length at 0.5 spacing. Arm
    /// length is (count - 1) / 4, so 5 gives 1 per arm for 5 enemies, while 6 to 8 also give 5,
    /// since remainders are dropped.
    /// </summary>
    void SpawnCrossFormation(Vector3 center, int count)
    {
        float spacing = 0.5f;
        int armSize = (count - 1) / 4;

        // Center
        SpawnEnemy(center, defaultFirePattern);

        // Up, Down, Left, Right arms
        for (int i = 1; i <= armSize; i++)
        {
            SpawnEnemy(center + Vector3.up * spacing * i, defaultFirePattern);
            SpawnEnemy(center + Vector3.down * spacing * i, defaultFirePattern);
            SpawnEnemy(center + Vector3.left * spacing * i, defaultFirePattern);
            SpawnEnemy(center + Vector3.right * spacing * i, defaultFirePattern);
        }
    }

    /// <summary>
    /// Lays the enemies on an outward spiral: each step turns by twice 360 / count degrees and
    /// grows the radius by 0.2 from a start of 0.3. Example: 5 enemies step 144 degrees, at radii
    /// 0.3, 0.5, 0.7, 0.9 and 1.1, making two full turns.
    /// </summary>
    void SpawnSpiralFormation(Vector3 center, int count)
    {
        float angleStep = 360f / count * 2f; // Wider spiral
        float spiralSpacing = 0.2f; // Reduced spacing
        float radius = 0.3f; // Start radius

        for (int i = 0; i < count; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad;
            float x = center.x + Mathf.Cos(angle) * radius;
            float y = center.y + Mathf.Sin(angle) * radius;
            
            Vector3 spawnPos = new Vector3(x, y, 0);
            SpawnEnemy(spawnPos, defaultFirePattern);
            
            // Expand radius slightly
            radius += spiralSpacing;
        }
    }

    /// <summary>
    /// Splits the enemies into a top group descending from near the top edge and a bottom group
    /// rising from near the bottom edge, both meeting the screen's vertical midpoint and stepping
    /// 0.5 right per enemy. It computes its own x and edges, using the centre only for nothing.
    /// Example: edges 5 and -5 give y from 4.5 and -4.5; 5 enemies put 2 at 4.5 and 0 and 3 at
    /// -4.5, -2.25 and 0.
    /// </summary>
    void SpawnPincerFormation(Vector3 center, int count)
    {
        float spawnX = 8f; // Right side
        float topY = 3f; // Top area
        float bottomY = -3f; // Bottom area

        if (GameBoundary.Instance != null)
        {
            spawnX = GameBoundary.Instance.RightBound + 1.5f;
            topY = GameBoundary.Instance.TopBound - 0.5f;
            bottomY = GameBoundary.Instance.BottomBound + 0.5f;
        }

        int halfCount = count / 2;
        
        // Top half
        float topSpacing = (topY - (topY + bottomY) * 0.5f) / Mathf.Max(halfCount - 1, 1);
        for (int i = 0; i < halfCount; i++)
        {
            Vector3 pos = new Vector3(spawnX + i * 0.5f, topY - i * topSpacing, 0);
            SpawnEnemy(pos, defaultFirePattern);
        }

        // Bottom half
        float bottomSpacing = ((topY + bottomY) * 0.5f - bottomY) / Mathf.Max(count - halfCount - 1, 1);
        for (int i = 0; i < count - halfCount; i++)
        {
            Vector3 pos = new Vector3(spawnX + i * 0.5f, bottomY + i * bottomSpacing, 0);
            SpawnEnemy(pos, defaultFirePattern);
        }
    }

    /// <summary>
    /// Spawn enemies in a moving formation
    /// </summary>
    void SpawnMovingFormation(Vector3 center, int count, FormationController.FormationMovementType movementType)
    {
        // Create formation controller
        GameObject controllerObj = new GameObject($"Formation_{movementType}");
        // A new GameObject and FormationController are made per formation; the controller, not
        // each enemy, moves the group.
        FormationController controller = controllerObj.AddComponent<FormationController>();

        // Start formation from right side off-screen center
        Vector3 startPos = center;
        // For ZigZag and SineWave the x is reset to the same off-screen column SpawnFormation uses
        // for its centre.
        if (movementType == FormationController.FormationMovementType.ZigZag || 
            movementType == FormationController.FormationMovementType.SineWave)
        {
            // Fixed positions formations start at right side off-screen
            startPos.x = GameBoundary.Instance != null ? GameBoundary.Instance.RightBound + 1.5f : 8f;
        }

        // Spawn enemies first
        List<Enemy> formationEnemies = new List<Enemy>();
        // Every enemy starts at the same point; the controller spreads them out after Initialize,
        // and refused spawns are skipped, so the group may be smaller than count.
        for (int i = 0; i < count; i++)
        {
            // Goes through the formation-specific spawn, which zeroes each enemy's own speed so it
            // doesn't move apart from the controller.
            Enemy enemy = SpawnEnemyForFormation(startPos, defaultFirePattern);
            if (enemy != null)
            {
                formationEnemies.Add(enemy);
            }
        }

        // Initialize formation controller with enemies
        if (formationEnemies.Count > 0)
        {
            // Set formation parameters
            controller.radius = formationRadius * 0.7f; // Slightly smaller for tighter formations
            // All tuning fields are assigned before Initialize is called.
            controller.rotationSpeed = formationRotationSpeed;
            controller.moveSpeed = formationMoveSpeed;
            
            // Add specific parameters based on formation type
            controller.lineSpacing = 0.9f; // Tighter formation spacing
            // These values are the same for every movement type.
            controller.snakeFollowDistance = 1.5f;
            controller.zigzagWidth = 3f;
            controller.sineFrequency = 1.5f;
            
            // Registered as active only after Initialize.
            controller.Initialize(formationEnemies, startPos, movementType);
            activeFormations.Add(controller);
        }
        else
        {
            // With no enemies spawned, the empty controller object is destroyed so none is left
            // behind.
            Destroy(controllerObj);
        }
    }

    /// <summary>
    /// Special spawn method for formation enemies that don't move individually
    /// </summary>
    Enemy SpawnEnemyForFormation(Vector3 position, FirePattern pattern)
    {
        // Same boss gate as SpawnEnemy: null while a live boss is present unless
        // allowSpawnDuringBoss is set.
        if (!allowSpawnDuringBoss && bossSpawned && activeBoss != null)
            return null;

        // Unlike SpawnEnemy, a pool failure returns null without logging.
        Enemy enemy = GetPooledEnemy();
        if (enemy == null)
        {
            return null;
        }

        // Positioned before enabling, as in SpawnEnemy.
        enemy.transform.position = position;
        // Initialize runs before canFire and moveSpeed are set, so both overrides below win over
        // whatever it assigns.
        enemy.Initialize(pattern);
        
        // Individual firing chance for formation enemies
        enemy.canFire = Random.value < firingChance;
        
        // Disable individual movement - formation controller will handle movement
        enemy.moveSpeed = 0f;
        
        // Enabled only after moveSpeed is zero, so the enemy never moves on its own before the
        // controller takes it.
        enemy.gameObject.SetActive(true);
        
        activeEnemies.Add(enemy);
        totalEnemiesSpawned++;
        
        // Check if boss can be spawned
        if (!stageManagerControlled && !bossSpawned && totalEnemiesSpawned >= enemiesToSpawnBoss)
        {
            SpawnBoss();
        }
        
        return enemy;
    }

    /// <summary>
    /// Start wave spawning (called externally)
    /// </summary>
    public void StartWave(int waveNumber)
    {
        // Sets the wave number and the spawn timer, then re-enables every timed spawner through
        // isSpawning.
        currentWave = waveNumber;
        enemiesSpawnedInWave = 0;
        // This also resumes the special spawners, which share the isSpawning gate.
        isSpawning = true;
        spawnTimer = 0f;
    }

    /// <summary>
    /// Stop spawning enemies
    /// </summary>
    public void StopSpawning()
    {
        // Freezes the standard and special spawners; enemies already present and the firing hook
        // keep running.
        isSpawning = false;
    }

    /// <summary>
    /// Spawn boss with default prefab
    /// </summary>
    public void SpawnBoss()
    {
        // Passing null makes the overload use bossPrefab.
        SpawnBoss(null);
    }

    /// <summary>
    /// Spawn boss with optional prefab override
    /// </summary>
    public void SpawnBoss(GameObject overridePrefab)
    {
        // An override prefab takes precedence for this spawn only; bossPrefab is not changed.
        GameObject prefabToSpawn = overridePrefab != null ? overridePrefab : bossPrefab;
        
        // The prefab check comes before the one-boss check, so a missing prefab is logged even
        // while a boss is up.
        if (prefabToSpawn == null)
        {
            Debug.LogError("EnemyManager: Boss prefab not assigned!");
            return;
        }

        // Only one boss at a time: the flag stays set until OnBossDefeated or ResetBossSpawnFlag
        // clears it.
        if (bossSpawned)
        {
            return; // Don't spawn multiple bosses
        }

        // Spawn boss at boundary (right side)
        float spawnX = 8f;
        // The boss enters 2 units past the right edge, or at x 8 with no boundary, on the vertical
        // centre line y 0.
        if (GameBoundary.Instance != null)
        {
            spawnX = GameBoundary.Instance.RightBound + 2f; // Further off-screen for boss entry
        }
        Vector3 bossSpawnPos = new Vector3(spawnX, 0f, 0f);

        GameObject bossObj = Instantiate(prefabToSpawn, bossSpawnPos, Quaternion.identity);
        // The boss component may be BaseBoss or any subclass; the log below prints its actual type
        // name.
        activeBoss = bossObj.GetComponent<BaseBoss>();

        // bossSpawned is set only when the component exists; otherwise the object is destroyed and
        // the flag stays false, so the next standard spawn past the threshold tries again.
        if (activeBoss != null)
        {
            // The subscription is what clears the flags and the counter when this boss reports
            // defeat.
            activeBoss.OnBossDefeated += OnBossDefeated;
            bossSpawned = true;
            Debug.Log($"Boss ({activeBoss.GetType().Name}) spawned using {(overridePrefab != null ? "override" : "default")} prefab!");
        }
        else
        {
            Debug.LogError("EnemyManager: Boss prefab has no BaseBoss component!");
            Destroy(bossObj);
        }
    }

    /// <summary>
    /// Called when a boss is defeated
    /// </summary>
    void OnBossDefeated()
    {
        // Raised by the boss's OnBossDefeated event; it reopens every spawn path gated on the
        // boss.
        Debug.Log("Boss defeated! Resuming normal spawning.");
        bossSpawned = false;
        activeBoss = null;
        // Zeroing the count means the next automatic boss needs another full enemiesToSpawnBoss
        // spawns.
        totalEnemiesSpawned = 0; // Reset counter for next boss
    }
    
    /// <summary>
    /// Reset boss spawn flag (for next level)
    /// </summary>
    public void ResetBossSpawnFlag()
    {
        // Unlike OnBossDefeated, this leaves totalEnemiesSpawned as it is; ResetEnemyCounter
        // clears that separately.
        bossSpawned = false;
        activeBoss = null;
    }

    // ===== PUBLIC GETTERS FOR BOSS DETECTION =====

    /// <summary>
    /// Check if boss is currently active
    /// </summary>
    public bool IsBossActive()
    {
        // Both checks matter: a destroyed boss object compares equal to null in Unity, so this
        // reports false even if the flag was never cleared.
        return bossSpawned && activeBoss != null;
    }

    /// <summary>
    /// Get the current active boss (if any)
    /// </summary>
    public BaseBoss GetActiveBoss()
    {
        return activeBoss;
    }

    /// <summary>
    /// Get total enemies spawned so far
    /// </summary>
    public int GetTotalEnemiesSpawned()
    {
        return totalEnemiesSpawned;
    }

    /// <summary>
    /// Reset enemy spawn counter (used between stages)
    /// </summary>
    public void ResetEnemyCounter()
    {
        // Only the counter is cleared; the boss flags are untouched.
        totalEnemiesSpawned = 0;
    }

    // ===== PIRANHA SPAWN POINT SYSTEM =====
    
    public float piranhaSpawnInterval = 8f;
    
    // Piranha sprites
    private Sprite[] piranhaIdleSprites; // Row 0: idle/approach/retreat (4 frames)
    /// <summary>
    /// Filled by LoadPiranhaSprites; SpawnPiranha refuses to run while either piranha array is
    /// null.
    /// </summary>
    private Sprite[] piranhaHitSprites;  // Row 1: hit/retreat1/retreat2 (6 frames)
    /// <summary>
    /// Seconds since the last piranha, compared with piranhaSpawnInterval.
    /// </summary>
    private float piranhaSpawnTimer = 0f;
    /// <summary>
    /// Off by default; SetPiranhaSpawning turns it on and restarts the timer.
    /// </summary>
    public bool spawnPiranhas = false;
    /// <summary>
    /// Kept current by OnPiranhaDestroyed, which each piranha is expected to call.
    /// </summary>
    private List<PiranhaEnemy> activePiranhas = new List<PiranhaEnemy>();

    /// <summary>
    /// Loads the two piranha sheets, sorts each by numeric name suffix and keeps fixed slices; a
    /// sheet with too few sprites leaves its array null.
    /// </summary>
    void LoadPiranhaSprites()
    {
        // Load Row 0: Idle/Approach/Retreat sprites
        Sprite[] attackSprites = Resources.LoadAll<Sprite>("PiranhaSprites/piranha_attack");
        // At least 8 sprites are needed because the slice reads indices 4 to 7.
        if (attackSprites != null && attackSprites.Length >= 8)
        {
            // Sorting by numeric suffix puts a sprite ending in 10 after one ending in 9, where a
            // plain name sort would not.
            System.Array.Sort(attackSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });
            
            // Row 0 = indices 4-7 (idle/forward sprites)
            piranhaIdleSprites = new Sprite[4];
            // Copies sorted sprites 4, 5, 6 and 7 into a new 4-frame array.
            for (int i = 0; i < 4; i++)
            {
                piranhaIdleSprites[i] = attackSprites[4 + i];
            }
            Debug.Log($"EnemyManager: Loaded {piranhaIdleSprites.Length} piranha idle sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load piranha_attack sprites! Found: {(attackSprites != null ? attackSprites.Length : 0)}");
        }

        // Load Row 1: Hit/Retreat sprites
        Sprite[] hurtSprites = Resources.LoadAll<Sprite>("PiranhaSprites/piranha_hurt");
        // At least 12 sprites are needed because the slice reads indices 6 to 11.
        if (hurtSprites != null && hurtSprites.Length >= 12)
        {
            System.Array.Sort(hurtSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });
            
            // Row 1 = indices 6-11 (retreat sprites)
            piranhaHitSprites = new Sprite[6];
            // Copies sorted sprites 6 to 11 into a new 6-frame array.
            for (int i = 0; i < 6; i++)
            {
                piranhaHitSprites[i] = hurtSprites[6 + i];
            }
            Debug.Log($"EnemyManager: Loaded {piranhaHitSprites.Length} piranha hit sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load piranha_hurt sprites! Found: {(hurtSprites != null ? hurtSprites.Length : 0)}");
        }
    }

    /// <summary>
    /// Reads the digits after the last underscore as the sort key. Example: a name ending in _12
    /// gives 12.
    /// </summary>
    int ExtractSpriteNumber(string spriteName)
    {
        int lastUnderscore = spriteName.LastIndexOf('_');
        // The guard excludes names with no underscore and names that end with one, for which there
        // is no suffix.
        if (lastUnderscore >= 0 && lastUnderscore < spriteName.Length - 1)
        {
            string numberStr = spriteName.Substring(lastUnderscore + 1);
            if (int.TryParse(numberStr, out int number))
            {
                return number;
            }
        }
        // Names without a numeric suffix all map to 0 and so sort together ahead of numbered ones.
        return 0;
    }

    /// <summary>
    /// Same timer scheme as the other special spawners: paused while a live boss blocks spawning,
    /// then one piranha per interval.
    /// </summary>
    void UpdatePiranhaSpawning()
    {
        // The timer does not advance while blocked, so the first piranha after the boss comes a
        // full interval later.
        if (!allowSpawnDuringBoss && bossSpawned && activeBoss != null)
            return; // Don't spawn piranhas during boss battle

        // The timer is reset to zero rather than decremented, dropping the overshoot.
        piranhaSpawnTimer += Time.deltaTime;
        
        // With the default 8 seconds, about one piranha every 8 seconds.
        if (piranhaSpawnTimer >= piranhaSpawnInterval)
        {
            piranhaSpawnTimer = 0f;
            SpawnPiranha();
        }
    }

    /// <summary>
    /// Spawn piranha from random edge (Top, Bottom, or Right)
    /// </summary>
    public void SpawnPiranha()
    {
        // Both sprite sets are required; without them nothing spawns and nothing is counted.
        if (piranhaIdleSprites == null || piranhaHitSprites == null)
        {
            Debug.LogWarning("EnemyManager: Piranha sprites not loaded!");
            return;
        }

        // Without a GameBoundary there is no edge to spawn from, so the call does nothing.
        if (GameBoundary.Instance == null) return;

        // Random spawn edge: 0=Top, 1=Bottom, 2=Right
        int spawnEdge = Random.Range(0, 3);
        
        // Piranhas start 2 units beyond the chosen edge, so they enter from off screen.
        float margin = 2f; // Off-screen spawn distance
        float leftBound = GameBoundary.Instance.LeftBound;
        float rightBound = GameBoundary.Instance.RightBound;
        float topBound = GameBoundary.Instance.TopBound;
        float bottomBound = GameBoundary.Instance.BottomBound;

        Vector3 spawnPos;
        
        // Random.Range(0, 3) yields 0, 1 or 2, each naming an edge; top and bottom spawns pick a
        // random x, right-edge spawns a random y.
        switch (spawnEdge)
        {
            case 0: // Top edge
                float topX = Random.Range(leftBound, rightBound);
                spawnPos = new Vector3(topX, topBound + margin, 0f);
                break;
                
            case 1: // Bottom edge
                float bottomX = Random.Range(leftBound, rightBound);
                spawnPos = new Vector3(bottomX, bottomBound - margin, 0f);
                break;
                
            case 2: // Right edge
            // The default branch shares the right-edge placement, so spawnPos is always assigned.
            default:
                float rightY = Random.Range(bottomBound, topBound);
                spawnPos = new Vector3(rightBound + margin, rightY, 0f);
                break;
        }

        // Get player position for target
        Vector3 playerPos = Vector3.zero;
        // The player is looked up fresh at every spawn; with none, the piranha targets the origin.
        GameObject playerObj = GameObject.FindWithTag("Player");
        if (playerObj != null)
        {
            playerPos = playerObj.transform.position;
        }

        // Create piranha enemy
        GameObject piranhaObj = new GameObject("PiranhaEnemy");
        // Piranhas are created new each time, not pooled; Initialize is given start point, target
        // and both sprite sets.
        PiranhaEnemy piranha = piranhaObj.AddComponent<PiranhaEnemy>();
        piranha.Initialize(spawnPos, playerPos, piranhaIdleSprites, piranhaHitSprites);
        
        // Tracked for GetActivePiranhas until the piranha reports through OnPiranhaDestroyed.
        activePiranhas.Add(piranha);
        // Counted toward the boss threshold, though the threshold check itself happens only in the
        // standard spawn paths.
        totalEnemiesSpawned++;

        // Indexed by spawnEdge, which is always 0 to 2.
        string[] edgeNames = {"Top", "Bottom", "Right"};
        Debug.Log($"EnemyManager: Spawned Piranha from {edgeNames[spawnEdge]} at ({spawnPos.x:F1},{spawnPos.y:F1}) → player ({playerPos.x:F1},{playerPos.y:F1})");
    }

    public void OnPiranhaDestroyed(PiranhaEnemy piranha)
    {
        activePiranhas.Remove(piranha);
    }

    /// <summary>
    /// Enable/disable piranha spawning
    /// </summary>
    public void SetPiranhaSpawning(bool enabled)
    {
        // The timer reset means the first spawn comes a full interval after enabling, not at once.
        spawnPiranhas = enabled;
        piranhaSpawnTimer = 0f; // Reset timer
    }

    // ===== JELLYFISH SPAWN POINT SYSTEM =====
    
    public float jellyfishSpawnInterval = 10f;
    
    // Jellyfish sprites - each row is a complete animation set
    private Sprite[] jellyfishMoveSprites;    // Row 1: move/idle
    /// <summary>
    /// Each jellyfish array holds a whole sheet sorted by numeric suffix, with no fixed frame
    /// count.
    /// </summary>
    private Sprite[] jellyfishAttackSprites;  // Row 2: attack
    private Sprite[] jellyfishDieSprites;     // Row 3: die
    /// <summary>
    /// Passed to each jellyfish, but a missing explosion sheet doesn't stop jellyfish from
    /// spawning.
    /// </summary>
    private Sprite[] electricExplosionSprites;
    /// <summary>
    /// Seconds since the last jellyfish group, compared with jellyfishSpawnInterval.
    /// </summary>
    private float jellyfishSpawnTimer = 0f;
    /// <summary>
    /// Off by default; SetJellyfishSpawning turns it on and restarts the timer.
    /// </summary>
    public bool spawnJellyfish = false;
    /// <summary>
    /// Kept current by OnJellyfishDestroyed.
    /// </summary>
    private List<JellyfishEnemy> activeJellyfish = new List<JellyfishEnemy>();

    /// <summary>
    /// Loads the move, attack and die sheets and the explosion sheet, each sorted by numeric
    /// suffix; any empty or missing sheet leaves its array null.
    /// </summary>
    void LoadJellyfishSprites()
    {
        // Load Row 1: move sprites
        Sprite[] moveSprites = Resources.LoadAll<Sprite>("JellyfishSprites/move");
        // A single sprite is enough here, unlike the fixed-size piranha, bat and ghost slices.
        if (moveSprites != null && moveSprites.Length > 0)
        {
            System.Array.Sort(moveSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });
            
            // Row 1 = all move sprites
            jellyfishMoveSprites = moveSprites;
            Debug.Log($"EnemyManager: Loaded {jellyfishMoveSprites.Length} jellyfish move sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load jellyfish move sprites!");
        }

        // Load Row 2: attack sprites
        Sprite[] attackSprites = Resources.LoadAll<Sprite>("JellyfishSprites/attack");
        if (attackSprites != null && attackSprites.Length > 0)
        {
            System.Array.Sort(attackSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });
            
            // Row 2 = all attack sprites
            jellyfishAttackSprites = attackSprites;
            Debug.Log($"EnemyManager: Loaded {jellyfishAttackSprites.Length} jellyfish attack sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load jellyfish attack sprites!");
        }

        // Load Row 3: die sprites
        Sprite[] dieSprites = Resources.LoadAll<Sprite>("JellyfishSprites/die");
        if (dieSprites != null && dieSprites.Length > 0)
        {
            System.Array.Sort(dieSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });
            
            // Row 3 = all die sprites
            jellyfishDieSprites = dieSprites;
            Debug.Log($"EnemyManager: Loaded {jellyfishDieSprites.Length} jellyfish die sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load jellyfish die sprites!");
        }
        
        // Load ElectricExplosion effect
        Sprite[] explosionSprites = Resources.LoadAll<Sprite>("ElectricExplosion");
        // Loaded with the jellyfish because only jellyfish receive it.
        if (explosionSprites != null && explosionSprites.Length > 0)
        {
            System.Array.Sort(explosionSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });
            // The sorted array itself is kept; no copy is made.
            electricExplosionSprites = explosionSprites;
            Debug.Log($"EnemyManager: Loaded {electricExplosionSprites.Length} electric explosion sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load electric explosion sprites!");
        }
    }

    /// <summary>
    /// Same gate and timer scheme as the piranha spawner, but each tick spawns a group.
    /// </summary>
    void UpdateJellyfishSpawning()
    {
        // While a live boss blocks spawning, the timer is frozen as well.
        if (!allowSpawnDuringBoss && bossSpawned && activeBoss != null)
            return; // Don't spawn jellyfish during boss battle

        // With the default 10 seconds, a group about every 10 seconds.
        jellyfishSpawnTimer += Time.deltaTime;
        
        if (jellyfishSpawnTimer >= jellyfishSpawnInterval)
        {
            jellyfishSpawnTimer = 0f;
            SpawnJellyfishGroup();
        }
    }

    /// <summary>
    /// Spawns 1 to 3 jellyfish just below the bottom edge at random x, each a new object that
    /// counts toward the boss total.
    /// </summary>
    public void SpawnJellyfishGroup()
    {
        // Move, attack and die sets are required; the explosion set is not checked and may be
        // passed on as null.
        if (jellyfishMoveSprites == null || jellyfishAttackSprites == null || jellyfishDieSprites == null)
        {
            Debug.LogWarning("EnemyManager: Jellyfish sprites not loaded!");
            return;
        }

        // Spawn positions come from the boundary, so without one nothing spawns.
        if (GameBoundary.Instance == null) return;

        // Int Random.Range excludes its upper bound, giving 1, 2 or 3.
        int jellyfishCount = Random.Range(1, 4);
        // Half a unit below the bottom bound, so they begin off screen.
        float spawnY = GameBoundary.Instance.BottomBound - 0.5f;
        // X is kept 1 unit inside each side so no jellyfish spawns at the very edge.
        float leftBound = GameBoundary.Instance.LeftBound + 1f;
        float rightBound = GameBoundary.Instance.RightBound - 1f;

        for (int i = 0; i < jellyfishCount; i++)
        {
            // Random X position for each jellyfish
            float spawnX = Random.Range(leftBound, rightBound);
            Vector3 spawnPos = new Vector3(spawnX, spawnY, 0);

            GameObject jellyfishObj = new GameObject("JellyfishEnemy");
            JellyfishEnemy jellyfish = jellyfishObj.AddComponent<JellyfishEnemy>();
            jellyfish.Initialize(jellyfishMoveSprites, jellyfishAttackSprites, jellyfishDieSprites, electricExplosionSprites, spawnPos);
            
            activeJellyfish.Add(jellyfish);
            totalEnemiesSpawned++;
        }

        Debug.Log($"EnemyManager: Spawned {jellyfishCount} Jellyfish at random positions");
    }

    /// <summary>
    /// Called by a jellyfish when it leaves play, keeping the tracking list in step.
    /// </summary>
    public void OnJellyfishDestroyed(JellyfishEnemy jellyfish)
    {
        activeJellyfish.Remove(jellyfish);
    }

    /// <summary>
    /// Enable/disable jellyfish spawning
    /// </summary>
    public void SetJellyfishSpawning(bool enabled)
    {
        // Restarts the timer so the first group comes a full interval after enabling.
        spawnJellyfish = enabled;
        jellyfishSpawnTimer = 0f; // Reset timer
    }

    // ==================== BAT ENEMY SYSTEM ====================
    
    public float batSpawnInterval = 7f;
    /// <summary>
    /// Off by default; SetBatSpawning turns it on and restarts the timer.
    /// </summary>
    public bool spawnBats = false;
    
    /// <summary>
    /// Exactly 6 frames once loaded, or null when the sheet is missing or too short.
    /// </summary>
    private Sprite[] batMoveSprites;
    private float batSpawnTimer = 0f;
    private List<BatEnemy> activeBats = new List<BatEnemy>();

    /// <summary>
    /// Loads the bat sheet, sorts it by numeric suffix and keeps the first 6 frames.
    /// </summary>
    void LoadBatSprites()
    {
        // Bat animation is row 0 of BatMove.png: first 6 sprites
        Sprite[] batSprites = Resources.LoadAll<Sprite>("BatSprites/BatMove");
        // At least 6 sprites are needed because the copy reads indices 0 to 5.
        if (batSprites != null && batSprites.Length >= 6)
        {
            System.Array.Sort(batSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });

            // Row 0 = first 6 sprites
            batMoveSprites = new Sprite[6];
            // Copies sorted sprites 0 to 5 into a new array; later sprites are ignored.
            for (int i = 0; i < 6; i++)
                batMoveSprites[i] = batSprites[i];

            Debug.Log($"EnemyManager: Loaded {batMoveSprites.Length} bat move sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load bat sprites! Found: {(batSprites != null ? batSprites.Length : 0)}");
        }
    }

    /// <summary>
    /// Same gate and timer scheme as the other special spawners, spawning a group per interval.
    /// </summary>
    void UpdateBatSpawning()
    {
        // Held back while a live boss is present unless allowSpawnDuringBoss is set.
        if (!allowSpawnDuringBoss && bossSpawned && activeBoss != null)
            return;

        batSpawnTimer += Time.deltaTime;

        if (batSpawnTimer >= batSpawnInterval)
        {
            batSpawnTimer = 0f;
            SpawnBatGroup();
        }
    }

    /// <summary>
    /// Spawns a small cluster of bats just past the right edge around one random height; each is a
    /// new object with its own firing roll.
    /// </summary>
    public void SpawnBatGroup()
    {
        // Without bat sprites nothing spawns and nothing is counted.
        if (batMoveSprites == null)
        {
            Debug.LogWarning("EnemyManager: Bat sprites not loaded!");
            return;
        }

        // Positions come from the boundary, so without one the call does nothing.
        if (GameBoundary.Instance == null) return;

        // Int range with exclusive upper bound gives 2 or 3.
        int batCount = Random.Range(2, 4); // 2-3 bats spawn together
        // The cluster starts 1.5 units past the right edge, off screen.
        float spawnX = GameBoundary.Instance.RightBound + 1.5f;
        
        // Use the screen area inside a 1-unit margin
        float lowerBound = GameBoundary.Instance.BottomBound + 1f;
        float upperBound = GameBoundary.Instance.TopBound - 1f;
        // The shared centre height lies at least 1 unit inside the top and bottom bounds.
        float centerY = Random.Range(lowerBound, upperBound);
        
        for (int i = 0; i < batCount; i++)
        {
            // Slight random offset for each bat position around the center Y
            float spawnY = centerY + Random.Range(-0.8f, 0.8f);
            // The clamp keeps the ±0.8 jitter inside the same inset band, so a centre near an edge
            // can stack bats on that edge.
            spawnY = Mathf.Clamp(spawnY, lowerBound, upperBound);
            
            // Slight stagger on X offset
            float staggeredX = spawnX + Random.Range(0f, 1.5f);
            // Each bat gets its own x stagger of 0 to 1.5 units, so they don't arrive in one line.
            Vector3 spawnPos = new Vector3(staggeredX, spawnY, 0f);

            GameObject batObj = new GameObject("BatEnemy");
            BatEnemy bat = batObj.AddComponent<BatEnemy>();
            // The third argument is i * 0.5, giving phases 0, 0.5 and 1.0 for a group of three.
            bat.Initialize(spawnPos, batMoveSprites, i * 0.5f); // Slight phase offset to avoid perfect sync
            // Rolled after Initialize, so the roll sets canFire whatever Initialize did; uses the
            // same firingChance as standard enemies, including the infinite-mode ramp.
            bat.canFire = Random.value < firingChance;

            activeBats.Add(bat);
            // Counted toward the boss total, though the threshold is only checked in the standard
            // spawn paths.
            totalEnemiesSpawned++;
        }

        Debug.Log($"EnemyManager: Spawned {batCount} Bats at top");
    }

    /// <summary>
    /// Called by a bat when it leaves play, keeping the tracking list in step.
    /// </summary>
    public void OnBatDestroyed(BatEnemy bat)
    {
        activeBats.Remove(bat);
    }

    public void SetBatSpawning(bool enabled)
    {
        // Restarts the timer so the first group comes a full interval after enabling.
        spawnBats = enabled;
        batSpawnTimer = 0f;
    }

    /// <summary>
    /// Get all active bats
    /// </summary>
    public List<BatEnemy> GetActiveBats()
    {
        // Returns a copy, so callers can iterate while bats are added or removed.
        return new List<BatEnemy>(activeBats);
    }

    // ==================== GHOST ENEMY SYSTEM ====================
    
    public float ghostSpawnInterval = 9f;
    /// <summary>
    /// Off by default; SetGhostSpawning turns it on and restarts the timer.
    /// </summary>
    public bool spawnGhosts = false;
    
    /// <summary>
    /// Exactly 6 frames once loaded, or null when the sheet is missing or too short.
    /// </summary>
    private Sprite[] ghostMoveSprites;
    private float ghostSpawnTimer = 0f;
    private List<GhostEnemy> activeGhosts = new List<GhostEnemy>();

    /// <summary>
    /// Loads the ghost sheet, sorts it by numeric suffix and keeps the first 6 frames.
    /// </summary>
    void LoadGhostSprites()
    {
        // Ghost animation is row 0 of GhostMove.png: first 6 sprites
        Sprite[] ghostSprites = Resources.LoadAll<Sprite>("GhostSprites/GhostMove");
        // At least 6 sprites are needed because the copy reads indices 0 to 5.
        if (ghostSprites != null && ghostSprites.Length >= 6)
        {
            System.Array.Sort(ghostSprites, (a, b) => {
                int aNum = ExtractSpriteNumber(a.name);
                int bNum = ExtractSpriteNumber(b.name);
                return aNum.CompareTo(bNum);
            });

            // Row 0 = first 6 sprites
            ghostMoveSprites = new Sprite[6];
            // Copies sorted sprites 0 to 5; later sprites in the sheet are ignored.
            for (int i = 0; i < 6; i++)
                ghostMoveSprites[i] = ghostSprites[i];

            Debug.Log($"EnemyManager: Loaded {ghostMoveSprites.Length} ghost move sprites");
        }
        else
        {
            Debug.LogWarning($"EnemyManager: Could not load ghost sprites! Found: {(ghostSprites != null ? ghostSprites.Length : 0)}");
        }
    }

    /// <summary>
    /// Same gate and timer scheme as the other special spawners, spawning one ghost per interval.
    /// </summary>
    void UpdateGhostSpawning()
    {
        if (!allowSpawnDuringBoss && bossSpawned && activeBoss != null)
            return;

        ghostSpawnTimer += Time.deltaTime;

        if (ghostSpawnTimer >= ghostSpawnInterval)
        {
            ghostSpawnTimer = 0f;
            SpawnGhost();
        }
    }

    /// <summary>
    /// Spawns a single ghost just past the right edge at a random height inside a 1-unit inset.
    /// </summary>
    public void SpawnGhost()
    {
        if (ghostMoveSprites == null)
        {
            Debug.LogWarning("EnemyManager: Ghost sprites not loaded!");
            return;
        }

        if (GameBoundary.Instance == null) return;

        // Ghosts start 1.5 units past the right edge, like the bat groups.
        float spawnX = GameBoundary.Instance.RightBound + 1.5f;
        
        // Use the screen area inside a 1-unit margin
        float lowerBound = GameBoundary.Instance.BottomBound + 1f;
        float upperBound = GameBoundary.Instance.TopBound - 1f;
        // With bounds 5 and -5 the height is drawn from -4 to 4.
        float spawnY = Random.Range(lowerBound, upperBound);
        Vector3 spawnPos = new Vector3(spawnX, spawnY, 0f);

        GameObject ghostObj = new GameObject("GhostEnemy");
        GhostEnemy ghost = ghostObj.AddComponent<GhostEnemy>();
        // Ghosts get no firing roll here, unlike bats and standard enemies.
        ghost.Initialize(spawnPos, ghostMoveSprites);

        activeGhosts.Add(ghost);
        // Counted toward the boss total, though the threshold is only checked in the standard
        // spawn paths.
        totalEnemiesSpawned++;

        Debug.Log($"EnemyManager: Spawned Ghost at Y={spawnY:F1}");
    }

    /// <summary>
    /// Called by a ghost when it leaves play, keeping the tracking list in step.
    /// </summary>
    public void OnGhostDestroyed(GhostEnemy ghost)
    {
        activeGhosts.Remove(ghost);
    }

    public void SetGhostSpawning(bool enabled)
    {
        // Restarts the timer so the first ghost comes a full interval after enabling.
        spawnGhosts = enabled;
        ghostSpawnTimer = 0f;
    }

    /// <summary>
    /// Get all active ghosts
    /// </summary>
    public List<GhostEnemy> GetActiveGhosts()
    {
        // Returns a copy, so callers can iterate while ghosts are added or removed.
        return new List<GhostEnemy>(activeGhosts);
    }

    // ==================== INFINITE MODE ====================

    /// <summary>
    /// Enable infinite mode: firing chance ramps from 0.3 → 1.0 over 3 minutes
    /// </summary>
    public void StartInfiniteMode()
    {
        // The start time anchors the ramp Update applies each frame; nothing here turns the mode
        // off again.
        infiniteModeActive = true;
        // Calling this again restarts the ramp from 0.3.
        infiniteStartTime = Time.time;
        // Set at once so enemies spawned before the next Update already use the starting chance.
        firingChance = 0.3f;
    }

    void UpdateEnemyFiring()
    {
    }

    /// <summary>
    /// Fire a single bullet with specified pattern
    /// </summary>
    public void FireBullet(Vector3 position, Vector3 direction, float speed, string ownerTag = "")
    {
        // Takes an idle pooled bullet or grows the pool; null only when a new bullet can't be
        // created, and then nothing fires.
        EnemyBullet bullet = GetPooledBullet();
        if (bullet == null)
        {
            return;
        }

        // Position and ownerTag are set before Initialize and activation, so the bullet is
        // configured before it runs.
        bullet.transform.position = position;
        // The tag defaults to empty when the caller gives none.
        bullet.ownerTag = ownerTag;
        bullet.Initialize(direction, speed);
        // Activation is what marks the bullet as taken in the pool scan.
        bullet.gameObject.SetActive(true);
        // Tracked until DespawnBullet deactivates it and removes it.
        activeBullets.Add(bullet);
    }

    /// <summary>
    /// Fire bullets with the given pattern
    /// </summary>
    public void FireWithPattern(Vector3 position, FirePattern pattern, string ownerTag = "")
    {
        // Every pattern fires at bulletSpeed; only the direction and bullet count differ.
        switch (pattern)
        {
            case FirePattern.Single:
                // Single shots travel straight left, toward the player's side of the screen.
                FireBullet(position, Vector3.left, bulletSpeed, ownerTag);
                break;

            case FirePattern.Spread:
                FireSpreadPattern(position, ownerTag);
                break;

            case FirePattern.Aimed:
                FireAimedPattern(position, ownerTag);
                break;
        }
    }

    /// <summary>
    /// Fire spread pattern - multiple bullets fanning out
    /// </summary>
    void FireSpreadPattern(Vector3 position, string ownerTag = "")
    {
        // Spaces spreadBulletCount bullets evenly across spreadAngle, centred on straight left.
        // Example: 2 bullets over 30 degrees give a step of 30 and a start of -15, so bullets
        // leave at -15 and +15 degrees.
        float angleStep = spreadAngle / (spreadBulletCount - 1);
        // Starting at minus half the angle keeps the fan symmetric around straight left.
        float startAngle = -spreadAngle / 2f;

        for (int i = 0; i < spreadBulletCount; i++)
        {
            // The last bullet lands on +spreadAngle / 2, since the step divides by count - 1.
            float angle = startAngle + (angleStep * i);
            // Rotating Vector3.left about z tilts each bullet up or down from straight left.
            Vector3 direction = Quaternion.Euler(0, 0, angle) * Vector3.left;
            FireBullet(position, direction, bulletSpeed, ownerTag);
        }
    }

    /// <summary>
    /// Fire aimed pattern - bullet aimed at player
    /// </summary>
    void FireAimedPattern(Vector3 position, string ownerTag = "")
    {
        // Without a cached player, Aimed fire behaves like Single.
        if (playerTransform == null)
        {
            FireBullet(position, Vector3.left, bulletSpeed, ownerTag);
            return;
        }

        // The normalized direction makes speed independent of the distance to the player; it aims
        // at where the player is now, with no lead.
        Vector3 directionToPlayer = (playerTransform.position - position).normalized;
        FireBullet(position, directionToPlayer, bulletSpeed, ownerTag);
    }

    /// <summary>
    /// Despawn a bullet
    /// </summary>
    public void DespawnBullet(EnemyBullet bullet)
    {
        // Null is ignored; a bullet not in activeBullets is still deactivated, and the list
        // removal is then a no-op.
        if (bullet == null)
            return;

        // Deactivating it returns it to the pool, since GetPooledBullet hands out any inactive
        // bullet.
        bullet.gameObject.SetActive(false);
        // Removal keeps GetActiveBullets and the active count in step with what is on screen.
        activeBullets.Remove(bullet);
    }

    /// <summary>
    /// Get count of active enemies (for debugging)
    /// </summary>
    public int GetActiveEnemyCount()
    {
        // Counts only pooled standard enemies; piranhas, jellyfish, bats and ghosts are tracked in
        // their own lists.
        return activeEnemies.Count;
    }

    /// <summary>
    /// Get count of active bullets (for debugging)
    /// </summary>
    public int GetActiveBulletCount()
    {
        return activeBullets.Count;
    }

    // ===== PUBLIC GETTERS FOR TARGET DETECTION =====

    /// <summary>
    /// Get all active enemies (for collision detection)
    /// </summary>
    public List<Enemy> GetActiveEnemies()
    {
        // The copy lets callers iterate while enemies are spawned or despawned.
        return new List<Enemy>(activeEnemies); // Return copy to prevent modification
    }

    /// <summary>
    /// Get all active enemy bullets (for collision detection)
    /// </summary>
    public List<EnemyBullet> GetActiveBullets()
    {
        // The copy lets callers iterate while bullets are fired or despawned.
        return new List<EnemyBullet>(activeBullets); // Return copy to prevent modification
    }

    /// <summary>
    /// Get all active piranhas (for collision detection)
    /// </summary>
    public List<PiranhaEnemy> GetActivePiranhas()
    {
        // Returns a copy, so callers can iterate while piranhas are added or removed.
        return new List<PiranhaEnemy>(activePiranhas);
    }

    /// <summary>
    /// Get all active jellyfish (for collision detection)
    /// </summary>
    public List<JellyfishEnemy> GetActiveJellyfish()
    {
        // Returns a copy, so callers can iterate while jellyfish are added or removed.
        return new List<JellyfishEnemy>(activeJellyfish);
    }
}
