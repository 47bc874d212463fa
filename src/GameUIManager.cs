/*
 * Drives the game's HUD: score and lives counters with optional life icons, a wave and
 * enemy-progress readout polled every frame from StageManager, a speech bubble that hides itself
 * on a timer, and a boss HP bar. Score and lives are held here and pushed to the text whenever the
 * Set, Add or Lose methods change them. Hit reactions and boss warnings go to DialogueSystem when
 * one exists, and otherwise fall back to the local bubble with a timed hide. The boss bar is
 * either bound to scene references or built under a canvas at runtime, on the first frame a boss
 * is active outside infinity mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first instance; any later instance destroys its own GameObject, so only
    /// the first one answers calls.
    /// </summary>
    public static GameUIManager Instance { get; private set; }
    
    [Header("Left Panel - Girl")]
    public Image girlStandingImage;
    public Image speechBubbleImage;
    public Text speechBubbleText;
    
    [Header("Right Panel - Character & Stats")]
    public Image characterImage;
    public Image seatImage;
    public Text scoreText;
    public Text livesText;
    public Text waveText;
    public Text enemyCountText;
    public Transform livesContainer;
    public GameObject lifeIconPrefab;
    
    [Header("Settings")]
    public Color textColor = Color.white;
    public int fontSize = 24;
    
    [Header("Sprites")]
    public Sprite girlStandingSprite;
    public Sprite speechBubbleSprite;
    public Sprite characterSittingSprite;
    public Sprite seatSprite;
    public Sprite lifeIconSprite;
    
    private int currentScore = 0;
    /// <summary>
    /// Starts at 5 to match ResetGame; LoseLife can drive it to zero or below, and nothing here
    /// clamps it.
    /// </summary>
    private int currentLives = 5;
    /// <summary>
    /// Filled only by CreateLifeIcons; while it is null, UpdateLivesDisplay skips icon toggling.
    /// </summary>
    private Image[] lifeIcons;

    [Header("Boss HP Bar (Scene Reference — optional)")]
    [Tooltip("BossHPBar root RectTransform. Connect if pre-placed in the Scene.")]
    [SerializeField] private RectTransform bossHPBarRootRef;
    [Tooltip("Image component for the HP fill bar")]
    [SerializeField] private Image bossHPFillRef;
    [Tooltip("Boss name Text component")]
    [SerializeField] private Text bossNameTextRef;
    [Tooltip("HP number Text component")]
    [SerializeField] private Text bossHPTextRef;
    
    [Header("Speech Bubble Messages")]
    public string[] hitMessages = {
        "Ouch! Be careful!",
        "Watch out!",
        "Are you okay?!",
        "Don't give up!",
        "Stay focused!",
        "You can do it!",
        "Hang in there!",
        "That looked painful..."
    };
    /// <summary>
    /// Seconds the bubble stays visible after OnPlayerHit or the fallback boss warning.
    /// </summary>
    public float speechBubbleDuration = 2f;
    /// <summary>
    /// Handle of the pending hide, so a new message can cancel the old timer instead of being
    /// hidden early by it.
    /// </summary>
    private Coroutine hideBubbleCoroutine;

    // 보스 HP 바 런타임 생성용 참조
    private GameObject bossHPBarRoot;
    private Image     bossHPFill;
    private Text      bossNameText;
    private Text      bossHPText;
    /// <summary>
    /// Set once the bar is adopted or built, so neither path runs again; if no canvas is found it
    /// stays false and creation is retried on later frames.
    /// </summary>
    private bool      bossBarCreated = false;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroys the whole GameObject, not just this component.
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Pushes the initial values so the labels read score 0 and 5 lives before any gameplay call.
    /// </summary>
    private void Start()
    {
        UpdateScoreDisplay();
        UpdateLivesDisplay();
        UpdateWaveDisplay();
    }
    
    /// <summary>
    /// Wave text and the boss bar are polled every frame because their state comes from
    /// StageManager and EnemyManager, not from this class.
    /// </summary>
    private void Update()
    {
        UpdateWaveDisplay();
        UpdateBossHPBar();
    }
    
    public void AddScore(int points)
    {
        // Negative points are accepted and lower the score.
        currentScore += points;
        UpdateScoreDisplay();
    }
    
    public void SetScore(int score)
    {
        currentScore = score;
        UpdateScoreDisplay();
    }
    
    public int GetScore()
    {
        return currentScore;
    }
    
    private void UpdateScoreDisplay()
    {
        if (scoreText != null)
        {
            scoreText.text = $"Score: {currentScore}";
        }
    }
    
    public void SetLives(int lives)
    {
        currentLives = lives;
        UpdateLivesDisplay();
    }
    
    public void LoseLife()
    {
        // Decrement, then refresh: at 1 life a hit shows "Lives: 0" and turns off every icon
        // before OnGameOver runs; further calls keep going negative and call OnGameOver each time.
        currentLives--;
        UpdateLivesDisplay();
        
        if (currentLives <= 0)
        {
            OnGameOver();
        }
    }
    
    public int GetLives()
    {
        return currentLives;
    }
    
    private void UpdateLivesDisplay()
    {
        if (livesText != null)
        {
            livesText.text = $"Lives: {currentLives}";
        }

        if (lifeIcons != null)
        {
            for (int i = 0; i < lifeIcons.Length; i++)
            {
                if (lifeIcons[i] != null)
                {
                    // Icon i stays shown only while i < currentLives: with 5 icons and 3 lives,
                    // icons 0 to 2 show and 3 to 4 hide.
                    lifeIcons[i].enabled = i < currentLives;
                }
            }
        }
    }
    
    private void UpdateWaveDisplay()
    {
        if (StageManager.Instance != null)
        {
            if (waveText != null)
            {
                // Boss state takes priority over the wave label in both modes.
                if (StageManager.Instance.IsBossSpawned())
                {
                    waveText.text = "BOSS";
                }
                else if (StageManager.Instance.IsInfinityMode())
                {
                    waveText.text = $"Wave {StageManager.Instance.GetInfinityWaveCount()}";
                }
                else
                {
                    waveText.text = $"{StageManager.Instance.GetCurrentStageName()} - Wave {StageManager.Instance.GetCurrentWave()}";
                }
            }
            
            if (enemyCountText != null)
            {
                // In infinity mode this label repeats the wave count rather than an enemy tally.
                if (StageManager.Instance.IsInfinityMode())
                {
                    enemyCountText.text = $"Waves: {StageManager.Instance.GetInfinityWaveCount()}";
                }
                else
                {
                    int spawned = StageManager.Instance.GetTotalEnemiesSpawned();
                    int needed = StageManager.Instance.GetEnemiesToSpawnBoss();
                    // Spawned count over the count needed for the boss, e.g. "Enemies: 12/30".
                    enemyCountText.text = $"Enemies: {spawned}/{needed}";
                }
            }
        }
    }
    
    public void ShowBossWarning()
    {
        // When DialogueSystem is present it handles the warning and the local bubble is left
        // untouched.
        if (DialogueSystem.Instance != null)
        {
            DialogueSystem.Instance.PlayBossWarning();
            return;
        }

        SetSpeechBubbleText("WARNING! BOSS INCOMING!");
        ShowSpeechBubble(true);
        // Restarts the hide timer so the warning gets the full duration.
        if (hideBubbleCoroutine != null) StopCoroutine(hideBubbleCoroutine);
        hideBubbleCoroutine = StartCoroutine(HideBubbleAfterDelay());
    }

    public void CreateLifeIcons(int maxLives)
    {
        // Without a container or prefab the old icons and the lifeIcons array are left unchanged.
        if (livesContainer == null || lifeIconPrefab == null) return;
        
        foreach (Transform child in livesContainer)
        {
            Destroy(child.gameObject);
        }
        
        // The array length fixes how many icons UpdateLivesDisplay can toggle; maxLives of 0 gives
        // an empty array and no icons.
        lifeIcons = new Image[maxLives];
        
        for (int i = 0; i < maxLives; i++)
        {
            GameObject icon = Instantiate(lifeIconPrefab, livesContainer);
            // Null if the prefab has no Image; UpdateLivesDisplay skips such slots.
            lifeIcons[i] = icon.GetComponent<Image>();
            
            if (lifeIcons[i] != null && lifeIconSprite != null)
            {
                // New icons start enabled and match currentLives only after the next SetLives,
                // LoseLife or ResetGame.
                lifeIcons[i].sprite = lifeIconSprite;
            }
        }
    }
    
    private void OnGameOver()
    {
        // Only logs; no state changes here.
        Debug.Log("Game Over!");
    }
    
    /// <summary>
    /// Restores the field defaults but leaves the icon count and the bubble as they are.
    /// </summary>
    public void ResetGame()
    {
        currentScore = 0;
        currentLives = 5;
        UpdateScoreDisplay();
        UpdateLivesDisplay();
    }
    
    public void SetSpeechBubbleText(string text)
    {
        if (speechBubbleText != null)
        {
            speechBubbleText.text = text;
        }
    }
    
    public void ShowSpeechBubble(bool show)
    {
        if (speechBubbleImage != null)
        {
            // Toggles the bubble image's GameObject, so anything parented under it shows or hides
            // with it.
            speechBubbleImage.gameObject.SetActive(show);
        }
    }
    
    public void OnPlayerHit()
    {
        if (DialogueSystem.Instance != null)
        {
            DialogueSystem.Instance.PlayHitReaction();
            return;
        }
        // With no messages and no DialogueSystem, a hit shows nothing.
        if (hitMessages == null || hitMessages.Length == 0) return;

        // The int overload of Random.Range excludes the max, so any index from 0 to Length-1 can
        // come up.
        string message = hitMessages[Random.Range(0, hitMessages.Length)];
        SetSpeechBubbleText(message);
        ShowSpeechBubble(true);
        
        if (hideBubbleCoroutine != null)
        {
            StopCoroutine(hideBubbleCoroutine);
        }
        hideBubbleCoroutine = StartCoroutine(HideBubbleAfterDelay());
    }
    
    private System.Collections.IEnumerator HideBubbleAfterDelay()
    {
        yield return new WaitForSeconds(speechBubbleDuration);
        ShowSpeechBubble(false);
        // Clears the handle so later calls don't try to stop a finished coroutine.
        hideBubbleCoroutine = null;
    }

    // ─────────────────────────────────────────
    //  보스 HP 바 (런타임 자동 생성)
    // ─────────────────────────────────────────
    private void CreateBossHPBar()
    {
        // Uses the HUD canvas exposed by RightUIDecorator if set, else the first Canvas in the
        // scene; with neither, nothing is built and bossBarCreated stays false.
        Canvas canvas = RightUIDecorator.HUDCanvas != null
            ? RightUIDecorator.HUDCanvas
            : FindFirstObjectByType<Canvas>();
        if (canvas == null) return;

        // ── 루트 패널 (화면 상단 중앙)
        bossHPBarRoot = new GameObject("BossHPBar");
        bossHPBarRoot.transform.SetParent(canvas.transform, false);

        RectTransform rootRT = bossHPBarRoot.AddComponent<RectTransform>();
        // Both anchors sit at height 0.88 and span 10 to 90 percent of the width; the bottom pivot
        // plus the 8 px offset places the 65 px tall bar just above that line.
        rootRT.anchorMin = new Vector2(0.10f, 0.88f);
        rootRT.anchorMax = new Vector2(0.90f, 0.88f);
        rootRT.pivot     = new Vector2(0.5f, 0f);
        rootRT.anchoredPosition = new Vector2(0f, 8f);
        // A width delta of 0 means the width comes purely from the anchors.
        rootRT.sizeDelta        = new Vector2(0f, 65f);

        // ── 보스 이름 레이블 (위쪽 38%)
        GameObject nameGO = new GameObject("BossName");
        nameGO.transform.SetParent(bossHPBarRoot.transform, false);
        bossNameText = nameGO.AddComponent<Text>();
        bossNameText.text      = "Boss";
        bossNameText.font      = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        bossNameText.fontSize  = 22;
        bossNameText.fontStyle = FontStyle.Bold;
        bossNameText.color     = UITheme.TitleColor;
        bossNameText.alignment = TextAnchor.MiddleCenter;

        RectTransform nameRT = nameGO.GetComponent<RectTransform>();
        // The name label takes the top 38 percent of the root, from 0.62 up to 1.
        nameRT.anchorMin = new Vector2(0f, 0.62f);
        nameRT.anchorMax = new Vector2(1f, 1f);
        nameRT.offsetMin = Vector2.zero;
        nameRT.offsetMax = Vector2.zero;

        // ── HP 바 배경 (아래 62%)
        GameObject bgGO = new GameObject("HPBarBg");
        bgGO.transform.SetParent(bossHPBarRoot.transform, false);
        Image bg = bgGO.AddComponent<Image>();
        // Uses the themed sprite tinted with ButtonTint when available, else a dark translucent
        // fallback colour.
        Sprite barBg = UITheme.GetLifeBarSprite();
        if (barBg != null)
        {
            bg.sprite = barBg;
            bg.color = UITheme.ButtonTint;
        }
        else bg.color = new Color(0.05f, 0.10f, 0.15f, 0.85f);
        // Not a raycast target, so the bar does not take clicks from UI beneath it.
        bg.raycastTarget = false;

        RectTransform bgRT = bgGO.GetComponent<RectTransform>();
        bgRT.anchorMin = new Vector2(0f, 0f);
        bgRT.anchorMax = new Vector2(1f, 0.62f);
        bgRT.offsetMin = new Vector2(0f, 0f);
        bgRT.offsetMax = new Vector2(0f, 0f);

        // ── HP 바 전경 (Fill)
        GameObject fillGO = new GameObject("HPBarFill");
        // The fill is a child of the background, so its anchors are relative to the bar area.
        fillGO.transform.SetParent(bgGO.transform, false);
        bossHPFill = fillGO.AddComponent<Image>();
        Sprite fillSp = UITheme.GetFillSprite();
        if (fillSp != null) bossHPFill.sprite = fillSp;
        bossHPFill.color           = UITheme.HealthBarColor;
        bossHPFill.raycastTarget   = false;

        RectTransform fillRT = fillGO.GetComponent<RectTransform>();
        fillRT.anchorMin = Vector2.zero;
        fillRT.anchorMax = Vector2.one;
        // Stretch anchors with a 2 px inset on each side; UpdateBossHPBar later changes only
        // anchorMax.x to follow the HP ratio.
        fillRT.pivot     = new Vector2(0f, 0.5f);
        fillRT.offsetMin = new Vector2(2f, 2f);
        fillRT.offsetMax = new Vector2(-2f, -2f);

        // ── HP 수치 텍스트
        GameObject textGO = new GameObject("HPText");
        // The HP text covers the whole background and draws over the fill, since it is added after
        // it.
        textGO.transform.SetParent(bgGO.transform, false);
        bossHPText = textGO.AddComponent<Text>();
        bossHPText.font      = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        bossHPText.fontSize  = 24;
        bossHPText.color     = Color.white;
        bossHPText.alignment = TextAnchor.MiddleCenter;
        bossHPText.raycastTarget = false;

        RectTransform textRT = textGO.GetComponent<RectTransform>();
        textRT.anchorMin = Vector2.zero;
        textRT.anchorMax = Vector2.one;
        textRT.offsetMin = Vector2.zero;
        textRT.offsetMax = Vector2.zero;

        bossBarCreated = true;
        // Built hidden; UpdateBossHPBar activates it in the same frame, right after this call.
        bossHPBarRoot.SetActive(false);
    }

    private void UpdateBossHPBar()
    {
        // While a BattleUILayout instance exists this method does nothing, leaving any existing
        // bar in its current state.
        if (BattleUILayout.Instance != null) return;

        bool hasBoss = EnemyManager.Instance != null && EnemyManager.Instance.IsBossActive();
        bool isInfinity = StageManager.Instance != null && StageManager.Instance.IsInfinityMode();
        // The bar shows only for an active boss outside infinity mode; otherwise it is hidden
        // every frame.
        if (hasBoss && !isInfinity)
        {
            // 보스 HP 바가 없으면 지금 생성
            if (!bossBarCreated)
            {
                // Scene에 씬 참조가 연결되어 있으면 우선 사용
                if (bossHPBarRootRef != null)
                {
                    // Adopts the scene-placed bar and its parts instead of building one.
                    bossHPBarRoot = bossHPBarRootRef.gameObject;
                    bossHPFill    = bossHPFillRef;
                    bossNameText  = bossNameTextRef;
                    bossHPText    = bossHPTextRef;
                    bossBarCreated = true;
                }
                else
                {
                    CreateBossHPBar();
                }
            }

            if (bossHPBarRoot != null)
            {
                bossHPBarRoot.SetActive(true);

                BaseBoss boss = EnemyManager.Instance.GetActiveBoss();
                // When GetActiveBoss returns null, the bar stays active but its contents are not
                // refreshed.
                if (boss != null)
                {
                    // 이름
                    if (bossNameText != null)
                        bossNameText.text = boss.GetBossName();

                    // HP 바
                    float ratio = (float)boss.GetCurrentHP() / boss.GetMaxHP();
                    // Example: 300 of 1200 HP gives 0.25, which gets the critical colour since
                    // only ratios above 0.25 use the low colour and only those above 0.5 use the
                    // normal one; Clamp01 keeps the ratio within 0 to 1.
                    ratio = Mathf.Clamp01(ratio);
                    // The left anchor stays at 0, so a ratio of 0.25 leaves a quarter-width fill,
                    // minus the 2 px inset.
                    bossHPFill.GetComponent<RectTransform>().anchorMax = new Vector2(ratio, 1f);

                    // 색상
                    if (ratio > 0.5f)        bossHPFill.color = UITheme.HealthBarColor;
                    else if (ratio > 0.25f)  bossHPFill.color = UITheme.HealthBarLow;
                    else                     bossHPFill.color = UITheme.HealthBarCritical;

                    // 수치 텍스트
                    bossHPText.text = $"{boss.GetCurrentHP()} / {boss.GetMaxHP()}";
                }
            }
        }
        else
        {
            // The bar is hidden, never destroyed, so later bosses reuse it.
            if (bossHPBarRoot != null)
                bossHPBarRoot.SetActive(false);
        }
    }
}
