/*
 * Fires the player's bullets from a reusable pool of bullet objects, with a cooldown, a muzzle
 * flash and a firing sound. Fire checks the cooldown, reads the FireRate upgrade level to choose
 * one, two or three bullets, and takes each bullet from the pool, growing the pool when every
 * bullet is in use. Update counts the cooldown and the power-up timer down. The upgrade methods
 * and the power-up write the same fireRate and currentDamage fields. When the power-up ends, both
 * values are rebuilt from the current upgrade values.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Player Fire System 탄환 발사 및 오브젝트 풀 관리
/// Fire Rate 업그레이드와 연동
/// </summary>
public class PlayerFireSystem : MonoBehaviour {
    /// <summary>
    /// Set in Awake to the first instance; any later copy destroys its own GameObject.
    /// </summary>
    public static PlayerFireSystem Instance { get; private set; }

    [Header("Pool Settings")]
    public int initialPoolSize = 20;

    [Header("Bullet Prefab")]
    public GameObject bulletPrefab;

    [Header("Fire Settings")]
    public float baseFireRate = 0.54f;         // 기본 발사 간격
    /// <summary>
    /// Seconds between shots, not shots per second, so a smaller value fires faster.
    /// </summary>
    public float fireRate = 0.54f;             // 현재 발사 간격 (업그레이드 적용됨)
    public float bulletSpeed = 5f;             // 탄환 이동 속도
    public Vector3 fireOffset = new Vector3(0.5f, 0f, 0f);  // 발사 위치 오프셋

    [Header("Damage Settings")]
    public int baseDamage = 1;                 // 기본 데미지
    public int currentDamage = 1;              // 현재 데미지 (업그레이드 적용됨)

    private List<PlayerBullet> bulletPool = new List<PlayerBullet>();
    private List<PlayerBullet> activeBullets = new List<PlayerBullet>();
    /// <summary>
    /// Fire sets this false and Update sets it true again once fireTimer reaches fireRate.
    /// </summary>
    private bool canFire = true;
    private float fireTimer = 0f;

    // Power-up 효과
    private bool powerUpActive = false;
    private float powerUpTimer = 0f;
    private float powerUpFireRateBonus = 0.3f; // 30% 발사속도 증가
    private int powerUpDamageBonus = 2;        // +2 데미지

    private AudioSource audioSource;
    private AudioClip fireClip;

    private void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            Destroy(gameObject);
        }
    }

    private void Start() {
        // 사운드 초기화
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        fireClip = Resources.Load<AudioClip>("Sounds/BlasterShot");
        InitializePool();
        LoadMuzzleSprites();
        // Upgrades are applied one frame after Start; if there is no UpgradeSystem, fireRate and
        // currentDamage keep their inspector values.
        StartCoroutine(ApplyUpgradesNextFrame());
    }

    private System.Collections.IEnumerator ApplyUpgradesNextFrame() {
        yield return null; // UpgradeSystem.Start() 완료 대기
        if (UpgradeSystem.Instance != null) {
            UpgradeSystem.Instance.ApplyAllUpgrades();
        }
    }

    private void Update() {
        // While paused, both the cooldown and the power-up countdown stop.
        if (OptionTestLayout.IsPaused) return;
        // 발사 타이머
        if (!canFire) {
            fireTimer += Time.deltaTime;
            // The timer is reset to zero rather than reduced by fireRate, so time past the
            // threshold is dropped.
            if (fireTimer >= fireRate) {
                canFire = true;
                fireTimer = 0f;
            }
        }

        // Power-up 타이머
        UpdatePowerUp();
    }

    /// <summary>
    /// 오브젝트 풀 초기화
    /// </summary>
    private void InitializePool() {
        // Without a prefab the pool stays empty, and CreatePooledBullet returns null, so every
        // later shot is skipped.
        if (bulletPrefab == null) {
            Debug.LogError("PlayerFireSystem: Bullet prefab is not assigned!");
            return;
        }

        for (int i = 0; i < initialPoolSize; i++) {
            CreatePooledBullet();
        }

        Debug.Log($"PlayerFireSystem: Initialized pool with {bulletPool.Count} bullets");
    }

    // ─── 총구 섬광 스프라이트 ──────────────────
    private Sprite[] muzzleSprites;
    private const float MUZZLE_FRAME_TIME = 0.03f;

    private void LoadMuzzleSprites() {
        var textures = Resources.LoadAll<Texture2D>("ShootingTextures/bullet/muzzle");
        if (textures == null || textures.Length == 0) return;
        // Sorting by name fixes the animation frame order, because LoadAll does not promise any
        // order.
        System.Array.Sort(textures, (a, b) => a.name.CompareTo(b.name));
        muzzleSprites = new Sprite[textures.Length];
        for (int i = 0; i < textures.Length; i++) {
            var tex = textures[i];
            // Each texture becomes a centred sprite at 133 pixels per unit.
            muzzleSprites[i] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), 133f);
        }
    }

    private void SpawnMuzzleFlash(Vector3 pos) {
        if (muzzleSprites == null || muzzleSprites.Length == 0) return;
        var go = new GameObject("MuzzleFlash");
        // The flash is parented to this object at fireOffset, so it moves with the shooter.
        go.transform.SetParent(transform, false);
        go.transform.localPosition = fireOffset;
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = muzzleSprites[0];
        sr.sortingOrder = 8;
        GameBoundaryClipMask.Register(sr);
        go.AddComponent<MuzzleFlashAnim>().Init(muzzleSprites, MUZZLE_FRAME_TIME);
    }

    /// <summary>
    /// 풀에 새로운 탄환 생성
    /// </summary>
    private PlayerBullet CreatePooledBullet() {
        if (bulletPrefab == null) return null;

        GameObject bulletObj = Instantiate(bulletPrefab, Vector3.zero, Quaternion.identity);
        PlayerBullet bullet = bulletObj.GetComponent<PlayerBullet>();

        if (bullet == null) {
            bullet = bulletObj.AddComponent<PlayerBullet>();
        }

        bulletObj.SetActive(false);
        // Spare bullets stay as children of this object until they are fired.
        bulletObj.transform.SetParent(transform);

        bulletPool.Add(bullet);
        return bullet;
    }

    /// <summary>
    /// 풀에서 사용 가능한 불릿 가져오기
    /// </summary>
    private PlayerBullet GetPooledBullet() {
        // 풀에서 비활성화된 불릿 찾기
        foreach (var bullet in bulletPool) {
            // This is a linear scan for the first inactive bullet.
            if (!bullet.gameObject.activeInHierarchy) {
                return bullet;
            }
        }

        // 없으면 새로 생성
        return CreatePooledBullet();
    }

    /// <summary>
    /// 탄환 발사
    /// </summary>
    public bool Fire(Vector3 position) {
        if (!canFire) return false;

        // The FireRate upgrade level picks the firing pattern; 0 means no UpgradeSystem or no
        // upgrade data, and it gives the single shot.
        int level = GetWeaponFunctionLevel();

        Vector3 firePos = position + fireOffset;

        if (level >= 5) {
            // Lv.5: 3방향 동시 발사
            FireBullet(firePos, Vector3.right);
            // Rotating about z by ±15 degrees makes the two side shots of the spread.
            FireBullet(firePos, Quaternion.Euler(0, 0, 15f) * Vector3.right);
            FireBullet(firePos, Quaternion.Euler(0, 0, -15f) * Vector3.right);
        } else if (level >= 3) {
            // Lv.3: 상하 2발 (위아래로 0.25만큼 떨어진 위치에서 발사)
            float offset = 0.25f;
            FireBullet(firePos + Vector3.up * offset, Vector3.right);
            FireBullet(firePos + Vector3.down * offset, Vector3.right);
        } else {
            // Lv.1~2: 기본 1발
            FireBullet(firePos, Vector3.right);
        }

        SpawnMuzzleFlash(firePos);

        // The cooldown starts only after a successful shot; calls made while cooling return false
        // and change nothing.
        canFire = false;
        fireTimer = 0f;

        if (fireClip != null && audioSource != null) {
            audioSource.volume = UISound.EffectsVolume;
            audioSource.PlayOneShot(fireClip);
        }

        return true;
    }

    /// <summary>
    /// 개별 탄환 발사 (방향과 위치 지정)
    /// </summary>
    private void FireBullet(Vector3 pos, Vector3 dir) {
        PlayerBullet bullet = GetPooledBullet();
        // A null here means the prefab is missing and the pool cannot grow.
        if (bullet == null) return;

        // 풀에서 가져왔으므로 부모 분리
        bullet.transform.SetParent(null);

        // The bullet is unparented first, so this world position is not moved by the shooter's
        // transform.
        bullet.transform.position = pos;
        bullet.speed = bulletSpeed;
        // Normalizing keeps the travel speed equal to bulletSpeed in every direction.
        bullet.direction = dir.normalized;

        bullet.Initialize();
        bullet.gameObject.SetActive(true);
        activeBullets.Add(bullet);
    }

    private int GetWeaponFunctionLevel() {
        if (UpgradeSystem.Instance == null) return 0;
        UpgradeSystem.UpgradeData data = UpgradeSystem.Instance.GetUpgrade(UpgradeSystem.UpgradeType.FireRate);
        return data != null ? data.currentLevel : 0;
    }

    /// <summary>
    /// 탄환 풀로 반환
    /// </summary>
    public void DespawnBullet(PlayerBullet bullet) {
        if (bullet == null) return;

        // An inactive bullet can be handed out again by GetPooledBullet; the pool never shrinks.
        bullet.gameObject.SetActive(false);
        bullet.transform.SetParent(transform);
        activeBullets.Remove(bullet);
    }

    /// <summary>
    /// 활성화된 탄환 수
    /// </summary>
    public int GetActiveBulletCount() {
        return activeBullets.Count;
    }

    /// <summary>
    /// 발사 속도 업그레이드
    /// 예: 1.2 = 20% 증가, 0.83 = 17% 감소
    /// </summary>
    public void ApplyFireRateUpgrade(float multiplier) {
        // With multiplier 1.2, fireRate = 0.54 / 1.2 = 0.45 seconds between shots.
        fireRate = baseFireRate / multiplier;
    }

    /// <summary>
    /// 데미지 업그레이드
    /// </summary>
    public void ApplyDamageUpgrade(int bonus) {
        currentDamage = baseDamage + bonus;
    }

    // ─── Power-up 시스템 ───────────────────────────────
    public void ActivatePowerUp(float duration) {
        powerUpActive = true;
        powerUpTimer = duration;

        // With the base 0.54, this gives 0.54 / 1.3 ≈ 0.415 seconds; damage goes from 1 to 3.
        fireRate /= (1f + powerUpFireRateBonus);
        currentDamage += powerUpDamageBonus;
    }

    private void UpdatePowerUp() {
        if (!powerUpActive) return;

        powerUpTimer -= Time.deltaTime;
        // The countdown starts from the duration passed to ActivatePowerUp.
        if (powerUpTimer <= 0) {
            DeactivatePowerUp();
        }
    }

    private void DeactivatePowerUp() {
        powerUpActive = false;

        // The values are rebuilt from the upgrade values, not from the numbers saved before the
        // power-up. A multiplier of 0, or no UpgradeSystem, falls back to baseFireRate.
        float fireRateMultiplier = 0f;
        int damageBonus = 0;
        if (UpgradeSystem.Instance != null) {
            fireRateMultiplier = UpgradeSystem.Instance.GetUpgradeValue(UpgradeSystem.UpgradeType.FireRate);
            // The Damage value is truncated to an int; 2.7 gives a bonus of 2.
            damageBonus = (int)UpgradeSystem.Instance.GetUpgradeValue(UpgradeSystem.UpgradeType.Damage);
        }

        fireRate = fireRateMultiplier > 0 ? baseFireRate / fireRateMultiplier : baseFireRate;
        currentDamage = baseDamage + damageBonus;
    }

    /// <summary>
    /// 현재 설정된 데미지 반환
    /// </summary>
    public int GetCurrentDamage() {
        return currentDamage;
    }

    /// <summary>
    /// Power-up 활성화 여부
    /// </summary>
    public bool IsPowerUpActive() {
        return powerUpActive;
    }
}
