/*
 * Drives a full-screen overlay shop that lists audio tracks as cassette cards on a paged grid and
 * shows one track's details with a timed preview. OpenShop hides the upgrade panel, activates the
 * canvas and shows page 0. Card clicks pass a global track index to ShowDetail, which records
 * selectedIndex for the preview and the detail arrows. CloseShop reverses the open steps. Playback
 * goes through BGMManager, while a coroutine here only counts elapsed time for the label;
 * ownership comes from PlayerPrefs per resource path and coins from RewardManager. Editor
 * context-menu commands fill the track list from Resources and build the whole UI hierarchy in
 * code, assigning the serialized references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// BGM Shop: full-screen grid of cassette tapes plus a detail panel with
/// track name, artist, album, and a 10-second preview button.
/// Open/close from UpgradeShopUI via BGMShopUI.Instance.OpenShop().
/// </summary>
public class BGMShopUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. A second instance destroys its own GameObject, so this keeps pointing at the
    /// first one registered.
    /// </summary>
    public static BGMShopUI Instance { get; private set; }

    private const bool PURCHASE_DISABLED = true;

    // ------------------------------------------------------------ data model

    [System.Serializable]
    public class BGMTrackEntry
    {
        public string trackName;
        public string artist;
        public string album;
        /// <summary>Resource path relative to Resources/.</summary>
        public string resourcePath;
        public Sprite cassetteSprite; // optional override; null = use default tape sprite
        /// <summary>
        /// A price of 0 makes IsOwned true with no stored flag. AutoLoadBGM2Tracks gives every
        /// generated entry 3000.
        /// </summary>
        public int price;

        /// <summary>
        /// Ownership is keyed by resource path, so two entries sharing a path also share ownership.
        /// </summary>
        public bool IsOwned()
        {
            // Only a stored value of exactly 1 counts as bought. A missing key reads as 0 and any
            // other value also means not owned.
            return price == 0 || PlayerPrefs.GetInt("BGMOwned_" + resourcePath, 0) == 1;
        }
    }

    /// <summary>
    /// One grid slot's UI pieces. The index of a card in the cards array is its slot within a page,
    /// so on page p slot i shows track p × cards.Length + i.
    /// </summary>
    [System.Serializable]
    public class BGMCardRef
    {
        public Image cassetteImage;
        public Text  trackNameText;
        public Text  priceText;   // price label (cleared)
        /// <summary>
        /// Its listener is added once in WireButtons and captures the slot number rather than a
        /// track.
        /// </summary>
        public Button button;
    }

    // ------------------------------------------------------------ inspector

    [Header("Canvas Root")]
    [SerializeField] private Canvas shopCanvas;          // whole overlay canvas

    [Header("Views")]
    [SerializeField] private GameObject gridView;        // the grid page
    [SerializeField] private GameObject detailView;      // the detail page

    /// <summary>
    /// BuildBGMShop fills these four images with a dim overlay and a background for each view.
    /// Runtime code only shows or hides them through their parent view.
    /// </summary>
    [Header("Backgrounds  (Sprite can be swapped in Inspector)")]
    [SerializeField] private Image      gridDimImage;
    [SerializeField] private Image      gridBGImage;
    [SerializeField] private Image      detailDimImage;
    [SerializeField] private Image      detailBGImage;

    [Header("Grid Refs")]
    [SerializeField] private Text       coinTextGrid;
    [SerializeField] private Button     closeButton;
    [SerializeField] private Button     prevPageButton;
    [SerializeField] private Button     nextPageButton;
    [SerializeField] private Text       pageIndicatorText;
    /// <summary>
    /// BuildBGMShop sizes this to rowStartCenters.Length × slotsPerRow, so the defaults of 3 rows ×
    /// 2 slots give 6 tracks per page.
    /// </summary>
    [SerializeField] private BGMCardRef[] cards;         // cards per page = length

    [Header("Detail Refs")]
    [SerializeField] private Image      detailCassetteImage;
    [SerializeField] private Text       detailTrackName;
    [SerializeField] private Text       detailArtist;
    [SerializeField] private Text       detailAlbum;
    [SerializeField] private Button     previewButton;   // play
    [SerializeField] private Button     pauseButton;     // stop
    [SerializeField] private Text       timestampText;   // "0:07 / 0:10"
    [SerializeField] private Button     actionButton;    // BUY button (hidden)
    [SerializeField] private Text       actionButtonText;
    [SerializeField] private Button     backButton;
    [SerializeField] private Button     detailPrevButton;
    [SerializeField] private Button     detailNextButton;
    [SerializeField] private Text       coinTextDetail;
    [SerializeField] private Text       ownedLabel;      // shown when already owned

    // ------------------------------------------------------------ inspector — track data

    [Header("Track Data  (Enter directly in Inspector)")]
    [SerializeField] private BGMTrackEntry[] tracks;

    // ------------------------------------------------------------ runtime state

    private int currentPage = 0;
    /// <summary>
    /// Handle of the running timestamp counter, or null. StopTimestamp clears it, so StartTimestamp
    /// never leaves two counters writing the label.
    /// </summary>
    private Coroutine timestampCoroutine;

    /// <summary>True while the shop canvas is visible.</summary>
    public bool IsOpen => shopCanvas != null && shopCanvas.gameObject.activeSelf;

    // ------------------------------------------------------------ lifecycle

    private void Awake()
    {
        // If another instance has already registered, this one destroys its whole GameObject and
        // returns before claiming Instance.
        if (Instance != null && Instance != this)
        { Destroy(gameObject); return; }
        Instance = this;
        // Falls back to a Canvas on the same GameObject when none was assigned. While shopCanvas
        // stays null, IsOpen is false and OpenShop and CloseShop return at once.
        if (shopCanvas == null)
            shopCanvas = GetComponent<Canvas>();
    }


    private void Start()
    {
        // Hiding the canvas here makes the shop start closed even if the canvas was left active in
        // the scene.
        if (shopCanvas != null)
            shopCanvas.gameObject.SetActive(false);

        // Listeners are added only once, here. Calling WireButtons a second time would add
        // duplicates, and each click would then run its handler twice.
        WireButtons();
    }

    private void Update()
    {
        // Escape is ignored while the canvas is hidden.
        if (!IsOpen) return;
        // Reads the Input System keyboard directly. When no keyboard device is present, kb is null
        // and nothing happens.
        var kb = UnityEngine.InputSystem.Keyboard.current;
        if (kb == null || !kb.escapeKey.wasPressedThisFrame) return;

        // Escape steps back one level: from detail to grid, and from grid to closed.
        UISound.PlayClick();
        // If detail view is open, go back to grid; otherwise close the shop.
        if (detailView != null && detailView.activeSelf)
            ShowGrid();
        else
            CloseShop();
    }

    // --- BGM shop: get owned tracks for use by other systems
    public BGMTrackEntry[] GetOwnedTracks()
    {
        // With no track array, an empty array is returned rather than null.
        if (tracks == null) return new BGMTrackEntry[0];
        var owned = new System.Collections.Generic.List<BGMTrackEntry>();
        // Null entries are skipped, and the result keeps inspector order in a new array on each
        // call.
        foreach (var t in tracks) if (t != null && t.IsOwned()) owned.Add(t);
        return owned.ToArray();
    }

    // --- BGM shop: open / close

    public void OpenShop()
    {
        // Without a canvas the shop cannot open, and nothing else changes, not even the upgrade
        // panel.
        if (shopCanvas == null) return;
        // Hides the upgrade panel first; CloseShop shows it again.
        UpgradeShopUI.Instance?.SetPanelActive(false);
        shopCanvas.gameObject.SetActive(true);
        // Always reopens at the first page, whatever page was showing when the shop closed.
        currentPage = 0;
        tapeIndexCache.Clear();
        // ShowGrid also stops any leftover preview and counter before filling the cards.
        ShowGrid();
        RefreshCoin();
        // Stop context BGM while the BGM Shop is open
        BGMManager.Instance?.StopContextBGM();
    }

    public void CloseShop()
    {
        if (shopCanvas == null) return;
        // The counter and the preview are both stopped before hiding, so neither keeps running
        // once the upgrade screen is back.
        StopTimestamp();
        BGMManager.Instance?.StopPreview();
        shopCanvas.gameObject.SetActive(false);
        // Restores the upgrade panel hidden by OpenShop, then restarts the context track that
        // OpenShop stopped.
        UpgradeShopUI.Instance?.SetPanelActive(true);
        // Resume upgrade center BGM
        BGMManager.Instance?.PlayContextBGM("Sounds/BGM2/アップグレードセンター");
    }

    // --- BGM shop: grid view

    private void ShowGrid()
    {
        // Leaving the detail view always ends any preview, so the grid is always shown silent.
        StopTimestamp();
        BGMManager.Instance?.StopPreview();

        // Only one of the two views is active at a time; these lines set them to opposite states.
        if (gridView)   gridView.SetActive(true);
        if (detailView) detailView.SetActive(false);

        RefreshGrid();
    }

    private void RefreshGrid()
    {
        // If either array is missing, nothing is refreshed, and the page buttons and label keep
        // their last state.
        if (cards == null || tracks == null) return;

        int cardsPerPage = cards.Length;
        int startIdx     = currentPage * cardsPerPage;
        // Ceiling division. For example, 7 tracks and 6 cards give (7 + 5) / 6 = 2 pages. An empty
        // list still reports one page, so the next button stays disabled.
        int totalPages   = tracks.Length == 0 ? 1 : (tracks.Length + cardsPerPage - 1) / cardsPerPage;

        for (int i = 0; i < cards.Length; i++)
        {
            var card = cards[i];
            if (card == null) continue;

            // With 6 cards, slot 2 on page 1 maps to track 1 × 6 + 2 = 8.
            int trackIdx = startIdx + i;
            bool hasTrack = trackIdx < tracks.Length;

            // Slots past the last track hide their cassette object, and with it every child of
            // that object, so the last page can show fewer tapes.
            if (card.cassetteImage != null)
                card.cassetteImage.gameObject.SetActive(hasTrack);

            if (!hasTrack) continue;

            var track   = tracks[trackIdx];
            bool owned  = track.IsOwned();
            bool afford = RewardManager.Instance != null
                          && RewardManager.Instance.GetCoins() >= track.price;

            // A per-track sprite wins. Otherwise the shared tape sprite from PickTapeSprite is
            // used, which is null if that asset failed to load.
            if (card.cassetteImage != null)
                card.cassetteImage.sprite = track.cassetteSprite != null
                    ? track.cassetteSprite
                    : PickTapeSprite(track.resourcePath);

            if (card.trackNameText != null)
            {
                card.trackNameText.text = track.trackName;
                // The null-conditional call skips labels that have no ScrollingText component.
                card.trackNameText.GetComponent<ScrollingText>()?.ResetScroll();
            }

            if (card.priceText != null)
                // New slot design has no price label — cassette images speak for themselves
                card.priceText.text = "";
        }

        // The page buttons are only greyed out here. Their click handlers do not clamp currentPage
        // themselves, so this state is what keeps the page in range.
        if (prevPageButton != null) prevPageButton.interactable = currentPage > 0;
        if (nextPageButton != null) nextPageButton.interactable = currentPage < totalPages - 1;
        // The indicator is blank when there is only one page. For example, the second of two pages
        // shows "2 / 2".
        if (pageIndicatorText != null)
            pageIndicatorText.text = totalPages > 1 ? $"{currentPage + 1} / {totalPages}" : "";

        RefreshCoin();
    }

    // --- BGM shop: detail view

    private void ShowDetail(int index)
    {
        // An index out of range, or a missing track list, leaves the current view untouched.
        if (index < 0 || tracks == null || index >= tracks.Length) return;
        // selectedIndex is a global track index, not a slot number, so the preview and the detail
        // arrows work across pages.
        selectedIndex = index;

        if (gridView)   gridView.SetActive(false);
        if (detailView) detailView.SetActive(true);

        var track  = tracks[index];
        bool owned  = track.IsOwned();
        bool afford = RewardManager.Instance != null
                      && RewardManager.Instance.GetCoins() >= track.price;

        // The detail cassette always loads this one sprite, even when the track has its own
        // cassetteSprite.
        if (detailCassetteImage != null)
            detailCassetteImage.sprite = Resources.Load<Sprite>("UI/BGMShop/Flop-CD2");

        if (detailTrackName != null) detailTrackName.text = track.trackName;
        if (detailArtist    != null) detailArtist.text    = track.artist;
        if (detailAlbum     != null) detailAlbum.text     = track.album;

        // The OWNED label shows for every owned track, including every free one.
        if (ownedLabel != null) ownedLabel.gameObject.SetActive(owned);

        // BUY button is hidden — purchasing disabled
        if (actionButton != null && actionButtonText != null)
            actionButton.gameObject.SetActive(false);

        // Compares the path BGMManager is previewing with this track's path. Revisiting a track
        // that is still playing keeps pause enabled and leaves the running counter alone.
        bool isPlayingThisTrack = BGMManager.Instance != null
                                  && BGMManager.Instance.IsPreviewing
                                  && BGMManager.Instance.PreviewingPath == track.resourcePath;

        if (previewButton != null) previewButton.interactable = !isPlayingThisTrack;
        if (pauseButton   != null) pauseButton.interactable   =  isPlayingThisTrack;
        // For any other track, only the play button is enabled and the label reads 0:00.
        if (!isPlayingThisTrack && timestampText != null) timestampText.text = "0:00";

        RefreshCoin();
    }

    // --- BGM shop: button wiring

    private void WireButtons()
    {
        // Every wired handler plays the click sound before it acts.
        closeButton?.onClick.AddListener(() => { UISound.PlayClick(); CloseShop(); });
        // ShowGrid returns to currentPage. Because the detail arrows change only selectedIndex,
        // back lands on the page that was open before the arrows were used.
        backButton ?.onClick.AddListener(() => { UISound.PlayClick(); ShowGrid(); });

        // Adding tracks.Length before the modulo keeps the result non-negative. With 5 tracks,
        // stepping back from track 0 gives (0 − 1 + 5) % 5 = 4, the last track.
        detailPrevButton?.onClick.AddListener(() =>
        {
            UISound.PlayClick();
            if (tracks == null || tracks.Length == 0) return;
            // Go to previous track regardless of page boundaries
            ShowDetail((selectedIndex - 1 + tracks.Length) % tracks.Length);
        });
        // With 5 tracks, stepping forward from track 4 gives (4 + 1) % 5 = 0, wrapping to the
        // first.
        detailNextButton?.onClick.AddListener(() =>
        {
            UISound.PlayClick();
            if (tracks == null || tracks.Length == 0) return;
            // Go to next track regardless of page boundaries
            ShowDetail((selectedIndex + 1) % tracks.Length);
        });
        previewButton?.onClick.AddListener(OnPreviewClicked);
        pauseButton  ?.onClick.AddListener(OnPauseClicked);
        actionButton ?.onClick.AddListener(OnActionClicked);

        // Nothing here stops the page going below 0 or past the last page. RefreshGrid disables
        // the matching button at each end.
        prevPageButton?.onClick.AddListener(() =>
        {
            UISound.PlayClick();
            currentPage--;
            RefreshGrid();
        });
        nextPageButton?.onClick.AddListener(() =>
        {
            UISound.PlayClick();
            currentPage++;
            RefreshGrid();
        });

        if (cards == null) return;
        for (int i = 0; i < cards.Length; i++)
        {
            // Copies the loop variable so that each lambda keeps its own slot number.
            int slotIdx = i;
            cards[i]?.button?.onClick.AddListener(() =>
            {
                // The track index is computed at click time from currentPage, so one listener
                // serves every page. A slot past the end of the list returns before the click
                // sound plays.
                int trackIdx = currentPage * cards.Length + slotIdx;
                if (tracks == null || trackIdx >= tracks.Length) return;
                UISound.PlayClick();
                ShowDetail(trackIdx);
            });
        }
    }

    private void OnPreviewClicked()
    {
        // Needs a selection. selectedIndex starts at -1 until ShowDetail has run.
        if (selectedIndex < 0 || tracks == null) return;
        UISound.PlayClick();
        var track = tracks[selectedIndex];
        bool isOwned = track.IsOwned();
        // The owned flag goes to both BGMManager and StartTimestamp, so the counter's length
        // follows the same rule as the preview call.
        BGMManager.Instance?.PreviewBGM(track.resourcePath, isOwned);
        // The buttons switch to the playing state before the counter starts. If the clip cannot be
        // loaded, StartTimestamp returns with no counter, and the buttons stay in that state until
        // pause is pressed.
        if (previewButton != null) previewButton.interactable = false;
        if (pauseButton   != null) pauseButton.interactable   = true;
        StartTimestamp(track.resourcePath, isOwned);
    }

    private void OnPauseClicked()
    {
        // The next preview starts the counter from 0:00 again, because each TimestampRoutine
        // begins with elapsed at zero.
        UISound.PlayClick();
        BGMManager.Instance?.StopPreview();
        StopTimestamp();
        if (previewButton != null) previewButton.interactable = true;
        if (pauseButton   != null) pauseButton.interactable   = false;
        if (timestampText != null) timestampText.text = "0:00";
    }

    private void OnActionClicked()
    {
        // Purchasing disabled — button is hidden, this should never fire.
    }

    // --------------------------------------------------- timestamp coroutine

    private void StartTimestamp(string resourcePath, bool isOwned)
    {
        // Any running counter is stopped first, so only one coroutine writes the label.
        StopTimestamp();

        // The clip is loaded only to read its length. The path is relative to a Resources folder,
        // without a file extension.
        var clip = Resources.Load<AudioClip>(resourcePath);
        if (clip == null) return;

        // Owned tracks count the whole clip; others count at most 10 seconds. For example, a 95.4
        // s clip shows a total of 1:35 when owned and 0:10 when not.
        float total = isOwned ? clip.length : Mathf.Min(10f, clip.length);
        timestampCoroutine = StartCoroutine(TimestampRoutine(total));
    }

    private void StopTimestamp()
    {
        // Does nothing when no counter is running, so it can be called before every start and on
        // every view change.
        if (timestampCoroutine != null)
        {
            StopCoroutine(timestampCoroutine);
            timestampCoroutine = null;
        }
    }

    /// <summary>
    /// Counts up once per frame using unscaled time, so it keeps advancing while Time.timeScale is
    /// 0. When elapsed reaches total, it returns the buttons to idle and resets the label without
    /// asking BGMManager whether playback has ended.
    /// </summary>
    private System.Collections.IEnumerator TimestampRoutine(float total)
    {
        float elapsed = 0f;
        string totalStr = Fmt(total);

        // On the last frame elapsed can overshoot total slightly, for example 10.01, which still
        // shows as 0:10 because Fmt truncates.
        while (elapsed < total)
        {
            elapsed += Time.unscaledDeltaTime;
            if (timestampText != null)
                timestampText.text = $"{Fmt(elapsed)} / {totalStr}";
            yield return null;
        }

        if (previewButton != null) previewButton.interactable = true;
        if (pauseButton   != null) pauseButton.interactable   = false;
        if (timestampText != null) timestampText.text = "0:00";
    }

    /// <summary>
    /// Truncates rather than rounds and pads the seconds to two digits. For example, 75.9 gives m =
    /// 1 and s = 15, shown as "1:15", and 7.5 gives "0:07".
    /// </summary>
    private static string Fmt(float seconds)
    {
        int m = (int)(seconds / 60f);
        int s = (int)(seconds % 60f);
        return $"{m}:{s:00}";
    }

    // --------------------------------------------------- tape sprite picker

    private Sprite[] tapeSprites;

    /// <summary>
    /// Loads lazily and caches any non-empty array. A failed load still produces a one-element
    /// array holding null, which is cached too, so it is never retried.
    /// </summary>
    private Sprite[] GetTapeSprites()
    {
        if (tapeSprites != null && tapeSprites.Length > 0) return tapeSprites;
        // Load Flop asset directly from Resources
        tapeSprites = new[] { Resources.Load<Sprite>("UI/BGMShop/Flop-CD2") };
        return tapeSprites;
    }

    // Always returns the first tape sprite, so every track gets the same tape image.
    private Sprite PickTapeSprite(string resourcePath)
    {
        var sprites = GetTapeSprites();
        // Returns null when no sprites are available; callers assign that directly to
        // Image.sprite.
        if (sprites == null || sprites.Length == 0) return null;
        return sprites[0];
    }

    // --------------------------------------------------- helpers: coin text

    private void RefreshCoin()
    {
        // Without a RewardManager, both coin labels keep their previous text.
        if (RewardManager.Instance == null) return;
        // N0 adds group separators and no decimals under the current culture. For example, 12345
        // becomes "G  12,345".
        string label = $"G  {RewardManager.Instance.GetCoins():N0}";
        if (coinTextGrid   != null) coinTextGrid.text   = label;
        if (coinTextDetail != null) coinTextDetail.text = label;
    }

    // -------------------------------------------------------------------------
    // <summary>Auto-load all AudioClips from Resources/Sounds/BGM2 into the tracks array.</summary>
    [ContextMenu("Auto-load BGM2 Tracks")]
    private void AutoLoadBGM2Tracks()
    {
        // Editor context-menu action. LoadAll gathers clips from a Sounds/BGM2 subfolder of any
        // Resources folder.
        var clips = Resources.LoadAll<AudioClip>("Sounds/BGM2");
        if (clips == null || clips.Length == 0)
        {
            Debug.LogWarning("[BGMShopUI] No AudioClips found in Resources/Sounds/BGM2");
            return;
        }

        // An ordinal name sort makes the track order independent of culture and of load order.
        System.Array.Sort(clips, (a, b) => System.StringComparer.Ordinal.Compare(a.name, b.name));

        var list = new System.Collections.Generic.List<BGMTrackEntry>();
        for (int i = 0; i < clips.Length; i++)
        {
            // Names in excludedShopTracks are skipped only on an exact, case-sensitive match.
            if (excludedShopTracks.Contains(clips[i].name)) continue;
            // Every generated entry gets the same fixed artist and album text and a price of 3000.
            // cassetteSprite stays null, so the grid falls back to the shared tape sprite.
            list.Add(new BGMTrackEntry
            {
                trackName = clips[i].name,
                artist = "ルカ・ノア",
                album  = "BGM2",
                resourcePath = $"Sounds/BGM2/{clips[i].name}",
                price = 3000
            });
        }

        // Replaces the whole array, dropping any hand-entered tracks and any edits made to earlier
        // entries.
        tracks = list.ToArray();
        Debug.Log($"[BGMShopUI] Auto-loaded {tracks.Length} tracks from Sounds/BGM2.");
    }

    // -------------------------------------------------------------------------
    // RUNTIME BUTTON CREATION — Run "Build BGM Shop" once to auto-wire all
    // button fields in the Inspector.
    // -------------------------------------------------------------------------

    // Grid layout: row-based shelf positions.
    // Each row has its own Start center and uniform step between cards.
    private static readonly HashSet<string> excludedShopTracks = new HashSet<string>
    {
        "エンド・ロール",
        "レトロな感じ",
        "登場！クジラキング"
        
    };

    /// <summary>
    /// Positions are in shelf-local pixels with the origin at the shelf's center. The three default
    /// rows share x = −128 and a step of 256, so each row's two slots sit at x = −128 and x = 128.
    /// </summary>
    [Header("Grid — Row Layout  (shelf local px, shelf = 680 × 1200, tape 88 × 48)")]
    [SerializeField] private Vector2[] rowStartCenters = new Vector2[]
    {
        new Vector2(-128f, 353.6f),
        new Vector2(-128f, 185.8f),
        new Vector2(-128f,  10.4f)
    };
    /// <summary>
    /// Horizontal distance between slot centers, one value per row. Rows without an entry use the
    /// fallback step in BuildBGMShop.
    /// </summary>
    [SerializeField] private float[] rowSteps = new float[]
    {
        256f, 256f, 256f
    };
    /// <summary>
    /// Multiplied by the row count, this sets the length of cards and so the number of tracks per
    /// page.
    /// </summary>
    [SerializeField] private int slotsPerRow = 2;

    /// <summary>
    /// Restores the same values the field initializers use. The layout only affects the UI the next
    /// time Build BGM Shop runs.
    /// </summary>
    [ContextMenu("Reset Row Layout")]
    private void ResetRowLayout()
    {
        rowStartCenters = new Vector2[]
        {
            new Vector2(-128f, 353.6f),
            new Vector2(-128f, 185.8f),
            new Vector2(-128f,  10.4f)
        };
        rowSteps     = new float[] { 256f, 256f, 256f };
        slotsPerRow  = 2;
        Debug.Log("[BGMShopUI] Row layout reset to defaults.");
    }

    /// <summary>
    /// Rewrites each direct child of ShelfImage whose name starts with TapeSlot_. Its anchors alone
    /// then frame a 110 × 60 box around its current center, and its offset and size are zeroed, so
    /// the slot scales with the shelf.
    /// </summary>
    [ContextMenu("Bake TapeSlot Anchors")]
    private void BakeTapeSlotAnchors()
    {
        // Includes inactive objects and takes the first RectTransform named ShelfImage found
        // anywhere below this object.
        var all = GetComponentsInChildren<RectTransform>(true);
        RectTransform shelf = null;
        foreach (var rt in all)
            if (rt.name == "ShelfImage") { shelf = rt; break; }

        if (shelf == null) { Debug.LogWarning("[BGMShopUI] ShelfImage not found."); return; }

        // Use Inspector sizeDelta, fall back to rect at edit-time (stretch anchors report rect correctly here)
        float sw = shelf.sizeDelta.x, sh = shelf.sizeDelta.y;
        if (sw == 0f || sh == 0f) { sw = shelf.rect.width; sh = shelf.rect.height; }
        // If both size sources are zero, the bake stops before dividing by sw or sh.
        if (sw == 0f || sh == 0f) { Debug.LogWarning("[BGMShopUI] ShelfImage size is 0."); return; }

        int baked = 0;
        for (int i = 0; i < shelf.childCount; i++)
        {
            var child = shelf.GetChild(i) as RectTransform;
            // Only direct children of the shelf are checked; deeper descendants are ignored.
            if (child == null || !child.name.StartsWith("TapeSlot_")) continue;

            // Compute world center from the child's center-anchor pair on the shelf's local space
            float anchorX = (child.anchorMin.x + child.anchorMax.x) * 0.5f * sw - sw * 0.5f;
            // Worked example for a 680 × 1200 shelf with anchors (0.3, 0.75) and (0.5, 0.8): the
            // anchor center is x = 0.4 × 680 − 340 = −68 and y = 0.775 × 1200 − 600 = 330, before
            // anchoredPosition is added.
            float anchorY = (child.anchorMin.y + child.anchorMax.y) * 0.5f * sh - sh * 0.5f;
            float worldX = anchorX + child.anchoredPosition.x;
            float worldY = anchorY + child.anchoredPosition.y;

            // Bake 110×60 rect from the world center
            child.anchorMin = new Vector2((worldX - 55f + sw * 0.5f) / sw, (worldY - 30f + sh * 0.5f) / sh);
            // Maps back to normalized anchors. With sw = 680 and a center x of 0, anchorMin.x = (0
            // − 55 + 340) / 680 ≈ 0.4191 and anchorMax.x = (0 + 55 + 340) / 680 ≈ 0.5809.
            child.anchorMax = new Vector2((worldX + 55f + sw * 0.5f) / sw, (worldY + 30f + sh * 0.5f) / sh);
            // Zeroing the position and size makes the rect span exactly the area between the new
            // anchors.
            child.anchoredPosition = Vector2.zero;
            child.sizeDelta        = Vector2.zero;

            Debug.Log($"[BGMShopUI] {child.name}  cx={worldX:F1}  cy={worldY:F1}  " +
                      $"anchorMin=({child.anchorMin.x:F4}, {child.anchorMin.y:F4})  " +
                      $"anchorMax=({child.anchorMax.x:F4}, {child.anchorMax.y:F4})");
            baked++;
        }
        Debug.Log($"[BGMShopUI] Baked {baked} TapeSlot anchors. Shelf={sw}×{sh}");
    }

    /// <summary>
    /// Editor context-menu builder. It deletes every child of this object, including anything added
    /// by hand, then creates both views and assigns every serialized UI reference. Click listeners
    /// are still attached later by WireButtons in Start.
    /// </summary>
    [ContextMenu("Build BGM Shop")]
    private void BuildBGMShop()
    {
        // Destroy any previously built child objects so re-running is safe
        for (int childIdx = transform.childCount - 1; childIdx >= 0; childIdx--)
            UnityEngine.Object.DestroyImmediate(transform.GetChild(childIdx).gameObject);

        // ── Canvas root ──────────────────────────────────────────────
        shopCanvas = GetComponent<Canvas>();
        if (shopCanvas == null) shopCanvas = gameObject.AddComponent<Canvas>();
        shopCanvas.renderMode   = RenderMode.ScreenSpaceOverlay;
        // A sorting order of 100 draws this overlay above overlay canvases with a lower order.
        shopCanvas.sortingOrder = 100;

        var cs = GetComponent<CanvasScaler>();
        if (cs == null) cs = gameObject.AddComponent<CanvasScaler>();
        cs.uiScaleMode        = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Scales with the screen size around 1920 × 1080. A match value of 0.5 weighs width and
        // height equally.
        cs.referenceResolution = new Vector2(1920, 1080);
        cs.matchWidthOrHeight  = 0.5f;

        // The buttons need a GraphicRaycaster to receive clicks; one is added only if none exists.
        if (!TryGetComponent<GraphicRaycaster>(out _))
            gameObject.AddComponent<GraphicRaycaster>();

        // Font
        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        // ── GridView ─────────────────────────────────────────────────
        var gridGO = MkEmpty("GridView", transform);
        Stretch(gridGO);
        gridView = gridGO;

        // Siblings draw in creation order, so the 92% black dim goes first and the background
        // sprite is drawn on top of it.
        gridDimImage = MkImg("GridDim", gridGO.transform, null,
                             new Color(0f, 0f, 0f, 0.92f));
        Stretch(gridDimImage.gameObject);

        gridBGImage = MkImg("GridBG", gridGO.transform,
                            Resources.Load<Sprite>("UI/BGMShop/BG_Retro1"),
                            Color.white);
        Stretch(gridBGImage.gameObject);

        // Title
        MkTxt("TitleText", gridGO.transform, "BGM SHOP", font, 52, FontStyle.Bold,
              new Color(0.40f, 1f, 0.90f),
              new Vector2(0.5f, 1f), new Vector2(0f, -40f), new Vector2(500f, 70f));

        // Coin
        coinTextGrid = MkTxt("CoinText", gridGO.transform, "G  0", font, 26,
                             FontStyle.Normal, Color.yellow,
                             new Vector2(1f, 1f), new Vector2(-150f, -45f),
                             new Vector2(220f, 50f));

        // Close button
        closeButton = MkBtn("BackButton", gridGO.transform, "← BACK", font, 28,
                            new Vector2(0f, 1f), new Vector2(80f, -45f),
                            new Vector2(140f, 60f)).GetComponent<Button>();

        // ---- Cassette shelf ----
        var shelfSpr = Array.Find(
            Resources.LoadAll<Sprite>("UI/BGMShop/shelf-Photoroom"), s => s.name == "shelf-Photoroom_0");
        // The shelf sprite is picked by exact name from the sliced texture's sub-sprites. If no
        // sub-sprite matches, the Image gets no sprite and renders as a plain white rectangle.
        var shelfImg = MkImg("ShelfImage", gridGO.transform, shelfSpr, Color.white);
        // The shelf is 680 × 1200 with its center 162 px below the canvas center. The anchor math
        // below assumes these exact sizes.
        SetRT(shelfImg.gameObject, new Vector2(0.5f, 0.5f), new Vector2(0f, -162f), new Vector2(680f, 1200f));

        // With no row centers the count is zero, and cards becomes an empty array.
        int rowCount = rowStartCenters != null ? rowStartCenters.Length : 0;
        cards = new BGMCardRef[rowCount * slotsPerRow];
        int ci = 0;

        for (int r = 0; r < rowCount; r++)
        {
            float rowY   = rowStartCenters[r].y;
            float rowX   = rowStartCenters[r].x;
            float step   = (rowSteps != null && r < rowSteps.Length) ? rowSteps[r] : 111.625f; // fallback: legacy uniform step

            for (int s = 0; s < slotsPerRow; s++)
            {
                // The slot center is the row start plus s steps; with the defaults, slot 0 sits at
                // −128 and slot 1 at 128.
                float cx = rowX + s * step;

                // Anchor math: 680×1200 shelf, tape half-width 84, half-height 57.5
                // x = (cx ± 84 + 340) / 680,  y = (cy ± 57.5 + 600) / 1200
                Vector2 tMin = new Vector2((cx - 84f + 340f) / 680f,
                                           (rowY - 57.5f + 600f) / 1200f);
                // Worked example for the top-left slot, where cx = −128 and rowY = 353.6:
                // anchorMin ≈ (0.1882, 0.7468) and anchorMax ≈ (0.4353, 0.8426). The 680, 1200, 84
                // and 57.5 are literals, so changing the shelf size above needs matching edits
                // here.
                Vector2 tMax = new Vector2((cx + 84f + 340f) / 680f,
                                           (rowY + 57.5f + 600f) / 1200f);

                // Each slot is an Image under the shelf, named TapeSlot_r_s so that
                // BakeTapeSlotAnchors can find it.
                var cardGO  = MkImg($"TapeSlot_{r}_{s}", shelfImg.transform,
                                    Resources.Load<Sprite>("UI/BGMShop/Flop-CD2"),
                                    Color.white);
                SetRTAnchors(cardGO.gameObject, tMin, tMax);

                // The Button sits on the tape image itself, so the whole tape is clickable; it
                // becomes the card's button.
                var cardBtn = cardGO.gameObject.AddComponent<Button>();

                // NameTag below the tape
                var nameTagImg = MkImg("NameTagBG", cardGO.transform,
                    Resources.Load<Sprite>("ShootingTextures/UIVectors/NameTag"),
                    Color.white);
                // Turning raycastTarget off means the name tag is not itself a hit target for
                // clicks.
                nameTagImg.raycastTarget = false;
                nameTagImg.preserveAspect = false;
                // Anchors outside 0..1 let the tag extend past both sides of the tape and below
                // its bottom edge.
                SetRTAnchors(nameTagImg.gameObject,
                    new Vector2(-0.316f, -0.361f),
                    new Vector2( 1.316f,  0.031f));
                nameTagImg.transform.localScale = new Vector3(0.8f, 0.6f, 1f);

                // ── Track name row overlay ──
                var nameRow       = MkEmpty("TrackNameContainer", cardGO.transform);
                SetRTAnchors(nameRow,
                    new Vector2(-0.455f, -0.346f),
                    new Vector2(1.455f, 0.021f));
                nameRow.transform.localScale = new Vector3(0.64f, 1.0f, 1f);
                // RectMask2D clips the name text to this container, so text wider than the
                // container is cut off at its edges.
                nameRow.AddComponent<RectMask2D>();

                // テキスト: 左端基準
                var nameTxtGO     = MkEmpty("TrackNameText", nameRow.transform);
                // The "Track" text is a placeholder; RefreshGrid overwrites it with the track
                // name.
                var nameTxt       = nameTxtGO.AddComponent<Text>();
                nameTxt.text      = "Track";
                nameTxt.font      = font;
                nameTxt.fontSize  = 26;
                nameTxt.fontStyle = FontStyle.Bold;
                nameTxt.color     = new Color(0.1f, 0.05f, 0f);
                nameTxt.alignment = TextAnchor.LowerLeft;
                nameTxt.horizontalOverflow = HorizontalWrapMode.Overflow;
                nameTxt.verticalOverflow   = VerticalWrapMode.Overflow;
                var nameTxtRT             = nameTxtGO.GetComponent<RectTransform>();
                // The text is pinned to the container's left edge and stretched vertically. Its
                // left pivot makes the fixed width extend to the right.
                nameTxtRT.anchorMin       = new Vector2(0f, 0f);
                nameTxtRT.anchorMax       = new Vector2(0f, 1f);
                nameTxtRT.pivot           = new Vector2(0f, 0.5f);
                nameTxtRT.anchoredPosition = Vector2.zero;
                // The same value sets the text width and is passed to ScrollingText as
                // viewportWidth.
                float scrollWidth = 320.88f;
                nameTxtRT.sizeDelta       = new Vector2(scrollWidth, 0f);
                nameTxtGO.AddComponent<ScrollingText>().viewportWidth = scrollWidth;

                // ci advances row by row, so card index = r × slotsPerRow + s. With the defaults,
                // tracks 0 and 1 fill the top row, left to right.
                cards[ci] = new BGMCardRef
                {
                    cassetteImage = cardGO,
                    trackNameText = nameTxt,
                    button        = cardBtn
                };
                ci++;
            }
        }

        // Page prev/next buttons
        prevPageButton = MkBtn("PrevPageButton", gridGO.transform, "◀", font, 24,
                               new Vector2(0.5f, 0f), new Vector2(-428f, 600f),
                               new Vector2(60f, 44f)).GetComponent<Button>();

        // The page controls sit at the bottom center, 600 px up, with the prev and next buttons
        // 428 px to either side of the indicator.
        pageIndicatorText = MkTxt("PageIndicatorText", gridGO.transform, "", font,
                                  20, FontStyle.Normal, Color.white,
                                  new Vector2(0.5f, 0f), new Vector2(0f, 600f),
                                  new Vector2(120f, 44f));

        nextPageButton = MkBtn("NextPageButton", gridGO.transform, "▶", font, 24,
                               new Vector2(0.5f, 0f), new Vector2(428f, 600f),
                               new Vector2(60f, 44f)).GetComponent<Button>();

        // ── DetailView ───────────────────────────────────────────────
        var detailGO = MkEmpty("DetailView", transform);
        Stretch(detailGO);
        detailView = detailGO;

        // Unlike the grid's dim, this one is fully opaque black.
        detailDimImage = MkImg("DetailDim", detailGO.transform, null, Color.black);
        Stretch(detailDimImage.gameObject);

        detailBGImage = MkImg("DetailBG", detailGO.transform,
                              Resources.Load<Sprite>("UI/BGMShop/bgmshopbackground"),
                              Color.white);
        Stretch(detailBGImage.gameObject);

        // Back button
        backButton = MkBtn("BackButton", detailGO.transform, "← BACK", font, 20,
                           new Vector2(0f, 1f), new Vector2(70f, -45f),
                           new Vector2(130f, 50f)).GetComponent<Button>();

        // ---- Floating Frame -------------------------------------------
        var frameContainerGO = MkEmpty("FrameContainer", detailGO.transform);
        // The 605 × 979 container is centered, and all detail content is positioned relative to
        // its center.
        SetRT(frameContainerGO, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(605f, 979f));

        var frameImg = MkImg("FrameImage", frameContainerGO.transform,
                             Resources.Load<Sprite>("UI/BGMShop/BGMShopUIFrame"),
                             Color.white);
        Stretch(frameImg.gameObject);

        // ---- Detail content (shifted slightly up within frame) --------
        // Cassette
        detailCassetteImage = MkImg("CassetteImage", frameContainerGO.transform,
                                    Resources.Load<Sprite>("UI/BGMShop/Flop-CD2"),
                                    Color.white);
        SetRT(detailCassetteImage.gameObject,
              new Vector2(0.5f, 0.5f), new Vector2(0f, 170f), new Vector2(320f, 180f));

        // "Now Playing" label
        MkTxt("NowPlayingLabel", frameContainerGO.transform, "Now Playing",
              font, 17, FontStyle.Italic, new Color(0.40f, 1f, 0.90f),
              new Vector2(0.5f, 0.5f), new Vector2(0f, 55f), new Vector2(340f, 28f));

        // Track name
        detailTrackName = MkTxt("TrackNameText", frameContainerGO.transform, "Track Name",
              font, 28, FontStyle.Bold, Color.white,
              new Vector2(0.5f, 0.5f), new Vector2(0f, 15f), new Vector2(340f, 48f));

        // Artist
        detailArtist = MkTxt("ArtistText", frameContainerGO.transform, "Artist",
              font, 19, FontStyle.Normal, new Color(0.85f, 0.85f, 0.85f),
              new Vector2(0.5f, 0.5f), new Vector2(0f, -35f), new Vector2(340f, 28f));

        // Album
        detailAlbum = MkTxt("AlbumText", frameContainerGO.transform, "Album",
              font, 17, FontStyle.Normal, new Color(0.7f, 0.7f, 0.7f),
              new Vector2(0.5f, 0.5f), new Vector2(0f, -65f), new Vector2(340f, 28f));

        // Preview button
        var prevGO = MkBtn("PreviewButton", frameContainerGO.transform, "▶  PREVIEW", font, 17,
                           new Vector2(0.5f, 0.5f), new Vector2(-72f, -140f),
                           new Vector2(140f, 44f));
        // A horizontal scale of 0.8 narrows both the button and its label.
        prevGO.transform.localScale = new Vector3(0.8f, 1f, 1f);
        previewButton = prevGO.GetComponent<Button>();

        // Timestamp countdown
        timestampText = MkTxt("TimestampText", frameContainerGO.transform, "0:00", font,
                              16, FontStyle.Normal, Color.white,
                              new Vector2(0.5f, 0.5f), new Vector2(30f, -140f),
                              new Vector2(90f, 44f));

        // Pause button
        var pauseGO = MkBtn("PauseButton", frameContainerGO.transform, "⏸", font, 22,
                            new Vector2(0.5f, 0.5f), new Vector2(101f, -140f),
                            new Vector2(70f, 44f));
        pauseGO.transform.localScale = new Vector3(0.8f, 1f, 1f);
        pauseButton = pauseGO.GetComponent<Button>();

        // Buy action button
        var actGO = MkBtn("ActionButton", frameContainerGO.transform, "BUY", font, 22,
                          new Vector2(0.5f, 0.5f), new Vector2(0f, -220f),
                          new Vector2(300f, 55f));
        // The BUY button and its text are built here, but ShowDetail hides the button each time it
        // runs.
        actionButton     = actGO.GetComponent<Button>();
        actionButtonText = actGO.GetComponentInChildren<Text>();

        // Owned label (replaces action btn text when already owned)
        ownedLabel = MkTxt("OwnedLabel", frameContainerGO.transform, "OWNED", font, 24,
                           FontStyle.Bold, new Color(0.2f, 1f, 0.4f),
                           new Vector2(0.5f, 0.5f), new Vector2(0f, -220f),
                           new Vector2(300f, 55f));
        // Sits in the same spot as the BUY button and starts hidden; ShowDetail turns it on for
        // owned tracks.
        ownedLabel.alignment = TextAnchor.MiddleCenter;
        ownedLabel.gameObject.SetActive(false);

        // Detail prev/next arrows
        detailPrevButton = MkBtn("DetailPrevButton", detailGO.transform, "◀", font, 28,
                                 new Vector2(0.5f, 0.5f), new Vector2(-350f, 0f),
                                 new Vector2(60f, 80f)).GetComponent<Button>();
        detailNextButton = MkBtn("DetailNextButton", detailGO.transform, "▶", font, 28,
                                 new Vector2(0.5f, 0.5f), new Vector2(350f, 0f),
                                 new Vector2(60f, 80f)).GetComponent<Button>();

        // Coin on detail view
        coinTextDetail = MkTxt("CoinText", detailGO.transform, "G  0", font, 24,
                               FontStyle.Normal, Color.yellow,
                               new Vector2(0.5f, 0f), new Vector2(0f, 40f),
                               new Vector2(250f, 40f));

        // Only the references assigned above change; button listeners are attached later by
        // WireButtons.
        Debug.Log("[BGMShopUI] Build complete.");
    }

    // ---- tiny helpers ---------------------------------------------------

    private static GameObject MkEmpty(string name, Transform parent)
    {
        // With worldPositionStays set to false, the new object keeps default local values under
        // its parent. Adding a RectTransform replaces the plain Transform, so later helpers can
        // fetch it.
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<RectTransform>();
        return go;
    }

    /// <summary>
    /// Anchors span the whole parent with zero offsets, so the rect always matches the parent's
    /// size.
    /// </summary>
    private static void Stretch(GameObject go)
    {
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// A null sprite is allowed; the Image then draws a solid rectangle in the given color.
    /// </summary>
    private static Image MkImg(string name, Transform parent, Sprite sprite, Color color)
    {
        var go  = MkEmpty(name, parent);
        var img = go.AddComponent<Image>();
        img.sprite = sprite;
        img.color  = color;
        return img;
    }

    // Set anchor on an already-created GO (used when anchor != 0.5,0.5)
    private static void SetRTAnchors(GameObject go, Vector2 anchorMin, Vector2 anchorMax)
    {
        // A zero position and size make the rect exactly cover the area between its anchors.
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin        = anchorMin;
        rt.anchorMax        = anchorMax;
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta        = Vector2.zero;
    }

    /// <summary>
    /// All four anchors meet at one point, so pos is measured from that point and size is in
    /// absolute pixels.
    /// </summary>
    private static void SetRT(GameObject go, Vector2 anchor, Vector2 pos, Vector2 size)
    {
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = anchor;
        rt.anchoredPosition = pos;
        rt.sizeDelta        = size;
    }

    /// <summary>
    /// Centered text that may overflow in both directions, so strings wider or taller than the rect
    /// are neither wrapped nor hidden.
    /// </summary>
    private static Text MkTxt(string name, Transform parent, string content,
        Font font, int size, FontStyle style, Color color,
        Vector2 anchor, Vector2 pos, Vector2 sizeDelta)
    {
        var go = MkEmpty(name, parent);
        var t  = go.AddComponent<Text>();
        t.text      = content;
        t.font      = font;
        t.fontSize  = size;
        t.fontStyle = style;
        t.color     = color;
        t.alignment = TextAnchor.MiddleCenter;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow   = VerticalWrapMode.Overflow;
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = anchor;
        rt.anchoredPosition = pos;
        rt.sizeDelta        = sizeDelta;
        return t;
    }

    /// <summary>
    /// Same text setup as MkTxt, but the rect spans between two anchors instead of using a fixed
    /// pixel size.
    /// </summary>
    private static Text MkTxtA(string name, Transform parent, string content,
        Font font, int size, FontStyle style, Color color,
        Vector2 anchorMin, Vector2 anchorMax)
    {
        var go = MkEmpty(name, parent);
        var t  = go.AddComponent<Text>();
        t.text      = content;
        t.font      = font;
        t.fontSize  = size;
        t.fontStyle = style;
        t.color     = color;
        t.alignment = TextAnchor.MiddleCenter;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow   = VerticalWrapMode.Overflow;
        SetRTAnchors(go, anchorMin, anchorMax);
        return t;
    }

    /// <summary>
    /// Builds a button from a dark translucent Image plus a child label stretched to fill it. Only
    /// horizontal overflow is set on the label, so vertical overflow keeps the Text default.
    /// Callers take the Button from the returned object with GetComponent.
    /// </summary>
    private static GameObject MkBtn(string name, Transform parent, string label,
        Font font, int fontSize,
        Vector2 anchor, Vector2 pos, Vector2 size)
    {
        var go  = MkEmpty(name, parent);
        var img = go.AddComponent<Image>();
        img.color = new Color(0.10f, 0.10f, 0.20f, 0.88f);
        go.AddComponent<Button>();
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = anchor;
        rt.anchoredPosition = pos;
        rt.sizeDelta        = size;

        var lbl = MkEmpty("Label", go.transform);
        var t   = lbl.AddComponent<Text>();
        t.text      = label;
        t.font      = font;
        t.fontSize  = fontSize;
        t.fontStyle = FontStyle.Normal;
        t.color     = Color.white;
        t.alignment = TextAnchor.MiddleCenter;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        var lrt = lbl.GetComponent<RectTransform>();
        lrt.anchorMin  = Vector2.zero;
        lrt.anchorMax  = Vector2.one;
        lrt.offsetMin  = lrt.offsetMax = Vector2.zero;

        return go;
    }
    // -------------------------------------------------------------------------

    // ── Internal state ──
    private int                                    selectedIndex      = -1;
    // Cache: resourcePath → tape sprite index
    private readonly Dictionary<string, int>       tapeIndexCache     = new Dictionary<string, int>();
}
