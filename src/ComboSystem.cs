/*
 * Tracks a kill streak on a single shared instance. AddKill raises the count, updates the per-run
 * and overall bests, recomputes a tier from fixed thresholds, raises events, grants energy through
 * RightUIDecorator and reports to RewardManager. OnPlayerDamaged ends the streak through
 * LoseCombo, while ResetCombo also clears the per-run best. Start loads the PinkFont sprites, then
 * either adopts a canvas and container wired in the scene or builds them at runtime, and finally
 * resets. Exact milestone counts shake the camera and show a short text popup driven by a
 * coroutine; glyph layout measures sprite widths in one pass and places them centred in a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Combo stat tracker: counts kills, score multiplier tiers, energy bonus and milestone popups.
/// </summary>
public class ComboSystem : MonoBehaviour
{
    /// <summary>
    /// When comboContainerRef is set, Start takes comboCanvas straight from comboCanvasRef and
    /// builds nothing, so leaving the canvas reference empty makes ShowMilestonePopup return
    /// without showing anything.
    /// </summary>
    [Header("Scene References (optional)")]
    [Tooltip("ComboCanvas. Skips runtime Canvas creation when connected.")]
    [SerializeField] private Canvas comboCanvasRef;
    [Tooltip("ComboUI RectTransform. Combo display container.")]
    [SerializeField] private RectTransform comboContainerRef;

    [Header("Combo Settings")]
    public float comboGraceTime = 2.0f;
    /// <summary>
    /// UpgradeGraceTime always adds to this base value, so upgrades don't stack: with a base of 2,
    /// calling it with 1 and then 1.5 leaves comboGraceTime at 3.5, not 4.5.
    /// </summary>
    public float baseGraceTime = 2.0f;
    /// <summary>
    /// A milestone fires when the combo equals an entry exactly, and since the combo only grows by
    /// one per kill, each value fires once per streak; GetComboTier uses its own hard-coded
    /// thresholds, so editing this array does not move tiers.
    /// </summary>
    public int[] comboMilestones = new int[] { 10, 25, 50, 100, 200, 500, 1000 };

    [Header("Score Multipliers")]
    public float[] multiplierTiers = new float[] { 1.0f, 1.2f, 1.5f, 2.0f, 3.0f, 4.0f, 5.0f, 10.0f };

    [Header("Energy Bonus")]
    public float energyPerKill = 1.0f;
    /// <summary>
    /// Added once per tier, e.g. tier 3 gives 1 + 3 × 0.5 = 2.5 energy per kill.
    /// </summary>
    public float energyComboMultiplier = 0.5f;

    private int currentCombo = 0;
    private int bestCombo = 0;
    /// <summary>
    /// Cleared only by ResetCombo, while bestCombo is only ever raised, so it keeps the highest
    /// streak for the life of this object.
    /// </summary>
    private int bestComboThisRun = 0;
    private int currentTier = 0;
    private bool comboActive = false;

    private GameObject comboUIContainer;
    private Canvas comboCanvas;
    /// <summary>
    /// Kept so a new pulse can stop the running one before starting again.
    /// </summary>
    private Coroutine heartbeatCoroutine;

    private Sprite[] pinkFontSprites;
    private const string PINKFONT_PATH = "ShootingTextures/UIVectors/PinkFont";

    private GameObject sparksBgObject;
    private const string SPARKS_PATH = "ShootingTextures/UIVectors/CombatVectors/Sparks";

    /// <summary>
    /// Holds every glyph image PlaceGlyphAt creates, so RebuildGlyphs can destroy the previous row
    /// before laying out a new one.
    /// </summary>
    private List<GameObject> glyphObjects = new List<GameObject>();

    /// <summary>
    /// Values are the numbers used in sprite names "PinkFont_&lt;n&gt;"; digits 1–9 map to 21–29
    /// and 0 to 30, the same numbers GetDigitIndex returns.
    /// </summary>
    private static readonly Dictionary<char, int> charMap = new Dictionary<char, int>
    {
        { 'A', 0 }, { 'B', 1 }, { 'C', 2 }, { 'D', 3 }, { 'E', 4 }, { 'F', 5 },
        { 'G', 6 }, { 'H', 7 }, { 'I', 8 }, { 'J', 9 }, { 'K', 10 }, { 'L', 11 },
        { 'M', 12 }, { 'N', 13 }, { 'O', 14 }, { 'P', 15 }, { 'Q', 16 }, { 'R', 17 }, { 'S', 18 },
        { '1', 21 }, { '2', 22 }, { '3', 23 }, { '4', 24 }, { '5', 25 },
        { '6', 26 }, { '7', 27 }, { '8', 28 }, { '9', 29 }, { '0', 30 }
    };

    // Tier-based visual scaling (tweakable)
    private static readonly float[] tierFontHeight = { 52f, 58f, 64f, 72f, 80f, 90f, 102f, 116f };
    /// <summary>
    /// Peak scale of the heartbeat per tier, clamped to the last entry for higher tiers.
    /// </summary>
    private static readonly float[] tierPulseScale = { 1.0f, 1.08f, 1.14f, 1.2f, 1.28f, 1.37f, 1.47f, 1.58f };

    /// <summary>
    /// Together with milestoneCoroutine, keeps at most one milestone popup alive at a time.
    /// </summary>
    private GameObject activeMilestonePopup;
    private Coroutine milestoneCoroutine;

    public static ComboSystem Instance { get; private set; }

    public event Action<int> OnComboChanged;
    public event Action<int> OnComboMilestone;
    public event Action OnComboLost;
    public event Action<int> OnComboTierChanged;
    public event Action OnComboReset;

    private void Awake()
    {
        // The first instance to wake becomes Instance; any later one destroys its whole GameObject
        // and skips the rest of Awake.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    private void Start()
    {
        // The sprites are loaded before any UI exists, so glyph lookups done later already have
        // them.
        LoadPinkFont();

        if (comboContainerRef != null)
        {
            comboCanvas = comboCanvasRef;
            comboUIContainer = comboContainerRef.gameObject;
            comboUIContainer.SetActive(false);
        }
        else
        {
            CreateComboUI();
        }

        // Leaves all combo state at zero and the container hidden whichever branch ran above.
        ResetCombo();
    }

    private void LoadPinkFont()
    {
        // LoadAll returns every sprite under that path, such as the slices of a sliced sheet; with
        // none found, GetSprite returns null for every index and glyphs are skipped.
        pinkFontSprites = Resources.LoadAll<Sprite>(PINKFONT_PATH);
        if (pinkFontSprites == null || pinkFontSprites.Length == 0)
        {
            Debug.LogWarning("[ComboSystem] PinkFont sprites not found at Resources/" + PINKFONT_PATH);
        }
    }

    /// <summary>
    /// Get a sprite from the PinkFont array by index.
    /// Sprites are named PinkFont_0 through PinkFont_36.
    /// </summary>
    private Sprite GetSprite(int index)
    {
        if (pinkFontSprites == null) return null;
        string targetName = "PinkFont_" + index;
        // Linear search by name on every call; callers treat a null result as "skip this glyph".
        foreach (var sprite in pinkFontSprites)
        {
            if (sprite.name == targetName)
                return sprite;
        }
        return null;
    }

    /// <summary>
    /// Call when an enemy is killed to increment combo
    /// </summary>
    public void AddKill()
    {
        currentCombo++;
        comboActive = true;

        // The bests are updated before the tier so that listeners reacting to the tier event
        // already see the new records.
        if (currentCombo > bestComboThisRun)
        {
            bestComboThisRun = currentCombo;
        }

        if (currentCombo > bestCombo)
        {
            bestCombo = currentCombo;
        }

        // The tier event fires only on a change, e.g. going from 9 to 10 kills moves tier 0 to 1
        // and raises OnComboTierChanged(1) once.
        int newTier = GetComboTier();
        if (newTier != currentTier)
        {
            currentTier = newTier;
            OnComboTierChanged?.Invoke(currentTier);
        }

        foreach (var milestone in comboMilestones)
        {
            if (currentCombo == milestone)
            {
                OnComboMilestone?.Invoke(milestone);
                PlayMilestoneEffect(milestone);
                // Stopping at the first match means a duplicated milestone value still fires once.
                break;
            }
        }

        // Runs after the tier update, so the kill that crosses a threshold already earns the
        // higher bonus: the 10th kill gives 1 + 1 × 0.5 = 1.5.
        AddEnergyFromKill();

        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnComboUpdate(currentCombo);
        }

        // Raised last, after every piece of state for this kill is settled.
        OnComboChanged?.Invoke(currentCombo);
        UpdateComboUI(true);
    }

    /// <summary>
    /// Call when player takes damage to break combo
    /// </summary>
    public void OnPlayerDamaged()
    {
        if (currentCombo > 0)
        {
            LoseCombo();
        }
    }

    private void LoseCombo()
    {
        // Events fire only if a streak actually existed; bestComboThisRun survives, unlike in
        // ResetCombo.
        if (currentCombo > 0)
        {
            OnComboLost?.Invoke();
            OnComboReset?.Invoke();
        }
        currentCombo = 0;
        currentTier = 0;
        comboActive = false;
        UpdateComboUI(false);
    }

    public void ResetCombo()
    {
        // Raises no events, unlike LoseCombo, and keeps bestCombo.
        currentCombo = 0;
        bestComboThisRun = 0;
        currentTier = 0;
        comboActive = false;
        UpdateComboUI(false);
    }

    private int GetComboTier()
    {
        // Checked from the highest threshold down so the first match is the largest tier reached.
        if (currentCombo >= 1000) return 7;
        if (currentCombo >= 500) return 6;
        if (currentCombo >= 200) return 5;
        if (currentCombo >= 100) return 4;
        if (currentCombo >= 50) return 3;
        if (currentCombo >= 25) return 2;
        if (currentCombo >= 10) return 1;
        return 0;
    }

    private void AddEnergyFromKill()
    {
        if (RightUIDecorator.Instance != null)
        {
            float energyBonus = energyPerKill + (currentTier * energyComboMultiplier);
            RightUIDecorator.Instance.AddPower(energyBonus);
        }
    }

    private void PlayMilestoneEffect(int milestone)
    {
        if (CameraShake.Instance != null)
        {
            // Intensity grows with the milestone and caps at 0.3: 10 gives 0.1 + 0.02 × 0.2 =
            // 0.104, 500 reaches 0.3, and 1000 would give 0.5 but is clamped to 0.3.
            float shakeIntensity = Mathf.Min(0.1f + (milestone / 500f) * 0.2f, 0.3f);
            CameraShake.Instance.Shake(0.2f, shakeIntensity);
        }

        ShowMilestonePopup(milestone);
    }

    private void ShowMilestonePopup(int milestone)
    {
        if (comboCanvas == null) return;

        // A newer milestone replaces the old popup at once, destroying it and stopping its
        // animation first.
        if (activeMilestonePopup != null)
        {
            Destroy(activeMilestonePopup);
            activeMilestonePopup = null;
        }
        if (milestoneCoroutine != null)
        {
            StopCoroutine(milestoneCoroutine);
            milestoneCoroutine = null;
        }

        GameObject popup = new GameObject("MilestonePopup");
        popup.transform.SetParent(comboCanvas.transform, false);
        activeMilestonePopup = popup;

        Text text = popup.AddComponent<Text>();
        text.text = $"{milestone} COMBO!";
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = 36;
        text.fontStyle = FontStyle.Bold;
        text.color = Color.white;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;

        Outline outline = popup.AddComponent<Outline>();
        outline.effectColor = new Color(0f, 0f, 0f, 0.9f);
        outline.effectDistance = new Vector2(3, -3);

        RectTransform rect = popup.GetComponent<RectTransform>();
        // Stretches across the right 40% of the screen between 45% and 60% of its height, with
        // zero offsets so it fills that anchor box exactly.
        rect.anchorMin = new Vector2(0.6f, 0.45f);
        rect.anchorMax = new Vector2(1f, 0.6f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        milestoneCoroutine = StartCoroutine(AnimateMilestonePopup(popup, Color.white));
    }

    private IEnumerator AnimateMilestonePopup(GameObject popup, Color color)
    {
        // Animates for about 1.5 s: a 0.2 s smoothstep grow from 0.3 to full scale, a 0.8 s hold,
        // then a 0.5 s fade to zero alpha while growing to 1.3×. The repeated null checks cover
        // the popup being destroyed by a newer one, since a destroyed Unity object compares equal
        // to null.
        if (popup == null) yield break;

        RectTransform rect = popup.GetComponent<RectTransform>();
        Text text = popup.GetComponent<Text>();
        float elapsed = 0f;

        while (elapsed < 0.2f)
        {
            if (popup == null) yield break;
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, elapsed / 0.2f);
            rect.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, t);
            yield return null;
        }

        if (popup == null) yield break;
        rect.localScale = Vector3.one;

        yield return new WaitForSeconds(0.8f);

        elapsed = 0f;
        while (elapsed < 0.5f)
        {
            if (popup == null) yield break;
            elapsed += Time.deltaTime;
            float t = elapsed / 0.5f;
            Color c = color;
            c.a = 1f - t;
            if (text != null) text.color = c;
            rect.localScale = Vector3.one * (1f + t * 0.3f);
            yield return null;
        }

        if (popup != null) Destroy(popup);
        // Clears the shared field only if it still points at this popup, so a newer popup's
        // reference is left alone.
        if (activeMilestonePopup == popup) activeMilestonePopup = null;
        milestoneCoroutine = null;
    }

    #region Public Getters

    public int GetCurrentCombo() => currentCombo;
    public int GetBestCombo() => bestCombo;
    public int GetBestComboThisRun() => bestComboThisRun;
    public int GetCurrentTier() => currentTier;
    /// <summary>
    /// The clamp keeps tiers beyond the array's end on its final multiplier.
    /// </summary>
    public float GetScoreMultiplier() => multiplierTiers[Mathf.Min(currentTier, multiplierTiers.Length - 1)];
    /// <summary>
    /// Requires both the flag and a positive count.
    /// </summary>
    public bool IsComboActive() => comboActive && currentCombo > 0;

    public void UpgradeGraceTime(float additionalTime)
    {
        comboGraceTime = baseGraceTime + additionalTime;
    }

    #endregion

    #region UI Creation

    private void CreateComboUI()
    {
        GameObject canvasObj = new GameObject("ComboCanvas");
        // The canvas is parented to this object, which is what BakeComboUIToScene searches when
        // removing it by name.
        canvasObj.transform.SetParent(transform);

        comboCanvas = canvasObj.AddComponent<Canvas>();
        comboCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        comboCanvas.sortingOrder = 96;

        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A value of 0.5 blends width and height matching equally against the 1920×1080 reference.
        scaler.matchWidthOrHeight = 0.5f;

        comboUIContainer = new GameObject("ComboUI");
        comboUIContainer.transform.SetParent(canvasObj.transform, false);
        RectTransform rect = comboUIContainer.AddComponent<RectTransform>();
        // Anchors the container to the top-left: the left 40% of the width and 82%–97% of the
        // height.
        rect.anchorMin = new Vector2(0f, 0.82f);
        rect.anchorMax = new Vector2(0.4f, 0.97f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        // Tries a sliced sheet first and falls back to loading a single sprite at the same path.
        Sprite[] sparksSprites = Resources.LoadAll<Sprite>(SPARKS_PATH);
        Sprite sparksSprite = (sparksSprites != null && sparksSprites.Length > 0) ? sparksSprites[0] : null;
        if (sparksSprite == null)
        {
            sparksSprite = Resources.Load<Sprite>(SPARKS_PATH);
        }
        if (sparksSprite != null)
        {
            sparksBgObject = new GameObject("SparksBg");
            sparksBgObject.transform.SetParent(comboUIContainer.transform, false);
            Image sparksImg = sparksBgObject.AddComponent<Image>();
            sparksImg.sprite = sparksSprite;
            sparksImg.raycastTarget = false;
            sparksImg.preserveAspect = false;
            sparksImg.color = new Color(1f, 0.87f, 0.93f, 0.85f);

            RectTransform sparksRect = sparksBgObject.GetComponent<RectTransform>();
            // Extends the background 5% past the container on each side and 15% above and below.
            sparksRect.anchorMin = new Vector2(-0.05f, -0.15f);
            sparksRect.anchorMax = new Vector2(1.05f, 1.15f);
            sparksRect.offsetMin = Vector2.zero;
            sparksRect.offsetMax = Vector2.zero;

            // Sibling index 0 is drawn first, so the sparks sit behind glyphs added later.
            sparksBgObject.transform.SetSiblingIndex(0);
        }
        else
        {
            Debug.LogWarning("[ComboSystem] Sparks sprite not found at Resources/" + SPARKS_PATH);
        }

        comboUIContainer.SetActive(false);
    }

    [ContextMenu("Bake Combo UI to Scene")]
    private void BakeComboUIToScene()
    {
        // Inspector menu action that removes old canvases in reverse order so child indices stay
        // valid, using DestroyImmediate because it works outside play mode, then rebuilds the UI
        // and stores the new objects in the serialized references so Start takes the scene branch.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child.name == "ComboCanvas")
                DestroyImmediate(child.gameObject);
        }

        comboCanvasRef = null;
        comboContainerRef = null;
        comboCanvas = null;
        comboUIContainer = null;

        CreateComboUI();

        comboCanvasRef = comboCanvas;
        comboContainerRef = (comboUIContainer != null) ? comboUIContainer.GetComponent<RectTransform>() : null;
    }

    private void UpdateComboUI(bool triggerPulse)
    {
        // Returns early when no container has been built or adopted yet.
        if (comboUIContainer == null) return;
        comboUIContainer.SetActive(false);
    }

    /// <summary>
    /// Lays out "COMBO", a gap, sprite 36, a gap, and the digits of the count as one centred row,
    /// using a first pass to measure the total width and a second pass to place the glyphs.
    /// </summary>
    private void RebuildGlyphs()
    {
        foreach (var g in glyphObjects)
        {
            if (g != null) Destroy(g);
        }
        glyphObjects.Clear();

        // Keep sparks background behind the glyphs
        if (sparksBgObject != null)
            sparksBgObject.transform.SetSiblingIndex(0);

        float H = tierFontHeight[Mathf.Min(currentTier, tierFontHeight.Length - 1)];
        // At tier 0, H is 52, which gives 2.6 px between letters and a 13 px word gap.
        float spacePx = H * 0.05f;
        float wordGapPx = H * 0.25f;

        List<int> indices = new List<int>();

        foreach (char c in "COMBO")
        {
            if (charMap.TryGetValue(c, out int idx))
                indices.Add(idx);
        }

        // Negative entries mark word gaps; they reset firstVisible so no letter spacing is added
        // right after a gap.
        indices.Add(-1);
        indices.Add(36);
        indices.Add(-1);

        string numStr = currentCombo.ToString();
        foreach (char c in numStr)
        {
            indices.Add(GetDigitIndex(c));
        }

        float totalW = 0f;
        bool firstVisible = true;
        foreach (int idx in indices)
        {
            if (idx < 0)
            {
                totalW += wordGapPx;
                firstVisible = true;
            }
            else
            {
                Sprite s = GetSprite(idx);
                // Missing sprites are skipped in both passes, so the measured width matches what
                // is actually placed.
                if (s == null) continue;
                // Glyph width keeps the sprite's aspect ratio at height H.
                float gW = H * (s.rect.width / s.rect.height);
                if (!firstVisible) totalW += spacePx;
                totalW += gW;
                firstVisible = false;
            }
        }

        // Starting at minus half the total width centres the row, because each glyph is anchored
        // at the container centre with a left pivot.
        float cursor = -totalW * 0.5f;
        firstVisible = true;
        foreach (int idx in indices)
        {
            if (idx < 0)
            {
                cursor += wordGapPx;
                firstVisible = true;
            }
            else
            {
                Sprite s = GetSprite(idx);
                if (s == null) continue;
                float gW = H * (s.rect.width / s.rect.height);
                if (!firstVisible) cursor += spacePx;
                PlaceGlyphAt(s, idx, cursor, H, gW);
                cursor += gW;
                firstVisible = false;
            }
        }
    }

    private void PlaceGlyphAt(Sprite s, int idx, float x, float h, float w)
    {
        GameObject go = new GameObject("Glyph_" + idx);
        go.transform.SetParent(comboUIContainer.transform, false);

        Image img = go.AddComponent<Image>();
        img.sprite = s;
        img.raycastTarget = false;
        img.preserveAspect = false;
        img.color = Color.white;

        RectTransform r = go.GetComponent<RectTransform>();
        r.anchorMin = new Vector2(0.5f, 0.5f);
        r.anchorMax = new Vector2(0.5f, 0.5f);
        // The left-middle pivot makes x the glyph's left edge, which is what the cursor tracks.
        r.pivot = new Vector2(0f, 0.5f);
        r.anchoredPosition = new Vector2(x, 0f);
        r.sizeDelta = new Vector2(w, h);

        glyphObjects.Add(go);
    }

    private int GetDigitIndex(char c)
    {
        if (c == '0') return 30;
        // Maps '1'..'9' onto 21..29 by offset from '1'.
        if (c >= '1' && c <= '9') return 21 + (c - '1');
        return -1;
    }

    private void TriggerHeartbeat()
    {
        if (heartbeatCoroutine != null) StopCoroutine(heartbeatCoroutine);
        heartbeatCoroutine = StartCoroutine(HeartbeatCoroutine());
    }

    private IEnumerator HeartbeatCoroutine()
    {
        // Pulses the whole container linearly up to the tier's peak over 0.07 s and back over 0.25
        // s, e.g. up to 1.2× at tier 3; the exact values are set after each loop because elapsed
        // can overshoot.
        float peakScale = tierPulseScale[Mathf.Min(currentTier, tierPulseScale.Length - 1)];
        Transform t = comboUIContainer.transform;

        float elapsed = 0f;
        float upDur = 0.07f;
        while (elapsed < upDur)
        {
            elapsed += Time.deltaTime;
            float frac = elapsed / upDur;
            float s = Mathf.Lerp(1f, peakScale, frac);
            t.localScale = Vector3.one * s;
            yield return null;
        }
        t.localScale = Vector3.one * peakScale;

        elapsed = 0f;
        float downDur = 0.25f;
        while (elapsed < downDur)
        {
            elapsed += Time.deltaTime;
            float frac = elapsed / downDur;
            float s = Mathf.Lerp(peakScale, 1f, frac);
            t.localScale = Vector3.one * s;
            yield return null;
        }
        t.localScale = Vector3.one;
        heartbeatCoroutine = null;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears Instance, so a duplicate destroyed in Awake leaves
        // the real one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
