/*
 * Builds the whole magazine gallery screen in code when the scene starts, then drives it from
 * keyboard, mouse wheel and button clicks. Start loads every illustration texture as an item, with
 * a price that rises by name order. It then computes the page count, builds the canvas with nine
 * fixed cells, and fills those cells for the current page; this order matters because RefreshGrid
 * reads the cell arrays that BuildUI fills. A click on an unlocked item opens it full screen, and
 * a click on a locked item opens a purchase popup. Buying spends coins through RewardManager and
 * stores the unlock in PlayerPrefs under UNLOCK_PREFIX plus the texture name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

/// <summary>
/// 매거진 갤러리 UI — Magazine sheet 3 프레임, 3x3 그리드 9셀.
/// </summary>
public class MagazineGalleryUI : MonoBehaviour
{
    // ─── 에셋 경로 ───
    private const string BASE = "ShootingTextures/Magazine sheet/Magazine sheet 3/";
    /// <summary>
    /// Each Texture2D under this Resources folder becomes one gallery item, and its asset name
    /// doubles as the unlock key.
    /// </summary>
    private const string ILLUST_DIR = "ShootingTextures/Illustration";

    // ─── 그리드 셀 좌표 (Figma 1920×1080) ───
    // 열: 왼쪽 경계 / 오른쪽 경계
    private static readonly float[] COL_LEFT  = {  484f,  808f, 1132f };
    /// <summary>
    /// Cell edges are in pixels of a 1920-wide reference layout. Each cell is 302 wide (786 - 484),
    /// and columns start 324 apart, leaving a 22 px gap; BuildUI divides these values by 1920 to
    /// get anchors.
    /// </summary>
    private static readonly float[] COL_RIGHT = {  786f, 1110f, 1434f };
    // 행: 위쪽 경계(Figma y) / 아래쪽 경계(Figma y)
    // Unity 앵커: 상단에서 하단 순서로 배치
    private static readonly float[] ROW_TOP   = {  177f,  417f,  657f };
    /// <summary>
    /// Row edges are measured down from the top of a 1080-high layout. Each row is 224 tall (401 -
    /// 177), and rows start 240 apart; BuildUI flips them to Unity's bottom-up anchors.
    /// </summary>
    private static readonly float[] ROW_BOT   = {  401f,  641f,  881f };

    // ─── 그리드/페이징 ───
    private const int COLS = 3, ROWS = 3, PER_PAGE = COLS * ROWS;

    // ─── 데이터 ───
    public class GalleryItem
    {
        /// <summary>
        /// Holds the texture's asset name, which also forms the PlayerPrefs key suffix for the
        /// unlock flag.
        /// </summary>
        public string name;
        public Sprite thumbnail;
        /// <summary>
        /// LoadGalleryItems assigns the same sprite to both thumbnail and fullImage.
        /// </summary>
        public Sprite fullImage;
        /// <summary>
        /// Set by load order: 2000 for the first sorted texture, plus 1000 for each one after it.
        /// </summary>
        public int price;
        /// <summary>
        /// Read from PlayerPrefs at load; OnBuyClicked is the only place that sets it.
        /// </summary>
        public bool unlocked;
    }

    /// <summary>
    /// Scene loaded when Escape is pressed while neither the popup nor the full-screen view is
    /// open.
    /// </summary>
    [Header("Scene Navigation")]
    public string returnSceneName = "MainMenuScene";

    // ─── 상태 ───
    private List<GalleryItem> items = new List<GalleryItem>();
    /// <summary>
    /// Shown in empty cells; it is null if the Grid texture is missing.
    /// </summary>
    private Sprite gridDefaultSprite;
    /// <summary>
    /// These four arrays are indexed by cell position 0..8 on the page, not by item; the item index
    /// is currentPage * 9 + cell.
    /// </summary>
    private Image[] cellImages = new Image[PER_PAGE];
    private Button[] cellButtons = new Button[PER_PAGE];
    private Text[] cellLockTexts = new Text[PER_PAGE];
    private Text[] cellPriceTexts = new Text[PER_PAGE];
    private GameObject fullscreenPanel;
    private Image fullscreenImage;
    /// <summary>
    /// currentPage is zero-based; totalPages is at least 1.
    /// </summary>
    private int currentPage, totalPages;
    /// <summary>
    /// Kept in step with fullscreenPanel's active state, so Update can route keys without querying
    /// the panel.
    /// </summary>
    private bool isFullscreen;
    /// <summary>
    /// Item index of the picture on screen, -1 before the first one is shown; CloseFullscreen
    /// leaves it unchanged.
    /// </summary>
    private int currentFullscreenIdx = -1;
    private Text goldText;

    // ─── 구매 팝업 ───
    private GameObject purchasePanel;
    private Image purchaseThumbnail;
    private Text purchasePriceText, purchaseCoinText;
    private Button purchaseBuyBtn;
    private Text purchaseBuyBtnText;
    /// <summary>
    /// -1 while the popup is closed; OnBuyClicked ignores any out-of-range value.
    /// </summary>
    private int purchaseTargetIdx = -1;
    /// <summary>
    /// Prefix for PlayerPrefs keys; a stored 1 marks the texture as bought.
    /// </summary>
    private const string UNLOCK_PREFIX = "MagGallery_";

    // ============================================================
    // LIFECYCLE
    // ============================================================
    void Start()
    {
        // Buttons receive no pointer events without an EventSystem, so one is created if the scene
        // has none. Its input module is the Input System one, matching the devices read in Update.
        if (FindObjectOfType<EventSystem>() == null)
        {
            var es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
        }

        LoadGalleryItems();
        // Rounds up, so 10 items give ceil(10 / 9) = 2 pages. Max keeps it at 1 for zero items, so
        // ChangePage always has one valid page.
        totalPages = Mathf.Max(1, Mathf.CeilToInt(items.Count / (float)PER_PAGE));
        // Must run before RefreshGrid, which writes into the cell arrays built here.
        BuildUI();
        RefreshGrid();

        Debug.Log($"[MagazineGalleryUI] Ready. {items.Count} items, {totalPages} pages.");
    }

    // ============================================================
    // INPUT
    // ============================================================
    void Update()
    {
        // Keyboard.current is null when no keyboard is present; the mouse wheel is still handled
        // below.
        var kb = Keyboard.current;
        if (kb != null)
        {
            // Escape closes the topmost layer first: purchase popup, then full-screen view, then
            // the scene. The return keeps a wheel move in the same frame from acting on the state
            // just changed.
            if (kb.escapeKey.wasPressedThisFrame)
            {
                if (purchasePanel != null && purchasePanel.activeSelf)
                    ClosePurchasePopup();
                else if (isFullscreen)
                    CloseFullscreen();
                else
                    GoBack();
                return;
            }

            // Arrow keys page the grid only while no picture is full screen.
            if (!isFullscreen)
            {
                if (kb.leftArrowKey.wasPressedThisFrame)
                    ChangePage(-1);
                else if (kb.rightArrowKey.wasPressedThisFrame)
                    ChangePage(+1);
            }
        }

        // 마우스 스크롤
        var mouse = Mouse.current;
        if (mouse == null) return;
        float scroll = mouse.scroll.ReadValue().y;
        // Small wheel readings below 0.1 are treated as no scroll.
        if (Mathf.Abs(scroll) < 0.1f) return;
        // Scrolling up (positive y) goes to the previous item or page. ShowFullscreen ignores
        // out-of-range or locked indices, so the wheel stops at the ends and stops at a locked
        // neighbour instead of skipping it.
        if (isFullscreen)
            ShowFullscreen(scroll > 0 ? currentFullscreenIdx - 1 : currentFullscreenIdx + 1);
        else
            ChangePage(scroll > 0 ? -1 : +1);
    }

    // ============================================================
    // 아이템 로드
    // ============================================================
    void LoadGalleryItems()
    {
        items.Clear();
        // The array is sorted by name so each item's index, and hence its price, stays the same
        // between runs. Ordinal comparison puts uppercase before lowercase and "10" before "2".
        Texture2D[] illustrations = Resources.LoadAll<Texture2D>(ILLUST_DIR);
        System.Array.Sort(illustrations, (a, b) =>
            string.Compare(a.name, b.name, System.StringComparison.Ordinal));

        for (int i = 0; i < illustrations.Length; i++)
        {
            Texture2D tex = illustrations[i];
            // Wraps the whole texture in one sprite with a centred pivot and 100 pixels per unit.
            Sprite spr = Sprite.Create(tex,
                new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), 100f);
            // Example: the fourth texture in sorted order (i = 3) costs 2000 + 3 * 1000 = 5000.
            int price = 2000 + i * 1000;
            // A missing key reads as 0, so an item counts as bought only if exactly 1 was stored.
            bool unlocked = PlayerPrefs.GetInt(UNLOCK_PREFIX + tex.name, 0) == 1;
            items.Add(new GalleryItem { name = tex.name,
                thumbnail = spr, fullImage = spr, price = price, unlocked = unlocked });
        }
    }

    // ============================================================
    // UI 빌드
    // ============================================================
    void BuildUI()
    {
        // ─── Canvas ───
        GameObject canvasObj = new GameObject("GalleryCanvas");
        // Passing false keeps the canvas's local transform instead of preserving its world
        // position.
        canvasObj.transform.SetParent(transform, false);
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Draws above overlay canvases with a lower sorting order.
        canvas.sortingOrder = 50;

        CanvasScaler cs = canvasObj.AddComponent<CanvasScaler>();
        cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        cs.referenceResolution = new Vector2(1920f, 1080f);
        // 0.5 blends width and height matching, so the layout scales between the two when the
        // aspect differs from 16:9.
        cs.matchWidthOrHeight = 0.5f;
        canvasObj.AddComponent<GraphicRaycaster>();

        // ─── 배경 ───
        GameObject bgObj = new GameObject("BG");
        bgObj.transform.SetParent(canvasObj.transform, false);
        bgObj.AddComponent<Image>().color = Color.black;
        SetAnchors(bgObj, Vector2.zero, Vector2.one);

        // ─── 프레임 (Magazine sheet 3) ───
        GameObject frameObj = new GameObject("Frame");
        frameObj.transform.SetParent(canvasObj.transform, false);
        var frameImg = frameObj.AddComponent<Image>();
        // The frame covers the screen with its aspect kept. With raycastTarget off, it never takes
        // pointer hits.
        frameImg.sprite = LoadFullSprite(BASE + "Magazine sheet 3");
        frameImg.preserveAspect = true;
        frameImg.raycastTarget = false;
        SetAnchors(frameObj, Vector2.zero, Vector2.one);

        // ─── Grid 배경 스프라이트 ───
        gridDefaultSprite = LoadSlicedSprite(BASE + "Grid",
            new Rect(477f, 674f, 317f, 234f));

        // ─── 그리드 셀 9개 ───
        for (int row = 0; row < ROWS; row++)
        {
            for (int col = 0; col < COLS; col++)
            {
                // Unity 앵커 계산 (Y 반전)
                float aMinY = (1080f - ROW_BOT[row]) / 1080f;  // Figma bottom → unity bottom
                // Unity anchors count up from the bottom, so the flip uses 1080 minus each edge.
                // Row 0 (177..401) gives anchors 679/1080 ≈ 0.629 to 903/1080 ≈ 0.836.
                float aMaxY = (1080f - ROW_TOP[row]) / 1080f;  // Figma top    → unity top
                float aMinX = COL_LEFT[col]    / 1920f;
                float aMaxX = COL_RIGHT[col]   / 1920f;
                Vector2 aMin = new Vector2(aMinX, aMinY);
                Vector2 aMax = new Vector2(aMaxX, aMaxY);

                // Row-major order: row 1, column 2 gives cell 5.
                int idx = row * COLS + col;
                GameObject cellObj = new GameObject($"Cell_{row}_{col}");
                cellObj.transform.SetParent(canvasObj.transform, false);

                Image cellImg = cellObj.AddComponent<Image>();
                cellImg.sprite = gridDefaultSprite;
                // Keeps each thumbnail's aspect ratio inside the fixed cell box.
                cellImg.preserveAspect = true;
                cellImg.raycastTarget = true;
                cellImages[idx] = cellImg;
                SetAnchors(cellObj, aMin, aMax);

                Button btn = cellObj.AddComponent<Button>();
                btn.transition = Selectable.Transition.ColorTint;
                var colors = btn.colors;
                colors.normalColor      = Color.white;
                // Grey tints multiply the cell image, darkening it on hover and press.
                colors.highlightedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
                colors.pressedColor     = new Color(0.70f, 0.70f, 0.70f, 1f);
                colors.selectedColor    = Color.white;
                btn.colors = colors;
                btn.targetGraphic = cellImg;
                cellButtons[idx] = btn;

                // The lambda passes the cell position; OnCellClicked adds the page offset.
                int capturedIdx = idx;
                btn.onClick.AddListener(() => OnCellClicked(capturedIdx));

                // LOCKED 텍스트
                GameObject lockObj = new GameObject("LockText");
                lockObj.transform.SetParent(cellObj.transform, false);
                Text lockText = lockObj.AddComponent<Text>();
                lockText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                lockText.fontSize = 24;
                lockText.fontStyle = FontStyle.Bold;
                lockText.color = new Color(0.8f, 0.2f, 0.2f, 1f);
                lockText.alignment = TextAnchor.MiddleCenter;
                lockText.text = "LOCKED";
                lockText.raycastTarget = false;
                // LOCKED fills 40%–70% of the cell height; the price band below takes 10%–40%.
                SetAnchors(lockObj, new Vector2(0, 0.4f), new Vector2(1, 0.7f));
                cellLockTexts[idx] = lockText;

                // 가격 텍스트
                GameObject priceObj = new GameObject("PriceText");
                priceObj.transform.SetParent(cellObj.transform, false);
                Text priceText = priceObj.AddComponent<Text>();
                priceText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                priceText.fontSize = 18;
                priceText.fontStyle = FontStyle.Bold;
                priceText.color = new Color(1f, 0.85f, 0.2f, 1f);
                priceText.alignment = TextAnchor.MiddleCenter;
                priceText.raycastTarget = false;
                SetAnchors(priceObj, new Vector2(0, 0.1f), new Vector2(1, 0.4f));
                cellPriceTexts[idx] = priceText;
            }
        }

        // ─── PREV 버튼 ───
        Rect prevSliceRect = new Rect(633f, 46f, 301f, 110f);
        // Idle and hover use the same source rect, so swapping them on hover does not shift or
        // resize the image.
        Sprite prevIdle  = LoadSlicedSprite(BASE + "PREV 1", prevSliceRect);
        Sprite prevHover = LoadSlicedSprite(BASE + "PREV 2", prevSliceRect);
        // These Y anchors are divided by 1080 without the flip used for the grid, so the button
        // sits 46 to 156 reference pixels above the bottom edge.
        MakeNavButton(canvasObj.transform, "PREV", prevIdle, prevHover,
            new Vector2(633f/1920f, 46f/1080f),
            new Vector2(934f/1920f, 156f/1080f),
            () => ChangePage(-1));

        // ─── NEXT 버튼 ───
        Rect nextSliceRect = new Rect(1010f, 45f, 301f, 111f);
        Sprite nextIdle  = LoadSlicedSprite(BASE + "next 1", nextSliceRect);
        Sprite nextHover = LoadSlicedSprite(BASE + "next 2", nextSliceRect);
        MakeNavButton(canvasObj.transform, "NEXT", nextIdle, nextHover,
            new Vector2(1010f/1920f, 45f/1080f),
            new Vector2(1311f/1920f, 156f/1080f),
            () => ChangePage(+1));

        // ─── 골드 (상단) ───
        GameObject goldObj = new GameObject("GoldDisplay");
        goldObj.transform.SetParent(canvasObj.transform, false);
        goldText = goldObj.AddComponent<Text>();
        goldText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        goldText.fontSize = 28;
        goldText.fontStyle = FontStyle.Bold;
        goldText.color = new Color(1f, 0.85f, 0.2f, 1f);
        goldText.alignment = TextAnchor.MiddleCenter;
        goldText.raycastTarget = false;
        // Flipped like the grid: Figma y 49..132 becomes anchors of about 0.878 to 0.955.
        SetAnchors(goldObj,
            new Vector2(1059f/1920f, 1f - 132f/1080f),
            new Vector2(1455f/1920f, 1f -  49f/1080f));
        // Safe here because goldText has just been assigned; before that, RefreshGoldDisplay
        // returns early.
        RefreshGoldDisplay();

        // ─── 전체화면 패널 ───
        fullscreenPanel = new GameObject("FullscreenPanel");
        fullscreenPanel.transform.SetParent(canvasObj.transform, false);
        SetAnchors(fullscreenPanel, Vector2.zero, Vector2.one);

        GameObject fsBg = new GameObject("FS_BG");
        fsBg.transform.SetParent(fullscreenPanel.transform, false);
        Image fsBgImg = fsBg.AddComponent<Image>();
        fsBgImg.color = new Color(0, 0, 0, 0.9f);
        fsBgImg.raycastTarget = true;
        SetAnchors(fsBg, Vector2.zero, Vector2.one);
        // The dark backdrop acts as a button, so a click anywhere on the full-screen view closes
        // it.
        Button fsBtn = fsBg.AddComponent<Button>();
        fsBtn.transition = Selectable.Transition.None;
        fsBtn.onClick.AddListener(CloseFullscreen);

        GameObject fsImgObj = new GameObject("FS_Image");
        fsImgObj.transform.SetParent(fullscreenPanel.transform, false);
        fullscreenImage = fsImgObj.AddComponent<Image>();
        fullscreenImage.preserveAspect = true;
        // The picture takes no hits, so clicks on it reach the backdrop's close button.
        fullscreenImage.raycastTarget = false;
        SetAnchors(fsImgObj, Vector2.zero, Vector2.one);

        // Hidden until ShowFullscreen. The purchase popup is built after this, becoming the
        // canvas's last child, so it draws over the grid and this panel.
        fullscreenPanel.SetActive(false);

        // ─── 구매 팝업 ───
        BuildPurchasePopup(canvasObj.transform);
    }

    // ============================================================
    // 그리드 갱신
    // ============================================================
    void RefreshGrid()
    {
        int startIdx = currentPage * PER_PAGE;
        for (int i = 0; i < PER_PAGE; i++)
        {
            int itemIdx = startIdx + i;
            // Example with 10 items on page 1: startIdx is 9, cell 0 shows item 9, and cells 1–8
            // take the empty branch.
            if (itemIdx < items.Count)
            {
                var item = items[itemIdx];
                cellButtons[i].interactable = true;
                cellImages[i].sprite = item.thumbnail;
                // A locked picture shows as a black silhouette with its price.
                cellImages[i].color = item.unlocked ? Color.white : Color.black;  // 구조물 색상
                cellLockTexts[i].gameObject.SetActive(!item.unlocked);
                // N0 adds group separators, so 12000 shows as "12,000G" in cultures that use
                // commas.
                cellPriceTexts[i].text = $"{item.price:N0}G";
                cellPriceTexts[i].gameObject.SetActive(!item.unlocked);
            }
            else
            {
                // Color is reset to white because a locked item on another page may have left this
                // cell black.
                cellImages[i].sprite = gridDefaultSprite;
                cellImages[i].color = Color.white;
                cellButtons[i].interactable = false;
                cellLockTexts[i].gameObject.SetActive(false);
                cellPriceTexts[i].gameObject.SetActive(false);
            }
        }
    }

    // ============================================================
    // 셀 클릭
    // ============================================================
    void OnCellClicked(int cellIndex)
    {
        // Converts the cell position to an item index. The bounds check covers empty cells even
        // though they are already non-interactable.
        int itemIdx = currentPage * PER_PAGE + cellIndex;
        if (itemIdx >= items.Count) return;

        if (items[itemIdx].unlocked)
            ShowFullscreen(itemIdx);
        else
            ShowPurchasePopup(itemIdx);
    }

    // ============================================================
    // 전체화면
    // ============================================================
    void ShowFullscreen(int itemIdx)
    {
        if (itemIdx < 0 || itemIdx >= items.Count) return;
        // Locked items never open full screen, whether from a click or the wheel.
        if (!items[itemIdx].unlocked) return;
        currentFullscreenIdx = itemIdx;
        fullscreenImage.sprite = items[itemIdx].fullImage;
        fullscreenImage.color = Color.white;
        fullscreenImage.preserveAspect = true;
        fullscreenPanel.SetActive(true);
        isFullscreen = true;
    }

    void CloseFullscreen()
    {
        fullscreenPanel.SetActive(false);
        isFullscreen = false;
    }

    // ============================================================
    // 페이지 전환
    // ============================================================
    void ChangePage(int delta)
    {
        int newPage = currentPage + delta;
        // Moves outside 0..totalPages-1 do nothing, with no wraparound: on page 1 of 2, +1 gives 2
        // and returns.
        if (newPage < 0 || newPage >= totalPages) return;
        currentPage = newPage;
        RefreshGrid();
    }

    void GoBack()
    {
        // The named scene must be included in the build for LoadScene to find it.
        SceneManager.LoadScene(returnSceneName);
    }

    // ============================================================
    // 네비 버튼
    // ============================================================
    void MakeNavButton(Transform parent, string name,
        Sprite idle, Sprite hover,
        Vector2 aMin, Vector2 aMax, UnityAction onClick)
    {
        GameObject btnObj = new GameObject("Btn_" + name);
        btnObj.transform.SetParent(parent, false);
        var img = btnObj.AddComponent<Image>();
        img.sprite = idle;
        img.preserveAspect = false;
        img.raycastTarget = true;
        SetAnchors(btnObj, aMin, aMax);

        var btn = btnObj.AddComponent<Button>();
        // No built-in transition; the EventTrigger entries below swap the sprite on hover instead.
        btn.transition = Selectable.Transition.None;
        btn.targetGraphic = img;
        btn.onClick.AddListener(onClick);

        var trigger = btnObj.AddComponent<EventTrigger>();
        var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        // Each lambda captures this button's own img and sprites, so every nav button swaps only
        // itself.
        enter.callback.AddListener(_ => { img.sprite = hover; });
        trigger.triggers.Add(enter);

        var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        exit.callback.AddListener(_ => { img.sprite = idle; });
        trigger.triggers.Add(exit);
    }

    // ============================================================
    // 스프라이트 로더
    // ============================================================
    Sprite LoadSlicedSprite(string path, Rect sliceRect)
    {
        Texture2D tex = Resources.Load<Texture2D>(path);
        // A missing texture yields a null sprite plus a warning; an Image with no sprite draws as
        // a plain coloured rectangle.
        if (tex == null) { Debug.LogWarning("[MagazineGalleryUI] Missing: " + path); return null; }
        // sliceRect is in texture pixels with its origin at the texture's bottom-left.
        return Sprite.Create(tex, sliceRect, new Vector2(0.5f, 0.5f), 100f);
    }

    Sprite LoadFullSprite(string path)
    {
        Texture2D tex = Resources.Load<Texture2D>(path);
        if (tex == null) { Debug.LogWarning("[MagazineGalleryUI] Missing: " + path); return null; }
        return Sprite.Create(tex,
            new Rect(0, 0, tex.width, tex.height),
            new Vector2(0.5f, 0.5f), 100f);
    }

    // ============================================================
    // 구매 팝업
    // ============================================================
    void BuildPurchasePopup(Transform parent)
    {
        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        purchasePanel = new GameObject("PurchasePanel");
        purchasePanel.transform.SetParent(parent, false);
        SetAnchors(purchasePanel, Vector2.zero, Vector2.one);

        GameObject dimmer = new GameObject("Dimmer");
        dimmer.transform.SetParent(purchasePanel.transform, false);
        Image dimImg = dimmer.AddComponent<Image>();
        dimImg.color = new Color(0, 0, 0, 0.75f);
        dimImg.raycastTarget = true;
        SetAnchors(dimmer, Vector2.zero, Vector2.one);
        // The dimmer covers the screen behind the box, so a click outside the box closes the
        // popup.
        Button dimBtn = dimmer.AddComponent<Button>();
        dimBtn.transition = Selectable.Transition.None;
        dimBtn.onClick.AddListener(ClosePurchasePopup);

        GameObject popup = new GameObject("PopupBox");
        popup.transform.SetParent(purchasePanel.transform, false);
        Image popupBg = popup.AddComponent<Image>();
        popupBg.color = new Color(0.12f, 0.10f, 0.18f, 0.95f);
        // The box takes hits itself, so clicks inside it do not reach the dimmer's close button.
        popupBg.raycastTarget = true;
        var popupRect = popup.GetComponent<RectTransform>();
        popupRect.anchorMin = new Vector2(0.5f, 0.5f);
        popupRect.anchorMax = new Vector2(0.5f, 0.5f);
        popupRect.pivot = new Vector2(0.5f, 0.5f);
        // A fixed 400×350 box in reference pixels, centred on the screen.
        popupRect.sizeDelta = new Vector2(400, 350);

        GameObject thumbObj = new GameObject("Thumbnail");
        thumbObj.transform.SetParent(popup.transform, false);
        purchaseThumbnail = thumbObj.AddComponent<Image>();
        purchaseThumbnail.preserveAspect = true;
        var thumbRect = thumbObj.GetComponent<RectTransform>();
        thumbRect.anchorMin = new Vector2(0.5f, 1f);
        thumbRect.anchorMax = new Vector2(0.5f, 1f);
        thumbRect.pivot = new Vector2(0.5f, 1f);
        thumbRect.anchoredPosition = new Vector2(0, -15f);
        thumbRect.sizeDelta = new Vector2(180, 150);

        GameObject priceObj = new GameObject("Price");
        priceObj.transform.SetParent(popup.transform, false);
        purchasePriceText = priceObj.AddComponent<Text>();
        purchasePriceText.font = font;
        purchasePriceText.fontSize = 26;
        purchasePriceText.fontStyle = FontStyle.Bold;
        purchasePriceText.color = new Color(1f, 0.85f, 0.2f, 1f);
        purchasePriceText.alignment = TextAnchor.MiddleCenter;
        purchasePriceText.raycastTarget = false;
        var pRect = priceObj.GetComponent<RectTransform>();
        pRect.anchorMin = new Vector2(0f, 0.25f);
        pRect.anchorMax = new Vector2(1f, 0.35f);
        // Zero offsets make the text fill its anchor band exactly.
        pRect.offsetMin = pRect.offsetMax = Vector2.zero;

        GameObject coinObj = new GameObject("YourCoins");
        coinObj.transform.SetParent(popup.transform, false);
        purchaseCoinText = coinObj.AddComponent<Text>();
        purchaseCoinText.font = font;
        purchaseCoinText.fontSize = 18;
        purchaseCoinText.color = new Color(0.7f, 0.7f, 0.7f, 1f);
        purchaseCoinText.alignment = TextAnchor.MiddleCenter;
        purchaseCoinText.raycastTarget = false;
        var cRect = coinObj.GetComponent<RectTransform>();
        cRect.anchorMin = new Vector2(0f, 0.17f);
        cRect.anchorMax = new Vector2(1f, 0.25f);
        cRect.offsetMin = cRect.offsetMax = Vector2.zero;

        GameObject buyObj = new GameObject("BuyButton");
        buyObj.transform.SetParent(popup.transform, false);
        Image buyImg = buyObj.AddComponent<Image>();
        buyImg.color = new Color(0.2f, 0.6f, 0.3f, 1f);
        buyImg.raycastTarget = true;
        var buyRect = buyObj.GetComponent<RectTransform>();
        buyRect.anchorMin = new Vector2(0.15f, 0.03f);
        buyRect.anchorMax = new Vector2(0.85f, 0.15f);
        buyRect.offsetMin = buyRect.offsetMax = Vector2.zero;

        purchaseBuyBtn = buyObj.AddComponent<Button>();
        purchaseBuyBtn.targetGraphic = buyImg;
        purchaseBuyBtn.onClick.AddListener(OnBuyClicked);
        var buyColors = purchaseBuyBtn.colors;
        buyColors.highlightedColor = new Color(0.25f, 0.7f, 0.35f, 1f);
        buyColors.pressedColor     = new Color(0.15f, 0.5f, 0.2f, 1f);
        // Grey shows when ShowPurchasePopup disables the button for lack of gold.
        buyColors.disabledColor    = new Color(0.3f, 0.3f, 0.3f, 1f);
        purchaseBuyBtn.colors = buyColors;

        GameObject buyTextObj = new GameObject("BuyText");
        buyTextObj.transform.SetParent(buyObj.transform, false);
        purchaseBuyBtnText = buyTextObj.AddComponent<Text>();
        purchaseBuyBtnText.font = font;
        purchaseBuyBtnText.fontSize = 22;
        purchaseBuyBtnText.fontStyle = FontStyle.Bold;
        purchaseBuyBtnText.color = Color.white;
        purchaseBuyBtnText.alignment = TextAnchor.MiddleCenter;
        purchaseBuyBtnText.raycastTarget = false;
        SetAnchors(buyTextObj, Vector2.zero, Vector2.one);

        purchasePanel.SetActive(false);
    }

    void ShowPurchasePopup(int itemIdx)
    {
        if (itemIdx < 0 || itemIdx >= items.Count) return;
        var item = items[itemIdx];
        purchaseTargetIdx = itemIdx;

        // The thumbnail is a black rectangle with no sprite rather than the picture itself. With
        // aspect preservation off, it fills the whole 180×150 box.
        purchaseThumbnail.sprite = null;
        purchaseThumbnail.color  = Color.black;
        purchaseThumbnail.preserveAspect = false;

        purchasePriceText.text = $"{item.price:N0}G";

        // Without a RewardManager, gold reads as 0, so the buy button is disabled for every price.
        int curCoins = RewardManager.Instance != null ? RewardManager.Instance.GetCoins() : 0;
        purchaseCoinText.text = $"Your gold: {curCoins:N0}G";

        // Affordability is judged once, when the popup opens; OnBuyClicked relies on SpendCoins's
        // result rather than this flag.
        bool canPay = curCoins >= item.price;
        purchaseBuyBtn.interactable = canPay;
        purchaseBuyBtnText.text = canPay ? "BUY" : "NOT ENOUGH GOLD";

        purchasePanel.SetActive(true);
    }

    void ClosePurchasePopup()
    {
        purchasePanel.SetActive(false);
        purchaseTargetIdx = -1;
    }

    void OnBuyClicked()
    {
        if (purchaseTargetIdx < 0 || purchaseTargetIdx >= items.Count || RewardManager.Instance == null) return;
        var item = items[purchaseTargetIdx];
        // If SpendCoins returns false, nothing changes and the popup stays open.
        if (!RewardManager.Instance.SpendCoins(item.price)) return;
        item.unlocked = true;
        PlayerPrefs.SetInt(UNLOCK_PREFIX + item.name, 1);
        // Save writes the unlock out immediately instead of waiting for the application to quit.
        PlayerPrefs.Save();
        ClosePurchasePopup();
        // Redraws the grid so the bought item loses its silhouette and LOCKED label.
        RefreshGrid();
        RefreshGoldDisplay();
    }

    void RefreshGoldDisplay()
    {
        // Null until BuildUI creates the text.
        if (goldText == null) return;
        int gold = RewardManager.Instance != null ? RewardManager.Instance.GetCoins() : 0;
        goldText.text = $"{gold:N0}G";
    }

    // ============================================================
    // 유틸
    // ============================================================
    static void SetAnchors(GameObject go, Vector2 min, Vector2 max)
    {
        var rect = go.GetComponent<RectTransform>();
        // Objects with an Image already have a RectTransform; bare panels such as fullscreenPanel
        // get one added here.
        if (rect == null) rect = go.AddComponent<RectTransform>();
        rect.anchorMin = min;
        rect.anchorMax = max;
        // Zero offsets make the rect match its anchor box exactly, so all sizing comes from
        // anchors.
        rect.offsetMin = rect.offsetMax = Vector2.zero;
    }
}
