using System.Collections;
using UnityEngine;

/// <summary>
/// Scrolling battle background: a few SpriteRenderer layers under this object, each two
/// screen-wide tiles moving left at its own fraction of the current speed. Renderers under this
/// object are exempt from the play-area mask (GameBoundaryClipMask).
/// </summary>
public class ParallaxBackground : MonoBehaviour
{
    public static ParallaxBackground Instance { get; private set; }

    private const string LayerPath = "ShootingTextures/Background/layer";
    // Far to near: the share of the current speed each layer scrolls at.
    private static readonly float[] LayerFactors = { 0.1f, 0.3f, 0.6f };

    private float baseSpeed = 6f;
    private float speedMultiplier = 1f;
    private Coroutine rampRoutine;

    private Transform[][] tiles;
    private float[] offsets;
    private float tileWidth;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    void Start()
    {
        Camera cam = Camera.main;
        float camH = cam != null ? cam.orthographicSize * 2f : 10f;
        float camW = cam != null ? camH * cam.aspect : camH * 16f / 9f;
        tileWidth = camW;

        tiles = new Transform[LayerFactors.Length][];
        offsets = new float[LayerFactors.Length];
        for (int i = 0; i < LayerFactors.Length; i++)
        {
            Sprite sprite = Resources.Load<Sprite>(LayerPath + i);
            GameObject layer = new GameObject("Layer" + i);
            layer.transform.SetParent(transform, false);
            // Behind everything else in the battle.
            layer.transform.localPosition = new Vector3(0f, 0f, 10f + (LayerFactors.Length - i));
            tiles[i] = new Transform[2];
            for (int k = 0; k < 2; k++)
            {
                GameObject tile = new GameObject("Tile" + k);
                tile.transform.SetParent(layer.transform, false);
                SpriteRenderer sr = tile.AddComponent<SpriteRenderer>();
                sr.sprite = sprite;
                sr.sortingOrder = -100 + i;
                Vector3 size = sprite.bounds.size;
                tile.transform.localScale = new Vector3(camW / size.x, camH / size.y, 1f);
                tiles[i][k] = tile.transform;
            }
        }
        PlaceTiles();
    }

    void Update()
    {
        if (tiles == null) return;
        float speed = baseSpeed * speedMultiplier;
        for (int i = 0; i < tiles.Length; i++)
            offsets[i] = Mathf.Repeat(offsets[i] + speed * LayerFactors[i] * Time.deltaTime, tileWidth);
        PlaceTiles();
    }

    void PlaceTiles()
    {
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i][0].localPosition = new Vector3(-offsets[i], 0f, 0f);
            tiles[i][1].localPosition = new Vector3(tileWidth - offsets[i], 0f, 0f);
        }
    }

    /// <summary>Sets the stage's scroll speed (world units per second) and drops any ramp.</summary>
    public void SetBaseSpeed(float speed)
    {
        if (rampRoutine != null) StopCoroutine(rampRoutine);
        rampRoutine = null;
        baseSpeed = speed;
        speedMultiplier = 1f;
    }

    /// <summary>Eases the speed multiplier from its current value to targetMultiplier over duration seconds.</summary>
    public void RampSpeed(float targetMultiplier, float duration)
    {
        if (rampRoutine != null) StopCoroutine(rampRoutine);
        rampRoutine = StartCoroutine(Ramp(targetMultiplier, duration));
    }

    IEnumerator Ramp(float target, float duration)
    {
        float from = speedMultiplier;
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            speedMultiplier = Mathf.Lerp(from, target, Mathf.SmoothStep(0f, 1f, t / duration));
            yield return null;
        }
        speedMultiplier = target;
        rampRoutine = null;
    }
}
