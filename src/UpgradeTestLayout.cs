/*
 * Builds a full-screen upgrade shop overlay entirely in code during Start, then hides it until
 * OpenShop activates it and pauses the game through Time.timeScale and OptionTestLayout.IsPaused.
 * Seven upgrade rows come from parallel static arrays indexed by row: title, description, box
 * count, box colour, cost ladder and UpgradeSystem type. The levels array and the box images and
 * cost labels mirror UpgradeSystem; SyncFromUpgradeSystem reloads them, while DoUpgrade and
 * ResetAll change the store and then patch the UI. Each frame, Update runs a small state machine
 * that slides the left panel in and out by mouse position, and scrolls a background strip.
 * Animation uses unscaled time because the shop sets timeScale to zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public class UpgradeTestLayout : MonoBehaviour
{
    /// <summary>
    /// Folder prefix under Resources that LoadFull and LoadWithRect put before every sprite name.
    /// </summary>
    const string BASE = "ShootingTextures/upgrade/";
    /// <summary>
    /// Loop bound for every per-row pass; each static per-row array below holds this many entries.
    /// </summary>
    const int ROWS = 7;
    static readonly string[] titles = {
        "WEAPON FUNCTION","WEAPON POWER","MOVEMENT SPEED",
        "BOMB POWER","POWER UP DURATION","COIN BONUS","SCORE BONUS"
    };
    static readonly string[] descs = {
        "Enhance additional weapon effects.","Increase your weapon damage.",
        "Increase your movement speed.","Increase your bomb damage.",
        "Increase power-up duration.","Increase the coins you collect.",
        "Increase your score gains."
    };
    /// <summary>
    /// Box count per row, which is also the level cap: DoUpgrade refuses to go past it. Each entry
    /// equals the length of that row's costs ladder.
    /// </summary>
    static readonly int[] maxBoxes = {5,5,3,3,5,5,5};
    // box fill sprite type: 1=box1(cyan), 2=box2(gold), 3=box3(purple)
    static readonly int[] boxFillType = {1,3,1,3,3,2,1};
    /// <summary>
    /// Title text colour per row, in the same row order as titles.
    /// </summary>
    static readonly Color[] titleColors = {
        new Color(0.00f,0.90f,0.95f), new Color(0.95f,0.30f,0.65f),
        new Color(0.00f,0.85f,0.80f), new Color(0.90f,0.25f,0.55f),
        new Color(0.55f,0.25f,0.85f), new Color(0.90f,0.75f,0.00f),
        new Color(0.00f,0.80f,0.90f)
    };

    // ---- NORMALIZED ROW POSITIONS ----
    static readonly float[] rowTop = {
        0.8388672f, 0.7363281f, 0.63378906f, 0.53125f,
        0.42871094f, 0.32714844f, 0.2265625f
    };
    /// <summary>
    /// Bottom edge of each row in panel-normalized space, paired with rowTop. Rows step down the
    /// panel, so rowTop[i] is always greater than rowBot[i].
    /// </summary>
    static readonly float[] rowBot = {
        0.765625f, 0.66308594f, 0.5605469f,
        0.4580078f, 0.3564453f, 0.2548828f, 0.15332031f
    };

    // ---- HARDCODED TRIM RECT: button idle/hover (from crop at 2560×1440 sheet) ----
    // button1: idle rows 45-124, hover 43-121 → 79px tall
    // button2: idle rows 45-124, hover 43-121 → 79px tall
    // button3: idle rows 154-232, hover 154-232 → 79px tall
    static readonly Rect[] btnIdleTrim = {
        Rect.zero,
        new Rect(820, 45, 303, 79),  // button1-idle: x=820→1123, rows 45-123
        new Rect(475, 45, 303, 79),  // button2-idle: x=475→777,  rows 45-123
        new Rect(1202, 154, 239, 79),// button3-idle: x=1202→1440, rows 154-232
    };
    /// <summary>
    /// Indexed by button sprite number 1..3 and paired with btnIdleTrim; the slot at index 0 stays
    /// empty so the number can be used directly as the index.
    /// </summary>
    static readonly Rect[] btnHoverTrim = {
        Rect.zero,
        new Rect(819, 43, 305, 79),  // button1-hover: x=819→1123, rows 43-121
        new Rect(474, 43, 305, 79),  // button2-hover: x=474→778,  rows 43-121
        new Rect(1200, 154, 242, 79),// button3-hover: x=1200→1440, rows 154-232
    };

    // Box sprite trim rects
    static readonly Rect boxTrim123 = new Rect(820, 271, 49, 49); // x=820→869, rows 271-319
    // box4 (empty): x=890→936, rows 377→423
    static readonly Rect boxTrim4    = new Rect(890, 377, 46, 46);

    // ---- FIXED LAYOUT CONSTANTS (normalized, measured from sheet scan) ----
    const float DIVIDER_X = 0.45572916f;
    /// <summary>
    /// Horizontal span of the title and description text, in panel-normalized coordinates.
    /// </summary>
    const float TEXT_L = 0.13020833f;
    const float TEXT_R = 0.44572917f;
    /// <summary>
    /// Horizontal span of the "LEVEL" label that sits between the text column and the boxes.
    /// </summary>
    const float LEVEL_L = 0.46772915f;
    const float LEVEL_R = 0.5078125f;
    /// <summary>
    /// Left edge of the first box. Box b starts at BOX_START_X + b * (BOX_W + BOX_GAP), so a
    /// five-box row ends near 0.689, left of BTN_L.
    /// </summary>
    const float BOX_START_X = 0.5110677f;
    const float BOX_W = 0.029296875f;
    const float BOX_GAP = 0.0078125f;
    /// <summary>
    /// Horizontal span of every row's buy button; its vertical span comes from the row edges less a
    /// small pad.
    /// </summary>
    const float BTN_L = 0.7871094f;
    const float BTN_R = 0.9316406f;

    // Button type: 2=button1(MAX), 3=button2(BUY)
    static readonly int[] btnType = {2,2,2,2,2,3,3};
    /// <summary>
    /// Price ladder per row, indexed by current level. Entry [level] is the price of the next
    /// purchase, and a level equal to the ladder length shows "MAX".
    /// </summary>
    static readonly int[][] costs = {
        new[]{500,2000,10000,50000,200000}, new[]{500,2000,10000,50000,200000},
        new[]{10000,50000,200000}, new[]{10000,50000,200000},
        new[]{5000,7500,10000,12500,15000}, new[]{500,2000,10000,50000,200000},
        new[]{500,2000,10000,50000,200000}
    };
    /// <summary>
    /// Connects each row index to the UpgradeSystem entry that SyncFromUpgradeSystem reads and
    /// DoUpgrade buys.
    /// </summary>
    static readonly UpgradeSystem.UpgradeType[] rowUpgradeType = {
        UpgradeSystem.UpgradeType.FireRate,        // row 0
        UpgradeSystem.UpgradeType.Damage,          // row 1
        UpgradeSystem.UpgradeType.MoveSpeed,     // row 2
        UpgradeSystem.UpgradeType.BombPower,       // row 3
        UpgradeSystem.UpgradeType.MaxHealth,       // row 4
        UpgradeSystem.UpgradeType.CoinBonus,       // row 5
        UpgradeSystem.UpgradeType.ScoreBonus       // row 6
    };
    // Numeral colors per fill type: 1=box1(cyan), 2=box2(gold), 3=box3(purple), 4=box4(empty)
    static readonly Color[] numFilledColors = {
        Color.clear,
        new Color(0.85f, 1.0f, 1.0f),    // type1 cyan-white for cyan box
        new Color(1.0f, 0.95f, 0.7f),    // type2 gold for gold box
        new Color(0.9f, 0.75f, 1.0f),    // type3 purple for purple box
    };
    /// <summary>
    /// Numeral colour for boxes that are not yet bought, whatever the row's fill type.
    /// </summary>
    static readonly Color numEmptyColor = new Color(0.3f, 0.25f, 0.5f);

    /// <summary>
    /// Local copy of each row's level. It is refreshed from UpgradeSystem on open and advanced by
    /// DoUpgrade, and it also marks which box to fill next.
    /// </summary>
    int[] levels = new int[7];
    /// <summary>
    /// Jagged per row: BuildBoxes sizes each inner array to maxBoxes for that row, and the sync and
    /// reset loops depend on that length.
    /// </summary>
    Image[][] boxImgs = new Image[7][];
    Text[][] boxNumTexts = new Text[7][];
    Text[] costTexts = new Text[7];
    /// <summary>
    /// Starts Hidden; UpdatePanelSlide does nothing until OpenShop sets isOpen.
    /// </summary>
    PanelSlideState panelSlideState = PanelSlideState.Hidden;

    /// <summary>
    /// Single live instance, set in Awake and cleared in OnDestroy only when it still points here.
    /// </summary>
    public static UpgradeTestLayout Instance { get; private set; }
    /// <summary>
    /// When true, the panel stays out: it will not reverse a slide-out on hover or slide in from
    /// the left-edge strip. It does not stop OpenShop from starting a slide-in.
    /// </summary>
    public bool BlockSlideIn { get; set; } = false;

    void Awake() {
        // A second copy destroys its own GameObject and keeps the first as Instance.
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    void Update() {
        // Both steps return at once while the shop is closed.
        UpdatePanelSlide();
        UpdateBGScroll();
    }

    void UpdateBGScroll() {
        // scrollBG4RT stays null when the smoke sprite failed to load, so scrolling is skipped.
        if (scrollBG4RT == null || !isOpen) return;
        float stripW = scrollBG4RT.rect.width;
        // Width is zero before the first layout pass; without this check the wrap test would
        // compare against zero.
        if (stripW <= 0) return;
        Vector2 pos = scrollBG4RT.anchoredPosition;
        pos.x -= 20f * Time.unscaledDeltaTime; // scroll left at 20 px/sec
        // The second copy sits one strip width to the right, so moving back by one width shows the
        // same picture with no seam. At 20 px/s and a width of 1920, the wrap happens after 96
        // seconds.
        if (pos.x <= -stripW) pos.x += stripW; // wrap
        scrollBG4RT.anchoredPosition = pos;
    }

    // ---- BUILD ----
    void Start() {
        // Children are drawn in the order they are added: black cover, scrolling smoke, faint
        // sheet 3, upgrade panel, right-side panels, then the frame on top.
        GameObject canvasGO = new GameObject("UpgradeTestCanvas");
        canvasGO.transform.SetParent(transform, false);
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order puts this overlay canvas above other overlay canvases with lower
        // orders.
        canvas.sortingOrder = 100;

        CanvasScaler cs = canvasGO.AddComponent<CanvasScaler>();
        cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        cs.referenceResolution = new Vector2(1920, 1080);
        // A value of 0.5 blends width-based and height-based scaling evenly against the 1920×1080
        // reference.
        cs.matchWidthOrHeight = 0.5f;
        canvasGO.AddComponent<GraphicRaycaster>();
        canvasRoot = canvasGO;

        // EventTrigger callbacks need an EventSystem in the scene; one is created with the Input
        // System UI module only when none exists.
        if (FindObjectOfType<EventSystem>() == null) {
            GameObject es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<InputSystemUIInputModule>();
        }

        // BG_Black — covers the whole screen so the game behind is fully hidden
        GameObject bgGO = new GameObject("BG_Black");
        bgGO.transform.SetParent(canvasGO.transform, false);
        Image bgImg = bgGO.AddComponent<Image>();
        bgImg.color = Color.black;
        // As a raycast target, the black cover catches clicks that would otherwise reach UI behind
        // the shop.
        bgImg.raycastTarget = true;
        SetAnchors(bgGO, Vector2.zero, Vector2.one);

        // Load background sprites
        Sprite spriteSheet4 = LoadSpriteFromPath("ShopUI/back_sheet_4");
        // This sheet is always loaded as a raw texture and wrapped as a full-size sprite with a
        // centered pivot and 100 pixels per unit.
        Texture2D sheet3Tex  = Resources.Load<Texture2D>("ShopUI/back_sheet_3_2");
        Sprite bgSheet3 = null;
        if (sheet3Tex != null)
            bgSheet3 = Sprite.Create(sheet3Tex,
                new Rect(0,0,sheet3Tex.width,sheet3Tex.height),
                new Vector2(0.5f,0.5f), 100f);
        Sprite frameSprite = LoadSpriteFromPath("ShopUI/frame");

        // BG: back sheet 4 (smoke), two copies side by side for scrolling
        if (spriteSheet4 != null) {
            // The scroll root matches the screen, and UpdateBGScroll moves it; copy A fills it,
            // and copy B is anchored from 1 to 2 so it lies just to its right.
            GameObject scrollRoot = new GameObject("BG_Sheet4_Scroll");
            scrollRoot.transform.SetParent(canvasGO.transform, false);
            SetAnchors(scrollRoot, Vector2.zero, Vector2.one);
            Image imgA = MakeImage(scrollRoot.transform, "BG_Sheet4_A",
                spriteSheet4, Vector2.zero, Vector2.one);
            imgA.preserveAspect = false;
            Image imgB = MakeImage(scrollRoot.transform, "BG_Sheet4_B",
                spriteSheet4, new Vector2(1,0), new Vector2(2,0));
            imgB.preserveAspect = false;
            RectTransform rtB = imgB.GetComponent<RectTransform>();
            // These anchors replace the ones MakeImage set, putting B directly beside A with the
            // same size.
            rtB.anchorMin = new Vector2(1, 0);
            rtB.anchorMax = new Vector2(2, 1);
            rtB.offsetMin = Vector2.zero;
            rtB.offsetMax = Vector2.zero;
            scrollBG4RT = scrollRoot.GetComponent<RectTransform>();
        }

        // back sheet 3 over sheet 4 at 5% opacity
        if (bgSheet3 != null) {
            Image img3 = MakeImage(canvasGO.transform, "BG_Sheet3", bgSheet3,
                Vector2.zero, Vector2.one);
            img3.preserveAspect = false;
            // White tint with alpha 0.05 keeps the texture's colours and draws it at 5% opacity
            // over the smoke.
            img3.color = new Color(1,1,1, 0.05f);
        }

        // Load button sprites
        Sprite[] btnIdle = new Sprite[4];
        Sprite[] btnHover = new Sprite[4];
        // Sprite numbers 1 to 3 fill the arrays from index 1, matching the numbers in btnType and
        // the trim tables.
        for (int b = 1; b <= 3; b++) {
            btnIdle[b]  = LoadWithRect("button " + b + "-1", btnIdleTrim[b]);
            btnHover[b] = LoadWithRect("button " + b + "-2", btnHoverTrim[b]);
        }

        // Box sprites: load with trim rects
        // box1 = box 1.png  (filled, cyan rank)
        // box2 = box 2.png  (filled, gold rank)
        // box3 = box 3.png  (filled, purple rank)
        // box4 = box 4.png  (empty, outline only)
        boxFilledSprites     = new Sprite[4];
        // All three filled boxes share one crop rect, so the box sheets must use the same layout.
        boxFilledSprites[1]  = LoadWithRect("box 1", boxTrim123);
        boxFilledSprites[2]  = LoadWithRect("box 2", boxTrim123);
        boxFilledSprites[3]  = LoadWithRect("box 3", boxTrim123);
        // The empty box has its own smaller crop. Rows start with this sprite and return to it on
        // reset.
        boxEmptySprite       = LoadWithRect("box 4", boxTrim4);

        // Load sheet sprite
        Sprite sheetSpr = LoadFull("sheet");

        // Compute panel aspect ratio from actual sprite dimensions so the
        // panel container is always exactly the right shape regardless of
        // screen resolution, DPI, or aspect ratio mismatch.
        float panelAspect = sheetSpr != null
            ? (float)sheetSpr.texture.width / (float)sheetSpr.texture.height
            : 1.5f;

        // ---- PANEL CONTAINER ----
        // Container covers the left 60% of the screen. The Panel child has an
        // AspectRatioFitter so it always renders at the sheet's exact proportions
        // and can never get squished into a square.
        GameObject panelContainerGO = new GameObject("PanelContainer");
        // Because anchors span x 0 to 0.6, the container's width is 60% of the canvas width, and
        // that width is the slide distance.
        panelContainerGO.transform.SetParent(canvasGO.transform, false);
        SetAnchors(panelContainerGO, new Vector2(0f, 0f), new Vector2(0.6f, 1f));
        panelContainerRT = panelContainerGO.GetComponent<RectTransform>();

        GameObject panel = new GameObject("Panel");
        panel.transform.SetParent(panelContainerGO.transform, false);
        SetAnchors(panel, Vector2.zero, Vector2.one);

        // FitInParent sizes the panel to the largest rectangle of the sheet's aspect that fits
        // inside the container. With the 1.5 fallback and a container taller than wide, width
        // limits the size.
        AspectRatioFitter arf = panel.AddComponent<AspectRatioFitter>();
        arf.aspectMode  = AspectRatioFitter.AspectMode.FitInParent;
        arf.aspectRatio = panelAspect;

        MakeImage(panel.transform, "SheetBG", sheetSpr, new Vector2(0,0), new Vector2(1,1))
            .preserveAspect = false;

        // The engine's built-in runtime font is used for every label in the shop.
        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        for (int i = 0; i < ROWS; i++) {
            // Normalized panel coords (0..1)
            float tTop = rowTop[i];
            float tBot = rowBot[i];
            // The row's vertical middle splits the title area from the description area. For row
            // 0, cy = (0.8388672 + 0.765625) / 2 ≈ 0.8022.
            float cy = (tTop + tBot) * 0.5f;

            // Title (top part of 2-line layout)
            MakeLabel(panel.transform, "Title_" + i, titles[i], font,
                18, FontStyle.Bold, titleColors[i], TextAnchor.MiddleLeft,
                new Vector2(TEXT_L, cy + 0.002f),
                new Vector2(TEXT_R, tTop - 0.005f));

            // Desc (bottom part) — small, gray
            MakeLabel(panel.transform, "Desc_" + i, descs[i], font,
                14, FontStyle.Normal, new Color(0.6f,0.68f,0.78f), TextAnchor.MiddleLeft,
                new Vector2(TEXT_L, tBot + 0.005f),
                new Vector2(TEXT_R, cy - 0.002f));

            // Level label
            MakeLabel(panel.transform, "Level_" + i, "LEVEL", font,
                16, FontStyle.Bold, new Color(0.55f,0.60f,0.75f), TextAnchor.MiddleCenter,
                new Vector2(LEVEL_L, tBot + 0.005f),
                new Vector2(LEVEL_R, tTop - 0.005f));

            // Boxes + numerals
            BuildBoxes(panel.transform, i, tBot, tTop);

            // Button (sprite-based)
            BuildButton(panel.transform, i, tBot, tTop, font,
                btnIdle[btnType[i]], btnHover[btnType[i]]);
        }

        // Gold display: button2-left panel (x 0.783–1.083, y 0.891–0.941)
        goldText = MakeLabel(panel.transform, "GoldDisplay", "0", font,
            36, FontStyle.Bold, new Color(1f, 0.85f, 0.2f), TextAnchor.MiddleLeft,
            new Vector2(0.783f, 0.891f),
            new Vector2(1.083f, 0.941f));
        // These anchors run past the panel's right edge, and overflow is on in both directions, so
        // large gold totals are not cut off.
        goldText.verticalOverflow = VerticalWrapMode.Overflow;

        // BACK button: button2-4 BACK panel
        // Hover sprite = button 2-2 (same as button col hover) — overlay approach
        BuildBottomButton(panel.transform, "BACK", font,
            btnHover[2],
            new Vector2(0.31054688f, 0.03808594f),
            new Vector2(0.5052083f,  0.11035156f),
            () => { CloseShop(); });

        // RESET SKILLS: button3-4 panel
        BuildBottomButton(panel.transform, "RESET SKILLS", font,
            btnHover[2],
            new Vector2(0.53450520f, 0.03808594f),
            new Vector2(0.72916670f, 0.11035156f),
            () => { ResetAll(); });

        // ---- RIGHT PANEL: BGM SHOP + BUY MAGAZINE ----
        BuildRightPanel(canvasGO.transform, font);

        // Frame sprite overlay (full screen, on top of everything)
        if (frameSprite != null) {
            Image frameImg = MakeImage(canvasGO.transform, "FrameOverlay", frameSprite,
                Vector2.zero, Vector2.one);
            frameImg.preserveAspect = false;
            frameImg.raycastTarget = false;
        }

        // Must run after the loop above has built every box and cost label, because it indexes
        // those arrays directly.
        SyncFromUpgradeSystem();
        // Called here so the magazine shelf already exists before the first click on the gallery
        // panel.
        MagazineShelfUI.PreCreate(); // build shelf UI now, hidden
        // The canvas is built while active and then hidden; OpenShop turns it on again.
        canvasRoot.SetActive(false);
    }

    /// <summary>
    /// Creates one box image and one numeral label per level slot. Both share the same anchor rect,
    /// so the numeral sits centred over its box.
    /// </summary>
    void BuildBoxes(Transform root, int idx, float yB, float yT)
    {
        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        int count = maxBoxes[idx];
        boxImgs[idx]    = new Image[count];
        boxNumTexts[idx]= new Text[count];
        // Every row starts at level 0 here; SyncFromUpgradeSystem at the end of Start sets the
        // real value.
        levels[idx] = 0;

        // Box center Y = center of row (normalized, same space as text boxes above)
        float boxCY = (yB + yT) * 0.5f;
        // Half height in normalized panel space, so each box is about 0.035 of the panel tall.
        // preserveAspect then keeps the sprite square inside that rect.
        float boxHH = 0.017578125f; // half box height (normalized panel space)

        for (int b = 0; b < count; b++) {
            // For b = 2: 0.5110677 + 2 × 0.037109375 ≈ 0.5853 as the left edge.
            float xL = BOX_START_X + b * (BOX_W + BOX_GAP);
            // Box image
            Vector2 aMin = new Vector2(xL, boxCY - boxHH);
            Vector2 aMax = new Vector2(xL + BOX_W, boxCY + boxHH);
            // Every box starts with the empty sprite; the fill type is applied only when a level
            // is owned.
            var boxImg = MakeImage(root, "Box_" + idx + "_" + b, boxEmptySprite, aMin, aMax);
            boxImg.preserveAspect = true;
            boxImgs[idx][b] = boxImg;

            // Box numeral — centered on box
            Text num = MakeLabel(root, "BoxNum_" + idx + "_" + b, (b+1).ToString(),
                font, 14, FontStyle.Bold, numEmptyColor, TextAnchor.MiddleCenter,
                aMin, aMax);
            boxNumTexts[idx][b] = num;
        }
    }

    void BuildButton(Transform root, int idx, float yB, float yT,
        Font font, Sprite idle, Sprite hover)
    {
        // Inset in panel-normalized units that keeps the button off the row's top and bottom
        // edges.
        float pad = 0.008f;

        GameObject btnGO = new GameObject("Btn_" + idx);
        btnGO.transform.SetParent(root, false);
        Image img = btnGO.AddComponent<Image>();
        img.sprite = idle;
        img.type = Image.Type.Simple;
        img.preserveAspect = false;
        img.raycastTarget = true;

        SetAnchors(btnGO,
            new Vector2(BTN_L, yB + pad),
            new Vector2(BTN_R, yT - pad));

        // The first label shows the level 0 price. SyncFromUpgradeSystem replaces it with the
        // price for the real level or "MAX".
        string costStr = FormatCost(costs[idx][0]);
        costTexts[idx] = MakeLabel(btnGO.transform, "Cost", costStr, font,
            30, FontStyle.Bold, new Color(1f,0.9f,0.4f), TextAnchor.MiddleCenter,
            Vector2.zero, Vector2.one);

        // The lambdas capture this local, so each button buys its own row.
        int row = idx;
        Sprite idleSpr = idle, hoverSpr = hover;
        RectTransform btnRT = btnGO.GetComponent<RectTransform>();
        EventTrigger trigger = btnGO.AddComponent<EventTrigger>();
        AddTrigger(trigger, EventTriggerType.PointerEnter, () => { img.sprite = hoverSpr; });
        // Exit resets the scale as well, so a press that leaves the button does not stay at 0.92.
        AddTrigger(trigger, EventTriggerType.PointerExit,  () => { img.sprite = idleSpr; btnRT.localScale = Vector3.one; });
        AddTrigger(trigger, EventTriggerType.PointerDown,  () => { img.sprite = hoverSpr; btnRT.localScale = Vector3.one * 0.92f; });
        // The purchase fires on a click, so releasing after dragging off the button cancels it.
        AddTrigger(trigger, EventTriggerType.PointerUp,    () => { btnRT.localScale = Vector3.one; img.sprite = idleSpr; });
        AddTrigger(trigger, EventTriggerType.PointerClick, () => DoUpgrade(row));
    }

    /// <summary>
    /// Used for the BACK and RESET SKILLS controls. The hover sprite is always present, and
    /// visibility is controlled only through the image's alpha.
    /// </summary>
    void BuildBottomButton(Transform root, string label, Font font,
        Sprite hoverSprite, Vector2 aMin, Vector2 aMax, System.Action onClick)
    {
        // BACK / RESET SKILLS: overlay sprite — idle is transparent, hover shows
        // button2-2 intentionally — same green button sprite, just faded in as hover overlay
        GameObject go = new GameObject("BottomBtn_" + label);
        go.transform.SetParent(root, false);
        Image img = go.AddComponent<Image>();
        img.sprite = hoverSprite;          // button 2-2 baked in from the start
        img.type = Image.Type.Simple;
        // With alpha zero the image draws nothing, but it still receives raycasts because
        // raycastTarget is true.
        img.color = new Color(1,1,1,0f);  // fully transparent — idle shows nothing
        img.raycastTarget = true;
        SetAnchors(go, aMin, aMax);

        // Label centered on button
        MakeLabel(go.transform, "Lbl", label, font,
            22, FontStyle.Bold, Color.white, TextAnchor.MiddleCenter,
            Vector2.zero, Vector2.one);

        EventTrigger trigger = go.AddComponent<EventTrigger>();
        AddTrigger(trigger, EventTriggerType.PointerEnter, () => { img.color = Color.white; });
        AddTrigger(trigger, EventTriggerType.PointerExit,  () => { img.color = new Color(1,1,1,0f); });
        AddTrigger(trigger, EventTriggerType.PointerDown,  () => { img.color = Color.white; });
        AddTrigger(trigger, EventTriggerType.PointerUp,    () => { img.color = new Color(1,1,1,0f); });
        // onClick may be null, in which case clicking does nothing.
        AddTrigger(trigger, EventTriggerType.PointerClick, () => onClick?.Invoke());
    }

    // ---- RIGHT PANEL (BGM SHOP + BUY MAGAZINE) ----
    void BuildRightPanel(Transform canvasRoot, Font font)
    {
        // === BGM SHOP container ===
        GameObject bgmPanel = new GameObject("RightPanel_BGM");
        // A fully transparent image gives the BGM panel an area for hover and click without
        // drawing anything.
        bgmPanel.transform.SetParent(canvasRoot, false);
        Image bgmBg = bgmPanel.AddComponent<Image>();
        bgmBg.color = new Color(0,0,0,0f);
        bgmBg.raycastTarget = true;
        RectTransform bgmRt = bgmPanel.GetComponent<RectTransform>();
        // With the pivot at the bottom centre, the hover scale from AddHoverTrigger grows the
        // panel upward and sideways while its bottom edge stays put.
        bgmRt.pivot = new Vector2(0.5f, 0f);
        SetAnchors(bgmPanel, new Vector2(0.607f, 0.075f), new Vector2(0.814f, 0.525f));
        
        
        // Inner parent so AspectRatioFitter doesn't conflict with the container's layout
        GameObject bgmInner = new GameObject("BGMInner");
        bgmInner.transform.SetParent(bgmPanel.transform, false);
        // New GameObjects have no RectTransform, so one is added before anchors are set.
        RectTransform innerRT = bgmInner.AddComponent<RectTransform>();
        innerRT.anchorMin = Vector2.zero; innerRT.anchorMax = Vector2.one;
        innerRT.offsetMin = Vector2.zero; innerRT.offsetMax = Vector2.zero;
        AspectRatioFitter arf = bgmInner.AddComponent<AspectRatioFitter>();
        // HeightControlsWidth makes the inner area a square whose side is the container's height,
        // so the layered art keeps its shape.
        arf.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
        arf.aspectRatio = 1f;
        // This fixed 1.1 scale on the inner square is separate from the panel's hover scale, which
        // multiplies on top of it.
        bgmInner.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        string[] bgmParts = { "sheet 3", "sheet 5", "sheet 4" };
        // Images are stacked in array order, so later parts draw above earlier ones. A part whose
        // texture is missing is skipped and the rest still stack.
        foreach (string part in bgmParts) {
            Texture2D bgmTex = Resources.Load<Texture2D>("ShootingTextures/BGM shop/" + part);
            if (bgmTex == null) continue;
            Sprite bgmSpr = Sprite.Create(bgmTex,
                new Rect(0,0,bgmTex.width,bgmTex.height),
                new Vector2(0.5f,0.5f), 100f);
            GameObject partGO = new GameObject(part);
            partGO.transform.SetParent(bgmInner.transform, false);
            Image partImg = partGO.AddComponent<Image>();
            partImg.sprite = bgmSpr;
            partImg.preserveAspect = false;
            partImg.raycastTarget = false;
            RectTransform partRt = partGO.GetComponent<RectTransform>();
            partRt.anchorMin = Vector2.zero; partRt.anchorMax = Vector2.one;
            partRt.offsetMin = Vector2.zero; partRt.offsetMax = Vector2.zero;
        }

        RectTransform bgmRT2 = bgmPanel.GetComponent<RectTransform>();
        EventTrigger bgmTrigger = bgmPanel.AddComponent<EventTrigger>();
        // A click on the BGM panel opens BuyBGMTestLayout when it exists; otherwise the click only
        // plays the scale animation.
        AddHoverTrigger(bgmTrigger, bgmRT2, () => {
            if (BuyBGMTestLayout.Instance != null)
                BuyBGMTestLayout.Instance.OpenShop();
        });

        // Neon text label — bold, big, with magenta glow
        Text bgmTxt = MakeLabel(bgmPanel.transform, "Lbl", "BGM SHOP",
            font, 28, FontStyle.Bold, new Color(0.85f, 0.55f, 1f), TextAnchor.MiddleCenter,
            new Vector2(0f,    0.864f),
            new Vector2(1f,    0.969f));
        // Neon shadow — purple backglow + dark edge
        var oldOutline = bgmTxt.GetComponent<Outline>();
        // MakeLabel already adds a thin dark outline; it is replaced here by two wider outlines
        // that create the glow.
        if (oldOutline != null) Destroy(oldOutline);
        Outline outlineA = bgmTxt.gameObject.AddComponent<Outline>();
        outlineA.effectColor = new Color(0.05f, 0.02f, 0.15f, 1f);
        outlineA.effectDistance = new Vector2(2, -2);
        Outline outlineB = bgmTxt.gameObject.AddComponent<Outline>();
        outlineB.effectColor = new Color(0.5f, 0.1f, 0.9f, 0.45f);
        outlineB.effectDistance = new Vector2(4, -4);



        // === BUY MAGAZINE container ===
        GameObject galPanel = new GameObject("RightPanel_Gallery");
        galPanel.transform.SetParent(canvasRoot, false);
        Image galBg = galPanel.AddComponent<Image>();
        galBg.color = new Color(0,0,0,0f);
        galBg.raycastTarget = true;
        RectTransform galRt = galPanel.GetComponent<RectTransform>();
        galRt.pivot = new Vector2(0.5f, 0f);
        // Anchored beside the BGM panel with the same bottom pivot, so its hover zoom also grows
        // upward.
        SetAnchors(galPanel, new Vector2(0.824f, 0.068f), new Vector2(0.966f, 0.392f));

        GameObject galInner = new GameObject("GalleryInner");
        galInner.transform.SetParent(galPanel.transform, false);
        RectTransform galInnerRT = galInner.AddComponent<RectTransform>();
        galInnerRT.anchorMin = Vector2.zero; galInnerRT.anchorMax = Vector2.one;
        galInnerRT.offsetMin = Vector2.zero; galInnerRT.offsetMax = Vector2.zero;
        AspectRatioFitter galArf = galInner.AddComponent<AspectRatioFitter>();
        galArf.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
        galArf.aspectRatio = 1f;

        string[] galParts = { "Magazine Asset/Magazine sheet",
                               "Magazine Asset/s-DL Magazine",
                               "Magazine Asset/s-ci-em",
                               "Magazine Asset/s-chabit",
                               "Magazine Asset/s-COMICO",
                               "Magazine Asset/s-ninjin GAME -1",
                               "Magazine Asset/s-ninjin GAME -2",
                               "Magazine Asset/s-violin RED 1",
                               "Magazine Asset/s-violin RED 2",
                               "Magazine Asset/Buy Magazine Button -1" };
        // Every magazine layer fills the whole square, so the artwork itself places each cover;
        // missing assets are skipped.
        foreach (string path in galParts) {
            Sprite galSpr = LoadSpriteFromPath(path);
            if (galSpr == null) continue;
            // The GameObject takes the sprite's asset name, not the full Resources path.
            GameObject partGO = new GameObject(galSpr.name);
            partGO.transform.SetParent(galInner.transform, false);
            Image partImg = partGO.AddComponent<Image>();
            partImg.sprite = galSpr;
            partImg.preserveAspect = false;
            partImg.raycastTarget = false;
            RectTransform partRt = partGO.GetComponent<RectTransform>();
            partRt.anchorMin = Vector2.zero; partRt.anchorMax = Vector2.one;
            partRt.offsetMin = Vector2.zero; partRt.offsetMax = Vector2.zero;
        }

        // Text label placed over the inner buy button
        GameObject galBuyTextGO = new GameObject("BuyMagazineText");
        galBuyTextGO.transform.SetParent(galInner.transform, false);
        RectTransform galBuyTextRT = galBuyTextGO.AddComponent<RectTransform>();
        // These anchors are fractions of the inner square and line the text up with the button
        // drawn by the last magazine layer.
        galBuyTextRT.anchorMin = new Vector2(0.25f, 0.1617f);
        galBuyTextRT.anchorMax = new Vector2(0.75f, 0.3017f);
        galBuyTextRT.offsetMin = galBuyTextRT.offsetMax = Vector2.zero;
        UnityEngine.UI.Text galBuyTxt = galBuyTextGO.AddComponent<UnityEngine.UI.Text>();
        galBuyTxt.text = "BUY MAGAZINE";
        galBuyTxt.font = UnityEngine.Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        galBuyTxt.fontSize = 14;
        galBuyTxt.fontStyle = FontStyle.Bold;
        galBuyTxt.alignment = TextAnchor.MiddleCenter;
        galBuyTxt.horizontalOverflow = HorizontalWrapMode.Overflow;
        galBuyTxt.verticalOverflow = VerticalWrapMode.Overflow;
        galBuyTxt.color = Color.white;
        galBuyTxt.raycastTarget = false;

        RectTransform galRT2 = galPanel.GetComponent<RectTransform>();
        EventTrigger galTrigger = galPanel.AddComponent<EventTrigger>();
        // A click on the gallery panel opens the magazine shelf. What happens when a magazine is
        // bought is set by the callback assigned below.
        AddHoverTrigger(galTrigger, galRT2, () => {
            // The callback is reassigned on every click. timeScale and the pause flag are restored
            // before leaving the scene, because the shop had set them (CloseShop never runs).
            MagazineShelfUI.OnBuyMagazineClicked = () => {
                Time.timeScale = 1f;
                OptionTestLayout.IsPaused = false;
                MagazineLoader.LoadWithAnimation("GalleryScene");
            };
            MagazineShelfUI.ShowShelf();
        });

        // === KIOSK BUTTON (next to BUY MAGAZINE) ===
        BuildKioskButton(canvasRoot, new Vector2(0.8412f, 0.4515f), new Vector2(0.9832f, 0.9515f));
    }

    /// <summary>
    /// Tries an imported Sprite first, then a plain Texture2D wrapped as a full-size sprite. It
    /// returns null when neither exists and logs nothing, so callers have to check the result.
    /// </summary>
    Sprite LoadSpriteFromPath(string path)
    {
        Sprite spr = Resources.Load<Sprite>(path);
        if (spr != null) return spr;
        Texture2D tex = Resources.Load<Texture2D>(path);
        if (tex == null) return null;
        return Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(0.5f,0.5f), 100f);
    }

    // ---- PUBLIC API (called by UpgradeUI) ----
    public bool IsOpen() { return isOpen; }
    /// <summary>
    /// When the shop is closed, not yet built, or already Hidden, the callback runs at once.
    /// Otherwise it is stored and run by UpdatePanelSlide when the slide-out finishes. If the mouse
    /// brings the panel back first, the callback stays stored until a later slide-out completes,
    /// unless BlockSlideIn prevents that return.
    /// </summary>
    public void ForceSlideOut(System.Action onComplete)
    {
        if (!isOpen || panelContainerRT == null || panelSlideState == PanelSlideState.Hidden) { onComplete?.Invoke(); return; }
        onSlideOutComplete = onComplete; // store, invoke later
        panelSlideState = PanelSlideState.SlidingOut;
        // Resetting t to 0 makes the slide-out start from x = 0, the visible position.
        panelSlideT = 0f;
    }

    public void OpenShop()
    {
        if (isOpen) return;
        if (canvasRoot == null) return;
        // Sync happens before activation, so the first visible frame already shows current levels,
        // prices and gold.
        SyncFromUpgradeSystem();
        canvasRoot.SetActive(true);
        isOpen = true;
        // Pausing with timeScale 0 is the reason every animation in this class uses
        // unscaledDeltaTime.
        Time.timeScale = 0f;
        OptionTestLayout.IsPaused = true;
        // Start slide-in
        panelSlideState = PanelSlideState.SlidingIn;
        panelSlideT = 0f;
        // Clears any leftover idle time from an earlier open, so the hide countdown starts fresh.
        mouseAwayTimer = 0f;
    }

    // Layout-internal slide policy.
    enum PanelSlideState { SlidingIn, Visible, WaitingToHide, SlidingOut, Hidden }

    /// <summary>
    /// All durations are in unscaled seconds. SLIDE_DURATION applies only to sliding in; sliding
    /// out uses SLIDE_OUT_DURATION.
    /// </summary>
    const float SLIDE_DURATION   = 2.0f;   // seconds to reach/return off-screen
    const float HIDE_DELAY       = 2.0f;   // seconds of no-mouse before hiding
    const float SLIDE_OUT_DURATION = 0.8f; // seconds to slide away after mouse leaves
    const float LEFT_TRIGGER_FRAC = 0.08f; // fraction of screen width that triggers re-slide-in (left 8%)
    const float HOVER_SCALE      = 1.12f;  // button expand on hover
    const float PRESS_SCALE      = 0.95f;  // button shrink on press

    /// <summary>
    /// Runs once per frame while the shop is open. It moves panelContainerRT along x between 0
    /// (visible) and minus its own width (off-screen left), based on the state and on where the
    /// mouse is.
    /// </summary>
    void UpdatePanelSlide()
    {
        if (!isOpen || panelContainerRT == null) return;

        float panelW = panelContainerRT.rect.width;
        // Before the first layout the width can be zero. The fallback 1152 is 60% of the 1920
        // reference width, which matches the container anchors.
        if (panelW <= 0) panelW = 1152f;
        float offScreenLeft = -panelW;

        bool mouseOnPanel = false;
        bool mouseInLeftTrigger = false;
        Mouse mouse = Mouse.current;
        if (mouse != null) {
            Vector2 mPos = mouse.position.ReadValue();
            Vector3[] corners = new Vector3[4];
            // On a Screen Space Overlay canvas, world corners are in screen pixels, so they can be
            // compared directly with the mouse position. Corner 0 is bottom-left and corner 2 is
            // top-right.
            panelContainerRT.GetWorldCorners(corners);
            float minX = corners[0].x, minY = corners[0].y;
            float maxX = corners[2].x, maxY = corners[2].y;
            mouseOnPanel = mPos.x >= minX && mPos.x <= maxX && mPos.y >= minY && mPos.y <= maxY;
            // Left trigger: left 8% of screen width (no max constraint — works on any resolution)
            float triggerMaxX = Screen.width * LEFT_TRIGGER_FRAC;
            // On a 1920-pixel-wide screen the trigger strip is x < 153.6, whatever the panel's
            // position.
            mouseInLeftTrigger = mPos.x < triggerMaxX;
        }

        switch (panelSlideState) {
            case PanelSlideState.SlidingIn:
                panelSlideT += Time.unscaledDeltaTime / SLIDE_DURATION;
                if (panelSlideT >= 1f) {
                    panelSlideT = 1f;
                    panelSlideState = PanelSlideState.Visible;
                    mouseAwayTimer = 0f;
                }
                // Ease-out cubic 1 − (1 − t)³. At t = 0.5, tIn = 0.875, so with a 1152 width x =
                // −144: most of the distance is covered early.
                float tIn = 1f - (1f - panelSlideT) * (1f - panelSlideT) * (1f - panelSlideT);
                panelContainerRT.anchoredPosition = new Vector2(Mathf.Lerp(offScreenLeft, 0f, tIn), 0f);
                break;

            case PanelSlideState.Visible:
                // Pins x at exactly 0 so small leftovers from the eased slide cannot remain.
                panelContainerRT.anchoredPosition = new Vector2(0f, 0f);
                if (!mouseOnPanel) {
                    mouseAwayTimer += Time.unscaledDeltaTime;
                    if (mouseAwayTimer >= HIDE_DELAY) {
                        panelSlideState = PanelSlideState.SlidingOut;
                        panelSlideT = 0f;
                    }
                } else {
                    // Any frame with the mouse over the panel restarts the HIDE_DELAY countdown.
                    mouseAwayTimer = 0f;
                }
                break;

            case PanelSlideState.SlidingOut:
                if (mouseOnPanel && !BlockSlideIn) {
                    panelSlideState = PanelSlideState.SlidingIn;
                    // The SlidingIn case uses the new t on the next frame, so the panel continues
                    // from its current x with no jump.
                    float curX = panelContainerRT.anchoredPosition.x;
                    // Re-enter SlidingIn where the eased slide gives the current x, instead of
                    // restarting from fully off-screen: the inverse of the ease-out cubic.
                    panelSlideT = 1f - Mathf.Pow(1f - Mathf.InverseLerp(offScreenLeft, 0f, curX), 1f / 3f);
                    break;
                }
                panelSlideT += Time.unscaledDeltaTime / SLIDE_OUT_DURATION;
                if (panelSlideT >= 1f) {
                    panelSlideT = 1f;
                    panelSlideState = PanelSlideState.Hidden;
                    // Invoke the one-time callback (e.g. buyTrack open)
                    if (onSlideOutComplete != null) {
                        // The field is cleared before the call, so a callback that calls
                        // ForceSlideOut again can store a new one without it being wiped.
                        var cb = onSlideOutComplete;
                        onSlideOutComplete = null;
                        cb();
                    }
                }
                // Ease-in quadratic: the slide starts slowly and speeds up. At t = 0.5 the panel
                // has moved a quarter of its width.
                float tOut = panelSlideT * panelSlideT;
                panelContainerRT.anchoredPosition = new Vector2(Mathf.Lerp(0f, offScreenLeft, tOut), 0f);
                break;

            case PanelSlideState.Hidden:
                // Stay at off-screen position
                panelContainerRT.anchoredPosition = new Vector2(offScreenLeft, 0f);
                // Only the left-edge strip brings a hidden panel back; hovering where the panel
                // used to be does not.
                if (mouseInLeftTrigger && !BlockSlideIn) {
                    panelSlideState = PanelSlideState.SlidingIn;
                    panelSlideT = 0f;
                }
                break;
        }
    }


    public void CloseShop()
    {
        // Returns early when already closed, so timeScale is not reset and onClose does not fire
        // twice.
        if (!isOpen) return;
        isOpen = false;
        panelSlideState = PanelSlideState.Hidden;
        // Moving the panel back to zero leaves no offset behind; OpenShop then starts a slide-in
        // from t = 0.
        if (panelContainerRT != null) panelContainerRT.anchoredPosition = Vector2.zero;
        canvasRoot.SetActive(false);
        // The magazine shelf can be open over this canvas, so it is closed together with the shop.
        MagazineShelfUI.HideShelf(); // close shelf when upgrade shop closes
        Time.timeScale = 1f;
        OptionTestLayout.IsPaused = false;
        onClose?.Invoke();
    }

    /// <summary>
    /// Reads each row's level from UpgradeSystem, or uses 0 when the system or its entry is
    /// missing. It fills that many boxes with the row's colour and empties the rest. A level past
    /// the box count fills every box and shows "MAX".
    /// </summary>
    void SyncFromUpgradeSystem()
    {
        for (int i = 0; i < ROWS; i++) {
            int actual = 0;
            if (UpgradeSystem.Instance != null) {
                UpgradeSystem.UpgradeData d = UpgradeSystem.Instance.GetUpgrade(rowUpgradeType[i]);
                if (d != null) actual = d.currentLevel;
            }
            levels[i] = actual;
            for (int b = 0; b < maxBoxes[i]; b++) {
                if (b < actual) {
                    boxImgs[i][b].sprite = boxFilledSprites[boxFillType[i]];
                    boxNumTexts[i][b].color = numFilledColors[boxFillType[i]];
                } else {
                    boxImgs[i][b].sprite = boxEmptySprite;
                    boxNumTexts[i][b].color = numEmptyColor;
                }
            }
            if (costTexts[i] != null) {
                // A level equal to or above the ladder length has no next price, so the label
                // switches to "MAX".
                if (actual >= costs[i].Length)
                    costTexts[i].text = "MAX";
                else
                    costTexts[i].text = FormatCost(costs[i][actual]);
            }
        }
        RefreshGold();
    }

    void RefreshGold()
    {
        if (goldText == null) return;
        // With no RewardManager the display shows 0. The N0 format adds thousands separators from
        // the current culture, for example 12345 becomes "12,345" under en-US.
        int gold = RewardManager.Instance != null ? RewardManager.Instance.GetCoins() : 0;
        goldText.text = string.Format("{0:N0}", gold);
    }

    /// <summary>
    /// The refund and the level changes belong to UpgradeSystem. After it, every row's UI is
    /// emptied and shows the level 0 price, whatever the system ends up with.
    /// </summary>
    void ResetAll()
    {
        // Run the actual skill-reset-with-refund logic first (calculates refund, resets levels, applies changes)
        if (UpgradeSystem.Instance != null)
            UpgradeSystem.Instance.ResetSkillsAndRefund();
        // Then reset all UI boxes to empty
        for (int i = 0; i < ROWS; i++) {
            for (int b = 0; b < maxBoxes[i]; b++) {
                boxImgs[i][b].sprite = boxEmptySprite;
                boxNumTexts[i][b].color = numEmptyColor;
            }
            levels[i] = 0;
            if (costTexts[i]!=null) costTexts[i].text = FormatCost(costs[i][0]);
        }
        RefreshGold();
    }

    // ---- HELPERS ----
    static void AddTrigger(EventTrigger trigger, EventTriggerType type,
        System.Action action)
    {
        // The event data argument is ignored, so the actions can be parameterless lambdas.
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener((_) => action());
        trigger.triggers.Add(entry);
    }

    // Soft-zoom hover: 1.12x on enter, 1.0x on exit, 0.95x on press
    void AddHoverTrigger(EventTrigger trigger, RectTransform rt, System.Action onClick)
    {
        // One tween per element: a new one stops the last, so an older one cannot finish later.
        Coroutine tween = null;
        // The tween handle is a captured local, so each element built through this method has its
        // own handle and elements do not cancel each other.
        System.Action<float, float> scaleTo = (target, duration) => {
            if (tween != null) StopCoroutine(tween);
            tween = StartCoroutine(ScaleTo(rt, target, duration));
        };
        AddTrigger(trigger, EventTriggerType.PointerEnter,
            () => scaleTo(HOVER_SCALE, 0.1f));
        AddTrigger(trigger, EventTriggerType.PointerExit,
            () => scaleTo(1f,         0.1f));
        AddTrigger(trigger, EventTriggerType.PointerDown,
            () => scaleTo(PRESS_SCALE, 0.05f));
        AddTrigger(trigger, EventTriggerType.PointerUp,
            () => {
                // Releasing goes back to the hover size rather than 1, because the pointer is
                // usually still over the element.
                scaleTo(HOVER_SCALE, 0.08f);
            });
        // As on the row buttons, only a release over the element clicks it.
        AddTrigger(trigger, EventTriggerType.PointerClick, () => onClick?.Invoke());
    }

    /// <summary>
    /// Eases localScale from its current value to a uniform target over the given unscaled
    /// duration, then snaps to the target exactly. With a duration of zero or less the loop is
    /// skipped and only the snap happens.
    /// </summary>
    System.Collections.IEnumerator ScaleTo(RectTransform rt, float target, float duration)
    {
        Vector3 from = rt.localScale;
        Vector3 to = Vector3.one * target;
        float elapsed = 0f;
        while (elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            // SmoothStep clamps its input, so when the last frame overshoots the duration the
            // scale does not go past the target.
            float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
            rt.localScale = Vector3.LerpUnclamped(from, to, t);
            yield return null;
        }
        rt.localScale = to;
    }





    /// <summary>
    /// Buys the next level of one row. It stops if the row is already full or UpgradeSystem refuses
    /// the purchase. Without an UpgradeSystem instance, the box is still filled locally.
    /// </summary>
    void DoUpgrade(int row)
    {
        if (levels[row] >= maxBoxes[row]) return;
        if (UpgradeSystem.Instance != null) {
            if (!UpgradeSystem.Instance.PurchaseUpgrade(rowUpgradeType[row])) return;
        }
        // The current level is the index of the first empty box. At level 2, box index 2 (labelled
        // 3) is filled and the level becomes 3.
        int boxIdx = levels[row];
        boxImgs[row][boxIdx].sprite = boxFilledSprites[boxFillType[row]];
        boxNumTexts[row][boxIdx].color = numFilledColors[boxFillType[row]];
        levels[row]++;
        if (costTexts[row]!=null) {
            // After the increment, the new level indexes the next price, for example
            // costs[row][3]. A row that is now full shows "MAX".
            if (levels[row] >= costs[row].Length)
                costTexts[row].text = "MAX";
            else
                costTexts[row].text = FormatCost(costs[row][levels[row]]);
        }
        RefreshGold();
    }

    /// <summary>
    /// Thousands keep one decimal, e.g. 2500 → "2.5K G", 10000 → "10K G", 12500 → "12.5K G", 999 →
    /// "999 G".
    /// </summary>
    static string FormatCost(int amount) {
        // The invariant culture always uses "." as the decimal point, and "0.#" drops a trailing
        // zero, so 200000 becomes "200K G".
        if (amount >= 1000) return (amount / 1000f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "K G";
        return amount + " G";
    }

    /// <summary>
    /// True once Start has built the canvas. OpenShop returns early until then.
    /// </summary>
    public bool IsInitialized => canvasRoot != null;
    void OnDestroy() { if (Instance == this) Instance = null; }

    // ---- SPRITE HELPERS ----
    Sprite LoadFull(string name) {
        // Tries an imported Sprite first, then wraps the raw texture. Unlike LoadSpriteFromPath,
        // it logs a warning when the asset is missing.
        Sprite spr = Resources.Load<Sprite>(BASE + name);
        if (spr != null) return spr;
        Texture2D tex = Resources.Load<Texture2D>(BASE + name);
        if (tex == null) { Debug.LogWarning("[UpgradeTest] Missing: " + name); return null; }
        return Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(0.5f,0.5f), 100f);
    }

    /// <summary>
    /// Crops the texture to the given pixel rect; the rect's origin is the texture's bottom-left
    /// corner. The result has a centred pivot and 100 pixels per unit.
    /// </summary>
    Sprite LoadWithRect(string name, Rect trimRect) {
        Texture2D tex = Resources.Load<Texture2D>(BASE + name);
        if (tex == null) { Debug.LogWarning("[UpgradeTest] Missing: " + name); return null; }
        return Sprite.Create(tex, trimRect, new Vector2(0.5f,0.5f), 100f);
    }

    /// <summary>
    /// Creates a non-interactive image stretched over the given anchor rect of its parent. Callers
    /// turn raycasting back on when they need clicks.
    /// </summary>
    Image MakeImage(Transform parent, string name, Sprite spr,
        Vector2 aMin, Vector2 aMax)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Image img = go.AddComponent<Image>();
        img.sprite = spr;
        img.raycastTarget = false;
        SetAnchors(go, aMin, aMax);
        return img;
    }

    /// <summary>
    /// Every label ignores raycasts, so clicks pass through to the button or panel beneath it. Text
    /// overflows sideways instead of wrapping.
    /// </summary>
    Text MakeLabel(Transform parent, string name, string text, Font font,
        int size, FontStyle style, Color color, TextAnchor align,
        Vector2 aMin, Vector2 aMax)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Text t = go.AddComponent<Text>();
        t.text = text; t.font = font; t.fontSize = size; t.fontStyle = style;
        t.color = color; t.alignment = align;
        t.raycastTarget = false;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        // Dark outline for readability
        Outline outline = go.AddComponent<Outline>();
        outline.effectColor = new Color(0f,0f,0f,0.7f);
        outline.effectDistance = new Vector2(1,-1);
        SetAnchors(go, aMin, aMax);
        return t;
    }

    /// <summary>
    /// Zero offsets make the element fill its anchor rect exactly, so all sizes in this class are
    /// fractions of the parent.
    /// </summary>
    static void SetAnchors(GameObject go, Vector2 min, Vector2 max) {
        RectTransform rt = go.GetComponent<RectTransform>();
        if (rt == null) rt = go.AddComponent<RectTransform>();
        rt.anchorMin = min; rt.anchorMax = max;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    static void SetPadding(GameObject go, float left, float bot, float right, float top) {
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.offsetMin = new Vector2(left, bot);
        rt.offsetMax = new Vector2(right, top);
    }

    /// <summary>
    /// The cached components below are set during Start.
    /// </summary>
    Text goldText;
    Sprite boxEmptySprite;
    Sprite[] boxFilledSprites;
    /// <summary>
    /// Root of the whole shop. It is null until Start runs, which is the condition IsInitialized
    /// checks.
    /// </summary>
    GameObject canvasRoot;
    bool isOpen;
    /// <summary>
    /// The container that UpdatePanelSlide moves; its width is also the slide distance.
    /// </summary>
    RectTransform panelContainerRT;
    RectTransform scrollBG4RT;
    System.Action onSlideOutComplete; // called once when slide-out finishes
    /// <summary>
    /// Invoked at the end of CloseShop, after time has been resumed.
    /// </summary>
    public System.Action onClose;
    /// <summary>
    /// Progress through the current slide, from 0 to 1. Its meaning depends on panelSlideState.
    /// </summary>
    float panelSlideT = 0f;
    /// <summary>
    /// Seconds the mouse has spent off the panel while it is Visible, measured against HIDE_DELAY.
    /// </summary>
    float mouseAwayTimer = 0f;

    // ---- KIOSK BUTTON ----
    void BuildKioskButton(Transform canvasRoot, Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject kioskTouch = new GameObject("RightPanel_Kiosk");
        kioskTouch.transform.SetParent(canvasRoot, false);
        Image kioskTouchImg = kioskTouch.AddComponent<Image>();
        kioskTouchImg.color = new Color(0,0,0,0f);
        kioskTouchImg.raycastTarget = true;
        RectTransform kioskRt = kioskTouch.GetComponent<RectTransform>();
        // Bottom pivot like the other right-side panels. Here the component's own hover handlers
        // are used instead of AddHoverTrigger.
        kioskRt.pivot = new Vector2(0.5f, 0f);
        SetAnchors(kioskTouch, anchorMin, anchorMax);

        GameObject kioskInner = new GameObject("KioskInner");
        kioskInner.transform.SetParent(kioskTouch.transform, false);
        RectTransform kioskInnerRT = kioskInner.AddComponent<RectTransform>();
        kioskInnerRT.anchorMin = Vector2.zero; kioskInnerRT.anchorMax = Vector2.one;
        kioskInnerRT.offsetMin = kioskInnerRT.offsetMax = Vector2.zero;
        AspectRatioFitter kioskArf = kioskInner.AddComponent<AspectRatioFitter>();
        kioskArf.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
        kioskArf.aspectRatio = 1f;

        GameObject kioskSpriteGO = new GameObject("KioskSprite");
        kioskSpriteGO.transform.SetParent(kioskInner.transform, false);
        Image kioskSprite = kioskSpriteGO.AddComponent<Image>();
        // The kiosk art is fitted inside the square with its aspect kept, instead of stretched
        // like the magazine layers.
        kioskSprite.preserveAspect = true;
        kioskSprite.raycastTarget = false;
        SetAnchors(kioskSpriteGO, Vector2.zero, Vector2.one);

        var kiosk = kioskTouch.AddComponent<KioskCreditButton>();
        // The component receives the empty sprite image to draw into; this method does not set a
        // sprite itself.
        kiosk.Init(kioskSprite);
        RectTransform kioskTouchRt = kioskTouch.GetComponent<RectTransform>();

        EventTrigger kioskTrigger = kioskTouch.AddComponent<EventTrigger>();
        AddTrigger(kioskTrigger, EventTriggerType.PointerEnter, () => kiosk.OnHoverEnter());
        AddTrigger(kioskTrigger, EventTriggerType.PointerExit, () => kiosk.OnHoverExit());
        // The kiosk reacts on PointerUp instead of PointerClick. PointerUp is sent to the pressed
        // object on release even if the pointer has moved off it.
        AddTrigger(kioskTrigger, EventTriggerType.PointerUp, () => kiosk.OnClick());
    }
}
