using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

// ============================================================
// StageStoryViewer.cs
//
//   - Baked fields (storyCanvasRef …) are optional: if assigned the script uses
//     them; otherwise it falls back to BuildUI().
//   - Right-click "Bake Story to Scene" writes the hierarchy into the
//     serialized references for a permanent scene bake.
//   - Stage 1 intro/outro story drives from GalleryData SO first, with
//     hardcoded 4/3-scene fallback when the SO is unset.
// ============================================================

public class StageStoryViewer : MonoBehaviour
{
    // ── Baked scene references (optional — leave empty to use BuildUI) ───────
    [Header("Scene Refs (Baked — do not edit manually)")]
    [SerializeField] private Canvas      storyCanvasRef;
    [SerializeField] private GameObject  overlayRootRef;
    [SerializeField] private CanvasGroup overlayGroupRef;
    [SerializeField] private Image       artworkImageRef;
    [SerializeField] private CanvasGroup artworkGroupRef;
    [SerializeField] private Text        speakerTextRef;
    [SerializeField] private Text        dialogueTextRef;
    [SerializeField] private Text        progressTextRef;

    // ── Live refs (set in Awake from whichever source is available) ──────────
    private Canvas      storyCanvas;
    private GameObject  overlayRoot;
    private CanvasGroup overlayGroup;
    private Image       artworkImage;
    private CanvasGroup artworkGroup;
    private Text        speakerText;
    private Text        dialogueText;
    private Text        progressText;
    private Text        skipBtnText;

    // ── State ────────────────────────────────────────────────────────────────
    private bool      uiReady         = false;
    private bool      active          = false;
    private bool      typewriterRunning = false;
    private string    fullLine        = "";
    private Coroutine typewriterCo    = null;
    private bool      advancePressed  = false;
    private bool      skipPressed     = false;

    // Stage whose skip preference the toggle button edits
    private int currentStageNum = 0;

    private class SCLine  { public string speaker, text; }
    private class SCScene { public Sprite  artwork;  public SCLine[] lines; }

    // ── Singleton ────────────────────────────────────────────────────────────
    public static StageStoryViewer Instance { get; private set; }
    public bool IsActive => active;

    /// <summary>True while the intro black-screen overlay is showing but a story has not yet started playing.</summary>
    public bool IsBlackScreenVisible => overlayRoot != null && overlayRoot.activeSelf && !active;

    // ── Skip preferences ──────────────────────────────────────────────────────

    private static string SkipPrefKey(int stageNum) => $"SkipStory_Stage{stageNum}";

    public static bool ShouldSkipIntro(int stageNum)
    {
        return PlayerPrefs.GetInt(SkipPrefKey(stageNum), 0) == 1;
    }

    public static bool ShouldSkipOutro(int stageNum)
    {
        return PlayerPrefs.GetInt(SkipPrefKey(stageNum), 0) == 1;
    }

    private void UpdateSkipButtonLabel()
    {
        if (skipBtnText == null) return;
        bool skip = PlayerPrefs.GetInt(SkipPrefKey(currentStageNum), 0) == 1;
        skipBtnText.text = "Skip Story [" + (skip ? "✓" : " ") + "]";
    }

    private void OnSkipToggleClicked()
    {
        string key = SkipPrefKey(currentStageNum);
        bool current = PlayerPrefs.GetInt(key, 0) == 1;
        PlayerPrefs.SetInt(key, current ? 0 : 1);
        PlayerPrefs.Save();
        UpdateSkipButtonLabel();
        skipPressed = true;   // also terminates any in-progress story
    }

    private void Awake()
    {
        if (Instance == null) Instance = this;
        else { Destroy(gameObject); return; }

        EnsureUI();

        // Overlay is visible from the first frame.
        overlayRoot.SetActive(true);
        overlayGroup.alpha = 1f;
        PreloadFirstArtwork();
    }

    private void Start()
    {
    }

    /// <summary>Hide the black screen overlay.</summary>
    public void HideBlackScreen()
    {
        if (overlayRoot != null) overlayRoot.SetActive(false);
    }

    private void PreloadFirstArtwork()
    {
        if (artworkImage == null) return;
        GalleryPageData s1 = LoadStagePageData(1);
        if (s1 != null && s1.introStoryScenes != null && s1.introStoryScenes.Length > 0 && s1.introStoryScenes[0].artwork != null)
        {
            artworkImage.sprite = s1.introStoryScenes[0].artwork;
            artworkImage.color  = Color.white;
            if (artworkGroup != null) artworkGroup.alpha = 1f;
        }
    }

    private void Update()
    {
        if (!active) return;
        var kb = Keyboard.current;
        if (kb != null)
        {
            if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame || kb.rightArrowKey.wasPressedThisFrame)
                advancePressed = true;
            if (kb.escapeKey.wasPressedThisFrame) skipPressed = true;
        }
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.wasPressedThisFrame) advancePressed = true;
    }

    // ── Public entry points ──────────────────────────────────────────────────

    public IEnumerator ShowStage1Intro()
    {
        EnsureUI();
        currentStageNum = 1;
        UpdateSkipButtonLabel();
        BGMManager.Instance?.PlayContextBGM("Sounds/BGM2/イントロな登場");
        yield return StartCoroutine(PlayStory(BuildIntroScenes(), alreadyVisible: true));
        PlayerPrefs.SetInt("stage1_intro_seen", 1);
        PlayerPrefs.Save();
    }

    public IEnumerator ShowStage1Outro()
    {
        EnsureUI();
        currentStageNum = 1;
        UpdateSkipButtonLabel();
        yield return StartCoroutine(PlayStory(BuildOutroScenes()));
        PlayerPrefs.SetInt("stage1_outro_seen", 1);
        PlayerPrefs.Save();
    }

    // ── Scene data factories ─────────────────────────────────────────────────

    private GalleryPageData LoadStagePageData(int stageNumber)
    {
        GalleryPageData[] all = Resources.LoadAll<GalleryPageData>("Data/GalleryPages");
        if (all != null)
        {
            foreach (var g in all)
                if (g.stageId == stageNumber) return g;
        }
        return null;
    }

    private SCScene[] ConvertScenes(StoryScene[] scenes)
    {
        if (scenes == null || scenes.Length == 0) return null;
        var result = new SCScene[scenes.Length];
        for (int i = 0; i < scenes.Length; i++)
        {
            var s = scenes[i];
            var lines = new SCLine[s.dialogueLines?.Length ?? 0];
            for (int j = 0; j < lines.Length; j++)
                lines[j] = new SCLine { speaker = s.dialogueLines[j].speakerName, text = s.dialogueLines[j].dialogueText };
            result[i] = new SCScene { artwork = s.artwork, lines = lines };
        }
        return result;
    }

    private SCScene[] BuildIntroScenes()
    {
        GalleryPageData s1 = LoadStagePageData(1);
        if (s1 != null && s1.introStoryScenes != null && s1.introStoryScenes.Length > 0)
            return ConvertScenes(s1.introStoryScenes);
        // Fallback hardcoded dialogue
        Debug.LogWarning("[StageStoryViewer] No GalleryPageData found for stageId=1 — using hardcoded fallback dialogue.");
        return new SCScene[] {
            new SCScene { artwork = null, lines = new[] { new SCLine { speaker="Maria",     text="Welcome, brave hero. The ocean kingdom awaits your courage." } } },
            new SCScene { artwork = null, lines = new[] { new SCLine { speaker="King Tako", text="The dark tides have risen... We need your help to restore balance." } } },
            new SCScene { artwork = null, lines = new[] { new SCLine { speaker="Maria",     text="The coral reefs are withering... something is draining their life force." } } },
            new SCScene { artwork = null, lines = new[] { new SCLine { speaker="King Tako", text="The Shadow Kraken feeds on the ocean's energy. We must find its lair." } } }
        };
    }

    private SCScene[] BuildOutroScenes()
    {
        GalleryPageData s1 = LoadStagePageData(1);
        if (s1 != null && s1.outroStoryScenes != null && s1.outroStoryScenes.Length > 0)
            return ConvertScenes(s1.outroStoryScenes);
        // Fallback hardcoded dialogue
        Debug.LogWarning("[StageStoryViewer] No GalleryPageData found for stageId=1 — using hardcoded fallback dialogue.");
        return new SCScene[] {
            new SCScene { artwork = null, lines = new[] {
                new SCLine { speaker="Maria",     text="Look! The ancient seal is breaking. We must hurry!" },
                new SCLine { speaker="???",        text="You cannot stop what has already begun..." },
                new SCLine { speaker="King Tako",  text="Do not listen to the shadows. Together, we are stronger!" }
            }},
            new SCScene { artwork = null, lines = new[] {
                new SCLine { speaker="???",        text="Foolish creatures... I am the abyss itself!" },
                new SCLine { speaker="Maria",      text="Don't falter! Strike now while it's vulnerable!" },
                new SCLine { speaker="King Tako",  text="For our kingdom! CHARGE!" }
            }},
            new SCScene { artwork = null, lines = new[] {
                new SCLine { speaker="Maria",      text="The light returns... You did it, hero!" },
                new SCLine { speaker="King Tako",  text="The ocean kingdom shall remember your bravery for eternity." }
            }}
        };
    }

    // ── Story playback ───────────────────────────────────────────────────────

    private IEnumerator PlayStory(SCScene[] scenes, bool alreadyVisible = false)
    {
        if (scenes == null || scenes.Length == 0) yield break;

        active = true; advancePressed = false; skipPressed = false;
        Time.timeScale = 0f;                          // freeze — no gameplay during story
        if (RightUIDecorator.Instance != null)         // hide HUD — story has no timer or stats
            RightUIDecorator.Instance.SetHUDVisible(false);

        int si = 0, li = 0;
        SetArtwork(scenes[si]);
        artworkGroup.alpha = 1f;
        UpdateProgress(si, scenes.Length);

        overlayRoot.SetActive(true);
        if (alreadyVisible)
        {
            overlayGroup.alpha = 1f;   // overlay already showing — seamless cut-in
        }
        else
        {
            overlayGroup.alpha = 0f;
            yield return StartCoroutine(Fade(overlayGroup, 0f, 1f, 0.4f));
        }

        // A scene without lines shows its artwork alone until the next advance.
        if (li < scenes[si].lines.Length) ShowLine(scenes[si].lines[li]);

        bool done = false;
        while (!done)
        {
            if (skipPressed) { skipPressed = false; StopTypewriter(); done = true; break; }

            if (advancePressed)
            {
                advancePressed = false;
                if (typewriterRunning)
                {
                    StopTypewriter();
                    dialogueText.text = fullLine;
                }
                else
                {
                    li++;
                    if (li < scenes[si].lines.Length)
                    {
                        ShowLine(scenes[si].lines[li]);
                    }
                    else
                    {
                        si++; li = 0;
                        if (si >= scenes.Length) { done = true; break; }
                        yield return StartCoroutine(Fade(artworkGroup, 1f, 0f, 0.3f));
                        SetArtwork(scenes[si]);
                        UpdateProgress(si, scenes.Length);
                        yield return StartCoroutine(Fade(artworkGroup, 0f, 1f, 0.3f));
                        if (li < scenes[si].lines.Length) ShowLine(scenes[si].lines[li]);
                    }
                }
            }
            yield return null;
        }

        StopTypewriter();
        yield return StartCoroutine(Fade(overlayGroup, 1f, 0f, 0.4f));
        overlayRoot.SetActive(false);
        active = false;
        if (RightUIDecorator.Instance != null)
            RightUIDecorator.Instance.SetHUDVisible(true);   // show HUD — gameplay resuming
        Time.timeScale = 1f;
    }

    // ── Typewriter ───────────────────────────────────────────────────────────

    private void ShowLine(SCLine line)
    {
        speakerText.text = line.speaker ?? "";
        fullLine         = line.text    ?? "";
        StopTypewriter();
        typewriterCo = StartCoroutine(Typewriter(fullLine));
    }

    private void StopTypewriter()
    {
        if (typewriterCo != null) { StopCoroutine(typewriterCo); typewriterCo = null; }
        typewriterRunning = false;
    }

    private IEnumerator Typewriter(string text)
    {
        typewriterRunning = true;
        dialogueText.text = "";
        for (int i = 0; i < text.Length; i++)
        {
            dialogueText.text = text.Substring(0, i + 1);
            yield return new WaitForSecondsRealtime(0.03f);
        }
        typewriterRunning = false;
        typewriterCo      = null;
    }

    // ── Helpers ──────────────────────────────────────────────────────────────

    private void SetArtwork(SCScene scene)
    {
        artworkImage.sprite = scene.artwork;
        artworkImage.color  = scene.artwork != null ? Color.white : Color.clear;
    }

    private void UpdateProgress(int si, int total)
    {
        progressText.text = $"{si + 1} / {total}";
    }

    private IEnumerator Fade(CanvasGroup cg, float from, float to, float dur)
    {
        float t = 0f; cg.alpha = from;
        while (t < dur) { t += Time.unscaledDeltaTime; cg.alpha = Mathf.Lerp(from, to, t / dur); yield return null; }
        cg.alpha = to;
    }

    // ════════════════════════════════════════════════════════════════════════
    // ENSURE UI  — use baked refs if present, else build at runtime
    // ════════════════════════════════════════════════════════════════════════

    private void EnsureUI()
    {
        if (uiReady) return;

        // Check if scene was already baked
        if (storyCanvasRef != null)
        {
            storyCanvas  = storyCanvasRef;
            overlayRoot  = overlayRootRef;
            overlayGroup = overlayGroupRef;
            artworkImage = artworkImageRef;
            artworkGroup = artworkGroupRef;
            speakerText  = speakerTextRef;
            dialogueText = dialogueTextRef;
            progressText = progressTextRef;
        }
        else
        {
            BuildUI();
        }

        uiReady = true;
    }

    // ════════════════════════════════════════════════════════════════════════
    // BAKE — builds the hierarchy in the scene and stores the serialized refs
    // ════════════════════════════════════════════════════════════════════════

    [ContextMenu("Bake Story to Scene")]
    public void BakeStoryToScene()
    {
        // Tear down and rebuild as children of this GameObject, then record refs.
        Canvas old = GetComponentInChildren<Canvas>(true);
        if (old != null) DestroyImmediate(old.gameObject);

        // ── Create story canvas ──
        var canvasGo = new GameObject("StageStoryCanvas");
        canvasGo.transform.SetParent(transform);

        storyCanvasRef              = canvasGo.AddComponent<Canvas>();
        storyCanvasRef.renderMode   = RenderMode.ScreenSpaceOverlay;
        storyCanvasRef.sortingOrder = 200;

        var scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode          = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution  = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight   = 0.5f;
        canvasGo.AddComponent<GraphicRaycaster>();

        // ── Overlay root ──
        var ovGo = new GameObject("OverlayRoot");
        ovGo.transform.SetParent(canvasGo.transform, false);
        var bg = ovGo.AddComponent<Image>(); bg.color = Color.black; bg.raycastTarget = false;
        var bgRt = ovGo.GetComponent<RectTransform>();
        bgRt.anchorMin = Vector2.zero; bgRt.anchorMax = Vector2.one;
        bgRt.offsetMin = bgRt.offsetMax = Vector2.zero;
        overlayGroupRef        = ovGo.AddComponent<CanvasGroup>();
        overlayGroupRef.alpha  = 0f;
        overlayRootRef         = ovGo;

        // ── Artwork container ──
        var artCont = new GameObject("ArtworkContainer");
        artCont.transform.SetParent(ovGo.transform, false);
        var artContRt = artCont.AddComponent<RectTransform>();
        artContRt.anchorMin = Vector2.zero; artContRt.anchorMax = Vector2.one;
        artContRt.offsetMin = artContRt.offsetMax = Vector2.zero;
        artworkGroupRef        = artCont.AddComponent<CanvasGroup>();
        artworkGroupRef.alpha  = 1f;

        var artImgGo = new GameObject("ArtworkImage");
        artImgGo.transform.SetParent(artCont.transform, false);
        artworkImageRef               = artImgGo.AddComponent<Image>();
        artworkImageRef.color         = Color.clear;
        artworkImageRef.preserveAspect = true;
        artworkImageRef.raycastTarget  = false;
        var artImgRt = artImgGo.GetComponent<RectTransform>();
        artImgRt.anchorMin = Vector2.zero; artImgRt.anchorMax = Vector2.one;
        artImgRt.offsetMin = artImgRt.offsetMax = Vector2.zero;

        // Censor host
        var censorGo = new GameObject("NSFWCensorHost");
        censorGo.transform.SetParent(ovGo.transform, false);
        var censorRt = censorGo.AddComponent<RectTransform>();
        censorRt.anchorMin = Vector2.zero; censorRt.anchorMax = Vector2.one;
        censorRt.offsetMin = censorRt.offsetMax = Vector2.zero;
        var censorController = censorGo.AddComponent<CensorOverlay>();
        censorController.Init(80);

        // Progress text
        var pgGo = new GameObject("ProgressText");
        pgGo.transform.SetParent(ovGo.transform, false);
        progressTextRef             = pgGo.AddComponent<Text>();
        progressTextRef.font        = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        progressTextRef.fontSize    = 20;
        progressTextRef.color       = new Color(0.60f, 0.60f, 0.60f);
        progressTextRef.alignment   = TextAnchor.MiddleRight;
        progressTextRef.raycastTarget = false;
        progressTextRef.text        = "1 / 4";
        var pgRt = pgGo.GetComponent<RectTransform>();
        pgRt.anchorMin = new Vector2(1, 1); pgRt.anchorMax = new Vector2(1, 1);
        pgRt.pivot = new Vector2(1, 1);
        pgRt.anchoredPosition = new Vector2(-20, -15);
        pgRt.sizeDelta = new Vector2(250, 30);

        // Dialogue box panel
        var dbGo = new GameObject("DialogueBox");
        dbGo.transform.SetParent(ovGo.transform, false);
        var dbBg = dbGo.AddComponent<Image>(); dbBg.color = new Color(0.05f, 0.05f, 0.10f, 0.85f); dbBg.raycastTarget = false;
        var dbRt = dbGo.GetComponent<RectTransform>();
        dbRt.anchorMin = new Vector2(0,0); dbRt.anchorMax = new Vector2(1,0);
        dbRt.pivot = new Vector2(0.5f, 0f);
        dbRt.anchoredPosition = Vector2.zero; dbRt.sizeDelta = new Vector2(0, 200);

        var spGo = new GameObject("SpeakerName");
        spGo.transform.SetParent(dbGo.transform, false);
        speakerTextRef = spGo.AddComponent<Text>();
        speakerTextRef.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        speakerTextRef.fontSize = 28; speakerTextRef.fontStyle = FontStyle.Bold;
        speakerTextRef.color = new Color(0.90f, 0.80f, 0.40f);
        speakerTextRef.alignment = TextAnchor.MiddleLeft;
        speakerTextRef.raycastTarget = false; speakerTextRef.text = "Speaker Name";
        var spRt = spGo.GetComponent<RectTransform>();
        spRt.anchorMin = new Vector2(0,1); spRt.anchorMax = new Vector2(1,1);
        spRt.pivot = new Vector2(0, 1);
        spRt.anchoredPosition = new Vector2(25, -15); spRt.sizeDelta = new Vector2(-50, 35);

        var dtGo = new GameObject("DialogueText");
        dtGo.transform.SetParent(dbGo.transform, false);
        dialogueTextRef = dtGo.AddComponent<Text>();
        dialogueTextRef.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        dialogueTextRef.fontSize = 24;
        dialogueTextRef.color = new Color(0.90f, 0.90f, 0.90f);
        dialogueTextRef.alignment = TextAnchor.UpperLeft;
        dialogueTextRef.horizontalOverflow = HorizontalWrapMode.Wrap;
        dialogueTextRef.verticalOverflow   = VerticalWrapMode.Overflow;
        dialogueTextRef.raycastTarget      = false; dialogueTextRef.text = "Story dialogue text appears here...";
        var dtRt = dtGo.GetComponent<RectTransform>();
        dtRt.anchorMin = Vector2.zero; dtRt.anchorMax = Vector2.one;
        dtRt.offsetMin = new Vector2(25, 30); dtRt.offsetMax = new Vector2(-25, -55);

        var hiGo = new GameObject("HintText");
        hiGo.transform.SetParent(dbGo.transform, false);
        var hintT = hiGo.AddComponent<Text>();
        hintT.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        hintT.fontSize = 17;
        hintT.color = new Color(0.45f, 0.45f, 0.45f);
        hintT.alignment = TextAnchor.LowerCenter;
        hintT.text = "Click / Space / Enter / → to advance  │  ESC to skip";
        hintT.raycastTarget = false;
        var hiRt = hiGo.GetComponent<RectTransform>();
        hiRt.anchorMin = new Vector2(0,0); hiRt.anchorMax = new Vector2(1,0);
        hiRt.pivot = new Vector2(0.5f, 0f);
        hiRt.anchoredPosition = new Vector2(0,5); hiRt.sizeDelta = new Vector2(0,25);

        // Hide overlay by default
        ovGo.SetActive(false);

        Debug.Log("[StageStoryViewer] BakeStoryToScene complete.");
    }

    // ════════════════════════════════════════════════════════════════════════
    // RUNTIME UI BUILDER  (used when no baked refs are assigned)
    // ════════════════════════════════════════════════════════════════════════

    private void BuildUI()
    {
        // ---- Own canvas (screen space overlay) ----
        var canvasGo         = new GameObject("StageStoryCanvas");
        canvasGo.transform.SetParent(transform);
        storyCanvas          = canvasGo.AddComponent<Canvas>();
        storyCanvas.renderMode   = RenderMode.ScreenSpaceOverlay;
        storyCanvas.sortingOrder = 200;
        
        var scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode      = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight  = 0.5f;
        canvasGo.AddComponent<GraphicRaycaster>();

        // ---- Overlay root ----
        overlayRoot = new GameObject("OverlayRoot");
        overlayRoot.transform.SetParent(canvasGo.transform, false);
        var bg = overlayRoot.AddComponent<Image>(); bg.color = Color.black; bg.raycastTarget = false;
        var bgRt = overlayRoot.GetComponent<RectTransform>();
        bgRt.anchorMin = Vector2.zero; bgRt.anchorMax = Vector2.one;
        bgRt.offsetMin = bgRt.offsetMax = Vector2.zero;
        overlayGroup       = overlayRoot.AddComponent<CanvasGroup>();
        overlayGroup.alpha = 0f;

        // ---- Artwork container ----
        var artCont = new GameObject("ArtworkContainer");
        artCont.transform.SetParent(overlayRoot.transform, false);
        var artContRt = artCont.AddComponent<RectTransform>();
        artContRt.anchorMin = Vector2.zero; artContRt.anchorMax = Vector2.one;
        artContRt.offsetMin = artContRt.offsetMax = Vector2.zero;
        artworkGroup       = artCont.AddComponent<CanvasGroup>();
        artworkGroup.alpha = 1f;

        var artImgGo = new GameObject("ArtworkImage");
        artImgGo.transform.SetParent(artCont.transform, false);
        artworkImage               = artImgGo.AddComponent<Image>();
        artworkImage.color         = Color.clear;
        artworkImage.preserveAspect = true;
        artworkImage.raycastTarget  = false;
        var artImgRt = artImgGo.GetComponent<RectTransform>();
        artImgRt.anchorMin = Vector2.zero; artImgRt.anchorMax = Vector2.one;
        artImgRt.offsetMin = artImgRt.offsetMax = Vector2.zero;

        // ---- Censor overlay ----
        var censorGo = new GameObject("NSFWCensorHost");
        censorGo.transform.SetParent(overlayRoot.transform, false);
        var censorRt = censorGo.AddComponent<RectTransform>();
        censorRt.anchorMin = Vector2.zero; censorRt.anchorMax = Vector2.one;
        censorRt.offsetMin = censorRt.offsetMax = Vector2.zero;
        var censorController = censorGo.AddComponent<CensorOverlay>();
        censorController.Init(80);

        // ---- Progress text ----
        var pgGo = new GameObject("ProgressText");
        pgGo.transform.SetParent(overlayRoot.transform, false);
        progressText             = pgGo.AddComponent<Text>();
        progressText.font        = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        progressText.fontSize    = 20;
        progressText.color       = new Color(0.60f, 0.60f, 0.60f);
        progressText.alignment   = TextAnchor.MiddleRight;
        progressText.raycastTarget = false;
        var pgRt = pgGo.GetComponent<RectTransform>();
        pgRt.anchorMin = new Vector2(1, 1); pgRt.anchorMax = new Vector2(1, 1);
        pgRt.pivot = new Vector2(1, 1);
        pgRt.anchoredPosition = new Vector2(-20, -15);
        pgRt.sizeDelta = new Vector2(250, 30);

        // ---- Skip toggle button (top-right) ----
        var skipGo = new GameObject("SkipToggleButton");
        skipGo.transform.SetParent(overlayRoot.transform, false);
        var skipBg = skipGo.AddComponent<Image>();
        skipBg.color = new Color(0.08f, 0.08f, 0.08f, 0.65f);
        var skipBtn = skipGo.AddComponent<Button>();
        skipBtn.targetGraphic = skipBg;
        var skipColors = skipBtn.colors;
        skipColors.normalColor      = Color.white;
        skipColors.highlightedColor = new Color(1.3f, 1.3f, 1.3f);
        skipColors.pressedColor     = new Color(0.7f, 0.7f, 0.7f);
        skipBtn.colors = skipColors;
        skipBtn.onClick.AddListener(OnSkipToggleClicked);
        var skipRt = skipGo.GetComponent<RectTransform>();
        skipRt.anchorMin = new Vector2(1, 1); skipRt.anchorMax = new Vector2(1, 1);
        skipRt.pivot = new Vector2(1, 1);
        skipRt.anchoredPosition = new Vector2(-20, -50);
        skipRt.sizeDelta = new Vector2(200, 30);

        // Child label text
        var skipTxtGo = new GameObject("Text");
        skipTxtGo.transform.SetParent(skipGo.transform, false);
        skipBtnText = skipTxtGo.AddComponent<Text>();
        skipBtnText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        skipBtnText.fontSize = 18;
        skipBtnText.color = new Color(0.75f, 0.75f, 0.75f);
        skipBtnText.alignment = TextAnchor.MiddleCenter;
        skipBtnText.raycastTarget = false;
        skipBtnText.text = "Skip Intro [ ]";
        var skipTxtRt = skipTxtGo.GetComponent<RectTransform>();
        skipTxtRt.anchorMin = Vector2.zero; skipTxtRt.anchorMax = Vector2.one;
        skipTxtRt.offsetMin = skipTxtRt.offsetMax = Vector2.zero;

        // ---- Dialogue box panel ----
        var dbGo = new GameObject("DialogueBox");
        dbGo.transform.SetParent(overlayRoot.transform, false);
        var dbBg = dbGo.AddComponent<Image>(); dbBg.color = new Color(0.05f, 0.05f, 0.10f, 0.85f); dbBg.raycastTarget = false;
        var dbRt = dbGo.GetComponent<RectTransform>();
        dbRt.anchorMin = new Vector2(0,0); dbRt.anchorMax = new Vector2(1,0);
        dbRt.pivot = new Vector2(0.5f, 0f);
        dbRt.anchoredPosition = Vector2.zero; dbRt.sizeDelta = new Vector2(0, 200);

        var spGo = new GameObject("SpeakerName");
        spGo.transform.SetParent(dbGo.transform, false);
        speakerText = spGo.AddComponent<Text>();
        speakerText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        speakerText.fontSize = 28; speakerText.fontStyle = FontStyle.Bold;
        speakerText.color = new Color(0.90f, 0.80f, 0.40f);
        speakerText.alignment = TextAnchor.MiddleLeft;
        speakerText.raycastTarget = false;
        var spRt = spGo.GetComponent<RectTransform>();
        spRt.anchorMin = new Vector2(0,1); spRt.anchorMax = new Vector2(1,1);
        spRt.pivot = new Vector2(0, 1);
        spRt.anchoredPosition = new Vector2(25, -15); spRt.sizeDelta = new Vector2(-50, 35);

        var dtGo = new GameObject("DialogueText");
        dtGo.transform.SetParent(dbGo.transform, false);
        dialogueText = dtGo.AddComponent<Text>();
        dialogueText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        dialogueText.fontSize = 24;
        dialogueText.color = new Color(0.90f, 0.90f, 0.90f);
        dialogueText.alignment = TextAnchor.UpperLeft;
        dialogueText.horizontalOverflow = HorizontalWrapMode.Wrap;
        dialogueText.verticalOverflow   = VerticalWrapMode.Overflow;
        dialogueText.raycastTarget      = false;
        var dtRt = dtGo.GetComponent<RectTransform>();
        dtRt.anchorMin = Vector2.zero; dtRt.anchorMax = Vector2.one;
        dtRt.offsetMin = new Vector2(25, 30); dtRt.offsetMax = new Vector2(-25, -55);

        var hiGo = new GameObject("HintText");
        hiGo.transform.SetParent(dbGo.transform, false);
        var hintT = hiGo.AddComponent<Text>();
        hintT.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        hintT.fontSize = 17;
        hintT.color = new Color(0.45f, 0.45f, 0.45f);
        hintT.alignment = TextAnchor.LowerCenter;
        hintT.text = "Click / Space / Enter / → to advance  │  ESC to skip";
        hintT.raycastTarget = false;
        var hiRt = hiGo.GetComponent<RectTransform>();
        hiRt.anchorMin = new Vector2(0,0); hiRt.anchorMax = new Vector2(1,0);
        hiRt.pivot = new Vector2(0.5f, 0f);
        hiRt.anchoredPosition = new Vector2(0,5); hiRt.sizeDelta = new Vector2(0,25);

        // Hide overlay by default
        overlayRoot.SetActive(false);
    }
}
