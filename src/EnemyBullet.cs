/*
 * Moves a pooled enemy bullet in a straight line at a fixed speed, loops its sprite frames, and
 * returns it to EnemyManager's pool once its lifetime ends or it leaves the play area by more than
 * two units. Initialize must run on each reuse: it normalizes the direction, turns the sprite to
 * face it, resets the timers and disables the collider for 0.05 seconds, during which the bullet
 * cannot trigger hits. A bullet touching the player damages them unless they are invincible,
 * recording ownerTag, and is returned in either case.
 */
using UnityEngine;

/// <summary>
/// 敵人子彈控制：動畫、速度、生命週期管理（含物件池回收）。
/// </summary>
public class EnemyBullet : MonoBehaviour
{
    [Header("Settings")]
    public float defaultSpeed = 3.5f;
    public float lifetime = 5f;
    public float frameTime = 0.1f;

    [Header("Collider Settings")]
    public float colliderRadius = 0.03f;
    /// <summary>
    /// Passed to TakeDamage as the source label; it stays empty unless a spawner sets it.
    /// </summary>
    public string ownerTag = "";

    [Header("Animation")]
    public Sprite[] sprites;

    private SpriteRenderer spriteRenderer;
    private CircleCollider2D circleCollider;

    private Vector3 direction;
    private float baseSpeed;
    private float lifeTimer;
    private int currentFrame;
    private float frameTimer;
    private float colliderEnableDelay;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        GameBoundaryClipMask.Register(spriteRenderer);

        circleCollider = GetComponent<CircleCollider2D>();
        if (circleCollider == null)
            circleCollider = gameObject.AddComponent<CircleCollider2D>();

        circleCollider.radius = colliderRadius;
        circleCollider.isTrigger = true;
    }

    /// <summary>
    /// 初始化子彈物理與外觀屬性。
    /// </summary>
    public void Initialize(Vector3 dir, float spd)
    {
        // Normalizing lets spd alone set units per second; a zero vector stays zero, so the bullet
        // does not move.
        direction = dir.normalized;
        baseSpeed = spd;
        lifeTimer = 0f;
        currentFrame = 0;
        frameTimer = 0f;
        colliderEnableDelay = 0.05f;

        if (circleCollider != null)
            circleCollider.enabled = false;

        // Turns the sprite's +x axis toward travel, so direction (-1, 0) gives 180 degrees.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0, 0, angle);

        if (spriteRenderer != null && sprites != null && sprites.Length > 0)
        {
            spriteRenderer.sprite = sprites[0];
        }
    }

    void Update()
    {
        // The collider switches on only after the countdown from Initialize crosses zero.
        if (colliderEnableDelay > 0f)
        {
            colliderEnableDelay -= Time.deltaTime;
            if (colliderEnableDelay <= 0f && circleCollider != null)
            {
                circleCollider.enabled = true;
            }
        }

        transform.position += direction * baseSpeed * Time.deltaTime;

        UpdateAnimation();

        lifeTimer += Time.deltaTime;
        if (lifeTimer >= lifetime)
        {
            ReturnToPool();
            // Returning here keeps ReturnToPool from running twice in one frame.
            return;
        }

        if (IsOutOfBounds())
        {
            ReturnToPool();
        }
    }

    private void UpdateAnimation()
    {
        if (sprites == null || sprites.Length == 0 || spriteRenderer == null)
            return;

        frameTimer += Time.deltaTime;
        if (frameTimer >= frameTime)
        {
            frameTimer = 0f;
            // The modulo wraps the clip, so three sprites cycle 0, 1, 2, 0.
            currentFrame = (currentFrame + 1) % sprites.Length;
            spriteRenderer.sprite = sprites[currentFrame];
        }
    }

    private bool IsOutOfBounds()
    {
        Vector3 pos = transform.position;
        if (GameBoundary.Instance != null)
        {
            float margin = 2f;
            return pos.x < GameBoundary.Instance.LeftBound - margin ||
                   pos.x > GameBoundary.Instance.RightBound + margin ||
                   pos.y < GameBoundary.Instance.BottomBound - margin ||
                   pos.y > GameBoundary.Instance.TopBound + margin;
        }
        // Fixed fallback box used when no GameBoundary exists.
        return pos.y < -10f || pos.y > 10f || pos.x < -15f || pos.x > 15f;
    }

    private void ReturnToPool()
    {
        if (EnemyManager.Instance != null)
        {
            EnemyManager.Instance.DespawnBullet(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerController playerController = other.GetComponent<PlayerController>();
            if (playerController != null && !playerController.IsInvincible())
            {
                playerController.TakeDamage(ownerTag);
            }
            // Any player contact consumes the bullet, even when invincibility blocked the damage.
            ReturnToPool();
        }
    }
}
