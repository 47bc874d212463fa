/*
 * Builds an overlay HUD under this component at runtime and refreshes it from gameplay singletons.
 * CreateDecorationUI, called from OnEnable or Start and guarded by uiCreated, lays out black bars
 * above and below the play area, a dark panel in the bottom band that holds a clipped BGM title
 * area, and a FlopCDPlayer root. Update then copies the stage, lives, bomb count and track name
 * into whichever text and icon fields exist, cycles owned battle tracks on PageUp/PageDown, and
 * opens help on click. The power gauge value is kept here, and a static Instance keeps one copy
 * alive in play mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// 하단풀스크린 스타일 HUD:
// Canvas > GameHUDCanvas > GameHUD(하단 전체) > BGM 구간, FlopCDPlayerRoot
// 기존 우측 gameplay HUD는 시작 시 숨김. Settings 스타일 데이터는 저장용으로만 남겨둠.
[ExecuteInEditMode]
public class RightUIDecorator : MonoBehaviour
{
    /// <summary>
    /// Index into styles. ApplyStyle clamps it to the list range and writes the clamped value back,
    /// so an inspector value of 9 with four styles becomes 3.
    /// </summary>
    [Header("Style Settings")]
    [SerializeField] private int currentStyleIndex = 0;

    /// <summary>
    /// BakeHUDToScene writes the generated canvas here, and CreateDecorationUI clears it at the
    /// start of each build.
    /// </summary>
    [Header("HUD Scene References (optional)")]
    [Tooltip("HUD Canvas. Skips runtime Canvas creation when connected.")]
    [SerializeField] private Canvas hudCanvasRef;

    /// <summary>
    /// CreateDecorationUI deactivates this object each time it builds, and BakeHUDToScene stores
    /// the generated GameHUD panel here.
    /// </summary>
    [Tooltip("HUD root panel RectTransform.")]
    [SerializeField] private RectTransform hudRootRef;

    [Tooltip("LIVES display Text")]
    [SerializeField] private Text livesTextRef;

    [Tooltip("BOMB display Text")]
    [SerializeField] private Text bombTextRef;

    [Tooltip("STAGE/WAVE display Text")]
    [SerializeField] private Text stageTextRef;

    /// <summary>
    /// One named look. ApplyStyle reads only accentColor from it; the sprite names and the other
    /// tints are stored with the serialized list.
    /// </summary>
    [System.Serializable]
    public struct DecoStyle
    {
        public string name;
        public string bgSpriteName;
        public Color bgTint;
        public string frameSpriteName;
        public Color frameTint;
        public Color accentColor;
        public Color textColor;
        public Color separatorColor;
    }

    /// <summary>
    /// Serialized so the list is saved with the scene. DefineStyles clears and refills it on Start
    /// and when baking, so inspector edits to it are replaced at those points. OnEnable builds the
    /// HUD only when this list already has entries.
    /// </summary>
    [SerializeField] private List<DecoStyle> styles = new List<DecoStyle>();

    private Canvas canvas;
    private GameObject rootPanel;
    private GameObject topBarPanel;
    private GameObject characterObj;
    private Image characterImage;
    private Text stageText;
    private Text livesText;
    private Text bombText;
    private Image[] hpIcons;
    private Image bombIconImage;
    private Text bombCountText;
    private Vector2 hpIconSection;
    /// <summary>
    /// Fill child of the power bar. Its width is its anchorMax.x as a 0..1 fraction of the bar, and
    /// it starts at 0.
    /// </summary>
    private RectTransform powerBarFillRect;
    private Text powerBarText;
    /// <summary>
    /// Upper bound for currentPower. AddPower resets the gauge to 0 when a gain would reach this
    /// value.
    /// </summary>
    private float maxPower  = 100f;
    /// <summary>
    /// Percent walked one step per UpdateStats call toward the real percentage of currentPower.
    /// </summary>
    private int   displayPct = 0;
    /// <summary>
    /// -1 never equals a clamped lives count, so the first UpdateStats call always lays out the HP
    /// icons.
    /// </summary>
    private int   lastDisplayedLives = -1;
    private float currentPower = 0f;

    private Text bgmTitleText;
    private RectTransform bgmTitleMaskRect;
    private RectTransform bgmTitleTextRect;
    /// <summary>
    /// Kept between presses, so cycling still has a base when the playing path is not in the owned
    /// list.
    /// </summary>
    private int bgmIndex = 0;               // 현재 BGM 인덱스 (OwnedBattleTracks 기준)
    /// <summary>
    /// Title scroll state: the offset in canvas units (0 or negative), the time spent in the
    /// current phase, and whether the title is moving or waiting.
    /// </summary>
    private float bgmScrollX = 0f;
    private float bgmScrollTimer = 0f;
    private bool bgmScrolling = false;

    private RectTransform helpButtonRect;
    private Image helpButtonImage;

    private bool  uiCreated = false;
    private const int MaxHPIcons = 9; // HP 아이콘은 최대 9개까지 렌더.

    /// <summary>
    /// Set by the first instance's Awake. OnDestroy clears it only while it still points at that
    /// instance.
    /// </summary>
    public static RightUIDecorator Instance { get; private set; }
    /// <summary>
    /// Points to the most recently built HUD canvas; OnDestroy leaves it set.
    /// </summary>
    public static Canvas HUDCanvas { get; private set; }

    // ==================== 라이프사이클 ====================
    void Awake()
    {
        // The first instance claims the slot and keeps running, so its Start builds the HUD.
        if (Instance == null)
        {
            Instance = this;
            return;
        }

        // In play mode a later instance destroys its own GameObject. In the editor, where
        // ExecuteInEditMode also calls Awake, the instance is left alone and simply does not
        // register.
        if (Instance != this)
        {
            // Keep the first instance alive and prevent duplicate gameplay HUD panels.
            if (Application.isPlaying)
            {
                Destroy(gameObject);
                return;
            }
            // 에디터 재진입/컴포넌트 리셋 루틴에서 잠깐 여러 인스턴스가 생겨도
            // Canvas 정리는 하지 않는다. 정리는 실제 isPlaying Awake 경로에서만 수행한다.
            return;
        }
    }

    /// <summary>
    /// Fills styles, builds the HUD (this does nothing if OnEnable already built it), applies the
    /// stored style, then adds PowerGaugeSystem and ComboSystem if they are missing. DefineStyles
    /// must come before ApplyStyle, which returns early on an empty list. Under ExecuteInEditMode
    /// this also runs in the editor, so those components can be added there too.
    /// </summary>
    void Start()
    {
        DefineStyles();
        CreateDecorationUI();
        ApplyStyle(currentStyleIndex);

        // PowerGaugeSystem / ComboSystem 컴포넌트 자동 부착 (이미 있으면 건너뜀)
        if (GetComponent<PowerGaugeSystem>() == null) gameObject.AddComponent<PowerGaugeSystem>();
        if (GetComponent<ComboSystem>() == null)      gameObject.AddComponent<ComboSystem>();
    }

    /// <summary>
    /// OnEnable runs before Start, so the HUD is built here only when styles already holds
    /// serialized entries; otherwise Start builds it. uiCreated prevents a second build when the
    /// component is re-enabled.
    /// </summary>
    void OnEnable()
    {
        // A duplicate that Awake destroys in play builds no HUD and leaves HUDCanvas alone.
        if (Application.isPlaying && Instance != this) return;
        if (!uiCreated && styles.Count > 0)
        {
            CreateDecorationUI();
            ApplyStyle(currentStyleIndex);
        }
    }

    // ==================== 스타일 정의 ====================
    void DefineStyles()
    {
        // Clearing first keeps exactly four entries however often this runs. The add order fixes
        // the indices as 0 Cyber Blue, 1 Battle Red, 2 Royal Gold and 3 Neon Green, and both
        // ApplyStyle and a stage config's hudStyleIndex refer to these indices.
        styles.Clear();

        styles.Add(new DecoStyle
        {
            name = "Cyber Blue",
            bgSpriteName = "betterscreenhud02",
            bgTint = new Color(0.1f, 0.15f, 0.3f, 0.9f),
            frameSpriteName = "scalable_Text_screen",
            frameTint = new Color(0.6f, 0.85f, 1f, 0.8f),
            accentColor = new Color(0f, 0.9f, 1f),
            textColor = new Color(0.8f, 0.95f, 1f),
            separatorColor = new Color(0f, 0.9f, 1f, 0.5f)
        });

        styles.Add(new DecoStyle
        {
            name = "Battle Red",
            bgSpriteName = "betterscreenhud01",
            bgTint = new Color(0.3f, 0.1f, 0.1f, 0.9f),
            frameSpriteName = "Text_Screen01",
            frameTint = new Color(1f, 0.7f, 0.6f, 0.8f),
            accentColor = new Color(1f, 0.3f, 0.2f),
            textColor = new Color(1f, 0.9f, 0.85f),
            separatorColor = new Color(1f, 0.3f, 0.2f, 0.5f)
        });

        styles.Add(new DecoStyle
        {
            name = "Royal Gold",
            bgSpriteName = "Tablet",
            bgTint = new Color(0.25f, 0.2f, 0.1f, 0.9f),
            frameSpriteName = "Text_Screen01",
            frameTint = new Color(1f, 0.9f, 0.6f, 0.8f),
            accentColor = new Color(1f, 0.85f, 0.2f),
            textColor = new Color(1f, 0.95f, 0.8f),
            separatorColor = new Color(1f, 0.85f, 0.2f, 0.5f)
        });

        styles.Add(new DecoStyle
        {
            name = "Neon Green",
            bgSpriteName = "betterscreenhud02",
            bgTint = new Color(0.05f, 0.2f, 0.1f, 0.9f),
            frameSpriteName = "bg_for_scalable_screen",
            frameTint = new Color(0.6f, 1f, 0.7f, 0.8f),
            accentColor = new Color(0.2f, 1f, 0.4f),
            textColor = new Color(0.85f, 1f, 0.9f),
            separatorColor = new Color(0.2f, 1f, 0.4f, 0.5f)
        });
    }

    // ==================== HUD UI ====================
    void CreateDecorationUI()
    {
        // Builds only once. BakeHUDToScene clears the flag to force a rebuild.
        if (uiCreated) return;

        // 1. 컴포넌트 아래에 남아 있는 중복 Canvas 비활성화.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            // Earlier GameHUDCanvas children are deactivated rather than destroyed, so they stop
            // rendering but stay in the hierarchy. BakeHUDToScene is the path that destroys them.
            if (child.name == "GameHUDCanvas") child.gameObject.SetActive(false);
        }

        if (hudRootRef != null) hudRootRef.gameObject.SetActive(false); // start-HUD/menu lifetime hides gameplay HUD panel
        // After this the scene references are cleared, so the build below creates its own canvas
        // under this component.
        hudCanvasRef = null; // start-HUD/menu lifetime hides gameplay HUD Canvas

        // 레이아웃:
        // [전체 하단 HUD: BGM + FlopCDPlayer]
        ShootingSceneSetup setup = ShootingSceneSetup.Instance;
        // Vertical band fractions of the screen come from GameBoundary first, then from
        // ShootingSceneSetup fields, then from defaults. With the defaults the bottom black bar
        // covers 0–0.15, the HUD panel 0.15–0.22, and the top black bar 0.88–1.
        float bottomFraction = GameBoundary.Instance != null ? GameBoundary.Instance.BottomScreenFraction : (setup != null ? setup.hudBarMaxY : 0.22f);
        float bottomBarTop = setup != null ? setup.hudBarMinY : 0.15f;
        // The BGM title mask spans 24%–76% of the panel width, which is the middle 52%.
        const float bgmMaskLeft = 0.24f;
        const float bgmMaskRight = 0.76f;
        float topFraction = GameBoundary.Instance != null ? GameBoundary.Instance.TopScreenFraction : (setup != null ? setup.topBarMinY : 0.88f);

        // 외부 Scene HUD Canvas가 연결되어 있으면 하단 gameplay HUD만 생성한다.
        if (hudCanvasRef != null)
        {
            canvas = hudCanvasRef;
            HUDCanvas = canvas;

            if (hudRootRef != null) hudRootRef.gameObject.SetActive(false); // start-HUD/menu lifetime hides gameplay HUD panel

            float hudMinY = hudRootRef != null ? hudRootRef.anchorMin.y : bottomBarTop;
            float hudMaxY = hudRootRef != null ? hudRootRef.anchorMax.y : bottomFraction;

            rootPanel = new GameObject("GameHUD");
            rootPanel.transform.SetParent(canvas.transform, false);
            RectTransform hudPanelRect = rootPanel.AddComponent<RectTransform>();
            // gameplay HUD only: bottom-left HUD enabled, stage/wave stays hidden
            hudPanelRect.anchorMin = new Vector2(0f, hudMinY);
            hudPanelRect.anchorMax = new Vector2(1f, hudMaxY);
            hudPanelRect.offsetMin = Vector2.zero;
            hudPanelRect.offsetMax = Vector2.zero;
            Image hudPanelImage = rootPanel.AddComponent<Image>();
            hudPanelImage.color = new Color(0f, 0.02f, 0.08f, 1f);
            hudPanelImage.raycastTarget = false;

            float battleW = 1920f, battleH = 1080f;
            float hudSectionH = (hudMaxY - hudMinY) * (battleH / battleW);
            CreateBGMSection(rootPanel.transform, bgmMaskLeft, bgmMaskRight, hudSectionH);

            // FlopCDPlayer를 하단 HUD 높이에 맞춰 배치.
            CreateFlopCDPlayer(canvas.transform, hudMaxY);

            uiCreated = true;
            return;
        }


        // ---- Nonoverlap HUD 창 설정 종료 ----

        GameObject canvasObj = new GameObject("GameHUDCanvas");
        canvasObj.transform.SetParent(transform);

        // Overlay canvas at sorting order 45. The help canvas from CreateHelpButton uses 99, so it
        // draws above this one.
        canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 45;
        HUDCanvas = canvas;

        // Scales from a 1920x1080 reference, weighting width and height equally. Fixed sizes such
        // as font sizes and the 2-unit divider therefore scale with the screen, while anchor
        // fractions are unaffected.
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        canvasObj.AddComponent<GraphicRaycaster>();

        // 상단 검은 바 (계속 표시) — canvasObj(GameHUDCanvas) 안에 직접 추가
        GameObject topBarObj = new GameObject("TopBlackBar");
        topBarObj.transform.SetParent(canvasObj.transform, false);
        Image topBarImg = topBarObj.AddComponent<Image>();
        topBarImg.color = Color.black;
        // Non-raycast bars never block pointer events meant for UI or the game behind them.
        topBarImg.raycastTarget = false;
        RectTransform topBarRect = topBarObj.GetComponent<RectTransform>();
        // Runs from topFraction to the top edge. Zero offsets make the bar fill its anchor box
        // exactly.
        topBarRect.anchorMin = new Vector2(0f, topFraction);
        topBarRect.anchorMax = new Vector2(1f, 1f);
        topBarRect.offsetMin = Vector2.zero;
        topBarRect.offsetMax = Vector2.zero;

        // 하단 검은 바 (계속 표시) — canvasObj(GameHUDCanvas) 안에 직접 추가
        GameObject bottomBarObj = new GameObject("BottomBlackBar");
        bottomBarObj.transform.SetParent(canvasObj.transform, false);
        Image bottomBarImg = bottomBarObj.AddComponent<Image>();
        bottomBarImg.color = Color.black;
        bottomBarImg.raycastTarget = false;
        RectTransform bottomBarRect = bottomBarObj.GetComponent<RectTransform>();
        bottomBarRect.anchorMin = new Vector2(0f, 0f);
        // Runs from the screen bottom up to bottomBarTop, directly under the HUD panel.
        bottomBarRect.anchorMax = new Vector2(1f, bottomBarTop);
        bottomBarRect.offsetMin = Vector2.zero;
        bottomBarRect.offsetMax = Vector2.zero;

        // Fullscreen Settings-like background: cropped directly behind Bottom UI only.
        rootPanel = new GameObject("GameHUD");
        rootPanel.transform.SetParent(canvasObj.transform, false);
        RectTransform panelRect = rootPanel.AddComponent<RectTransform>();
        // The panel sits between bottomBarTop and bottomFraction. SetHUDVisible and
        // ApplyStageVisual act on this object and its Image.
        panelRect.anchorMin = new Vector2(0f, bottomBarTop);
        panelRect.anchorMax = new Vector2(1f, bottomFraction);
        panelRect.offsetMin = Vector2.zero;
        panelRect.offsetMax = Vector2.zero;
        Image panelImage = rootPanel.AddComponent<Image>();
        panelImage.color = new Color(0f, 0.02f, 0.08f, 1f);
        panelImage.raycastTarget = false;

        // HUD BGM 배경 구간
        float bottomMinY = bottomBarTop, bottomMaxY = bottomFraction;
        float refW = 1920f, refH = 1080f;
        // Converts the band height to width-relative units with the 1080/1920 ratio. With the
        // defaults: (0.22 − 0.15) × 0.5625 = 0.039375.
        float bottomSectionH = (bottomMaxY - bottomMinY) * (refH / refW);
        CreateBGMSection(rootPanel.transform, bgmMaskLeft, bgmMaskRight, bottomSectionH);

        // FlopCDPlayer를 하단 HUD 높이에 맞춰 배치.
        CreateFlopCDPlayer(canvasObj.transform, bottomFraction);

        // Reached only after the whole layout is built; until then Update returns at once.
        uiCreated = true;
    }

    /// <summary>
    /// Builds a card in the top-left 13% of the screen width, from topBarY to the top edge, with
    /// the stage name in the upper half and the PWR gauge in the lower half. Any earlier TopBarHUD
    /// under the given canvas is destroyed first, so a repeat call replaces the card instead of
    /// stacking a second one. DestroyImmediate also works in edit mode, where Destroy cannot be
    /// used.
    /// </summary>
    void CreateTopBarElements(Transform canvasTransform, float pwrEndX, float stageEndX, float topBarY)
    {
        for (int i = canvasTransform.childCount - 1; i >= 0; i--)
        {
            if (canvasTransform.GetChild(i).name == "TopBarHUD")
                DestroyImmediate(canvasTransform.GetChild(i).gameObject);
        }

        // TopBarHUD — Non-overlap span: topBarY 1.0
        topBarPanel = new GameObject("TopBarHUD");
        topBarPanel.transform.SetParent(canvasTransform, false);
        RectTransform topRect = topBarPanel.AddComponent<RectTransform>();
        // STAGE + PWR 카드: 좌측 0~0.13 구간
        topRect.anchorMin = new Vector2(0f, topBarY);
        topRect.anchorMax = new Vector2(0.13f, 1f);
        topRect.offsetMin = Vector2.zero;
        topRect.offsetMax = Vector2.zero;

        // STAGE 텍스트 (upper half; PWR gauge occupies lower half)
        stageText = CreatePlainText(topBarPanel.transform, "StageText",
            new Vector2(0.02f, 0.52f), new Vector2(0.98f, 0.97f), 15);
        stageText.fontStyle = FontStyle.Bold;
        stageText.alignment = TextAnchor.MiddleCenter;

        // PWR 게이지 (lower half)
        GameObject pwrWrapper = new GameObject("PWRWrapper");
        pwrWrapper.transform.SetParent(topBarPanel.transform, false);
        RectTransform pwrWrapRect = pwrWrapper.AddComponent<RectTransform>();
        pwrWrapRect.anchorMin = new Vector2(0f, 0.03f);
        pwrWrapRect.anchorMax = new Vector2(1f, 0.48f);
        pwrWrapRect.offsetMin = Vector2.zero;
        pwrWrapRect.offsetMax = Vector2.zero;
        // Insets the power bar 2% from each side of the wrapper.
        CreatePowerBar(pwrWrapper.transform, 0.02f, 0.98f);
    }

    /// <summary>
    /// Builds a separate overlay canvas at sorting order 99 holding a button in the top-right
    /// corner (x 92.5%–99.5%, y 88.5%–99.5%). The button has no Button component. Instead,
    /// CheckHelpButtonClick hit-tests helpButtonRect against the mouse each frame and recolors
    /// helpButtonImage, so both fields are set here. Earlier HelpButtonCanvas children are
    /// destroyed first, so only one copy remains.
    /// </summary>
    void CreateHelpButton()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child.name == "HelpButtonCanvas") DestroyImmediate(child.gameObject);
        }

        GameObject btnCanvasObj = new GameObject("HelpButtonCanvas");
        btnCanvasObj.transform.SetParent(transform);

        Canvas btnCanvas = btnCanvasObj.AddComponent<Canvas>();
        btnCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        btnCanvas.sortingOrder = 99;

        CanvasScaler btnScaler = btnCanvasObj.AddComponent<CanvasScaler>();
        btnScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        btnScaler.referenceResolution = new Vector2(1920, 1080);
        btnScaler.matchWidthOrHeight = 0.5f;

        btnCanvasObj.AddComponent<GraphicRaycaster>();

        // HELP 버튼 배경 — 화면 우상단
        GameObject btnBg = new GameObject("HelpButton");
        btnBg.transform.SetParent(btnCanvasObj.transform, false);
        Image btnBgImage = btnBg.AddComponent<Image>();
        // The same color CheckHelpButtonClick restores when the pointer is not over the button.
        btnBgImage.color = new Color(0.04f, 0.1f, 0.2f, 0.9f);

        RectTransform btnRect = btnBg.GetComponent<RectTransform>();
        btnRect.anchorMin = new Vector2(0.925f, 0.885f);
        btnRect.anchorMax = new Vector2(0.995f, 0.995f);
        btnRect.offsetMin = Vector2.zero;
        btnRect.offsetMax = Vector2.zero;

        helpButtonRect = btnRect;
        helpButtonImage = btnBgImage;

        // "?" 마크 — 버튼 윗부분 중앙 (大)
        GameObject qMarkObj = new GameObject("QuestionMark");
        qMarkObj.transform.SetParent(btnBg.transform, false);
        Text qText = qMarkObj.AddComponent<Text>();
        qText.text = "?";
        qText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        qText.fontSize = 56;
        qText.fontStyle = FontStyle.Bold;
        qText.color = new Color(0f, 0.9f, 1f);
        qText.alignment = TextAnchor.MiddleCenter;
        qText.raycastTarget = false;

        RectTransform qRect = qMarkObj.GetComponent<RectTransform>();
        // The "?" covers the upper 75% of the button and the label the lower 28%, so they overlap
        // between 25% and 28%.
        qRect.anchorMin = new Vector2(0f, 0.25f);
        qRect.anchorMax = new Vector2(1f, 1f);
        qRect.offsetMin = Vector2.zero;
        qRect.offsetMax = Vector2.zero;

        Outline qOutline = qMarkObj.AddComponent<Outline>();
        qOutline.effectColor = new Color(0f, 0.3f, 0.5f, 0.8f);
        // The (2, −2) offset draws a dark copy of the glyph shifted right and down.
        qOutline.effectDistance = new Vector2(2f, -2f);

        // "HELP" 라벨 — 버튼 아랫부분
        GameObject helpLabelObj = new GameObject("HelpLabel");
        helpLabelObj.transform.SetParent(btnBg.transform, false);
        Text helpText = helpLabelObj.AddComponent<Text>();
        helpText.text = "HELP";
        helpText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        helpText.fontSize = 14;
        helpText.fontStyle = FontStyle.Bold;
        helpText.color = new Color(0.55f, 0.8f, 1f);
        helpText.alignment = TextAnchor.MiddleCenter;
        helpText.raycastTarget = false;

        RectTransform helpRect = helpLabelObj.GetComponent<RectTransform>();
        helpRect.anchorMin = new Vector2(0f, 0f);
        helpRect.anchorMax = new Vector2(1f, 0.28f);
        helpRect.offsetMin = Vector2.zero;
        helpRect.offsetMax = Vector2.zero;
    }

    // ==================== HUD Scene Bake ====================
    /// <summary>
    /// Bakes generated HUD objects into the inspector refs.
    /// Clears stale refs first, then re-creates HUD from scratch.
    /// </summary>
    [ContextMenu("Bake HUD to Scene")]
    void BakeHUDToScene()
    {
        // 1. Destroy stale generated Canvas objects under this component only.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            // Unlike CreateDecorationUI, which only deactivates old canvases, this destroys them
            // at once, taking their GameHUD and FlopCDPlayerRoot children with them.
            if (child.name == "GameHUDCanvas") DestroyImmediate(child.gameObject);
        }
        hudCanvasRef = null;
        canvas = null;
        rootPanel = null;
        // Clearing uiCreated is what lets CreateDecorationUI build again. The cached canvas and
        // panel are dropped because their objects were just destroyed.
        uiCreated = false;

        // 2. Re-create a full HUD from scratch
        DefineStyles();
        CreateDecorationUI();
        ApplyStyle(currentStyleIndex);

        // 3. Bake the generated Canvas root into inspector refs
        hudCanvasRef = canvas;
        hudRootRef   = rootPanel != null ? rootPanel.GetComponent<RectTransform>() : null;
        livesTextRef = livesText;
        bombTextRef  = bombText;
        stageTextRef = stageText;
    }

    /// <summary>
    /// Draws a vertical line at anchorX of the parent width, spanning 5%–95% of its height. Because
    /// the min and max x anchors are equal, sizeDelta.x is the absolute 2-unit width, while a
    /// sizeDelta.y of 0 keeps the stretched height.
    /// </summary>
    void CreateDivider(Transform parent, float anchorX)
    {
        GameObject dividerObj = new GameObject("Divider");
        dividerObj.transform.SetParent(parent, false);
        Image dImg = dividerObj.AddComponent<Image>();
        dImg.color = new Color(0.4f, 0.7f, 1f, 0.35f);
        dImg.raycastTarget = false;

        RectTransform dRect = dividerObj.GetComponent<RectTransform>();
        dRect.anchorMin = new Vector2(anchorX, 0.05f);
        dRect.anchorMax = new Vector2(anchorX, 0.95f);
        dRect.sizeDelta = new Vector2(2, 0);
    }

    // ==================== PWR 게이지 ====================
    void CreatePowerBar(Transform parent, float xMin, float xMax)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Transform child = parent.GetChild(i);
            // Only direct children with these names are removed. The fill and text built below sit
            // under PowerBarBg and are removed with it.
            if (child.name == "PowerBarBg" || child.name == "PowerBarText")
                DestroyImmediate(child.gameObject);
        }

        GameObject bgObj = new GameObject("PowerBarBg");
        bgObj.transform.SetParent(parent, false);
        Image bgImg = bgObj.AddComponent<Image>();
        bgImg.color = new Color(0.35f, 0.35f, 0.35f, 0.85f);
        bgImg.raycastTarget = false;

        RectTransform bgRect = bgObj.GetComponent<RectTransform>();
        bgRect.anchorMin = new Vector2(xMin, 0f);
        bgRect.anchorMax = new Vector2(xMax, 1f);
        bgRect.offsetMin = Vector2.zero;
        bgRect.offsetMax = Vector2.zero;

        // 파스텔 핑크
        GameObject fillObj = new GameObject("PowerBarFill");
        fillObj.transform.SetParent(bgObj.transform, false);
        Image fillImg = fillObj.AddComponent<Image>();
        fillImg.color = new Color(1f, 0.45f, 0.70f, 0.90f);
        fillImg.raycastTarget = false;

        powerBarFillRect = fillObj.GetComponent<RectTransform>();
        powerBarFillRect.anchorMin = new Vector2(0f, 0f);
        // Min and max x anchors are both 0, so the fill starts with zero width and widens as
        // anchorMax.x rises toward 1.
        powerBarFillRect.anchorMax = new Vector2(0f, 1f);
        powerBarFillRect.offsetMin = Vector2.zero;
        powerBarFillRect.offsetMax = Vector2.zero;

        // 게이지 위 가운데 텍스트 오버레이 (예: "PWR 45%")
        GameObject textObj = new GameObject("PowerBarText");
        textObj.transform.SetParent(bgObj.transform, false);
        powerBarText = textObj.AddComponent<Text>();
        powerBarText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        powerBarText.fontSize = 13;
        powerBarText.fontStyle = FontStyle.Bold;
        powerBarText.alignment = TextAnchor.MiddleCenter;
        // Overflow lets a label such as "PWR 100%" extend past the bar instead of wrapping.
        powerBarText.horizontalOverflow = HorizontalWrapMode.Overflow;
        powerBarText.color = Color.white;
        powerBarText.raycastTarget = false;
        powerBarText.text = "PWR 0%";

        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
    }

    void CreateFlopCDPlayer(Transform canvasTransform, float hudMax)
    {
        // 기존 FlopCDPlayerRoot가 있다면 제거 (재생성 시)
        Transform existing = canvasTransform.Find("FlopCDPlayerRoot");
        if (existing != null) DestroyImmediate(existing.gameObject);

        GameObject rootObj = new GameObject("FlopCDPlayerRoot");
        rootObj.transform.SetParent(canvasTransform, false);
        RectTransform rootRect = rootObj.AddComponent<RectTransform>();
        // 하단풀스크린 HUD 전체 높이를 꽉 차게 씀
        rootRect.anchorMin = new Vector2(0f, 0f);
        // Gives FlopCDPlayerDisplay a rect from the bottom edge up to hudMax of the canvas height:
        // 0–0.22 with the defaults.
        rootRect.anchorMax = new Vector2(1f, hudMax);
        rootRect.offsetMin = Vector2.zero;
        rootRect.offsetMax = Vector2.zero;
        
        FlopCDPlayerDisplay.CreateInParent(rootRect);
    }


    // ==================== BGM 구간 (Settings 동일 스타일) ====================
    void CreateBGMSection(Transform parent, float xMin, float xMax, float sectionH)
    {
        // 기존 오브젝트 정리
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Transform child = parent.GetChild(i);
            // Removes objects from a previous build under the same parent, so rebuilding does not
            // stack copies.
            if (child.name == "BGMPrevBtn" || child.name == "BGMNextBtn" || child.name == "BGMTitleMask")
                DestroyImmediate(child.gameObject);
        }

        // Settings BGM Title mask
        GameObject maskObj = new GameObject("BGMTitleMask");
        maskObj.transform.SetParent(parent, false);
        // RectMask2D clips children to this rect, hiding the part of a long title that lies
        // outside it while it scrolls.
        maskObj.AddComponent<RectMask2D>();
        // UpdateBGMTitleScroll reads this rect's width as the visible width of the title.
        bgmTitleMaskRect = maskObj.GetComponent<RectTransform>();
        bgmTitleMaskRect.anchorMin = new Vector2(xMin, 0f);
        bgmTitleMaskRect.anchorMax = new Vector2(xMax, 1f);
        bgmTitleMaskRect.offsetMin = Vector2.zero;
        bgmTitleMaskRect.offsetMax = Vector2.zero;
    }

    /// <summary>PageUp / PageDown 키 → 내가 가진 전투 BGM 순환 (PlayBattleTrackNow 사용)</summary>
    void CheckBGMButtons()
    {
        // ExecuteInEditMode also calls Update in the editor, so keys are read only in play mode
        // and not while StageManager blocks input.
        if (!Application.isPlaying) return;
        if (StageManager.IsInputBlocked) return;

        // PageUp / PageDown keys (keyboard only, no mouse)
        var kb = UnityEngine.InputSystem.Keyboard.current;
        // Keyboard.current is null when no keyboard device is present.
        if (kb != null)
        {
            // Both keys pressed in the same frame give two separate cycles, each re-syncing from
            // the playing path first.
            if (kb.pageUpKey.wasPressedThisFrame)   CycleBattleBGM(-1);
            if (kb.pageDownKey.wasPressedThisFrame) CycleBattleBGM(+1);
        }
    }

    /// <summary>현재 곡 이름이 폭보다 길면 잠시 대기 후 왼쪽으로 스크롤하고, 끝에서 잠시 멈춘 뒤 처음부터 반복</summary>
    void UpdateBGMTitleScroll()
    {
        if (!Application.isPlaying) return;
        if (bgmTitleTextRect == null || bgmTitleMaskRect == null || bgmTitleText == null) return;

        // Both widths are in the canvas's local units. Example: a 300-wide title in a 200-wide
        // mask gives maxOffset 100. It waits 1.5 s, slides left at 45 units/s for about 2.2 s,
        // holds 0.8 s at −100, then snaps back to 0 and waits again.
        float textW = bgmTitleText.preferredWidth;
        float viewW = bgmTitleMaskRect.rect.width;

        if (textW <= viewW)
        {
            // A title that fits is centered and the scroll state is reset, so a later long title
            // starts with the full wait.
            bgmTitleText.alignment = TextAnchor.MiddleCenter;
            bgmTitleTextRect.anchoredPosition = Vector2.zero;
            bgmScrollX = 0f;
            bgmScrollTimer = 0f;
            bgmScrolling = false;
            return;
        }

        bgmTitleText.alignment = TextAnchor.MiddleLeft;
        bgmScrollTimer += Time.deltaTime;

        if (!bgmScrolling)
        {
            // In the waiting phase the timer counts idle time at the start position.
            if (bgmScrollTimer >= 1.5f) { bgmScrolling = true; bgmScrollTimer = 0f; }
        }
        else
        {
            float maxOffset = textW - viewW;
            bgmScrollX -= 45f * Time.deltaTime; // 매우 느리게

            if (bgmScrollX <= -maxOffset)
            {
                // Clamped so the final step never overshoots the end of the text.
                bgmScrollX = -maxOffset;
                // 끝까지 간 후 약간만 대기하고 처음부터 다시 == loop
                if (bgmScrollTimer >= 0.8f)
                {
                    bgmScrollX = 0f;
                    bgmScrolling = false;
                    bgmScrollTimer = 0f;
                }
            }
            else
            {
                // While the title is moving the timer is zeroed every frame, so once the end is
                // reached it measures only the hold time.
                bgmScrollTimer = 0f;
            }
        }

        bgmTitleTextRect.anchoredPosition = new Vector2(bgmScrollX, 0f);
    }

    /// <summary>[PageUp = prev, PageDown = next] 내가 가진 전투 BGM만 순환</summary>
    void CycleBattleBGM(int dir)
    {
        if (BGMManager.Instance == null) return;
        string[] owned = BGMManager.Instance.GetOwnedBattleTracks();
        // With no owned tracks there is nothing to cycle, and the modulo below would divide by
        // zero.
        if (owned.Length == 0) return;

        // 현재 재생중인 경로를 owned 배열에서 찾아 인덱스 동기화
        string currentPath = BGMManager.Instance.BattleBGMPath;
        // Re-syncs with the playing path, so a track changed elsewhere becomes the base. If that
        // track is not owned, the last bgmIndex is kept.
        int found = System.Array.IndexOf(owned, currentPath);
        if (found >= 0) bgmIndex = found;

        // Adding owned.Length keeps the left side non-negative, because C# % takes the sign of the
        // dividend. With 3 tracks, index 0 and dir −1 give (0 − 1 + 3) % 3 = 2, the last track;
        // index 2 and dir +1 give 0.
        bgmIndex = (bgmIndex + dir + owned.Length) % owned.Length;
        BGMManager.Instance.PlayBattleTrackNow(owned[bgmIndex]);
    }

    // ==================== HP Icon 9개 ====================
    // Settings HUD의 HP_Icon 리소스를 재사용. 최대 9개의 HP만 표시.
    void CreateHPIcons(Transform parent, float xMin, float xMax)
    {
        // Prefers a sprite asset and falls back to the texture wrapped as a sprite with a center
        // pivot and 100 pixels per unit. If neither loads, the icons are plain tinted rectangles.
        Sprite hpIconSprite = Resources.Load<Sprite>("UI/HP_Icon");
        if (hpIconSprite == null)
        {
            Texture2D hpTex = Resources.Load<Texture2D>("UI/HP_Icon");
            if (hpTex != null)
            {
                hpIconSprite = Sprite.Create(
                    hpTex,
                    new Rect(0, 0, hpTex.width, hpTex.height),
                    new Vector2(0.5f, 0.5f),
                    100f);
            }
        }

        // Reuses Vector2 with x as the left edge and y as the right edge of the horizontal range
        // that LayoutHPIcons centers within.
        hpIconSection = new Vector2(xMin, xMax);
        hpIcons = new Image[MaxHPIcons];

        for (int i = 0; i < MaxHPIcons; i++)
        {
            GameObject iconObj = new GameObject("HPIcon_" + i);
            iconObj.transform.SetParent(parent, false);

            Image img = iconObj.AddComponent<Image>();
            img.raycastTarget = false;

            if (hpIconSprite != null)
            {
                img.sprite = hpIconSprite;
                img.preserveAspect = true;
            }
            else
            {
                img.color = new Color(1f, 0.25f, 0.35f, 0.90f);
            }

            RectTransform rect = iconObj.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            // Icons start hidden with zero-size anchors; LayoutHPIcons positions and shows them.
            iconObj.SetActive(false);
            hpIcons[i] = img;
        }
    }

    /// <summary>HP(lives) 수에 맞춰 HP 아이콘 가시성 및 중앙 배치 업데이트</summary>
    void LayoutHPIcons(int count)
    {
        if (hpIcons == null) return;

        // 아이콘 묶음을 section 안에서 가운데 정렬한다.
        const float iconSize = 0.022f;
        const float iconGap = 0.002f;
        float sectionW = hpIconSection.y - hpIconSection.x;
        float totalW = count > 0 ? count * iconSize + (count - 1) * iconGap : 0f;
        // Sizes are fractions of the parent width. With a 0.05–0.30 section and 3 lives: totalW =
        // 3 × 0.022 + 2 × 0.002 = 0.070 and startX = 0.05 + (0.25 − 0.070) × 0.5 = 0.14, so the
        // icons start at 0.14, 0.164 and 0.188. A count of 0 gives totalW 0 and hides every icon.
        float startX = hpIconSection.x + (sectionW - totalW) * 0.5f;

        for (int i = 0; i < hpIcons.Length; i++)
        {
            // Unity's == null also matches images whose objects were destroyed, so those entries
            // are skipped too.
            if (hpIcons[i] == null) continue;
            if (i < count)
            {
                float x = startX + i * (iconSize + iconGap);
                RectTransform rect = hpIcons[i].GetComponent<RectTransform>();
                // Icons fill 12%–88% of the parent height, and preserveAspect keeps a sprite
                // undistorted inside that box.
                rect.anchorMin = new Vector2(x, 0.12f);
                rect.anchorMax = new Vector2(x + iconSize, 0.88f);
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                hpIcons[i].gameObject.SetActive(true);
            }
            else
            {
                hpIcons[i].gameObject.SetActive(false);
            }
        }
    }

    // ==================== Bomb 표시 ====================
    // Bomb_Icon.png 1개 + "X N" 텍스트
    void CreateBombDisplay(Transform parent, float xMin, float xMax)
    {
        Sprite bombIconSprite = Resources.Load<Sprite>("UI/Bomb_Icon");
        if (bombIconSprite == null)
        {
            Texture2D bombTex = Resources.Load<Texture2D>("UI/Bomb_Icon");
            if (bombTex != null)
            {
                bombIconSprite = Sprite.Create(
                    bombTex,
                    new Rect(0, 0, bombTex.width, bombTex.height),
                    new Vector2(0.5f, 0.5f),
                    100f);
            }
        }

        // 아이콘과 ×N 숫자를 하나의 배치 단위로 가운데 정렬한다.
        const float bombSize = 0.098f;
        // centerX holds the group's left edge. The icon (0.022), the gap (0.006) and the text
        // (0.070) add up to bombSize 0.098. Centering that width in 0.6–0.8 gives centerX 0.651,
        // the icon at 0.651–0.673 and the text at 0.679–0.749.
        float centerX = xMin + (xMax - xMin - bombSize) * 0.5f;
        float bombRight = centerX + 0.022f;
        float textLeft = bombRight + 0.006f;
        float textRight = textLeft + 0.070f;

        // 아이콘
        GameObject iconObj = new GameObject("BombIcon");
        iconObj.transform.SetParent(parent, false);
        bombIconImage = iconObj.AddComponent<Image>();
        bombIconImage.raycastTarget = false;
        if (bombIconSprite != null)
        {
            bombIconImage.sprite = bombIconSprite;
            bombIconImage.preserveAspect = true;
        }
        else
        {
            bombIconImage.color = new Color(0.3f, 0.7f, 1f, 0.9f);
        }
        RectTransform iconRect = iconObj.GetComponent<RectTransform>();
        iconRect.anchorMin = new Vector2(centerX, 0.10f);
        iconRect.anchorMax = new Vector2(bombRight, 0.90f);
        iconRect.offsetMin = Vector2.zero;
        iconRect.offsetMax = Vector2.zero;

        // "X N" 텍스트  — 아이콘 바로 오른쪽
        bombCountText = CreatePlainText(parent, "BombCount",
            new Vector2(textLeft, 0.08f), new Vector2(textRight, 0.92f), 22);
        bombCountText.alignment = TextAnchor.MiddleCenter;
        bombCountText.text = "X 0";
    }

    // ==================== 공통 헬퍼 ====================
    Text CreatePlainText(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, int fontSize)
    {
        // Shared builder: a non-raycast, centered Text using Unity's built-in LegacyRuntime font,
        // stretched to fill the given anchor box with zero offsets. Callers set the color and the
        // text.
        GameObject textObj = new GameObject(name);
        textObj.transform.SetParent(parent, false);
        Text text = textObj.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = fontSize;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;

        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = anchorMin;
        textRect.anchorMax = anchorMax;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        return text;
    }


    /// <summary>PWR 파워 게이지를 특정 양(0~maxPower)으로 직접 설정</summary>
    public void SetPowerGauge(float amount)
    {
        // Keeps currentPower within 0..maxPower, so negative amounts land on 0 and oversized ones
        // on maxPower.
        currentPower = Mathf.Clamp(amount, 0, maxPower);
    }

    /// <summary>PWR 파워 게이지에 파워를 추가 (꽉 차면 파워업 발동 및 게이지 0으로 초기화)</summary>
    public void AddPower(float amount)
    {
        // Power gained while a power-up is running is dropped, not banked.
        if (PowerGaugeSystem.Instance != null && PowerGaugeSystem.Instance.IsPowerUpActive)
            return;

        float nextPower = currentPower + amount;
        // Reaching the maximum exactly also counts. At 90 of 100, adding 15 gives 105 ≥ 100, so
        // the gauge goes to 0 and the surplus 5 is discarded; adding 9 gives 99, which is stored.
        if (nextPower >= maxPower)
        {
            SetPowerGauge(0); // power는 덜어지지 않고 0에서 다시 시작
            // Each notification is skipped when its singleton is absent, but the reset to 0 still
            // happens.
            if (PowerGaugeSystem.Instance != null) PowerGaugeSystem.Instance.TriggerPowerUp();
            if (CombatHeartGauge.Instance != null) CombatHeartGauge.Instance.OnSkillUsed();
        }
        else
        {
            SetPowerGauge(nextPower);
        }
    }

    public float GetCurrentPower() => currentPower;
    public float GetMaxPower() => maxPower;

    /// <summary>oldUI 비활성화 호환용 (동작 없음).</summary>
    public void SetBattleUIActive(bool oldUIVisible)
    {
    }

    // ==================== 스타일 전환 ====================
    public void ApplyStyle(int styleIndex)
    {
        // With an empty list nothing is applied, which is what happens if this is called before
        // DefineStyles fills styles.
        if (styles.Count == 0) return;
        styleIndex = Mathf.Clamp(styleIndex, 0, styles.Count - 1);
        currentStyleIndex = styleIndex;
        DecoStyle s = styles[styleIndex];

        // 텍스트 강조 색상
        if (stageText  != null) stageText.color  = s.accentColor;
        if (bombCountText != null) bombCountText.color = s.accentColor;
    }

    // ==================== 업데이트 ====================
    void Update()
    {
        // Nothing runs until the HUD is built. Under ExecuteInEditMode this also runs in the
        // editor, so each step checks Application.isPlaying itself.
        if (!uiCreated) return;
        UpdateStats();

        // help 버튼(우상단): 클릭 시 전용 Help 창 표시
        CheckHelpButtonClick();

        // BGM 키 입력 체크
        CheckBGMButtons();

        // BGM 제목 자동 스크롤
        UpdateBGMTitleScroll();
    }

    void CheckHelpButtonClick()
    {
        if (!Application.isPlaying) return;
        if (StageManager.IsInputBlocked) return;
        if (helpButtonRect == null) return;

        var mouse = UnityEngine.InputSystem.Mouse.current;
        if (mouse == null) return;

        Vector2 mousePos = mouse.position.ReadValue();
        // A null camera is the argument used for overlay canvases, where screen points map
        // straight onto the rect.
        bool hover = RectTransformUtility.RectangleContainsScreenPoint(helpButtonRect, mousePos, null);

        if (helpButtonImage != null)
        {
            // Recolored every frame, so any other tint set on this image is overwritten.
            helpButtonImage.color = hover
                ? new Color(0f, 0.28f, 0.50f, 1f)
                : new Color(0.04f, 0.1f, 0.2f, 0.9f);
        }

        if (hover && mouse.leftButton.wasPressedThisFrame)
        {
            // Falls back to a scene search when HelpMenu.Instance is unset. If no HelpMenu exists,
            // the click does nothing.
            HelpMenu helpMenu = HelpMenu.Instance ?? Object.FindFirstObjectByType<HelpMenu>();
            if (helpMenu == null) return;
            helpMenu.OpenHelpStandalone();
        }
    }

    void UpdateStats()
    {
        if (!Application.isPlaying) return;

        if (stageText != null && StageManager.Instance != null)
            stageText.text = StageManager.Instance.GetCurrentStageName();

        if (hpIcons != null && GameUIManager.Instance != null)
        {
            // Negative lives are clamped to 0. The icons are re-laid out only when the count
            // changes, because LayoutHPIcons rewrites every icon.
            int lives = Mathf.Max(0, GameUIManager.Instance.GetLives());
            if (lives != lastDisplayedLives)
            {
                lastDisplayedLives = lives;
                LayoutHPIcons(lives);
            }
        }
        if (bombCountText != null)
        {
            int bombs = 0;
            // Without a BombSystem the label shows "X 0".
            if (BombSystem.Instance != null) bombs = BombSystem.Instance.GetBombCount();
            bombCountText.text = $"X {bombs}";
        }

        if (bgmTitleText != null && BGMManager.Instance != null)
        {
            string newName = BGMManager.Instance.GetCurrentClipName();
            // A null or empty clip name shows "♪ BGM".
            string newTitle = string.IsNullOrEmpty(newName) ? "♪ BGM" : "♪ " + newName;
            // The scroll resets only when the title changes, so a long title keeps scrolling
            // instead of restarting every frame.
            if (bgmTitleText.text != newTitle)
            {
                bgmTitleText.text = newTitle;
                bgmScrollX = 0f;
                bgmScrollTimer = 0f;
                bgmScrolling = false;
                if (bgmTitleTextRect != null) bgmTitleTextRect.anchoredPosition = Vector2.zero;
            }
        }

        // The maxPower check guards the division. Example: currentPower 45.7 of 100 floors to 45;
        // displayPct moves one step per call, so starting from 0 it reaches 45 after 45 frames.
        int targetPct = maxPower > 0 ? Mathf.FloorToInt((currentPower / maxPower) * 100f) : 0;
        targetPct = Mathf.Clamp(targetPct, 0, 100);
        if (displayPct < targetPct) displayPct += 1;
        else if (displayPct > targetPct) displayPct -= 1;
    }

    public void SetHUDVisible(bool visible)
    {
        // Only the GameHUD panel toggles. The black bars and FlopCDPlayerRoot are siblings under
        // the canvas and stay visible.
        if (rootPanel != null)
            rootPanel.SetActive(visible);
    }

    public void ResetStats() { }

    // ==================== 스테이지별 비주얼 전환 API ====================

    /// <summary>현재 적용된 스타일 인덱스 반환</summary>
    public int GetCurrentStyleIndex() { return currentStyleIndex; }

    /// <summary>
    /// 스테이지별 Visual Config를 받아 스타일/배경색 변경
    /// </summary>
    public void ApplyStageVisual(StageVisualConfig config)
    {
        // A null config is ignored, leaving the current style and colors unchanged.
        if (config == null) return;

        // 스타일 변경
        ApplyStyle(config.hudStyleIndex);

        // 배경 패널 루트 색상 변경
        if (rootPanel != null)
        {
            // The Image added when the panel was built; this tint replaces its default dark blue.
            Image rootImg = rootPanel.GetComponent<Image>();
            if (rootImg != null) rootImg.color = config.hudBgColor;
        }
    }

    void OnDestroy()
    {
        // Clears the slot only when this was the registered instance, so destroying a duplicate
        // does not unregister the live HUD.
        if (Instance == this) Instance = null;
    }
}
