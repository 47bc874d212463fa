/*
 * Drives a glowing horizontal band that falls at a set speed, damages the player on contact, fades
 * out and then destroys itself. Init must run after spawning: it stores the speed and horizontal
 * bounds, finds the named child layers, records their starting heights, and registers the band
 * with the camera's ShockwaveEffect. Update moves the band, animates each layer, fades near the
 * end of its life and destroys the object. OnDestroy removes the registration.
 */
using UnityEngine;

/// <summary>
/// Horizontal shockwave that sweeps down vertically.
/// Core / InnerGlow / OuterGlow three-layer + TopEdge / BotEdge edges provide the glow effect.
/// </summary>
public class ShockwaveBar : MonoBehaviour
{
    float speed;
    float elapsed;
    float worldLeft;
    float worldRight;

    // ── Child references ──
    SpriteRenderer coreSR;
    SpriteRenderer innerSR;
    SpriteRenderer outerSR;
    SpriteRenderer topEdgeSR;
    SpriteRenderer botEdgeSR;
    Transform innerTr;
    Transform outerTr;
    Transform topEdgeTr;
    Transform botEdgeTr;

    // Initial local scales (for pulsing)
    float baseInnerScaleY;
    float baseOuterScaleY;

    /// <summary>
    /// With 8 s, fading starts at 5.6 s (70%) and the object is destroyed at 8 s.
    /// </summary>
    float lifetime  = 8f;

    /// <summary>
    /// Until this runs, speed stays 0 and the bar does not move. Any missing child is left null,
    /// and its animation is then skipped in Update.
    /// </summary>
    public void Init(float moveSpeed, float left, float right)
    {
        speed = moveSpeed;
        worldLeft = left;
        worldRight = right;

        Transform core   = transform.Find("Core");
        Transform inner  = transform.Find("InnerGlow");
        Transform outer  = transform.Find("OuterGlow");
        Transform top    = transform.Find("TopEdge");
        Transform bot    = transform.Find("BotEdge");
        if (core  != null) coreSR    = core.GetComponent<SpriteRenderer>();
        if (inner != null) { innerSR = inner.GetComponent<SpriteRenderer>(); innerTr = inner; }
        if (outer != null) { outerSR = outer.GetComponent<SpriteRenderer>(); outerTr = outer; }
        if (top   != null) { topEdgeSR = top.GetComponent<SpriteRenderer>(); topEdgeTr = top; }
        if (bot   != null) { botEdgeSR = bot.GetComponent<SpriteRenderer>(); botEdgeTr = bot; }

        // These base heights are recorded once, so each frame's pulse scales from the original
        // height and does not compound.
        if (innerSR != null) baseInnerScaleY = innerTr.localScale.y;
        if (outerSR != null) baseOuterScaleY = outerTr.localScale.y;

        EnsureShockwaveEffect();

        // Register shockwave visual effect
        if (ShockwaveEffect.Instance != null)
            ShockwaveEffect.Instance.RegisterBand(transform, 0.3f, worldLeft, worldRight);
    }

    void EnsureShockwaveEffect()
    {
        // A component is added only when there is no Instance and the main camera lacks one. The
        // registration in Init still checks Instance for null.
        if (ShockwaveEffect.Instance != null) return;
        var cam = Camera.main;
        if (cam != null && cam.GetComponent<ShockwaveEffect>() == null)
            cam.gameObject.AddComponent<ShockwaveEffect>();
    }

    void Update()
    {
        // Vertical move (downward)
        transform.position += Vector3.down * speed * Time.deltaTime;

        // Visual effects
        elapsed += Time.deltaTime;

        // Core: color and alpha pulse
        float noise1  = Mathf.Sin(elapsed * 12f) * 0.5f + 0.5f;
        // Both values stay in 0..1. Their different frequencies and phase keep the layers from
        // pulsing in step.
        float noise2  = Mathf.Sin(elapsed *  8f + 1.5f) * 0.5f + 0.5f;

        if (coreSR != null)
        {
            float coreA = Mathf.Lerp(0.7f, 1f, noise1);
            // Red runs from 0.5 to 1, so the core shifts between cyan and white.
            coreSR.color = new Color(Mathf.Lerp(0.5f, 1f, noise1), 1f, 1f, coreA);
        }

        // InnerGlow: flicker + vertical pulse
        if (innerTr != null && innerSR != null)
        {
            float innY = baseInnerScaleY * Mathf.Lerp(0.8f, 1.3f, noise2);
            Vector3 s = innerTr.localScale; s.y = innY; innerTr.localScale = s;
            innerSR.color = new Color(0.3f, 0.7f, 1f, Mathf.Lerp(0.25f, 0.5f, noise1));
        }

        // OuterGlow: wide-area flicker
        if (outerTr != null && outerSR != null)
        {
            float outY = baseOuterScaleY * Mathf.Lerp(0.9f, 1.4f, noise1);
            Vector3 s = outerTr.localScale; s.y = outY; outerTr.localScale = s;
            outerSR.color = new Color(0.2f, 0.5f, 1f, Mathf.Lerp(0.08f, 0.2f, noise2));
        }

        // Edges: offset pulse
        float edgeOsc = Mathf.Sin(elapsed * 10f) * 0.03f;
        // The edges move in opposite directions by up to 0.03 around ±0.15, so the band's
        // thickness breathes.
        if (topEdgeTr != null)
            topEdgeTr.localPosition = new Vector3(0f, 0.15f + edgeOsc, 0f);
        if (botEdgeTr != null)
            botEdgeTr.localPosition = new Vector3(0f, -0.15f - edgeOsc, 0f);
        if (topEdgeSR != null)
            topEdgeSR.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.3f, 0.8f, noise2));
        if (botEdgeSR != null)
            botEdgeSR.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.3f, 0.8f, noise2));

        if (elapsed > lifetime * 0.7f)
        {
            // Example: at elapsed 6.8, (6.8 − 5.6) / 2.4 = 0.5, so fade is 0.5. Colors are reset
            // earlier in the frame, so ApplyFade's alpha multiply does not build up over frames.
            float fade = 1f - (elapsed - lifetime * 0.7f) / (lifetime * 0.3f);
            fade = Mathf.Clamp01(fade);
            ApplyFade(fade);
        }

        // The bar is destroyed when its lifetime ends or when it drops below y = −7, whichever
        // comes first.
        if (elapsed >= lifetime || transform.position.y < -7f)
            Destroy(gameObject);
    }

    void ApplyFade(float fade)
    {
        foreach (var sr in new[] { coreSR, innerSR, outerSR, topEdgeSR, botEdgeSR })
        {
            if (sr == null) continue;
            Color c = sr.color; c.a *= fade; sr.color = c;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only Player-tagged colliders that have a PlayerController take damage.
        if (!other.CompareTag("Player")) return;
        var pc = other.GetComponent<PlayerController>();
        // An invincible player (e.g. while dashing) takes no damage.
        if (pc != null && pc.IsInvincible()) return;
        if (pc != null) pc.TakeDamage("");
    }

    void OnDestroy()
    {
        if (ShockwaveEffect.Instance != null)
            ShockwaveEffect.Instance.UnregisterBand(transform);
    }
}
