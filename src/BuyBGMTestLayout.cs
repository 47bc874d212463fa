/*
 * Builds and runs an in-game shop for background music, entirely in code: a canvas with a
 * scrolling nine-row track list on the left and a detail panel on the right for previewing and
 * buying the selected track. Start or Build creates the UI once, and OpenShop and CloseShop then
 * show or hide it while handing control to and from the upgrade screens and the context music. The
 * tracks table is the shared state: row clicks, scrolling, previews and purchases all index into
 * it, and its owned flags are reloaded from PlayerPrefs. Layout positions are fractions of a
 * 1024x512 image space, and sprite crops use pixel boxes measured from the top-left.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Only one instance is kept through the static Instance property, and the other Unity components
/// reach the shop through it.
/// </summary>
public class BuyBGMTestLayout : MonoBehaviour {
    /// <summary>
    /// Folder for LoadSprite, which the arrow sprite is loaded through; the other shop art comes
    /// from BGM_SHOP_PATH.
    /// </summary>
    private const string ASSET_PATH = "ShootingTextures/buy BGM/";
    private const string BGM_SHOP_PATH = "ShootingTextures/BGM shop/";
    /// <summary>
    /// Multiplies the 1920 reference width when sizing the title viewport.
    /// </summary>
    private const float SCALE = 0.8f;

    /// <summary>
    /// Row layout as fractions of the content rect: row i spans from ROW_Y_TOP - i*ROW_HEIGHT down
    /// by one ROW_HEIGHT, so row 0 covers 0.6523 to 0.7266 and row 8 covers 0.0586 to 0.1328.
    /// </summary>
    private const float ROW_X_MIN = 0.09082031f;
    private const float ROW_X_MAX = 0.45703125f;
    private const float ROW_Y_TOP = 0.7265625f;
    private const float ROW_HEIGHT = 0.07421875f;
    /// <summary>
    /// Number of visible rows, and the length of every per-row array below; tracks past this count
    /// are reached by scrolling.
    /// </summary>
    private const int ROW_COUNT = 9;

    /// <summary>
    /// Horizontal bands for the title, price and status columns, which lie just inside
    /// ROW_X_MIN..ROW_X_MAX.
    /// </summary>
    private const float COL1_MIN = 0.09277344f;
    private const float COL1_MAX = 0.2919922f;
    private const float COL2_MIN = 0.2939453f;
    private const float COL2_MAX = 0.38964844f;
    private const float COL3_MIN = 0.39160156f;
    private const float COL3_MAX = 0.4560547f;

    private Canvas canvas;
    private Font font;
    private Transform contentRoot;
    /// <summary>
    /// Parent of every right-panel element, so the cancel button can hide the whole detail view and
    /// a row click can show it again.
    /// </summary>
    private GameObject rightPanelGroup;

    /// <summary>
    /// One shop entry; resourcePath is both the Resources path of the AudioClip and the suffix of
    /// the PlayerPrefs ownership key.
    /// </summary>
    private struct TrackInfo {
        public string title, artist, resourcePath;
        public int price;
        public bool owned;
    }

    /// <summary>
    /// The shop catalogue in display order. The owned values written here only last until
    /// SyncOwnedFromPrefs replaces them in Start and again in OpenShop, so saved purchases decide
    /// what shows as owned.
    /// </summary>
    private TrackInfo[] tracks = new TrackInfo[] {
        new TrackInfo { title = "この私は最強宇宙魔法美少女！", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/この私は最強宇宙魔法美少女！", price = 3000, owned = true },
        new TrackInfo { title = "アップグレードセンター", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/アップグレードセンター", price = 3000, owned = true },
        new TrackInfo { title = "イントロな登場", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/イントロな登場", price = 3000, owned = false },
        new TrackInfo { title = "インフィニティー砂漠", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/インフィニティー砂漠", price = 5000, owned = false },
        new TrackInfo { title = "オープニング", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/オープニング", price = 3000, owned = true },
        new TrackInfo { title = "グロのお節介", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/グロのお節介", price = 4000, owned = false },
        new TrackInfo { title = "グロの気持ち", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/グロの気持ち", price = 4000, owned = false },
        new TrackInfo { title = "ココの誓い", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/ココの誓い", price = 5000, owned = false },
        new TrackInfo { title = "シマの怒り", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/シマの怒り", price = 4000, owned = false },
        new TrackInfo { title = "ダイチの笑顔", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/ダイチの笑顔", price = 3000, owned = false },
        new TrackInfo { title = "チワワ宇宙ダンス", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/チワワ宇宙ダンス", price = 5000, owned = false },
        new TrackInfo { title = "ムンクのルーチン", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/ムンクのルーチン", price = 3000, owned = false },
        new TrackInfo { title = "レトロなショッピング", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/レトロなショッピング", price = 3000, owned = false },
        new TrackInfo { title = "レトロな宇宙船", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/レトロな宇宙船", price = 4000, owned = false },
        new TrackInfo { title = "レトロな朝", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/レトロな朝", price = 3000, owned = false },
        new TrackInfo { title = "レトロな気持ち", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/レトロな気持ち", price = 3000, owned = false },
        new TrackInfo { title = "宇宙は今日も平和", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/宇宙は今日も平和", price = 5000, owned = false },
        new TrackInfo { title = "宇宙天気晴れ！", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/宇宙天気晴れ！", price = 4000, owned = false },
        new TrackInfo { title = "最強！無敵！必殺！宇宙魔法美少女", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/最強！無敵！必殺！宇宙魔法美少女", price = 5000, owned = false },
        new TrackInfo { title = "森の中のインフィニティーダンス", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/森の中のインフィニティーダンス", price = 4000, owned = false },
        new TrackInfo { title = "登場！インフィニティータコキング", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/登場！インフィニティータコキング", price = 5000, owned = false },
        new TrackInfo { title = "登場！タコキング", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/登場！タコキング", price = 5000, owned = false },
        new TrackInfo { title = "真夜中のたこ焼き", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/真夜中のたこ焼き", price = 3000, owned = false },
        new TrackInfo { title = "砂漠のオアシス", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/砂漠のオアシス", price = 4000, owned = false },
        new TrackInfo { title = "蛾の魅惑1", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/蛾の魅惑1", price = 3000, owned = false },
        new TrackInfo { title = "蛾の魅惑2", artist = "ハル・ミナセ", resourcePath = "Sounds/BGM2/蛾の魅惑2", price = 3000, owned = false },
    };

    /// <summary>
    /// Index into tracks, not into rows; -1 means nothing is selected, and the buy and preview
    /// handlers return early on it.
    /// </summary>
    private int selectedTrackIndex = -1;
    /// <summary>
    /// These arrays are indexed by visible row 0..8, and RefreshRows maps each row to track
    /// scrollOffset + row.
    /// </summary>
    private Text[] rowTitleTexts = new Text[ROW_COUNT];
    private Text[] rowPriceTexts = new Text[ROW_COUNT];
    private Image[] rowStatusImages = new Image[ROW_COUNT];
    private ScrollingText[] rowScrollers = new ScrollingText[ROW_COUNT];
    private GameObject[] rowFrameOverlays = new GameObject[ROW_COUNT];

    private AudioSource audioSource;
    private Coroutine previewLimitCoroutine;
    private Text timestampText;
    private Text detailTitleText, detailArtistText, detailDurationText;
    /// <summary>
    /// Length shown after the slash in the timestamp: the full clip for owned tracks, or at most
    /// PREVIEW_LIMIT seconds otherwise.
    /// </summary>
    private float previewTotalTime;
    private bool isPlaying;
    private Image buyButtonImage;
    private GameObject buyButtonObj;
    /// <summary>
    /// Seconds an unowned track may play before StopAfterDelay cuts it off.
    /// </summary>
    private const float PREVIEW_LIMIT = 15f;
    private Sprite selectFrameCropped;
    private Sprite ariCropped;
    private Sprite nashiCropped;

    /// <summary>
    /// Index of the track shown in the top row, kept by Scroll between 0 and tracks.Length -
    /// ROW_COUNT (17 for the 26 tracks here).
    /// </summary>
    private int scrollOffset;
    private RectTransform rowContainerRT;
    /// <summary>
    /// Guards Build so the UI hierarchy and AudioSource are created only once.
    /// </summary>
    private bool built;

    // ── Singleton & State ─────────────────────────────────────────────────────
    public static BuyBGMTestLayout Instance { get; private set; }
    private bool isTestScene;
    /// <summary>
    /// Backs IsOpen. CloseShop clears it one frame after hiding the canvas, while OpenShop sets it
    /// only once the canvas is shown.
    /// </summary>
    private bool shopOpen;
    public bool IsOpen => shopOpen;

    /// <summary>
    /// Raycaster of the upgrade layout that OpenShop switched off; CloseShop re-enables it and
    /// clears this reference.
    /// </summary>
    private GraphicRaycaster blockedTestLayoutRaycaster;

    void Awake() {
        // A second copy destroys its whole GameObject, not just this component, and returns before
        // touching Instance.
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void Start() {
        // In the scene named "UITestscene" the shop starts open and Escape does not close it,
        // which lets the layout be viewed on its own.
        isTestScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "UITestscene";
        Build();
        if (isTestScene) {
            canvas.gameObject.SetActive(true);
            shopOpen = true;
        } else {
            canvas.gameObject.SetActive(false);
            shopOpen = false;
        }
        // Overwrites the table's owned flags with saved purchases and redraws the rows that Build
        // drew from the table's own flags; OpenShop syncs and redraws again.
        SyncOwnedFromPrefs();
        // Required because the owned flags change right above, after Build has already filled the
        // rows from the table's initial values.
        RefreshRows();
    }

    // ── Build ─────────────────────────────────────────────────────────────────
    void Build() {
        if (built) return;
        built = true;
        // Uses Unity's built-in runtime font, so no font asset has to ship with the shop.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        // Previews play through this AudioSource on the shop's own object; loop is set again for
        // each preview depending on ownership.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.loop = false;

        CreateCanvas();

        // Load BGM shop sprites
        selectFrameCropped = LoadBGMShopSprite("selec bar");
        // These three sprites must exist before BuildLeftPanel, because MakeFrameOverlay and
        // RefreshRows read them while the rows are built.
        ariCropped = LoadBGMShopSprite("あり");
        nashiCropped = LoadBGMShopSprite("なし");

        // Full-screen dimmer with click-to-close
        GameObject dimmerObj = new GameObject("Dimmer");
        dimmerObj.transform.SetParent(canvas.transform, false);
        Image dimmerImg = dimmerObj.AddComponent<Image>();
        dimmerImg.color = new Color(0f, 0f, 0f, 0.3f);
        dimmerImg.raycastTarget = true;
        RectTransform dimmerRT = dimmerObj.GetComponent<RectTransform>();
        dimmerRT.anchorMin = Vector2.zero; dimmerRT.anchorMax = Vector2.one;
        dimmerRT.offsetMin = dimmerRT.offsetMax = Vector2.zero;
        Button dimmerBtn = dimmerObj.AddComponent<Button>();
        dimmerBtn.transition = Selectable.Transition.None;
        dimmerBtn.onClick.AddListener(() => { CloseShop(); });

        GameObject panelContainer = new GameObject("BGMPanelContainer");
        panelContainer.transform.SetParent(canvas.transform, false);
        RectTransform panelContainerRT = panelContainer.AddComponent<RectTransform>();
        // Confines the shop to the horizontal band from 3% to 63% of the screen, at full height.
        panelContainerRT.anchorMin = new Vector2(0.03f, 0f);
        panelContainerRT.anchorMax = new Vector2(0.63f, 1f);
        panelContainerRT.offsetMin = Vector2.zero;
        panelContainerRT.offsetMax = Vector2.zero;

        GameObject panelObj = new GameObject("BGMPanel");
        panelObj.transform.SetParent(panelContainer.transform, false);
        RectTransform panelRT = panelObj.AddComponent<RectTransform>();
        panelRT.anchorMin = Vector2.zero; panelRT.anchorMax = Vector2.one;
        panelRT.offsetMin = Vector2.zero; panelRT.offsetMax = Vector2.zero;

        // Fits a 3:2 box inside the container, and ContentRoot then fits a 2:1 box inside that.
        AspectRatioFitter panelFitter = panelObj.AddComponent<AspectRatioFitter>();
        panelFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        panelFitter.aspectRatio = 3f / 2f;

        GameObject contentObj = new GameObject("ContentRoot");
        contentObj.transform.SetParent(panelObj.transform, false);
        RectTransform contentRT = contentObj.AddComponent<RectTransform>();
        contentRT.anchorMin = Vector2.zero; contentRT.anchorMax = Vector2.one;
        contentRT.offsetMin = Vector2.zero; contentRT.offsetMax = Vector2.zero;

        // The 2:1 ratio matches the 1024x512 space that every anchor fraction is measured in, so
        // those fractions land on the same spots as in the source art; the 1.1 scale then enlarges
        // everything around the centre.
        AspectRatioFitter fitter = contentObj.AddComponent<AspectRatioFitter>();
        fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        fitter.aspectRatio = 2f / 1f;
        contentObj.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        contentRoot = contentObj.transform;

        // The left panel goes first so the right-panel group draws above it.
        BuildLeftPanel();
        BuildRightPanel();
    }

    // ── Public methods ───────────────────────────────────────────────────────
    public void OpenShop() {
        // Does nothing before Build has created the canvas.
        if (canvas == null) return;
        // Close upgrade panel if open
        UpgradeShopUI.Instance?.ClearHighlight();
        UpgradeShopUI.Instance?.SetPanelActive(false);
        // Reloads saved purchases, then resets scroll, selection, preview and hover frames, so
        // each opening starts at the top with no track selected.
        SyncOwnedFromPrefs();
        scrollOffset = 0;
        selectedTrackIndex = -1;
        StopPreview();
        ClearAllHoverFrames();
        RefreshRows();
        if (UpgradeTestLayout.Instance != null) {
            // When the upgrade layout exists, the canvas and shopOpen are set inside the callback
            // given to ForceSlideOut rather than at once. Slide-in is blocked and the upgrade
            // layout's raycaster is disabled, so its UI cannot react while the shop is up.
            UpgradeTestLayout.Instance.ForceSlideOut(() => {
                canvas.gameObject.SetActive(true);
                shopOpen = true;
            });
            UpgradeTestLayout.Instance.BlockSlideIn = true;
            var raycaster = UpgradeTestLayout.Instance.GetComponentInChildren<GraphicRaycaster>();
            // The raycaster is remembered only if this call disabled it, so CloseShop never
            // re-enables one that was already off.
            if (raycaster != null && raycaster.enabled) {
                raycaster.enabled = false;
                blockedTestLayoutRaycaster = raycaster;
            }
        } else {
            canvas.gameObject.SetActive(true);
            shopOpen = true;
        }
        // Stops the context music so previews are not heard over it; CloseShop starts the context
        // music again.
        BGMManager.Instance?.StopContextBGM();
    }

    /// <summary>
    /// Hides every row's hover frame; a pointer-exit event may not arrive for a row that was
    /// hovered when the shop closed.
    /// </summary>
    void ClearAllHoverFrames() {
        for (int i = 0; i < ROW_COUNT; i++)
            if (rowFrameOverlays[i] != null)
                rowFrameOverlays[i].SetActive(false);
    }

    public void CloseShop() {
        if (canvas == null) return;
        // The canvas is a child of this object, so hiding it does not stop coroutines started
        // here, which is why the next-frame reset still runs.
        StopPreview();
        canvas.gameObject.SetActive(false);
        // IsOpen stays true for the rest of the frame in which the shop closes, so other code
        // reading it in that frame still sees the shop as open.
        StartCoroutine(ClearShopOpenNextFrame());
        if (UpgradeTestLayout.Instance != null) {
            UpgradeTestLayout.Instance.BlockSlideIn = false;
        }
        // The upgrade panel that OpenShop hid is shown again here only when no initialized upgrade
        // layout is present.
        if (UpgradeTestLayout.Instance == null || !UpgradeTestLayout.Instance.IsInitialized) {
            UpgradeShopUI.Instance?.SetPanelActive(true);
        }
        if (blockedTestLayoutRaycaster != null) {
            blockedTestLayoutRaycaster.enabled = true;
            blockedTestLayoutRaycaster = null;
        }
        // Resumes context music with a fixed path, which is also the resourcePath of one of the
        // tracks in the table.
        BGMManager.Instance?.PlayContextBGM("Sounds/BGM2/アップグレードセンター");
    }

    IEnumerator ClearShopOpenNextFrame() {
        yield return null;
        shopOpen = false;
    }

    /// <summary>
    /// A price of 0 marks a track as always owned. Any other price reads "BGMOwned_" +
    /// resourcePath, and only a stored 1 counts as owned, so a missing key gives not owned.
    /// OnBuyClicked writes the same key.
    /// </summary>
    void SyncOwnedFromPrefs() {
        for (int i = 0; i < tracks.Length; i++) {
            if (tracks[i].price == 0) tracks[i].owned = true;
            else tracks[i].owned = PlayerPrefs.GetInt("BGMOwned_" + tracks[i].resourcePath, 0) == 1;
        }
    }

    void OnDestroy() {
        // Clears the static reference only if it still points here, so destroying a rejected
        // duplicate leaves the live instance in place.
        if (Instance == this) Instance = null;
    }

    void CreateCanvas() {
        GameObject cObj = new GameObject("BuyBGMCanvas");
        cObj.transform.SetParent(transform);
        canvas = cObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Screen-space overlay with sorting order 100, so it draws above overlay canvases that
        // have a lower order.
        canvas.sortingOrder = 100;

        CanvasScaler scaler = cObj.AddComponent<CanvasScaler>();
        // Scales against a 1920x1080 reference, weighting width and height equally.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        // Without this raycaster none of the shop's buttons or hover triggers would receive
        // pointer events.
        cObj.AddComponent<GraphicRaycaster>();
    }

    void BuildLeftPanel() {
        AddFullLayerFromBGMShop("sheet 1", contentRoot);
        // Signboard box in 1024x512 pixels: 180..365 across becomes anchors 0.176..0.356, and rows
        // 38..70 from the top become 0.863..0.926 from the bottom.
        AddSignboardText("MUSIC LIST", contentRoot, 180, 38, 365, 70);

        GameObject rowContainer = new GameObject("RowContainer");
        rowContainer.transform.SetParent(contentRoot, false);
        rowContainerRT = rowContainer.AddComponent<RectTransform>();
        rowContainerRT.anchorMin = Vector2.zero; rowContainerRT.anchorMax = Vector2.one;
        rowContainerRT.offsetMin = Vector2.zero; rowContainerRT.offsetMax = Vector2.zero;

        // Builds the nine row slots. Each slot is a clickable transparent row plus separate title,
        // price and status children in the container; the children are added after the row, so
        // they draw over it and its frame.
        for (int i = 0; i < ROW_COUNT; i++) {
            float yTop = ROW_Y_TOP - i * ROW_HEIGHT;
            float yBot = yTop - ROW_HEIGHT;

            GameObject rowObj = new GameObject($"Row_{i}");
            rowObj.transform.SetParent(rowContainer.transform, false);
            Image rowImg = rowObj.AddComponent<Image>();
            // Fully transparent, yet it still receives raycasts, which gives every row a clickable
            // area that fills the whole slot.
            rowImg.color = new Color(1, 1, 1, 0);
            rowImg.raycastTarget = true;
            RectTransform rowRT = rowObj.GetComponent<RectTransform>();
            rowRT.anchorMin = new Vector2(ROW_X_MIN, yBot);
            rowRT.anchorMax = new Vector2(ROW_X_MAX, yTop);
            rowRT.offsetMin = rowRT.offsetMax = Vector2.zero;

            // Hover frame overlay (child of rowObj so coordinates match exactly)
            GameObject frameObj = MakeFrameOverlay(rowObj.transform);
            rowFrameOverlays[i] = frameObj;

            // The for-loop variable is shared by every lambda in C#, so without this copy each row
            // would call OnRowClicked with ROW_COUNT.
            int capturedIndex = i;
            Button rowBtn = rowObj.AddComponent<Button>();
            rowBtn.transition = Selectable.Transition.None;
            rowBtn.onClick.AddListener(() => { OnRowClicked(capturedIndex); });

            EventTrigger rowTrigger = rowObj.AddComponent<EventTrigger>();
            AddHoverEvents(rowTrigger, frameObj);

            // RectMask2D clips the overflowing title to its column, and it starts 0.005 in from
            // COL1_MIN.
            GameObject titleMask = new GameObject("TitleMask");
            titleMask.transform.SetParent(rowContainer.transform, false);
            titleMask.AddComponent<RectMask2D>();
            RectTransform maskRT = titleMask.GetComponent<RectTransform>();
            maskRT.anchorMin = new Vector2(COL1_MIN + 0.005f, yBot);
            maskRT.anchorMax = new Vector2(COL1_MAX, yTop);
            maskRT.offsetMin = maskRT.offsetMax = Vector2.zero;

            GameObject titleObj = new GameObject("Title");
            titleObj.transform.SetParent(titleMask.transform, false);
            Text titleText = titleObj.AddComponent<Text>();
            titleText.font = font; titleText.fontSize = 16; titleText.color = Color.white;
            titleText.alignment = TextAnchor.MiddleLeft;
            // The title neither wraps nor clips on its own; long titles run past the viewport and
            // the mask hides the part outside.
            titleText.horizontalOverflow = HorizontalWrapMode.Overflow;
            titleText.verticalOverflow = VerticalWrapMode.Overflow;
            // The title, price and status graphics all have raycastTarget off, so clicks fall
            // through to the row underneath.
            titleText.raycastTarget = false;
            RectTransform titleRT = titleObj.GetComponent<RectTransform>();
            // Anchored to the left edge with a left pivot, so the text starts at the mask's left
            // side and its width comes only from sizeDelta.
            titleRT.anchorMin = new Vector2(0f, 0f);
            titleRT.anchorMax = new Vector2(0f, 1f);
            titleRT.pivot = new Vector2(0f, 0.5f);
            titleRT.anchoredPosition = Vector2.zero;
            // (0.2919922 - 0.09277344 - 0.005) * 1920 * 0.8 is about 298 reference pixels, the
            // value given to the scroller as the visible width.
            float viewportWidth = (COL1_MAX - COL1_MIN - 0.005f) * 1920f * SCALE;
            titleRT.sizeDelta = new Vector2(viewportWidth, 0f);
            ScrollingText scroller = titleObj.AddComponent<ScrollingText>();
            scroller.viewportWidth = viewportWidth;
            scroller.scrollSpeed = 40f;
            scroller.pauseDelay = 2f;

            rowTitleTexts[i] = titleText;
            rowScrollers[i] = scroller;

            GameObject priceObj = new GameObject("Price");
            priceObj.transform.SetParent(rowContainer.transform, false);
            Text priceText = priceObj.AddComponent<Text>();
            priceText.font = font; priceText.fontSize = 14;
            priceText.alignment = TextAnchor.MiddleCenter;
            priceText.raycastTarget = false;
            RectTransform priceRT = priceObj.GetComponent<RectTransform>();
            priceRT.anchorMin = new Vector2(COL2_MIN, yBot);
            priceRT.anchorMax = new Vector2(COL2_MAX, yTop);
            priceRT.offsetMin = priceRT.offsetMax = Vector2.zero;

            rowPriceTexts[i] = priceText;

            // Status icon — あり / なし
            GameObject statusObj = new GameObject("Status");
            statusObj.transform.SetParent(rowContainer.transform, false);
            Image statusImg = statusObj.AddComponent<Image>();
            statusImg.preserveAspect = true;
            statusImg.raycastTarget = false;
            // Shrinks the status icon to 85% around its centre, leaving space inside the status
            // column.
            statusObj.transform.localScale = new Vector3(0.85f, 0.85f, 1f);
            RectTransform statusRT = statusObj.GetComponent<RectTransform>();
            statusRT.anchorMin = new Vector2(COL3_MIN, yBot);
            statusRT.anchorMax = new Vector2(COL3_MAX, yTop);
            statusRT.offsetMin = statusRT.offsetMax = Vector2.zero;

            rowStatusImages[i] = statusImg;
        }

        BuildArrowButtons(rowContainer.transform);
        // Fills the rows straight away; ariCropped and nashiCropped were loaded earlier in Build.
        RefreshRows();
    }

    void BuildArrowButtons(Transform parent) {
        Sprite arrowSprite = LoadSprite("Arrow_Cropped");
        // With no arrow sprite the list has no arrow buttons, and only the wheel and arrow keys
        // scroll it.
        if (arrowSprite == null) return;

        // Just below the ninth row: 0.7265625 - 9*0.07421875 - 0.02 is about 0.0386, and each
        // arrow hangs 0.03 below that.
        float arrowY = 0.7265625f - 9 * 0.07421875f - 0.02f;
        float arrowHeight = 0.03f;
        float centerX = ROW_X_MIN + (ROW_X_MAX - ROW_X_MIN) / 2f;

        GameObject downObj = new GameObject("ArrowDown");
        downObj.transform.SetParent(parent, false);
        Image downImg = downObj.AddComponent<Image>();
        downImg.sprite = arrowSprite;
        downImg.preserveAspect = true;
        downImg.raycastTarget = true;
        RectTransform downRT = downObj.GetComponent<RectTransform>();
        // This arrow sits right of the list's centre and scrolls by +1, moving later tracks into
        // view.
        downRT.anchorMin = new Vector2(centerX + 0.01f, arrowY - arrowHeight);
        downRT.anchorMax = new Vector2(centerX + 0.06f, arrowY);
        downRT.offsetMin = downRT.offsetMax = Vector2.zero;
        Button downBtn = downObj.AddComponent<Button>();
        downBtn.transition = Selectable.Transition.None;
        downBtn.onClick.AddListener(() => { Scroll(+1); });
        EventTrigger downTrigger = downObj.AddComponent<EventTrigger>();
        AddColorHover(downTrigger, downImg);

        GameObject upObj = new GameObject("ArrowUp");
        upObj.transform.SetParent(parent, false);
        Image upImg = upObj.AddComponent<Image>();
        upImg.sprite = arrowSprite;
        upImg.preserveAspect = true;
        upImg.raycastTarget = true;
        RectTransform upRT = upObj.GetComponent<RectTransform>();
        // This arrow sits left of the centre, is rotated 180 degrees from the same sprite, and
        // scrolls by -1 toward the top of the list.
        upRT.anchorMin = new Vector2(centerX - 0.06f, arrowY - arrowHeight);
        upRT.anchorMax = new Vector2(centerX - 0.01f, arrowY);
        upRT.offsetMin = upRT.offsetMax = Vector2.zero;
        upRT.localRotation = Quaternion.Euler(0f, 0f, 180f);
        Button upBtn = upObj.AddComponent<Button>();
        upBtn.transition = Selectable.Transition.None;
        upBtn.onClick.AddListener(() => { Scroll(-1); });
        EventTrigger upTrigger = upObj.AddComponent<EventTrigger>();
        AddColorHover(upTrigger, upImg);
    }

    /// <summary>
    /// Tints the image light blue while the pointer is over it and resets it to white on exit.
    /// </summary>
    void AddColorHover(EventTrigger trigger, Image img) {
        EventTrigger.Entry onEnter = new EventTrigger.Entry();
        onEnter.eventID = EventTriggerType.PointerEnter;
        onEnter.callback.AddListener(_ => { img.color = new Color(0.7f, 0.9f, 1f, 1f); });
        trigger.triggers.Add(onEnter);
        EventTrigger.Entry onExit = new EventTrigger.Entry();
        onExit.eventID = EventTriggerType.PointerExit;
        onExit.callback.AddListener(_ => { img.color = Color.white; });
        trigger.triggers.Add(onExit);
    }

    // ────────────────────────────────────────────────────────────
    // Scroll
    // ────────────────────────────────────────────────────────────

    void Scroll(int direction) {
        // Max(0, ...) keeps the upper bound from going negative when there are fewer tracks than
        // rows. With 26 tracks the offset stays in 0..17, and a step past either end has no effect
        // beyond the redraw.
        int maxOffset = Mathf.Max(0, tracks.Length - ROW_COUNT);
        scrollOffset = Mathf.Clamp(scrollOffset + direction, 0, maxOffset);
        RefreshRows();
    }

    /// <summary>
    /// Redraws every visible row from tracks[scrollOffset + row]. Each array slot is null-checked
    /// because this can run before all rows exist.
    /// </summary>
    void RefreshRows() {
        for (int i = 0; i < ROW_COUNT; i++) {
            int trackIndex = scrollOffset + i;
            if (trackIndex < tracks.Length) {
                TrackInfo t = tracks[trackIndex];
                if (rowTitleTexts[i] != null) rowTitleTexts[i].text = t.title;
                if (rowScrollers[i] != null) rowScrollers[i].ResetScroll();
                if (rowPriceTexts[i] != null) {
                    // Owned tracks show a grey "-" and unowned ones a yellow price with a G
                    // suffix, for example 3000 becomes "3000G".
                    rowPriceTexts[i].text = t.owned ? "-" : $"{t.price}G";
                    rowPriceTexts[i].color = t.owned ? new Color(0.5f, 0.5f, 0.5f) : Color.yellow;
                }
                if (rowStatusImages[i] != null) {
                    rowStatusImages[i].sprite = t.owned ? ariCropped : nashiCropped;
                    rowStatusImages[i].enabled = true;
                }
            } else {
                // Slots past the end of the table are blanked and their status icon hidden. That
                // only happens when the table has fewer entries than the rows it has to fill.
                if (rowTitleTexts[i] != null) rowTitleTexts[i].text = "";
                if (rowPriceTexts[i] != null) rowPriceTexts[i].text = "";
                if (rowStatusImages[i] != null) rowStatusImages[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Builds a hidden select-bar image that fills its parent and ignores raycasts, so it never
    /// takes the row's click.
    /// </summary>
    GameObject MakeFrameOverlay(Transform parent) {
        GameObject frameObj = new GameObject("FrameOverlay");
        frameObj.transform.SetParent(parent, false);
        Image frameImg = frameObj.AddComponent<Image>();
        frameImg.sprite = selectFrameCropped;
        frameImg.preserveAspect = true;
        frameImg.raycastTarget = false;
        frameObj.SetActive(false);
        RectTransform frameRT = frameObj.GetComponent<RectTransform>();
        frameRT.anchorMin = Vector2.zero; frameRT.anchorMax = Vector2.one;
        frameRT.offsetMin = frameRT.offsetMax = Vector2.zero;
        return frameObj;
    }

    void AddHoverEvents(EventTrigger trigger, GameObject frameObj) {
        EventTrigger.Entry onEnter = new EventTrigger.Entry();
        onEnter.eventID = EventTriggerType.PointerEnter;
        // Shows or hides only this row's frame; ClearAllHoverFrames hides all frames when the shop
        // opens.
        onEnter.callback.AddListener(_ => { frameObj.SetActive(true); });
        trigger.triggers.Add(onEnter);

        EventTrigger.Entry onExit = new EventTrigger.Entry();
        onExit.eventID = EventTriggerType.PointerExit;
        onExit.callback.AddListener(_ => { frameObj.SetActive(false); });
        trigger.triggers.Add(onExit);
    }

    void BuildRightPanel() {
        rightPanelGroup = new GameObject("RightPanelGroup");
        rightPanelGroup.transform.SetParent(contentRoot, false);
        RectTransform groupRT = rightPanelGroup.AddComponent<RectTransform>();
        groupRT.anchorMin = Vector2.zero; groupRT.anchorMax = Vector2.one;
        groupRT.offsetMin = groupRT.offsetMax = Vector2.zero;

        // Background art for the right panel, loaded whole because this name has no crop case in
        // LoadBGMShopSprite.
        AddFullLayerFromBGMShop("shee 2", rightPanelGroup.transform);
        AddFloCDLayer(rightPanelGroup.transform);
        AddSignboardText("SELECT MUSIC", rightPanelGroup.transform, 620, 37, 858, 69);

        // The detail texts span x 737..915 of 1024. The band from 0.5703 to 0.8027 is split into
        // three slices of about 0.0775 each.
        float rightAnchorXMin = 737f / 1024f;
        float anchorXMax = 915f / 1024f;
        float t1Top = 0.8027344f;
        float t1Bot = 0.5703125f;
        float infoSpan = (t1Top - t1Bot) / 3f;

        GameObject infoContainer = new GameObject("InfoContainer");
        infoContainer.transform.SetParent(rightPanelGroup.transform, false);
        RectTransform infoRT = infoContainer.AddComponent<RectTransform>();
        infoRT.anchorMin = Vector2.zero; infoRT.anchorMax = Vector2.one;
        infoRT.offsetMin = infoRT.offsetMax = Vector2.zero;

        // The title takes the top slice, about 0.725 to 0.803, and wraps inside it from the upper
        // left.
        detailTitleText = MakeInfoText("DetailTitle", infoContainer.transform,
            "", 22, Color.white, rightAnchorXMin, t1Top - infoSpan, anchorXMax, t1Top);
        detailTitleText.horizontalOverflow = HorizontalWrapMode.Wrap;
        detailTitleText.verticalOverflow = VerticalWrapMode.Overflow;
        detailTitleText.alignment = TextAnchor.UpperLeft;

        // Artist and duration each move down by 40% of a slice (about 0.031): the artist lands at
        // about 0.617..0.694 and the duration at about 0.539..0.617.
        float gap = infoSpan * 0.40f; // downward offset for artist and duration
        detailArtistText = MakeInfoText("DetailArtist", infoContainer.transform,
            "", 26, new Color(0.7f, 0.7f, 0.7f), rightAnchorXMin, t1Top - infoSpan * 2f - gap, anchorXMax, t1Top - infoSpan - gap);

        detailDurationText = MakeInfoText("DetailDuration", infoContainer.transform,
            "", 26, new Color(0.5f, 0.9f, 1f), rightAnchorXMin, t1Bot - gap, anchorXMax, t1Top - infoSpan * 2f - gap);

        GameObject elementsObj = new GameObject("RightButtons");
        elementsObj.transform.SetParent(rightPanelGroup.transform, false);
        RectTransform elementsRT = elementsObj.AddComponent<RectTransform>();
        elementsRT.anchorMin = Vector2.zero; elementsRT.anchorMax = Vector2.one;
        elementsRT.offsetMin = elementsRT.offsetMax = Vector2.zero;

        GameObject tsObj = new GameObject("Timestamp");
        tsObj.transform.SetParent(elementsObj.transform, false);
        timestampText = tsObj.AddComponent<Text>();
        timestampText.text = "0:00 / 0:00"; timestampText.font = font; timestampText.fontSize = 18;
        timestampText.color = Color.white; timestampText.alignment = TextAnchor.MiddleCenter;
        timestampText.raycastTarget = false;
        RectTransform tsRT = tsObj.GetComponent<RectTransform>();
        // Pixel positions divided straight into anchors, without the 512 - y flip used by the
        // other boxes here.
        tsRT.anchorMin = new Vector2(555f / 1024f, 172f / 512f);
        tsRT.anchorMax = new Vector2(855f / 1024f, 224f / 512f);
        tsRT.offsetMin = tsRT.offsetMax = Vector2.zero;

        // Buttons are given as pixel boxes (left, top, right, bottom) in the 1024x512 space,
        // matching or nearly matching the boxes their sprites are cropped from.
        BuildHoverButton(elementsObj.transform, "Preview",  858,289, 915,340);
        BuildHoverButton(elementsObj.transform, "buy",      547,420, 727,482);
        BuildHoverButton(elementsObj.transform, "cancel",   741,420, 919,482);
    }

    // ────────────────────────────────────────────────────────────
    // Row Click → Update Right Panel
    // ────────────────────────────────────────────────────────────

    void OnRowClicked(int rowIndex) {
        // The row index maps to a track through the scroll offset in force at click time, so the
        // same row picks a different track after scrolling.
        int trackIndex = scrollOffset + rowIndex;
        if (trackIndex < 0 || trackIndex >= tracks.Length) return;

        selectedTrackIndex = trackIndex;
        // Stops any preview of the previous selection before the panel switches to the new track.
        StopPreview();
        if (rightPanelGroup != null) rightPanelGroup.SetActive(true);
        UpdateBuyButtonState(tracks[trackIndex].owned);
        TrackInfo track = tracks[trackIndex];

        // Loads the clip here only to read its length for the texts. If it is missing, the title
        // and artist still update while the timestamp and duration texts keep their previous
        // values.
        AudioClip clip = Resources.Load<AudioClip>(track.resourcePath);

        if (detailTitleText != null) detailTitleText.text = track.title;
        if (detailArtistText != null) detailArtistText.text = track.artist;
        if (clip != null) {
            // An unowned 120-second track shows "0:00 / 0:15", an owned one "0:00 / 2:00", and the
            // duration text always shows the full 2:00.
            float playbackTime = track.owned ? clip.length : Mathf.Min(PREVIEW_LIMIT, clip.length);
            if (timestampText != null) timestampText.text = "0:00 / " + Fmt(playbackTime);
            if (detailDurationText != null) detailDurationText.text = Fmt(clip.length);
        }
    }

    void OnBuyClicked() {
        if (selectedTrackIndex < 0 || selectedTrackIndex >= tracks.Length) return;
        // Buying needs an unowned track and an available RewardManager. SpendCoins returning false
        // (for example, not enough coins) leaves everything unchanged.
        if (tracks[selectedTrackIndex].owned || RewardManager.Instance == null) return;
        if (!RewardManager.Instance.SpendCoins(tracks[selectedTrackIndex].price)) return;
        // Saves the purchase under the same key SyncOwnedFromPrefs reads, then reloads from it, so
        // the table and the saved state agree.
        PlayerPrefs.SetInt("BGMOwned_" + tracks[selectedTrackIndex].resourcePath, 1);
        PlayerPrefs.Save();
        SyncOwnedFromPrefs();
        RefreshRows();
        UpdateBuyButtonState(true);
    }

    /// <summary>
    /// Greys out an owned track's buy button, makes it non-interactable, and disables its
    /// EventTrigger so the hover sprite stops swapping.
    /// </summary>
    void UpdateBuyButtonState(bool owned) {
        if (buyButtonImage != null)
            buyButtonImage.color = owned ? new Color(0.3f, 0.3f, 0.3f, 0.7f) : Color.white;
        Button btn  = buyButtonObj != null ? buyButtonObj.GetComponent<Button>() : null;
        if (btn  != null) btn.interactable = !owned;
        EventTrigger et = buyButtonObj != null ? buyButtonObj.GetComponent<EventTrigger>() : null;
        if (et  != null) et.enabled = !owned;
    }

    void OnPreviewClicked() {
        if (selectedTrackIndex < 0 || selectedTrackIndex >= tracks.Length) return;
        TrackInfo track = tracks[selectedTrackIndex];
        // Loaded on every click; a missing clip only logs a warning and leaves the current preview
        // playing.
        AudioClip clip = Resources.Load<AudioClip>(track.resourcePath);
        if (clip == null) {
            Debug.LogWarning("BuyBGMTestLayout: AudioClip not found at '" + track.resourcePath + "'");
            return;
        }
        StopPreview();
        audioSource.clip = clip;
        // Owned tracks loop at full length with no timer, and unowned ones play once and are cut
        // at PREVIEW_LIMIT by StopAfterDelay.
        audioSource.loop = track.owned;
        audioSource.Play();
        isPlaying = true;
        previewTotalTime = track.owned ? clip.length : Mathf.Min(PREVIEW_LIMIT, clip.length);
        if (!track.owned)
            previewLimitCoroutine = StartCoroutine(StopAfterDelay(PREVIEW_LIMIT));
    }

    void Update() {
        // Input and the timestamp are handled only while the shop canvas is active.
        if (canvas == null || !canvas.gameObject.activeSelf) return;

        // Escape key closes shop when open
        if (!isTestScene) {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null && kb.escapeKey.wasPressedThisFrame) {
                // Plays the click sound, closes the shop, and returns, so no scroll input is read
                // on that frame.
                UISound.PlayClick();
                CloseShop();
                return;
            }
        }
        // Mouse scroll wheel: scroll up = -1 (toward the top of the list), scroll down = +1
        HandleScrollInput();

        // Update timestamp text
        if (!isPlaying || audioSource == null || timestampText == null) return;
        // Playback has ended and no limit timer remains, so the display freezes at the full
        // length, such as "0:15 / 0:15", and further updates stop until the next preview.
        if (!audioSource.isPlaying && previewLimitCoroutine == null) {
            isPlaying = false;
            timestampText.text = Fmt(previewTotalTime) + " / " + Fmt(previewTotalTime);
            return;
        }
        float current = audioSource.time;
        timestampText.text = Fmt(current) + " / " + Fmt(previewTotalTime);
    }

    /// <summary>
    /// Checked every frame while the shop is open. Any frame with a non-zero wheel reading moves
    /// exactly one row, whatever the amount, and each arrow-key press moves one row.
    /// </summary>
    private void HandleScrollInput() {
        // Mouse scroll wheel
        var mouse = UnityEngine.InputSystem.Mouse.current;
        if (mouse != null) {
            float scrollWheel = mouse.scroll.ReadValue().y;
            if (scrollWheel > 0) Scroll(-1);
            else if (scrollWheel < 0) Scroll(+1);
        }
        // Keyboard arrow keys
        var kb = UnityEngine.InputSystem.Keyboard.current;
        if (kb != null) {
            if (kb.downArrowKey.wasPressedThisFrame) Scroll(+1);
            if (kb.upArrowKey.wasPressedThisFrame) Scroll(-1);
        }
    }

    /// <summary>
    /// Formats seconds as minutes and two-digit seconds, truncating rather than rounding: 75.9
    /// gives "1:15".
    /// </summary>
    static string Fmt(float seconds) {
        int m = (int)(seconds / 60f);
        int s = (int)(seconds % 60f);
        return $"{m}:{s:00}";
    }

    void StopPreview() {
        // Cancelling the pending limit keeps an old timer from stopping a clip started later.
        if (previewLimitCoroutine != null) {
            StopCoroutine(previewLimitCoroutine);
            previewLimitCoroutine = null;
        }
        if (audioSource != null && audioSource.isPlaying) audioSource.Stop();
        isPlaying = false;
        // Stops the timestamp updates in Update and resets the display to zero.
        if (timestampText != null) timestampText.text = "0:00 / 0:00";
    }

    IEnumerator StopAfterDelay(float seconds) {
        // Waits in real time, so the limit stays 15 seconds whatever Time.timeScale is, including
        // 0.
        yield return new WaitForSecondsRealtime(seconds);
        if (audioSource != null && audioSource.isPlaying) audioSource.Stop();
        // Clearing the handle lets Update detect that the limited preview has finished.
        previewLimitCoroutine = null;
    }

    /// <summary>
    /// Builds one image button from an idle/hover sprite pair. The name chooses both the sprites
    /// ("Preview" uses the "play" pair) and the click handler it gets.
    /// </summary>
    void BuildHoverButton(Transform parent, string baseName, int left, int top, int right, int bottom) {
        Sprite idleSp, hoverSp;
        if (baseName == "Preview") {
            idleSp  = LoadBGMShopSprite("play 1");
            hoverSp = LoadBGMShopSprite("play 2");
        } else {
            idleSp  = LoadBGMShopSprite(baseName + " 1");
            hoverSp = LoadBGMShopSprite(baseName + " 2");
        }
        // With no idle sprite, no button is created; for "buy" that leaves buyButtonObj null,
        // which UpdateBuyButtonState allows for.
        if (idleSp == null) {
            Debug.LogWarning("BuyBGMTestLayout: BGM shop sprite not found for '" + baseName + "'");
            return;
        }
        float anchorLeft   = left   / 1024f;
        float anchorRight  = right  / 1024f;
        // Flips y from top-down pixels to bottom-up anchors: buy's rows 420..482 become
        // 0.059..0.180.
        float anchorBottom = (512f - bottom) / 512f;
        float anchorTop    = (512f - top)    / 512f;

        GameObject go = new GameObject(baseName + "Button");
        go.transform.SetParent(parent, false);
        Image img = go.AddComponent<Image>();
        img.sprite = idleSp;
        img.preserveAspect = true;
        img.raycastTarget = true;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(anchorLeft, anchorBottom);
        rt.anchorMax = new Vector2(anchorRight, anchorTop);
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        // Hover
        if (hoverSp != null) {
            EventTrigger et = go.AddComponent<EventTrigger>();
            Image capturedImg = img;
            Sprite capturedHover = hoverSp;
            Sprite capturedIdle = idleSp;
            EventTrigger.Entry onEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            onEnter.callback.AddListener(_ => { capturedImg.sprite = capturedHover; });
            et.triggers.Add(onEnter);
            EventTrigger.Entry onExit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            onExit.callback.AddListener(_ => { capturedImg.sprite = capturedIdle; });
            et.triggers.Add(onExit);
        }

        Button btn = go.AddComponent<Button>();
        btn.transition = Selectable.Transition.None;

        if (baseName == "Preview") {
            btn.onClick.AddListener(OnPreviewClicked);
        } else if (baseName == "cancel") {
            // Cancel stops the preview and hides the detail panel but keeps selectedTrackIndex, so
            // the preview and buy handlers still act on that track.
            btn.onClick.AddListener(() => { StopPreview(); if (rightPanelGroup != null) rightPanelGroup.SetActive(false); });
        } else if (baseName == "buy") {
            // The buy button's object and image are stored so UpdateBuyButtonState can grey it out
            // later.
            buyButtonObj = go;
            buyButtonImage = img;
            btn.onClick.AddListener(OnBuyClicked);
        }
    }

    /// <summary>
    /// Anchors come as min x, min y, max x, max y in content fractions. Text is centred and
    /// unclipped by default, and callers override wrap or alignment afterwards.
    /// </summary>
    Text MakeInfoText(string name, Transform parent, string content, int fontSize, Color color,
            float anchorXMin, float anchorYMin, float anchorXMax, float anchorYMax) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Text txt = go.AddComponent<Text>();
        txt.text = content; txt.font = font; txt.fontSize = fontSize;
        txt.color = color; txt.alignment = TextAnchor.MiddleCenter;
        txt.horizontalOverflow = HorizontalWrapMode.Overflow;
        txt.verticalOverflow = VerticalWrapMode.Overflow;
        txt.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(anchorXMin, anchorYMin);
        rt.anchorMax = new Vector2(anchorXMax, anchorYMax);
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return txt;
    }

    /// <summary>
    /// Puts a full-canvas, aspect-preserving image under the canvas itself rather than ContentRoot,
    /// and only logs if the sprite is missing.
    /// </summary>
    void AddBGLayer(string resourcePath) {
        Sprite sp = Resources.Load<Sprite>(resourcePath);
        if (sp == null) {
            Debug.LogWarning("BuyBGMTestLayout: BG not found '" + resourcePath + "'");
            return;
        }
        GameObject go = new GameObject("Background");
        go.transform.SetParent(canvas.transform, false);
        Image img = go.AddComponent<Image>();
        img.sprite = sp;
        img.preserveAspect = true;
        img.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// The wrapper fills the parent, and the bold cyan text is anchored to the given pixel box,
    /// converted the same way as the buttons.
    /// </summary>
    void AddSignboardText(string text, Transform parent, int left, int top, int right, int bottom) {
        GameObject go = new GameObject("SignboardText_" + text);
        go.transform.SetParent(parent, false);
        RectTransform goRT = go.AddComponent<RectTransform>();
        goRT.anchorMin = Vector2.zero; goRT.anchorMax = Vector2.one;
        goRT.offsetMin = goRT.offsetMax = Vector2.zero;

        float anchorLeft   = left   / 1024f;
        float anchorRight  = right  / 1024f;
        float anchorBottom = (512f - bottom) / 512f;
        float anchorTop    = (512f - top)    / 512f;

        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(go.transform, false);
        Text txt = textObj.AddComponent<Text>();
        txt.text = text;
        txt.font = font;
        txt.fontSize = 18;
        txt.color = new Color(0f, 1f, 1f, 0.88f);
        txt.alignment = TextAnchor.MiddleCenter;
        txt.horizontalOverflow = HorizontalWrapMode.Overflow;
        txt.verticalOverflow = VerticalWrapMode.Overflow;
        txt.fontStyle = FontStyle.Bold;
        txt.raycastTarget = false;

        RectTransform textRT = textObj.GetComponent<RectTransform>();
        textRT.anchorMin = new Vector2(anchorLeft, anchorBottom);
        textRT.anchorMax = new Vector2(anchorRight, anchorTop);
        textRT.offsetMin = textRT.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Adds a full-size layer from ASSET_PATH directly on the canvas.
    /// </summary>
    void AddFullLayer(string assetName) {
        AddFullLayerTo(assetName, canvas.transform);
    }

    /// <summary>
    /// Adds a non-interactive, aspect-preserving image from ASSET_PATH that fills the given parent;
    /// it logs and adds nothing if the sprite is missing.
    /// </summary>
    void AddFullLayerTo(string assetName, Transform parent) {
        Sprite sp = LoadSprite(assetName);
        if (sp == null) {
            Debug.LogWarning("BuyBGMTestLayout: sprite not found for '" + assetName + "'");
            return;
        }
        GameObject go = new GameObject(assetName);
        go.transform.SetParent(parent, false);
        Image img = go.AddComponent<Image>();
        img.sprite = sp;
        img.preserveAspect = true;
        img.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Cuts a sprite out of a shop texture. Known names get their pixel box converted by
    /// PILBBoxToRect, and any other name uses the whole texture. Each call creates a new Sprite
    /// with a centred pivot and 100 pixels per unit.
    /// </summary>
    Sprite LoadBGMShopSprite(string name) {
        Texture2D tex = Resources.Load<Texture2D>(BGM_SHOP_PATH + name);
        if (tex == null) return null;
        Rect cropRect;
        switch (name) {
            case "buy 1":      cropRect = PILBBoxToRect(tex, 548, 420, 726, 482); break;
            case "buy 2":      cropRect = PILBBoxToRect(tex, 547, 420, 727, 482); break;
            case "cancel 1":   cropRect = PILBBoxToRect(tex, 742, 420, 920, 481); break;
            case "cancel 2":   cropRect = PILBBoxToRect(tex, 741, 420, 919, 482); break;
            case "play 1":     cropRect = PILBBoxToRect(tex, 856, 287, 917, 341); break;
            case "play 2":     cropRect = PILBBoxToRect(tex, 857, 287, 917, 341); break;
            case "selec bar":  cropRect = PILBBoxToRect(tex, 93, 292, 468, 331); break;
            case "あり":       cropRect = PILBBoxToRect(tex, 414, 151, 453, 171); break;
            case "なし":       cropRect = PILBBoxToRect(tex, 413, 188, 454, 208); break;
            default:           cropRect = new Rect(0, 0, tex.width, tex.height); break;
        }
        return Sprite.Create(tex, cropRect, new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// Turns a box measured from the top-left corner into Unity's bottom-left texture rect. On a
    /// 512-pixel-high texture, box (548, 420, 726, 482) becomes x 548, y 30, width 178, height 62.
    /// </summary>
    static Rect PILBBoxToRect(Texture2D tex, int left, int top, int right, int bottom) {
        float ux = left;
        float uy = tex.height - bottom;
        float uw = right - left;
        float uh = bottom - top;
        return new Rect(ux, uy, uw, uh);
    }

    /// <summary>
    /// Crops the CD image and places it with the same 580,123,710,261 box, so it lands where it
    /// sits in the full art: anchors x 0.566..0.693, y 0.490..0.760.
    /// </summary>
    void AddFloCDLayer(Transform parent) {
        Texture2D tex = Resources.Load<Texture2D>("ShootingTextures/BGM shop/Flo-CD");
        if (tex == null) return;
        Sprite sp = Sprite.Create(tex,
            PILBBoxToRect(tex, 580, 123, 710, 261), new Vector2(0.5f, 0.5f), 100f);
        GameObject wrapperObj = new GameObject("Flo-CD_Container");
        wrapperObj.transform.SetParent(parent, false);
        RectTransform wrapperRT = wrapperObj.AddComponent<RectTransform>();
        wrapperRT.anchorMin = Vector2.zero; wrapperRT.anchorMax = Vector2.one;
        wrapperRT.offsetMin = wrapperRT.offsetMax = Vector2.zero;

        float anchorLeft   = 580f / 1024f;
        float anchorRight  = 710f / 1024f;
        float anchorBottom = (512f - 261f) / 512f;
        float anchorTop    = (512f - 123f) / 512f;
        GameObject imgObj = new GameObject("Flo-CD");
        imgObj.transform.SetParent(wrapperObj.transform, false);
        Image img = imgObj.AddComponent<Image>();
        img.sprite = sp;
        img.preserveAspect = true;
        img.raycastTarget = false;
        RectTransform imgRT = imgObj.GetComponent<RectTransform>();
        imgRT.anchorMin = new Vector2(anchorLeft, anchorBottom);
        imgRT.anchorMax = new Vector2(anchorRight, anchorTop);
        imgRT.offsetMin = imgRT.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Same as AddFullLayerTo, but the sprite comes from the shop folder and passes through its
    /// crop table.
    /// </summary>
    void AddFullLayerFromBGMShop(string assetName, Transform parent) {
        Sprite sp = LoadBGMShopSprite(assetName);
        if (sp == null) {
            Debug.LogWarning("BuyBGMTestLayout: BGM shop sprite not found for '" + assetName + "'");
            return;
        }
        GameObject go = new GameObject(assetName);
        go.transform.SetParent(parent, false);
        Image img = go.AddComponent<Image>();
        img.sprite = sp;
        img.preserveAspect = true;
        img.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Tries a single sprite first, then the first sub-sprite of a texture split into several, and
    /// returns null if neither exists.
    /// </summary>
    Sprite LoadSprite(string name) {
        Sprite sp = Resources.Load<Sprite>(ASSET_PATH + name);
        if (sp != null) return sp;
        Sprite[] all = Resources.LoadAll<Sprite>(ASSET_PATH + name);
        return all != null && all.Length > 0 ? all[0] : null;
    }
}
