using UnityEngine;

/// <summary>
/// Automatically applies a SpriteMask so all non-parallax SpriteRenderers are
/// clipped strictly to the GameBoundary box.
///
/// Setup (one-time per scene):
///   1. Create an empty GameObject and attach this script.
///   2. Sprites are set to Visible Inside Mask automatically.
///      Parallax layers are skipped automatically.
///
/// At Start this script:
///   • Creates a white unit-square mask sprite.
///   • Spawns a "_GameBoundarySpriteMask" GameObject scaled to the GameBoundary rect.
///   • Sets every non-parallax sprite renderer's maskInteraction to
///     VisibleInsideMask, so Unity enforces the clip automatically each frame.
///
/// For sprites spawned AFTER Start (e.g. enemies cloned at runtime), call
/// GameBoundaryClipMask.Register(mySpriteRenderer) once — the script will
/// set VisibleInsideMask on it if it isn't a parallax layer.
/// </summary>
public class GameBoundaryClipMask : MonoBehaviour
{
    private void Start()
    {
        if (GameBoundary.Instance == null)
        {
            Debug.LogWarning("[GameBoundaryClipMask] GameBoundary.Instance is null — skipping.");
            return;
        }

        // The mask exists before renderers switch to VisibleInsideMask; a renderer switched
        // without a mask present would show nothing.
        CreateMask();

        // Apply to every SpriteRenderer in the scene except parallax layers.
        SpriteRenderer[] all = FindObjectsOfType<SpriteRenderer>();
        foreach (SpriteRenderer sr in all)
        {
            // Any ancestor with ParallaxBackground exempts the renderer, so whole parallax
            // hierarchies stay unclipped.
            if (sr.GetComponentInParent<ParallaxBackground>() != null) continue;
            sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        }
    }

    // ─── Mask creation ────────────────────────────────────────────────────────

    private void CreateMask()
    {
        GameBoundary b    = GameBoundary.Instance;
        float        width  = b.RightBound  - b.LeftBound;
        float        height = b.TopBound    - b.BottomBound;
        // Center of the boundary box; for bounds -8..8 and -4.5..4.5 the mask sits at (0, 0).
        float        cx     = (b.LeftBound + b.RightBound)   * 0.5f;
        float        cy     = (b.BottomBound + b.TopBound)   * 0.5f;

        // A 1x1 white texture at 1 pixel per unit makes a 1x1 world-unit sprite, so the localScale
        // below equals the boundary size in world units.
        Texture2D   tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();

        // Pivot at 0.5 centers the sprite on the transform, so positioning at the box center
        // covers exactly left..right and bottom..top.
        Sprite s = Sprite.Create(tex, new Rect(0, 0, 1, 1), Vector2.one * 0.5f, 1f);

        GameObject maskGO = new GameObject("_GameBoundarySpriteMask");
        maskGO.transform.position   = new Vector3(cx, cy, 0f);
        // A bound pair that is inverted or equal gives zero or negative scale, and the mask then
        // covers nothing.
        maskGO.transform.localScale = new Vector3(width, height, 1f);

        SpriteMask sm = maskGO.AddComponent<SpriteMask>();
        sm.sprite = s;
    }

    // ─── Public helpers ───────────────────────────────────────────────────────

    /// <summary>
    /// Call this in Awake() on any sprite renderer that spawns AFTER Start.
    /// Sets it to VisibleInsideMask unless it belongs to a parallax layer.
    /// </summary>
    public static void Register(SpriteRenderer sr)
    {
        if (sr == null) return;
        // Same parallax test as Start, so late and early sprites follow one rule.
        if (sr.GetComponentInParent<ParallaxBackground>() != null) return;
        sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
    }
}
