/*
 * Builds its own overlay canvas in code on Awake, then refreshes it every frame. The companion
 * line hides itself when its timer runs out. Once a slide has shown the power bar, its fill
 * follows RightUIDecorator's power ratio. The boss bar appears only while EnemyManager has an
 * active boss and the stage is not in infinity mode. A second copy destroys its own object before
 * building anything. StartPowerBarSlide is what first shows the power bar, and callers poll
 * IsPowerBarSlideComplete to know when it has settled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battle overlay: the companion's realtime line in the top-left corner of the play area, the
/// power bar that slides into the top bar when a stage starts, and the boss HP bar (GameUIManager
/// leaves the boss bar to this class while it exists).
/// </summary>
public class BattleUILayout : MonoBehaviour
{
    public static BattleUILayout Instance { get; private set; }

    /// <summary>
    /// False from the start of each slide until its last step, and also false before any slide has
    /// run.
    /// </summary>
    public bool IsPowerBarSlideComplete { get; private set; }

    private const float SlideDuration = 0.6f;

    private GameObject lineRoot;
    private Text lineText;
    /// <summary>
    /// Seconds of play time left for the current line; it counts down only while the line is shown.
    /// </summary>
    private float lineTimer;

    private RectTransform powerBarRT;
    private RectTransform powerFillRT;
    private Text powerText;
    /// <summary>
    /// The running slide, kept so a new slide can stop it; null when none runs.
    /// </summary>
    private Coroutine slideRoutine;

    private GameObject bossBarRoot;
    private Image bossFill;
    private Text bossNameText;
    private Text bossHPText;

    void Awake()
    {
        // The duplicate check comes before BuildUI, so a second copy never builds a canvas or
        // replaces Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        BuildUI();
    }

    void OnDestroy()
    {
        // Only the owning instance clears Instance, so a destroyed duplicate does not unset the
        // live one.
        if (Instance == this) Instance = null;
    }

    /// <summary>Shows the companion's line for duration seconds of play time.</summary>
    public void ShowRealtimeLine(string text, float duration)
    {
        // A new line replaces the text and restarts the timer, even while another line is still
        // showing.
        lineText.text = text;
        lineTimer = duration;
        lineRoot.SetActive(true);
    }

    /// <summary>Slides the power bar in from the right edge; IsPowerBarSlideComplete turns true at the end.</summary>
    public void StartPowerBarSlide()
    {
        // The old slide is stopped first, so two routines never move the bar at once; the new
        // slide starts again from off screen.
        if (slideRoutine != null) StopCoroutine(slideRoutine);
        slideRoutine = StartCoroutine(SlidePowerBar());
    }

    IEnumerator SlidePowerBar()
    {
        IsPowerBarSlideComplete = false;
        powerBarRT.gameObject.SetActive(true);
        // The bar starts 1.2 widths right of its rest place, for example 576 for a width of 480. A
        // zero width, as before layout has run, falls back to 600.
        float offX = powerBarRT.rect.width > 0f ? powerBarRT.rect.width * 1.2f : 600f;
        float t = 0f;
        while (t < 1f)
        {
            // Unscaled, so a stopped time scale cannot hold up the stage start that waits for it.
            t = Mathf.Min(1f, t + Time.unscaledDeltaTime / SlideDuration);
            // Ease-out: at t = 0.5 eased is 0.75, so three quarters of the way is covered in half
            // the time and the bar slows as it arrives.
            float eased = 1f - (1f - t) * (1f - t);
            // An x of 0 is the rest place set by BuildUI's anchors.
            powerBarRT.anchoredPosition = new Vector2(Mathf.Lerp(offX, 0f, eased), 0f);
            yield return null;
        }
        IsPowerBarSlideComplete = true;
        slideRoutine = null;
    }

    void Update()
    {
        if (lineRoot.activeSelf)
        {
            // Scaled time, so the line stays up while the game's time is stopped.
            lineTimer -= Time.deltaTime;
            if (lineTimer <= 0f) lineRoot.SetActive(false);
        }
        UpdatePowerBar();
        UpdateBossBar();
    }

    void UpdatePowerBar()
    {
        // Nothing updates until a slide has shown the bar, or while no RightUIDecorator exists.
        if (!powerBarRT.gameObject.activeSelf || RightUIDecorator.Instance == null) return;
        float max = RightUIDecorator.Instance.GetMaxPower();
        // A zero or negative max gives an empty bar instead of dividing by zero. For example, 30
        // of 120 power gives 0.25: a quarter fill and "PWR 25%".
        float ratio = max > 0f ? Mathf.Clamp01(RightUIDecorator.Instance.GetCurrentPower() / max) : 0f;
        // Only the right anchor moves: anchorMin stays at 0, so anchorMax.x is the filled
        // fraction.
        powerFillRT.anchorMax = new Vector2(ratio, 1f);
        powerText.text = "PWR " + Mathf.RoundToInt(ratio * 100f) + "%";
    }

    void UpdateBossBar()
    {
        // Same rule as GameUIManager's bar: a boss outside infinity mode.
        bool show = EnemyManager.Instance != null && EnemyManager.Instance.IsBossActive()
            && !(StageManager.Instance != null && StageManager.Instance.IsInfinityMode());
        BaseBoss boss = show ? EnemyManager.Instance.GetActiveBoss() : null;
        // A boss with zero max HP is hidden like no boss, which also keeps the division below from
        // dividing by zero.
        if (boss == null || boss.GetMaxHP() <= 0)
        {
            if (bossBarRoot.activeSelf) bossBarRoot.SetActive(false);
            return;
        }
        bossBarRoot.SetActive(true);
        // For example, 30 of 100 HP gives 0.3, which is above 0.25 but not above 0.5, so the bar
        // takes the low colour.
        float ratio = Mathf.Clamp01((float)boss.GetCurrentHP() / boss.GetMaxHP());
        bossFill.GetComponent<RectTransform>().anchorMax = new Vector2(ratio, 1f);
        if (ratio > 0.5f) bossFill.color = UITheme.HealthBarColor;
        else if (ratio > 0.25f) bossFill.color = UITheme.HealthBarLow;
        else bossFill.color = UITheme.HealthBarCritical;
        bossNameText.text = boss.GetBossName();
        bossHPText.text = boss.GetCurrentHP() + " / " + boss.GetMaxHP();
    }

    void BuildUI()
    {
        GameObject canvasGO = new GameObject("BattleUICanvas");
        canvasGO.transform.SetParent(transform, false);
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the HUD (45), below the dialogue cut-ins (60).
        canvas.sortingOrder = 50;
        CanvasScaler scaler = canvasGO.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A match of 0.5 scales the layout between width and height on screens that are not 16:9.
        scaler.matchWidthOrHeight = 0.5f;
        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        Transform root = canvasGO.transform;

        // Companion line: top-left corner of the play area.
        lineRoot = MakeImage(root, "RealtimeLine", new Color(0f, 0.05f, 0.12f, 0.75f),
            new Vector2(0.02f, 0.76f), new Vector2(0.42f, 0.86f)).gameObject;
        lineText = MakeText(lineRoot.transform, "Text", "", font, 24, UITheme.TextColor, TextAnchor.MiddleLeft,
            new Vector2(0.03f, 0f), new Vector2(0.97f, 1f));
        // Hidden until ShowRealtimeLine, and Update's timer only runs while it is shown.
        lineRoot.SetActive(false);

        // Power bar: right end of the top bar, hidden until the first slide.
        Image powerBg = MakeImage(root, "PowerBar", UITheme.CyanDark, new Vector2(0.72f, 0.9f), new Vector2(0.97f, 0.96f));
        powerBarRT = powerBg.GetComponent<RectTransform>();
        // The fill starts with zero width (anchorMax.x = 0), and UpdatePowerBar widens it.
        Image fill = MakeImage(powerBarRT, "Fill", UITheme.CyanBright, Vector2.zero, new Vector2(0f, 1f));
        powerFillRT = fill.GetComponent<RectTransform>();
        powerText = MakeText(powerBarRT, "Text", "PWR 0%", font, 20, Color.white, TextAnchor.MiddleCenter,
            Vector2.zero, Vector2.one);
        // Stays inactive until SlidePowerBar turns it on, which also keeps UpdatePowerBar idle
        // until then.
        powerBarRT.gameObject.SetActive(false);

        // Boss HP bar: top of the play area.
        Sprite barSprite = UITheme.GetLifeBarSprite();
        Image bossBg = MakeImage(root, "BossHPBar", new Color(0.1f, 0.1f, 0.1f, 0.85f),
            new Vector2(0.25f, 0.8f), new Vector2(0.75f, 0.83f));
        // Both sprites are optional; without them the plain colours set above remain.
        if (barSprite != null) bossBg.sprite = barSprite;
        bossBarRoot = bossBg.gameObject;
        bossFill = MakeImage(bossBg.transform, "Fill", UITheme.HealthBarColor, Vector2.zero, Vector2.one);
        Sprite fillSprite = UITheme.GetFillSprite();
        if (fillSprite != null) bossFill.sprite = fillSprite;
        RectTransform fillRT = bossFill.GetComponent<RectTransform>();
        // The fill sits 2 units inside the background on each edge, and these offsets hold as its
        // anchor changes.
        fillRT.offsetMin = new Vector2(2f, 2f);
        fillRT.offsetMax = new Vector2(-2f, -2f);
        // The name's anchors run from the bar's top to 2.2 bar heights, placing the name above the
        // bar.
        bossNameText = MakeText(bossBg.transform, "Name", "", font, 22, UITheme.TitleColor, TextAnchor.LowerLeft,
            new Vector2(0f, 1f), new Vector2(1f, 2.2f));
        bossHPText = MakeText(bossBg.transform, "HP", "", font, 18, Color.white, TextAnchor.MiddleCenter,
            Vector2.zero, Vector2.one);
        // Hidden until UpdateBossBar finds a boss to show.
        bossBarRoot.SetActive(false);
    }

    static Image MakeImage(Transform parent, string name, Color color, Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Image img = go.AddComponent<Image>();
        img.color = color;
        // Raycasts are off on every image and text built here, so the overlay does not take clicks
        // meant for UI beneath it.
        img.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        // Zero offsets make the rect fill exactly the area between its anchors, so the anchors
        // alone place it.
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return img;
    }

    static Text MakeText(Transform parent, string name, string text, Font font, int size, Color color,
        TextAnchor align, Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Text t = go.AddComponent<Text>();
        t.text = text;
        t.font = font;
        t.fontSize = size;
        t.color = color;
        t.alignment = align;
        t.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return t;
    }
}
