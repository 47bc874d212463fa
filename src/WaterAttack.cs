/*
 * Plays a three-phase water effect from sprite arrays: an optional notification that plays once, a
 * startup ring that loops for a set time, and a splash that damages the player and then destroys
 * the object. Init creates the renderer, body and disabled trigger and records the spawn position;
 * Update then advances whichever phase the flags select. The startup timer begins only after the
 * notification ends, and entering the splash shifts the object up by ringOffsetY and enables the
 * trigger until halfway through the splash frames.
 */
using UnityEngine;

/// <summary>
/// 通用逐幀水柱/水圈招式元件。
///
/// 時序：
///   1. Notification 提示動畫   × notificationSprites 幀（播放一輪）
///   2. Startup Ring 循環       × startupSprites 幀，持續 startupDuration 秒
///   3. Splash Ring 擴散（碰撞）× splashSprites 幀 @ 30fps → 播完後消失
/// </summary>
public class WaterAttack : MonoBehaviour
{
    /// <summary>
    /// 1/30 s per frame, close to the 0.033 s of the other phases.
    /// </summary>
    private float notifFrameTime   = 1f / 30f;
    private float startupFrameTime = 0.033f;
    private float splashFrameTime  = 0.033f;
    private float scale            = 3.0f;   // 統一 scale（X）
    private float scaleY           = 3.0f;   // 統一 scaleY

    private Sprite[] notificationSprites;   // Notification
    private Sprite[] startupSprites;        // Startup Ring
    private Sprite[] splashSprites;         // Splash Ring

    private SpriteRenderer sr;
    private BoxCollider2D  col;

    private int   currentFrame  = 0;
    private float frameTimer    = 0f;
    /// <summary>
    /// Measured only during the startup loop, not during the notification.
    /// </summary>
    private float startupDuration;
    private float startupElapsed = 0f;

    private bool inNotificationPhase = false;
    private bool inSplashPhase       = false;
    /// <summary>
    /// Captured in Init, so the object must already be at its spawn point when Init is called.
    /// </summary>
    private Vector3 startupCenter;      // Notification & Startup 階段的中心
    private float ringOffsetY;          // 水圈往上至角色腳下的偏移量

    /// <summary>
    /// splashAlignOffset: 除了踩腳底外，額外再往上/下微調的量。
    /// 用於修正特定招式的底部空白。
    /// 正值往上、負值往下。
    /// </summary>
    public void Init(Sprite[] notification, Sprite[] startup, Sprite[] splash, float duration,
                     float effectScale, float effectScaleY = -1f, bool flipSprite = false,
                     float splashAlignOffset = 0f)
    {
        notificationSprites = notification;
        startupSprites      = startup;
        splashSprites       = splash;
        scale               = effectScale;
        // Any non-positive effectScaleY, including the default -1, falls back to effectScale for a
        // uniform scale.
        scaleY              = effectScaleY > 0f ? effectScaleY : effectScale;
        startupDuration     = duration;

        sr = gameObject.AddComponent<SpriteRenderer>();
        sr.sortingOrder = 8;
        transform.localScale = new Vector3(scale, scaleY, 1f);
        sr.flipX = flipSprite;

        if (notificationSprites != null && notificationSprites.Length > 0)
        {
            inNotificationPhase = true;
            sr.sprite = notificationSprites[0];
        }
        else if (startupSprites.Length > 0)
        {
            sr.sprite = startupSprites[0];
        }

        startupCenter = transform.position;

        // 計算垂直偏移：讓水圈底部踩到角色腳下，並加上可選的額外微調量
        if (startupSprites != null && startupSprites.Length > 0)
        {
            // With a startup sprite 2 units tall, scaleY 3 and no extra offset, the splash is
            // raised by 3 world units.
            ringOffsetY = startupSprites[0].bounds.size.y * scaleY * 0.5f + splashAlignOffset;
        }

        Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        col = gameObject.AddComponent<BoxCollider2D>();
        col.isTrigger = true;
        // The trigger stays off through the notification and startup phases, so those phases
        // cannot hit the player.
        col.enabled = false;
    }

    private void Update()
    {
        if (inNotificationPhase)
        {
            frameTimer += Time.deltaTime;
            if (frameTimer >= notifFrameTime)
            {
                frameTimer = 0f;
                currentFrame++;
                if (currentFrame >= notificationSprites.Length)
                {
                    inNotificationPhase = false;
                    currentFrame = 0;
                    frameTimer = 0f;
                    if (startupSprites != null && startupSprites.Length > 0)
                    {
                        sr.sprite = startupSprites[0];
                    }
                }
                else
                {
                    sr.sprite = notificationSprites[currentFrame];
                }
            }
            // Returning here keeps the startup timer from advancing while the notification plays.
            return;
        }

        frameTimer += Time.deltaTime;

        if (!inSplashPhase)
        {
            startupElapsed += Time.deltaTime;
            if (startupElapsed >= startupDuration)
            {
                inSplashPhase    = true;
                currentFrame     = 0;
                frameTimer       = 0f;
                sr.sprite        = splashSprites[0];
                // Position is reset from startupCenter rather than moved relative to the current
                // spot, so repeated calls do not drift.
                transform.position = startupCenter + Vector3.up * ringOffsetY;
                col.enabled      = true;
                FitCollider();
            }
            else if (frameTimer >= startupFrameTime)
            {
                frameTimer = 0f;
                currentFrame++;
                if (currentFrame >= startupSprites.Length) currentFrame = 0;
                sr.sprite = startupSprites[currentFrame];
            }
        }
        else
        {
            if (frameTimer >= splashFrameTime)
            {
                frameTimer = 0f;
                currentFrame++;
                if (currentFrame >= splashSprites.Length)
                {
                    Destroy(gameObject);
                    return;
                }
                sr.sprite = splashSprites[currentFrame];
                // With 10 splash frames, the trigger turns off at frame 5, so only the first half
                // of the splash can hit.
                if (currentFrame >= splashSprites.Length / 2 && col.enabled)
                    col.enabled = false;

                // splash 階段強制水圈底部維持在角色腳下
                transform.position = startupCenter + Vector3.up * ringOffsetY;
                // The box is refitted to each frame's bounds at 70%, in local space before the
                // transform scale.
                FitCollider();
            }
        }
    }

    private void FitCollider()
    {
        if (sr.sprite != null)
            col.size = sr.sprite.bounds.size * 0.7f;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerController p = other.GetComponent<PlayerController>();
            // Damage is reported as coming from the whale boss and skipped while the player is
            // invincible; the effect stays until its splash finishes.
            if (p != null && !p.IsInvincible()) p.TakeDamage("Whale Boss");
        }
    }
}
