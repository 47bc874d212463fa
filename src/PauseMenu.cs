/*
 * Builds a pause overlay entirely in code at runtime, opens it with ESC, and routes keyboard and
 * mouse input to its buttons and to a sound-settings panel. A static hook creates a GameObject
 * carrying this component on each scene load unless one already exists or the active scene is in
 * the ignored list. Awake enforces a single instance, and Start loads sprites before building the
 * UI, because panels and buttons choose between sprite and plain colour when they are created.
 * Each frame, Update handles ESC first and then, while paused, sends input to either the settings
 * handler or the pause-button handler. Pause and Resume drive the shared static IsPaused flag and
 * Time.timeScale, while selectedIndex and buttonImages are shared by keyboard navigation, mouse
 * hit-testing, hover triggers and highlighting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// Self-initializing pause menu.
/// Just drag this script onto any GameObject in your scene - it handles everything automatically.
/// </summary>
public partial class PauseMenu : MonoBehaviour
{
    /// <summary>
    /// Name of the scene that ExitToMainMenu loads.
    /// </summary>
    [Header("Scene Navigation")]
    public string mainMenuSceneName = "MainMenuScene";

    /// <summary>
    /// Root of every pause visual; the settings panel is its child, so hiding this also hides
    /// settings.
    /// </summary>
    private GameObject pausePanel;
    private GameObject settingsPanel;
    private GameObject testSettingsPanel;
    private Canvas canvas;

    /// <summary>
    /// Chooses which input handler Update calls, and makes ESC close settings instead of resuming.
    /// </summary>
    private bool inSettings = false;
    /// <summary>
    /// While true, Update stops after its ESC handling, so neither handler below runs.
    /// </summary>
    private bool inTestSettings = false;

    // Keyboard navigation
    private int selectedIndex = 0;
    // 0=Resume, 1=Settings, 2=Help, 4=To Title
    // Visible button count is 4 normally, 5 in test mode
    private int buttonCount = 4;
    private int actualButtonCount = 4;
    /// <summary>
    /// Indexed by button slot, not by visible order; null or inactive entries are skipped by
    /// navigation, highlighting and click hit-testing.
    /// </summary>
    private Image[] buttonImages;
    /// <summary>
    /// Pause shows this only in test mode; while it is null, nothing is toggled.
    /// </summary>
    private GameObject testSettingsButton;
    /// <summary>
    /// Pause repositions these three rects depending on test mode.
    /// </summary>
    private RectTransform exitBtnRect;
    private RectTransform bgBoxRect;
    private RectTransform hintTextRect;

    /// <summary>
    /// Only when both of these loaded do buttons swap sprites on highlight and get hover triggers;
    /// otherwise highlighting tints colours.
    /// </summary>
    private Sprite normalSprite;
    private Sprite highlightSprite;

    // Test Mode Settings
    private Toggle tsEnemyToggle, tsPiranhaToggle, tsJellyfishToggle, tsBatToggle, tsGhostToggle, tsInfiniteToggle;
    private GameObject bossSelectionPanel;

    // SFX/BGM Settings
    private Image bgmFillImage;
    private Text bgmVolumeText;
    private RectTransform bgmSliderBg;
    /// <summary>
    /// Kept in 0..1 and mirrored into the bar fill and a rounded percent label, so 0.5 shows a half
    /// bar and "50%".
    /// </summary>
    private float currentBGMVolume = 0.5f;
    private Image sfxFillImage;
    private Text sfxVolumeText;
    private RectTransform sfxSliderBg;
    private float currentEffectsVolume = 1f;

    // Track if settings should be blocked from input this frame
    private bool settingsInputBlocked = false;

    // Track if we're dragging sliders
    private bool isDraggingBGMSlider = false;
    private bool isDraggingSFXSlider = false;

    /// <summary>
    /// Singleton instance for accessing from other scripts
    /// </summary>
    public static PauseMenu Instance { get; private set; }

    /// <summary>
    /// Whether the game is currently paused
    /// </summary>
    public static bool IsPaused { get; set; } = false;

    /// <summary>
    /// Compared exactly against the active scene name in TryAttach; no menu is auto-created in
    /// these scenes.
    /// </summary>
    private static readonly string[] ignoredScenes = { "MainMenuScene", "GalleryScene", "MagazineLoadingScene" };

    /// <summary>
    /// Background and bar sprites; a null value makes the matching Image fall back to a flat
    /// colour.
    /// </summary>
    private Sprite panelSprite, progressBgSprite, progressFgSprite;

    /// <summary>
    /// First instance wins: a later one destroys its whole GameObject and returns before it can
    /// touch Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // IsPaused is static and outlives scene changes, so a fresh menu starts unpaused.
        IsPaused = false; // Ensure reset on scene transition
    }

    /// <summary>
    /// Returns null when nothing exists at the path; each caller checks for null and falls back to
    /// colours.
    /// </summary>
    private Sprite LoadSprite(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// Sprites must be loaded before CreatePauseUI, because CreateButton and the panel builders
    /// read them only at creation time.
    /// </summary>
    private void Start()
    {
        normalSprite = LoadSprite("UI/MenuButton/Button_Normal");
        highlightSprite = LoadSprite("UI/MenuButton/Button_Hover");
        panelSprite = LoadSprite("UI/MenuButton/SettingPannel");
        progressBgSprite = LoadSprite("UI/MenuButton/ProgressBar_Background");
        progressFgSprite = LoadSprite("UI/MenuButton/ProgressBarForeground");

        CreatePauseUI();
    }

    /// <summary>
    /// Runs once after the first scene loads, subscribes to every later load, and tries to attach
    /// immediately for the scene already open.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void AutoSetup()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        TryAttach();
    }

    /// <summary>
    /// Uses the active scene rather than the scene argument, so with additive loading the decision
    /// follows whichever scene is active.
    /// </summary>
    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        TryAttach();
    }

    private static void TryAttach()
    {
        // Instance is set in Awake, which runs inside AddComponent, so repeated calls never create
        // a second menu while one is alive.
        if (Instance != null) return;

        string sceneName = SceneManager.GetActiveScene().name;
        foreach (string ignored in ignoredScenes)
        {
            if (sceneName == ignored) return;
        }

        // Created in the active scene; if it is destroyed, OnDestroy clears Instance and the next
        // load creates another one.
        GameObject menuObj = new GameObject("PauseMenu");
        menuObj.AddComponent<PauseMenu>();
    }

    /// <summary>
    /// Order matters: game over blocks everything, ESC is resolved next, and only then does
    /// per-frame menu input run while paused.
    /// </summary>
    private void Update()
    {
        // While game over is set, ESC can neither pause nor resume.
        if (GameOverScreen.IsGameOver) return;

        Keyboard keyboard = Keyboard.current;
        if (keyboard == null) return;

        // ESC toggle - Explicitly handles ALL escape situations
        if (keyboard.escapeKey.wasPressedThisFrame)
        {
            // With the shop or help overlay open, ESC is ignored here and no menu input runs this
            // frame.
            if (UpgradeShopUI.Instance != null && UpgradeShopUI.Instance.IsOpen()) return;
            if (HelpMenu.Instance != null && HelpMenu.Instance.IsOpen()) return;

            // ESC while paused steps back one level: from settings to the pause buttons, or from
            // the pause buttons to gameplay.
            if (IsPaused)
            {
                if (inSettings)
                {
                    CloseSettings();
                }
                else
                {
                    Resume();
                }
            }
            else
            {
                // Check if replay cut-in is playing - ESC resumes cut-in instead of pausing
                if (BombSystem.Instance != null && BombSystem.Instance.IsCutInPlaying)
                {
                    BombSystem.Instance.ToggleCutInPause();
                    return;
                }

                // Check if dialogue or story viewer is open - don't allow pause
                if ((StageStoryViewer.Instance != null && (StageStoryViewer.Instance.IsActive || StageStoryViewer.Instance.IsBlackScreenVisible))
                    || (DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue()))
                {
                    return;
                }
                // Reached only when no overlay, cut-in or dialogue claims ESC.
                Pause();
            }
        }

        // When ESC has just paused, IsPaused is already true, so pause-button input is also read
        // in that same frame.
        if (!IsPaused) return;

        // While the help overlay is open, it handles its own input
        if (HelpMenu.Instance != null && HelpMenu.Instance.IsOpen()) return;

        // Test-settings input is not read here; only ESC above reacts while it is open.
        if (inTestSettings) return;

        if (inSettings)
        {
            UpdateSettingsInput(keyboard);
        }
        else
        {
            UpdatePauseInput(keyboard);
        }
    }

    /// <summary>
    /// Up or W wins over Down or S pressed in the same frame because of the else-if; Enter, keypad
    /// Enter or Space activates the current slot, and a left click is hit-tested separately.
    /// </summary>
    private void UpdatePauseInput(Keyboard keyboard)
    {
        if (keyboard.upArrowKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame)
        {
            NavigateSelection(-1);
        }
        else if (keyboard.downArrowKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame)
        {
            NavigateSelection(1);
        }

        if (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame)
        {
            ExecuteButton(selectedIndex);
        }

        Mouse mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.wasPressedThisFrame)
        {
            CheckMouseClick(mouse.position.ReadValue());
        }
    }

    /// <summary>
    /// Maps slot index to action; index 3 and any other value fall through with no effect.
    /// </summary>
    private void ExecuteButton(int index)
    {
        switch (index)
        {
            case 0: Resume(); break;
            case 1: OpenSettings(); break;
            case 2: OpenHelp(); break;
            case 4: ExitToMainMenu(); break;
        }
    }

    /// <summary>
    /// The first active button whose rect contains the point runs its action; a null camera is what
    /// a ScreenSpaceOverlay canvas needs for this test.
    /// </summary>
    private void CheckMouseClick(Vector2 screenPos)
    {
        if (buttonImages == null) return;
        for (int i = 0; i < buttonImages.Length; i++)
        {
            if (buttonImages[i] == null || !buttonImages[i].gameObject.activeInHierarchy) continue;
            RectTransform rt = buttonImages[i].GetComponent<RectTransform>();
            if (RectTransformUtility.RectangleContainsScreenPoint(rt, screenPos, null))
            {
                ExecuteButton(i);
                return;
            }
        }
    }

    /// <summary>
    /// Steps in the given direction with wrap-around, skipping null or inactive slots, and gives up
    /// after one full cycle without changing the selection if none are active.
    /// </summary>
    private void NavigateSelection(int direction)
    {
        int next = selectedIndex;
        for (int attempt = 0; attempt < buttonImages.Length; attempt++)
        {
            // The double modulo keeps negatives in range: from slot 0 going up with 5 slots, (-1 %
            // 5 + 5) % 5 = 4, so Resume wraps to To Title; from slot 2 going down, empty slot 3 is
            // skipped and slot 4 is chosen.
            next = ((next + direction) % buttonImages.Length + buttonImages.Length) % buttonImages.Length;
            if (buttonImages[next] != null && buttonImages[next].gameObject.activeInHierarchy)
            {
                SetSelected(next);
                break;
            }
        }
    }

    /// <summary>
    /// Clamping keeps a stray index inside the array before the redraw.
    /// </summary>
    private void SetSelected(int index)
    {
        selectedIndex = Mathf.Clamp(index, 0, buttonImages.Length - 1);
        UpdateHighlight();
    }

    /// <summary>
    /// Repaints only active buttons, leaving inactive ones as they are, which is why Pause shows
    /// the panel before calling this.
    /// </summary>
    private void UpdateHighlight()
    {
        if (buttonImages == null) return;
        for (int i = 0; i < buttonImages.Length; i++)
        {
            if (buttonImages[i] == null || !buttonImages[i].gameObject.activeInHierarchy) continue;

            if (normalSprite != null && highlightSprite != null)
            {
                buttonImages[i].sprite = (i == selectedIndex) ? highlightSprite : normalSprite;
                buttonImages[i].color = Color.white;
            }
            else
            {
                buttonImages[i].color = (i == selectedIndex) ? UITheme.CyanBright : UITheme.CyanDark;
            }
        }
    }

    /// <summary>
    /// Builds the whole hierarchy once, hidden; Pause and Resume later just toggle pausePanel.
    /// </summary>
    private void CreatePauseUI()
    {
        // An EventSystem is needed for the hover triggers to receive pointer events; this one uses
        // the Input System UI module, matching the Input System input used above.
        if (FindFirstObjectByType<EventSystem>() == null)
        {
            GameObject esObj = new GameObject("EventSystem");
            esObj.AddComponent<EventSystem>();
            esObj.AddComponent<InputSystemUIInputModule>();
        }

        GameObject canvasObj = new GameObject("PauseCanvas");
        canvasObj.transform.SetParent(transform);

        canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorting order 100 draws the overlay above overlay canvases with a lower order.
        canvas.sortingOrder = 100;

        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // Scales from a 1080p layout, weighting width and height equally, so the fixed pixel
        // positions below stay proportional.
        scaler.matchWidthOrHeight = 0.5f;

        canvasObj.AddComponent<GraphicRaycaster>();

        pausePanel = new GameObject("PausePanel");
        pausePanel.transform.SetParent(canvasObj.transform, false);

        // This full-screen Image dims the game and, as a raycast target, catches pointer events
        // across the whole screen.
        Image panelBg = pausePanel.AddComponent<Image>();
        panelBg.color = UITheme.PanelOverlay;

        RectTransform panelRect = pausePanel.GetComponent<RectTransform>();
        panelRect.anchorMin = Vector2.zero;
        panelRect.anchorMax = Vector2.one;
        panelRect.offsetMin = Vector2.zero;
        panelRect.offsetMax = Vector2.zero;

        GameObject box = new GameObject("BackgroundBox");
        box.transform.SetParent(pausePanel.transform, false);
        Image boxImage = box.AddComponent<Image>();
        if (panelSprite != null)
        {
            boxImage.sprite = panelSprite;
            boxImage.color = Color.white;
        }
        else
        {
            boxImage.color = new Color(0.05f, 0.08f, 0.12f, 1f);
        }
        // The box is purely decorative and does not intercept pointer events.
        boxImage.raycastTarget = false;

        bgBoxRect = box.GetComponent<RectTransform>();
        bgBoxRect.anchorMin = new Vector2(0.5f, 0.5f);
        bgBoxRect.anchorMax = new Vector2(0.5f, 0.5f);
        bgBoxRect.sizeDelta = new Vector2(800f, 500f);

        CreateText(pausePanel.transform, "PAUSED", new Vector2(0, 140), 64, FontStyle.Bold, UITheme.TitleColor);

        // Store hint text rect for dynamic positioning
        GameObject hintObj = new GameObject("Text_Hint");
        hintObj.transform.SetParent(pausePanel.transform, false);
        Text hintText = hintObj.AddComponent<Text>();
        hintText.text = "Arrow Keys + Enter  /  Click  /  ESC to Resume";
        hintText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        hintText.fontSize = 20;
        hintText.fontStyle = FontStyle.Normal;
        hintText.color = UITheme.TextDim;
        hintText.alignment = TextAnchor.MiddleCenter;
        hintTextRect = hintObj.GetComponent<RectTransform>();
        hintTextRect.anchorMin = new Vector2(0.5f, 0.5f);
        hintTextRect.anchorMax = new Vector2(0.5f, 0.5f);
        // Test-mode position; Pause moves it up to -200 in normal mode.
        hintTextRect.anchoredPosition = new Vector2(0, -270);
        hintTextRect.sizeDelta = new Vector2(500, 80);

        // Button slots: 0=Resume, 1=Settings, 2=Help, 4=To Title (slot 3 stays empty)
        buttonImages = new Image[5];
        // Buttons sit 70 units apart at 85, 15 and -55; To Title starts at -195, leaving -125 free
        // for slot 3, and Pause moves To Title into that gap when slot 3 is hidden.
        GameObject resumeBtn = CreateButton(pausePanel.transform, "Resume", new Vector2(0, 85), new Vector2(280, 55));
        buttonImages[0] = resumeBtn.GetComponent<Image>();
        GameObject settingsBtn = CreateButton(pausePanel.transform, "Settings", new Vector2(0, 15), new Vector2(280, 55));
        buttonImages[1] = settingsBtn.GetComponent<Image>();
        GameObject helpBtn = CreateButton(pausePanel.transform, "Help", new Vector2(0, -55), new Vector2(280, 55));
        buttonImages[2] = helpBtn.GetComponent<Image>();
        GameObject exitBtn = CreateButton(pausePanel.transform, "To Title", new Vector2(0, -195), new Vector2(280, 55));
        buttonImages[4] = exitBtn.GetComponent<Image>();
        exitBtnRect = exitBtn.GetComponent<RectTransform>();

        // Highlight is applied while the new objects are still active, then the panel is hidden
        // until Pause.
        selectedIndex = 0;
        UpdateHighlight();
        pausePanel.SetActive(false);

        // Must follow pausePanel creation because the settings panel is parented to it; volumes
        // are read afterward, so the bars start at the field defaults until OpenSettings refreshes
        // them.
        CreateSettingsPanel();
        currentBGMVolume = (BGMManager.Instance != null) ? BGMManager.Instance.GetBGMVolume() : 0.5f;
        currentEffectsVolume = (UISound.Instance != null) ? UISound.Instance.GetEffectsVolume() : 1f;
    }

    /// <summary>
    /// Makes a centre-anchored 500x80 label and returns nothing, which is why the hint text that
    /// Pause moves is built by hand instead.
    /// </summary>
    private void CreateText(Transform parent, string text, Vector2 position, int fontSize, FontStyle style, Color color)
    {
        GameObject obj = new GameObject("Text_" + text);
        obj.transform.SetParent(parent, false);
        Text t = obj.AddComponent<Text>();
        t.text = text;
        t.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        t.fontSize = fontSize;
        t.fontStyle = style;
        t.color = color;
        t.alignment = TextAnchor.MiddleCenter;
        RectTransform rect = obj.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = new Vector2(500, 80);
    }

    /// <summary>
    /// Creates an Image and label with no Button component, so clicks are resolved by
    /// CheckMouseClick's hit test rather than by UI events.
    /// </summary>
    private GameObject CreateButton(Transform parent, string text, Vector2 position, Vector2 size)
    {
        GameObject buttonObj = new GameObject(text + "Button");
        buttonObj.transform.SetParent(parent, false);

        Image img = buttonObj.AddComponent<Image>();
        if (normalSprite != null)
        {
            img.sprite = normalSprite;
            img.color = Color.white;
        }
        else
        {
            img.color = UITheme.CyanDark;
        }

        RectTransform rect = buttonObj.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;

        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(buttonObj.transform, false);
        Text t = textObj.AddComponent<Text>();
        t.text = text;
        t.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        t.fontSize = 32;
        t.fontStyle = FontStyle.Bold;
        t.color = Color.white;
        t.alignment = TextAnchor.MiddleCenter;
        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        if (normalSprite != null && highlightSprite != null)
        {
            // Pointer enter finds this button's slot by matching GameObjects and selects it, so
            // mouse and keyboard share selectedIndex; pointer exit only repaints and keeps the
            // selection.
            EventTrigger trigger = buttonObj.AddComponent<EventTrigger>();

            var enterEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enterEntry.callback.AddListener((_) => {
                if (buttonImages != null)
                {
                    for (int i = 0; i < buttonImages.Length; i++)
                    {
                        if (buttonImages[i] != null && buttonImages[i].gameObject == buttonObj)
                        {
                            SetSelected(i);
                            break;
                        }
                    }
                }
            });
            trigger.triggers.Add(enterEntry);

            var exitEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exitEntry.callback.AddListener((_) => UpdateHighlight());
            trigger.triggers.Add(exitEntry);
        }

        return buttonObj;
    }

    /// <summary>
    /// Full-screen child of pausePanel that covers the pause buttons; each volume is a horizontally
    /// filled Image whose fillAmount equals the 0..1 volume, with a percent label 43 units below
    /// the bar centre.
    /// </summary>
    private void CreateSettingsPanel()
    {
        settingsPanel = new GameObject("SettingsPanel");
        settingsPanel.transform.SetParent(pausePanel.transform, false);
        RectTransform settingsRect = settingsPanel.AddComponent<RectTransform>();
        settingsRect.anchorMin = Vector2.zero;
        settingsRect.anchorMax = Vector2.one;
        settingsRect.offsetMin = Vector2.zero;
        settingsRect.offsetMax = Vector2.zero;
        Image settingsBg = settingsPanel.AddComponent<Image>();
        settingsBg.color = UITheme.PanelOverlay;

        GameObject settingsBox = new GameObject("BackgroundBox");
        settingsBox.transform.SetParent(settingsPanel.transform, false);
        Image settingsBoxImage = settingsBox.AddComponent<Image>();
        if (panelSprite != null)
        {
            settingsBoxImage.sprite = panelSprite;
            settingsBoxImage.color = Color.white;
        }
        else
        {
            settingsBoxImage.color = new Color(0.05f, 0.08f, 0.12f, 1f);
        }
        settingsBoxImage.raycastTarget = false;
        RectTransform settingsBoxRect = settingsBox.GetComponent<RectTransform>();
        settingsBoxRect.anchorMin = new Vector2(0.5f, 0.5f);
        settingsBoxRect.anchorMax = new Vector2(0.5f, 0.5f);
        settingsBoxRect.sizeDelta = new Vector2(750f, 480f);

        CreateText(settingsPanel.transform, "SOUND", new Vector2(0, 190), 52, FontStyle.Bold, UITheme.TitleColor);

        // BGM slider
        CreateText(settingsPanel.transform, "BGM", new Vector2(0, 110), 32, FontStyle.Normal, UITheme.TextColor);

        GameObject bgmSliderObj = new GameObject("BGMSliderBg");
        bgmSliderObj.transform.SetParent(settingsPanel.transform, false);
        Image bgmBgImage = bgmSliderObj.AddComponent<Image>();
        if (progressBgSprite != null) { bgmBgImage.sprite = progressBgSprite; bgmBgImage.color = Color.white; }
        else bgmBgImage.color = new Color(0.1f, 0.15f, 0.2f);
        bgmSliderBg = bgmSliderObj.GetComponent<RectTransform>();
        bgmSliderBg.anchorMin = new Vector2(0.5f, 0.5f); bgmSliderBg.anchorMax = new Vector2(0.5f, 0.5f);
        bgmSliderBg.anchoredPosition = new Vector2(0, 60);
        bgmSliderBg.sizeDelta = new Vector2(350, 30);

        GameObject bgmFill = new GameObject("BGMSliderFill");
        bgmFill.transform.SetParent(bgmSliderObj.transform, false);
        bgmFillImage = bgmFill.AddComponent<Image>();
        if (progressFgSprite != null) { bgmFillImage.sprite = progressFgSprite; bgmFillImage.color = Color.white; }
        else bgmFillImage.color = new Color(0.2f, 0.7f, 0.9f);
        bgmFillImage.type = Image.Type.Filled; bgmFillImage.fillMethod = Image.FillMethod.Horizontal;
        bgmFillImage.fillAmount = currentBGMVolume;
        RectTransform bgmFillRect = bgmFill.GetComponent<RectTransform>();
        bgmFillRect.anchorMin = Vector2.zero; bgmFillRect.anchorMax = Vector2.one;
        bgmFillRect.offsetMin = Vector2.zero; bgmFillRect.offsetMax = Vector2.zero;

        GameObject bgmTxt = new GameObject("BGMVolumeText");
        bgmTxt.transform.SetParent(settingsPanel.transform, false);
        bgmVolumeText = bgmTxt.AddComponent<Text>();
        bgmVolumeText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        bgmVolumeText.fontSize = 28; bgmVolumeText.color = UITheme.TextColor; bgmVolumeText.alignment = TextAnchor.MiddleCenter;
        // For example, a volume of 0.5 gives 50 and the label "50%".
        bgmVolumeText.text = Mathf.RoundToInt(currentBGMVolume * 100).ToString() + "%";
        RectTransform bgmTxtRect = bgmTxt.GetComponent<RectTransform>();
        bgmTxtRect.anchorMin = new Vector2(0.5f, 0.5f); bgmTxtRect.anchorMax = new Vector2(0.5f, 0.5f);
        bgmTxtRect.anchoredPosition = new Vector2(0, 60 - 43);
        bgmTxtRect.sizeDelta = new Vector2(200, 40);

        // SFX slider
        CreateText(settingsPanel.transform, "Effects", new Vector2(0, -40), 32, FontStyle.Normal, UITheme.TextColor);

        GameObject sfxSliderObj = new GameObject("SFXSliderBg");
        sfxSliderObj.transform.SetParent(settingsPanel.transform, false);
        Image sfxBgImage = sfxSliderObj.AddComponent<Image>();
        if (progressBgSprite != null) { sfxBgImage.sprite = progressBgSprite; sfxBgImage.color = Color.white; }
        else sfxBgImage.color = new Color(0.1f, 0.15f, 0.2f);
        sfxSliderBg = sfxSliderObj.GetComponent<RectTransform>();
        sfxSliderBg.anchorMin = new Vector2(0.5f, 0.5f); sfxSliderBg.anchorMax = new Vector2(0.5f, 0.5f);
        sfxSliderBg.anchoredPosition = new Vector2(0, -90);
        sfxSliderBg.sizeDelta = new Vector2(350, 30);

        GameObject sfxFill = new GameObject("SFXSliderFill");
        sfxFill.transform.SetParent(sfxSliderObj.transform, false);
        sfxFillImage = sfxFill.AddComponent<Image>();
        if (progressFgSprite != null) { sfxFillImage.sprite = progressFgSprite; sfxFillImage.color = Color.white; }
        else sfxFillImage.color = new Color(0.2f, 0.7f, 0.9f);
        sfxFillImage.type = Image.Type.Filled; sfxFillImage.fillMethod = Image.FillMethod.Horizontal;
        sfxFillImage.fillAmount = currentEffectsVolume;
        RectTransform sfxFillRect = sfxFill.GetComponent<RectTransform>();
        sfxFillRect.anchorMin = Vector2.zero; sfxFillRect.anchorMax = Vector2.one;
        sfxFillRect.offsetMin = Vector2.zero; sfxFillRect.offsetMax = Vector2.zero;

        GameObject sfxTxt = new GameObject("SFXVolumeText");
        sfxTxt.transform.SetParent(settingsPanel.transform, false);
        sfxVolumeText = sfxTxt.AddComponent<Text>();
        sfxVolumeText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        sfxVolumeText.fontSize = 28; sfxVolumeText.color = UITheme.TextColor; sfxVolumeText.alignment = TextAnchor.MiddleCenter;
        sfxVolumeText.text = Mathf.RoundToInt(currentEffectsVolume * 100).ToString() + "%";
        RectTransform sfxTxtRect = sfxTxt.GetComponent<RectTransform>();
        sfxTxtRect.anchorMin = new Vector2(0.5f, 0.5f); sfxTxtRect.anchorMax = new Vector2(0.5f, 0.5f);
        sfxTxtRect.anchoredPosition = new Vector2(0, -90 - 43);
        sfxTxtRect.sizeDelta = new Vector2(200, 40);

        // Hint for the keys handled by the settings input routine.
        CreateText(settingsPanel.transform, "Left/Right: BGM  |  Shift+Left/Right: SFX  |  ESC to back", new Vector2(0, -210), 18, FontStyle.Normal, UITheme.TextDim);
        settingsPanel.SetActive(false);
    }

    /// <summary>
    /// Clamps first so the manager, the bar and the label all see the same value, for example 1.2
    /// becomes 1 and shows "100%", and 0.333 shows "33%".
    /// </summary>
    private void SetBGMVolume(float volume)
    {
        currentBGMVolume = Mathf.Clamp01(volume);
        if (BGMManager.Instance != null) BGMManager.Instance.SetBGMVolume(currentBGMVolume);
        if (bgmFillImage != null) bgmFillImage.fillAmount = currentBGMVolume;
        if (bgmVolumeText != null) bgmVolumeText.text = Mathf.RoundToInt(currentBGMVolume * 100).ToString() + "%";
    }

    /// <summary>
    /// Same flow as the BGM setter, pushed to UISound instead.
    /// </summary>
    private void SetEffectsVolume(float volume)
    {
        currentEffectsVolume = Mathf.Clamp01(volume);
        if (UISound.Instance != null) UISound.Instance.SetEffectsVolume(currentEffectsVolume);
        if (sfxFillImage != null) sfxFillImage.fillAmount = currentEffectsVolume;
        if (sfxVolumeText != null) sfxVolumeText.text = Mathf.RoundToInt(currentEffectsVolume * 100).ToString() + "%";
    }

    /// <summary>
    /// Rereads both volumes so changes made elsewhere appear; when a manager is absent, the last
    /// known value is kept.
    /// </summary>
    private void OpenSettings()
    {
        inSettings = true;
        // The key that opened settings does not also act on the panel in that frame.
        settingsInputBlocked = true;
        // The visuals are refreshed directly here, without going through the setters, so nothing
        // is written back to the managers.
        currentBGMVolume = (BGMManager.Instance != null) ? BGMManager.Instance.GetBGMVolume() : currentBGMVolume;
        currentEffectsVolume = (UISound.Instance != null) ? UISound.Instance.GetEffectsVolume() : currentEffectsVolume;
        if (bgmFillImage != null) bgmFillImage.fillAmount = currentBGMVolume;
        if (sfxFillImage != null) sfxFillImage.fillAmount = currentEffectsVolume;
        if (bgmVolumeText != null) bgmVolumeText.text = Mathf.RoundToInt(currentBGMVolume * 100).ToString() + "%";
        if (sfxVolumeText != null) sfxVolumeText.text = Mathf.RoundToInt(currentEffectsVolume * 100).ToString() + "%";
        settingsPanel.SetActive(true);
    }

    /// <summary>
    /// Leaves the game paused and keeps the previous button selection.
    /// </summary>
    private void CloseSettings()
    {
        inSettings = false;
        settingsPanel.SetActive(false);
    }

    /// <summary>
    /// Hides the pause panel while help is shown; the callback shows it again with Help selected.
    /// </summary>
    private void OpenHelp()
    {
        pausePanel.SetActive(false);
        HelpMenu.Instance?.OpenHelp(() => { pausePanel.SetActive(true); selectedIndex = 2; UpdateHighlight(); });
    }

    /// <summary>
    /// Pause the game
    /// </summary>
    public void Pause()
    {
        // IsPaused is static for other scripts to read; timeScale 0 freezes scaled time, while
        // Update and the per-frame key checks still run.
        IsPaused = true;
        Time.timeScale = 0f;
        selectedIndex = 0;

        // Adjust exit button and panel position for Test Mode vs normal
        bool testMode = TestModeManager.IsTestMode;
        if (testSettingsButton != null) testSettingsButton.SetActive(testMode);
        actualButtonCount = testMode ? 5 : 4;
        // In both layouts the box keeps its 800x500 size; only To Title and the hint move.
        if (testMode)
        {
            if (exitBtnRect != null) exitBtnRect.anchoredPosition = new Vector2(0f, -195f);
            if (bgBoxRect != null) bgBoxRect.sizeDelta = new Vector2(800f, 500f);
            if (hintTextRect != null) hintTextRect.anchoredPosition = new Vector2(0f, -270f);
        }
        else
        {
            // Normal layout moves To Title into slot 3's place, 70 below Help, and the hint 70
            // higher to match.
            if (exitBtnRect != null) exitBtnRect.anchoredPosition = new Vector2(0f, -125f);
            if (bgBoxRect != null) bgBoxRect.sizeDelta = new Vector2(800f, 500f);
            if (hintTextRect != null) hintTextRect.anchoredPosition = new Vector2(0f, -200f);
        }

        // The panel is shown first: the highlight skips buttons that are not active.
        pausePanel.SetActive(true);
        UpdateHighlight();
    }

    /// <summary>
    /// Resume the game
    /// </summary>
    public void Resume()
    {
        // IsPaused is cleared even when time stays frozen below.
        IsPaused = false;
        // Don't restore time if dialogue or story viewer is visible
        bool dialogueVisible = DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue();
        bool storyVisible = StageStoryViewer.Instance != null && StageStoryViewer.Instance.IsActive;
        // Dialogue or the story viewer keeps time stopped, so resuming here must not restart it.
        if (!dialogueVisible && !storyVisible)
        {
            Time.timeScale = 1f;
        }
        pausePanel.SetActive(false);
    }

    /// <summary>
    /// Exit to main menu
    /// </summary>
    public void ExitToMainMenu()
    {
        // Time.timeScale is global and persists across scene loads, so it is restored before
        // leaving.
        IsPaused = false;
        Time.timeScale = 1f;
        // Close any active run session
        if (RewardManager.Instance != null) RewardManager.Instance.EndRun();
        // With the default name, the target scene is on the ignored list, so no pause menu is
        // created there.
        SceneManager.LoadScene(mainMenuSceneName);
    }

    /// <summary>
    /// Only the registered instance clears the statics, so a duplicate destroyed in Awake cannot
    /// wipe the live one; resetting IsPaused keeps a destroyed menu from leaving the game flagged
    /// as paused.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            IsPaused = false;
            Instance = null;
        }
    }
}
