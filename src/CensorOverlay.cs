using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mosaic cover over the art behind it: the Image on this object, or else the nearest Image in an
/// earlier sibling (the artwork under a separate censor host). The cover is a copy of the art
/// reduced to cells of cellSize pixels, shown while GameSettings.NSFWMode is off, and rebuilt when
/// the art's sprite changes.
/// </summary>
public class CensorOverlay : MonoBehaviour
{
    private int cellSize = 32;
    private Image target;
    private Image cover;
    private Sprite coveredSprite;
    private Texture2D mosaicTex;

    public void Init(int cellSize)
    {
        this.cellSize = Mathf.Max(1, cellSize);
        target = GetComponent<Image>();
        if (target == null) target = FindArtBehind();

        GameObject go = new GameObject("CensorMosaic");
        go.transform.SetParent(transform, false);
        cover = go.AddComponent<Image>();
        cover.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        Refresh();
    }

    void OnDestroy()
    {
        if (mosaicTex != null) Destroy(mosaicTex);
    }

    void LateUpdate()
    {
        Refresh();
    }

    void Refresh()
    {
        if (cover == null) return;
        Sprite art = target != null ? target.sprite : null;
        bool show = !GameSettings.NSFWMode && art != null && target.enabled;
        cover.enabled = show;
        if (!show) return;

        if (art != coveredSprite)
        {
            coveredSprite = art;
            cover.sprite = BuildMosaic(art);
            cover.preserveAspect = target.preserveAspect;
        }
        cover.color = new Color(1f, 1f, 1f, target.color.a * OuterGroupAlpha());
    }

    /// <summary>
    /// The alpha of a CanvasGroup that fades the art but is not above this cover (the story
    /// viewer fades its artwork container on its own).
    /// </summary>
    float OuterGroupAlpha()
    {
        CanvasGroup group = target.GetComponentInParent<CanvasGroup>();
        if (group == null) return 1f;
        for (Transform t = transform; t != null; t = t.parent)
            if (t == group.transform) return 1f;
        return group.alpha;
    }

    Image FindArtBehind()
    {
        Transform parent = transform.parent;
        if (parent == null) return null;
        for (int i = transform.GetSiblingIndex() - 1; i >= 0; i--)
        {
            Image img = parent.GetChild(i).GetComponentInChildren<Image>(true);
            if (img != null) return img;
        }
        return null;
    }

    Sprite BuildMosaic(Sprite art)
    {
        Rect r = art.rect;
        int w = Mathf.Max(1, Mathf.CeilToInt(r.width / cellSize));
        int h = Mathf.Max(1, Mathf.CeilToInt(r.height / cellSize));
        Color[] cells = new Color[w * h];
        Color[] src = art.texture.GetPixels();
        int texW = art.texture.width;
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                // Each cell takes the colour at its centre.
                int px = (int)r.x + Mathf.Min((int)r.width - 1, x * cellSize + cellSize / 2);
                int py = (int)r.y + Mathf.Min((int)r.height - 1, y * cellSize + cellSize / 2);
                cells[y * w + x] = src[py * texW + px];
            }
        }
        if (mosaicTex != null) Destroy(mosaicTex);
        mosaicTex = new Texture2D(w, h);
        mosaicTex.filterMode = FilterMode.Point;
        mosaicTex.SetPixels(cells);
        mosaicTex.Apply();
        return Sprite.Create(mosaicTex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f);
    }
}
