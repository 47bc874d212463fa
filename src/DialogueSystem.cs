using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class DialogueSystem : MonoBehaviour
{
    public static DialogueSystem Instance { get; private set; }

    // UI Elements
    private GameObject dialogueRoot;
    private Text speakerNameText;

    // Girl
    private GameObject girlPortraitObj;
    private Image girlPortraitImage;
    private Image girlFrameImage;
    private GameObject girlTextBoxObj;
    private Image girlTextBoxImage;
    private Text girlNameText;
    private Text girlDialogueText;

    // Boss
    private GameObject bossContainer;
    private GameObject bossPortraitObj;
    private Image bossPortraitImage;
    private Image bossFrameImage;
    private GameObject bossTextBoxObj;
    private Image bossTextBoxImage;
    private Text bossNameText;
    private Text bossDialogueText;

    private bool bossHasAppeared = false;
    private bool uiCreated = false;

    // ===== Baked scene references (populated by Bake menu, used at play time if available) =====
    [Header("Scene Refs (Baked — do not edit manually)")]
    [SerializeField] private Canvas dialogueCanvasRef;
    [SerializeField] private GameObject dialogueRootRef;
    [SerializeField] private Image girlPortraitImageRef;
    [SerializeField] private Image girlFrameImageRef;
    [SerializeField] private Image bossPortraitImageRef;
    [SerializeField] private Image bossFrameImageRef;
    [SerializeField] private GameObject bossContainerRef;
    [SerializeField] private Image girlTextBoxImageRef;
    [SerializeField] private Text speakerNameTextRef;
    [SerializeField] private Text girlDialogueTextRef;

    // Girl portrait sprite
    private Sprite girlPortrait;
    
    // Boss portrait (fallback if BossIcons not available)
    private Sprite bossPortrait;

    private Sprite frameSprite;
    private Sprite dialogueBoxSprite;
    private Sprite portraitFrameSprite;
    private Sprite talkBox1Sprite;
    private Sprite talkBox2Sprite;
    private GameObject talkBox1Obj;
    private GameObject talkBox2Obj;
    private Coroutine dialogueCoroutine;
    private Coroutine autoHideCoroutine;

    private bool isShowingDialogue = false;
    private Speaker currentSpeaker = Speaker.Girl;
    private bool isTyping = false;
    private bool skipTypewriter = false;
    private bool lineFullyShown = false;
    private bool advanceRequested = false;

    public enum Speaker { Girl, Boss }

    [System.Serializable]
    public class DialogueLine
    {
        public Speaker speaker;
        public string name;
        public string text;
        public float duration;
        public DialogueLine(Speaker s, string n, string t, float d = 3f) { speaker = s; name = n; text = t; duration = d; }
    }

    // Dialogue data
    private Dictionary<string, List<DialogueLine>> stageIntros;
    private Dictionary<string, List<DialogueLine>> bossEntranceDialogues;
    private Dictionary<string, List<DialogueLine>> bossDefeatDialogues;

    // Wave comments
    private List<string> girlWaveComments;
    private List<string> girlHitReactions;
    private List<string> girlLullComments;
    private List<string> girlPower50Comments;
    private List<string> girlPowerActiveComments;

    // Infinity mode
    private List<DialogueLine> infinityModeIntro;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        var sw = Stopwatch.StartNew();
        LoadSprites();
        long t1 = sw.ElapsedMilliseconds;
        CreateDialogueUI();
        long t2 = sw.ElapsedMilliseconds;
        DefineDialogues();
        long t3 = sw.ElapsedMilliseconds;
        UnityEngine.Debug.Log($"[DialogueSystem] Init: Sprites={t1}ms, UI={t2-t1}ms, Data={t3-t2}ms, Total={t3}ms");
    }
    
    private void LoadSprites()
    {
        // Girl portrait (Resources) — slice Maria box-icon via Sprite.Create (works even if texture is non-Sprite import)
        Texture2D mariaTex = Resources.Load<Texture2D>("ShootingTextures/Battle Asset/face -1");
        if (mariaTex != null)
        {
            // Sprite.Create with tight portrait rect (inner artwork of box icon; inverted PNG cropped).
            girlPortrait = Sprite.Create(mariaTex, new Rect(33f, 22f, 162f, 176f), new Vector2(0.5f, 0.5f), 100f);
        }
        if (girlPortrait == null)
            girlPortrait = Resources.Load<Sprite>("DialoguePortrait_1");

        // Load boss icon
        Texture2D bossIconTexture = Resources.Load<Texture2D>("UI/BossPortrait");
        if (bossIconTexture != null)
        {
            bossPortrait = Sprite.Create(bossIconTexture, new Rect(0, 0, bossIconTexture.width, bossIconTexture.height), new Vector2(0.5f, 0.5f), 100f);
        }

        frameSprite = Resources.Load<Sprite>("UI/Text_Screen01");
        dialogueBoxSprite = Resources.Load<Sprite>("UI/DialogueBox");
        portraitFrameSprite = Resources.Load<Sprite>("UI/PortraitFrame");
        talkBox1Sprite = Resources.Load<Sprite>("ShootingTextures/Battle Asset/talk box/talk -1");
        talkBox2Sprite = Resources.Load<Sprite>("ShootingTextures/Battle Asset/talk box/talk -2");
    }
    
    private Texture2D MakeWhiteTransparent(Texture2D source)
    {
        // Create a readable copy of the texture
        RenderTexture rt = RenderTexture.GetTemporary(source.width, source.height);
        Graphics.Blit(source, rt);
        
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = rt;
        
        Texture2D result = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
        result.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
        result.Apply();
        
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(rt);
        
        // Now make white parts transparent
        Color[] pixels = result.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
        {
            // If pixel is close to white, make it transparent
            if (pixels[i].r > 0.9f && pixels[i].g > 0.9f && pixels[i].b > 0.9f)
            {
                pixels[i].a = 0f;
            }
        }
        result.SetPixels(pixels);
        result.Apply();
        
        return result;
    }

    // ──────────────────── CONTEXT MENU BAKE ────────────────────

    /// <summary>
    /// CONTEXT MENU ONLY: Bakes the dialogue UI hierarchy as scene GameObjects.
    /// These can then be edited in the Scene view / Hierarchy.
    /// </summary>
    [ContextMenu("Bake Dialogue to Scene")]
    public void BakeDialogueToScene()
    {
        // Destroy old canvas if it exists
        var oldCanvas = GetComponentInChildren<Canvas>(true);
        if (oldCanvas != null) DestroyImmediate(oldCanvas.gameObject);

        // ── Canvas ──
        GameObject canvasGo = new GameObject("DialogueCanvas");
        canvasGo.transform.SetParent(this.transform);
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 60;
        var scaler = canvasGo.AddComponent<UnityEngine.UI.CanvasScaler>();
        scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;
        this.dialogueCanvasRef = canvas;

        // ── Dialogue root (dark overlay panel) ──
        GameObject rootGo = new GameObject("DialoguePanel");
        rootGo.transform.SetParent(canvasGo.transform, false);
        RectTransform rootRt = rootGo.AddComponent<RectTransform>();
        rootRt.anchorMin = Vector2.zero; rootRt.anchorMax = Vector2.one;
        rootRt.offsetMin = Vector2.zero; rootRt.offsetMax = Vector2.zero;
        Image rootBg = rootGo.AddComponent<Image>();
        rootBg.color = new Color(0f, 0f, 0.04f, 0.97f);
        this.dialogueRootRef = rootGo;

        // ── Girl Container (left portrait frame) ──
        GameObject girlContGo = new GameObject("GirlContainer");
        girlContGo.transform.SetParent(rootGo.transform, false);
        RectTransform girlContRt = girlContGo.AddComponent<RectTransform>();
        girlContRt.anchorMin = new Vector2(0.01f, 0.40f);
        girlContRt.anchorMax = new Vector2(0.19f, 0.72f);
        girlContRt.offsetMin = Vector2.zero; girlContRt.offsetMax = Vector2.zero;

        // Girl Frame (border)
        GameObject girlFrameGo = new GameObject("GirlFrame");
        girlFrameGo.transform.SetParent(girlContGo.transform, false);
        girlFrameImageRef = girlFrameGo.AddComponent<Image>();
        girlFrameImageRef.color = new Color(0.4f, 0.8f, 1f, 0.9f);
        girlFrameImageRef.raycastTarget = false;
        RectTransform girlFrameRt = girlFrameGo.GetComponent<RectTransform>();
        girlFrameRt.anchorMin = Vector2.zero; girlFrameRt.anchorMax = Vector2.one;
        girlFrameRt.offsetMin = Vector2.zero; girlFrameRt.offsetMax = Vector2.zero;

        // Girl Portrait
        GameObject girlPortraitGo = new GameObject("GirlPortrait");
        girlPortraitGo.transform.SetParent(girlContGo.transform, false);
        girlPortraitImageRef = girlPortraitGo.AddComponent<Image>();
        girlPortraitImageRef.preserveAspect = true;
        girlPortraitImageRef.raycastTarget = false;
        RectTransform girlPortraitRt = girlPortraitGo.GetComponent<RectTransform>();
        girlPortraitRt.anchorMin = new Vector2(0.04f, 0.04f);
        girlPortraitRt.anchorMax = new Vector2(0.96f, 0.96f);
        girlPortraitRt.offsetMin = Vector2.zero; girlPortraitRt.offsetMax = Vector2.zero;
        girlPortraitGo.AddComponent<CensorOverlay>().Init(32);

        // ── Boss Container (right portrait frame) ──
        GameObject bossContGo = new GameObject("BossContainer");
        bossContGo.transform.SetParent(rootGo.transform, false);
        RectTransform bossContRt = bossContGo.AddComponent<RectTransform>();
        bossContRt.anchorMin = new Vector2(0.81f, 0.40f);
        bossContRt.anchorMax = new Vector2(0.99f, 0.72f);
        bossContRt.offsetMin = Vector2.zero; bossContRt.offsetMax = Vector2.zero;
        this.bossContainerRef = bossContGo;

        // Boss Frame (border)
        GameObject bossFrameGo = new GameObject("BossFrame");
        bossFrameGo.transform.SetParent(bossContGo.transform, false);
        bossFrameImageRef = bossFrameGo.AddComponent<Image>();
        bossFrameImageRef.color = new Color(1f, 0.5f, 0.4f, 0.9f);
        bossFrameImageRef.raycastTarget = false;
        RectTransform bossFrameRt = bossFrameGo.GetComponent<RectTransform>();
        bossFrameRt.anchorMin = Vector2.zero; bossFrameRt.anchorMax = Vector2.one;
        bossFrameRt.offsetMin = Vector2.zero; bossFrameRt.offsetMax = Vector2.zero;

        // Boss Portrait
        GameObject bossPortraitGo = new GameObject("BossPortrait");
        bossPortraitGo.transform.SetParent(bossContGo.transform, false);
        bossPortraitImageRef = bossPortraitGo.AddComponent<Image>();
        bossPortraitImageRef.preserveAspect = true;
        bossPortraitImageRef.raycastTarget = false;
        bossPortraitImageRef.color = new Color(1f, 1f, 1f, 0.3f);
        RectTransform bossPortraitRt = bossPortraitGo.GetComponent<RectTransform>();
        bossPortraitRt.anchorMin = new Vector2(0.04f, 0.04f);
        bossPortraitRt.anchorMax = new Vector2(0.96f, 0.96f);
        bossPortraitRt.offsetMin = Vector2.zero; bossPortraitRt.offsetMax = Vector2.zero;
        bossPortraitGo.AddComponent<CensorOverlay>().Init(32);

        bossContGo.SetActive(false);

        // ── Text Box (bottom panel) ──
        GameObject textBoxGo = new GameObject("DialogueTextBox");
        textBoxGo.transform.SetParent(rootGo.transform, false);
        RectTransform textBoxRt = textBoxGo.AddComponent<RectTransform>();
        textBoxRt.anchorMin = new Vector2(0.20f, 0.02f);
        textBoxRt.anchorMax = new Vector2(0.80f, 0.25f);
        textBoxRt.offsetMin = Vector2.zero; textBoxRt.offsetMax = Vector2.zero;
        girlTextBoxImageRef = textBoxGo.AddComponent<Image>();
        girlTextBoxImageRef.color = new Color(0.08f, 0.22f, 0.55f, 0.93f);
        girlTextBoxImageRef.raycastTarget = false;

        // Speaker Name
        GameObject speakerGo = new GameObject("SpeakerName");
        speakerGo.transform.SetParent(textBoxGo.transform, false);
        speakerNameTextRef = speakerGo.AddComponent<Text>();
        speakerNameTextRef.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        speakerNameTextRef.fontSize = 22; speakerNameTextRef.fontStyle = FontStyle.Bold;
        speakerNameTextRef.color = new Color(0.9f, 0.95f, 1f);
        speakerNameTextRef.alignment = TextAnchor.MiddleLeft;
        speakerNameTextRef.raycastTarget = false;
        RectTransform speakerRt = speakerGo.GetComponent<RectTransform>();
        speakerRt.anchorMin = new Vector2(0f, 0.72f); speakerRt.anchorMax = new Vector2(0.5f, 1f);
        speakerRt.offsetMin = new Vector2(16f, 0f); speakerRt.offsetMax = new Vector2(0f, -4f);

        // Dialogue Text
        GameObject dialogueTextGo = new GameObject("DialogueText");
        dialogueTextGo.transform.SetParent(textBoxGo.transform, false);
        girlDialogueTextRef = dialogueTextGo.AddComponent<Text>();
        girlDialogueTextRef.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        girlDialogueTextRef.fontSize = 26;
        girlDialogueTextRef.color = Color.white;
        girlDialogueTextRef.alignment = TextAnchor.MiddleCenter;
        girlDialogueTextRef.raycastTarget = false;
        girlDialogueTextRef.horizontalOverflow = HorizontalWrapMode.Wrap;
        girlDialogueTextRef.verticalOverflow = VerticalWrapMode.Overflow;
        girlDialogueTextRef.text = "Dialogue text appears here...";
        RectTransform diaRt = dialogueTextGo.GetComponent<RectTransform>();
        diaRt.anchorMin = new Vector2(0f, 0.05f); diaRt.anchorMax = new Vector2(1f, 0.72f);
        diaRt.offsetMin = new Vector2(16f, 0f); diaRt.offsetMax = new Vector2(-16f, 0f);

        rootGo.SetActive(false);
        UnityEngine.Debug.Log("[DialogueSystem] BakeDialogueToScene complete.");
    }
    
    private void CreateDialogueUI()
    {
        // Prefer talkbox sprite layout if talk boxes exist
        if (talkBox1Sprite != null && talkBox2Sprite != null)
        {
            if (dialogueCanvasRef != null)
            {
                Destroy(dialogueCanvasRef.gameObject);
                dialogueCanvasRef = null;
            }
            CreateTalkBoxDialogueUI();
            return;
        }

        // Creates dialogue board from baked scene hierarchy (preferred) or falls back to procedural.
        bool usedBaked = (dialogueCanvasRef != null);

        if (usedBaked)
        {
            // Wire refs from baked scene
            dialogueRoot = dialogueRootRef;
            girlPortraitImage = girlPortraitImageRef;
            girlFrameImage = girlFrameImageRef;
            bossPortraitImage = bossPortraitImageRef;
            bossFrameImage = bossFrameImageRef;
            bossContainer = bossContainerRef;
            girlTextBoxObj = girlTextBoxImageRef != null ? girlTextBoxImageRef.gameObject : null;
            girlTextBoxImage = girlTextBoxImageRef;
            speakerNameText = speakerNameTextRef;
            girlDialogueText = girlDialogueTextRef;

            // Apply sprites
            if (girlPortrait != null && girlPortraitImage != null)
                girlPortraitImage.sprite = girlPortrait;
            if (portraitFrameSprite != null)
            {
                if (girlFrameImage != null) girlFrameImage.sprite = portraitFrameSprite;
                if (bossFrameImage != null) bossFrameImage.sprite = portraitFrameSprite;
            }
            if (dialogueBoxSprite != null && girlTextBoxImage != null)
            {
                girlTextBoxImage.sprite = dialogueBoxSprite;
                girlTextBoxImage.type = Image.Type.Sliced;
            }
            if (girlDialogueText != null) girlDialogueText.text = "";

            // No separate boss text box in the baked layout
            bossTextBoxObj = null;
            bossTextBoxImage = null;
            bossDialogueText = null;
            girlNameText = null;
            bossNameText = null;

            // Runtime anchor fixes: override any baked SerializeField values that don't match current design.
            // Targets GirlContainer and GirlPortrait by name — works even after serialization.
            if (dialogueRootRef != null)
            {
                var girlCont = dialogueRootRef.transform.Find("GirlContainer");
                if (girlCont != null)
                {
                    var girlContRT = girlCont.GetComponent<RectTransform>();
                    if (girlContRT != null) { girlContRT.anchorMin = new Vector2(0.01f, 0.40f); girlContRT.anchorMax = new Vector2(0.19f, 0.72f); }

                    var girlPort = girlCont.Find("GirlPortrait");
                    if (girlPort != null)
                    {
                        var girlPortRT = girlPort.GetComponent<RectTransform>();
                        if (girlPortRT != null) { girlPortRT.anchorMin = new Vector2(0.064f, 0.064f); girlPortRT.anchorMax = new Vector2(0.936f, 0.936f); }
                    }
                }
            }
        }
        else
        {
            // ── FALLBACK: procedural creation ──

            // Create Canvas for dialogue
            GameObject canvasGo = new GameObject("DialogueCanvas");
            canvasGo.transform.SetParent(this.transform);
            Canvas canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 60;
            
            var scaler = canvasGo.AddComponent<UnityEngine.UI.CanvasScaler>();
            scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            
            // Root Panel
            dialogueRoot = new GameObject("DialoguePanel");
            dialogueRoot.transform.SetParent(canvasGo.transform, false);
            RectTransform rootRt = dialogueRoot.AddComponent<RectTransform>();
            rootRt.anchorMin = Vector2.zero;
            rootRt.anchorMax = Vector2.one;
            rootRt.offsetMin = Vector2.zero;
            rootRt.offsetMax = Vector2.zero;
            
            Image rootBg = dialogueRoot.AddComponent<Image>();
            rootBg.color = new Color(0f, 0f, 0.04f, 0.97f);
            rootBg.raycastTarget = true;
            
            // Create Girl portrait — absolute size, left section
            GameObject girlContainer = new GameObject("GirlContainer");
            girlContainer.transform.SetParent(dialogueRoot.transform, false);
            RectTransform girlContRt = girlContainer.AddComponent<RectTransform>();
            girlContRt.anchorMin = new Vector2(0.01f, 0.40f);
            girlContRt.anchorMax = new Vector2(0.19f, 0.72f);
            girlContRt.offsetMin = Vector2.zero;
            girlContRt.offsetMax = Vector2.zero;
            
            // Girl Frame (border)
            GameObject girlFrameGo = new GameObject("GirlFrame");
            girlFrameGo.transform.SetParent(girlContainer.transform, false);
            girlFrameImage = girlFrameGo.AddComponent<Image>();
            if (portraitFrameSprite != null) girlFrameImage.sprite = portraitFrameSprite;
            girlFrameImage.color = new Color(0.4f, 0.8f, 1f, 0.9f);
            girlFrameImage.raycastTarget = false;
            RectTransform girlFrameRt = girlFrameGo.GetComponent<RectTransform>();
            girlFrameRt.anchorMin = Vector2.zero;
            girlFrameRt.anchorMax = Vector2.one;
            girlFrameRt.offsetMin = Vector2.zero;
            girlFrameRt.offsetMax = Vector2.zero;
            
            // Girl Portrait
            girlPortraitObj = new GameObject("GirlPortrait");
            girlPortraitObj.transform.SetParent(girlContainer.transform, false);
            girlPortraitImage = girlPortraitObj.AddComponent<Image>();
            girlPortraitImage.preserveAspect = true;
            girlPortraitImage.raycastTarget = false;
            if (girlPortrait != null)
                girlPortraitImage.sprite = girlPortrait;
            RectTransform girlPortraitRt = girlPortraitObj.GetComponent<RectTransform>();
            girlPortraitRt.anchorMin = new Vector2(0.064f, 0.064f);
            girlPortraitRt.anchorMax = new Vector2(0.936f, 0.936f);
            girlPortraitRt.offsetMin = Vector2.zero;
            girlPortraitRt.offsetMax = Vector2.zero;
            girlPortraitObj.AddComponent<CensorOverlay>().Init(32);
            
            // Create Boss portrait — absolute size, right section
            bossContainer = new GameObject("BossContainer");
            bossContainer.transform.SetParent(dialogueRoot.transform, false);
            RectTransform bossContRt = bossContainer.AddComponent<RectTransform>();
            bossContRt.anchorMin = new Vector2(0.81f, 0.40f);
            bossContRt.anchorMax = new Vector2(0.99f, 0.72f);
            bossContRt.offsetMin = Vector2.zero;
            bossContRt.offsetMax = Vector2.zero;
            
            // Boss Frame (border)
            GameObject bossFrameGo = new GameObject("BossFrame");
            bossFrameGo.transform.SetParent(bossContainer.transform, false);
            bossFrameImage = bossFrameGo.AddComponent<Image>();
            if (portraitFrameSprite != null) bossFrameImage.sprite = portraitFrameSprite;
            bossFrameImage.color = new Color(1f, 0.5f, 0.4f, 0.9f);
            bossFrameImage.raycastTarget = false;
            RectTransform bossFrameRt = bossFrameGo.GetComponent<RectTransform>();
            bossFrameRt.anchorMin = Vector2.zero;
            bossFrameRt.anchorMax = Vector2.one;
            bossFrameRt.offsetMin = Vector2.zero;
            bossFrameRt.offsetMax = Vector2.zero;
            
            // Boss Portrait
            bossPortraitObj = new GameObject("BossPortrait");
            bossPortraitObj.transform.SetParent(bossContainer.transform, false);
            bossPortraitImage = bossPortraitObj.AddComponent<Image>();
            bossPortraitImage.preserveAspect = true;
            bossPortraitImage.raycastTarget = false;
            if (bossPortrait != null)
                bossPortraitImage.sprite = bossPortrait;
            bossPortraitImage.color = new Color(1f, 1f, 1f, 0.3f);
            RectTransform bossPortraitRt = bossPortraitObj.GetComponent<RectTransform>();
            bossPortraitRt.anchorMin = new Vector2(0.04f, 0.04f);
            bossPortraitRt.anchorMax = new Vector2(0.96f, 0.96f);
            bossPortraitRt.offsetMin = Vector2.zero;
            bossPortraitRt.offsetMax = Vector2.zero;
            bossPortraitObj.AddComponent<CensorOverlay>().Init(32);
            
            bossContainer.SetActive(false);
            
            // Create Girl text box
            girlTextBoxObj = new GameObject("DialogueTextBox");
            girlTextBoxObj.transform.SetParent(dialogueRoot.transform, false);
            RectTransform textBoxRt = girlTextBoxObj.AddComponent<RectTransform>();
            textBoxRt.anchorMin = new Vector2(0.20f, 0.02f);
            textBoxRt.anchorMax = new Vector2(0.80f, 0.25f);
            textBoxRt.offsetMin = Vector2.zero;
            textBoxRt.offsetMax = Vector2.zero;
            
            girlTextBoxImage = girlTextBoxObj.AddComponent<Image>();
            if (dialogueBoxSprite != null) { girlTextBoxImage.sprite = dialogueBoxSprite; girlTextBoxImage.type = Image.Type.Sliced; }
            girlTextBoxImage.color = new Color(0.08f, 0.22f, 0.55f, 0.93f);
            girlTextBoxImage.raycastTarget = false;
            
            // Girl Name
            GameObject girlNameGo = new GameObject("SpeakerName");
            girlNameGo.transform.SetParent(girlTextBoxObj.transform, false);
            speakerNameText = girlNameGo.AddComponent<Text>();
            speakerNameText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            speakerNameText.fontSize = 22;
            speakerNameText.fontStyle = FontStyle.Bold;
            speakerNameText.color = new Color(0.9f, 0.95f, 1f);
            speakerNameText.alignment = TextAnchor.MiddleLeft;
            speakerNameText.raycastTarget = false;
            RectTransform girlNameRt = girlNameGo.GetComponent<RectTransform>();
            girlNameRt.anchorMin = new Vector2(0f, 0.72f);
            girlNameRt.anchorMax = new Vector2(0.5f, 1f);
            girlNameRt.offsetMin = new Vector2(16f, 0f);
            girlNameRt.offsetMax = new Vector2(0f, -4f);
            
            // Girl Dialogue Text
            GameObject girlTextGo = new GameObject("DialogueText");
            girlTextGo.transform.SetParent(girlTextBoxObj.transform, false);
            girlDialogueText = girlTextGo.AddComponent<Text>();
            girlDialogueText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            girlDialogueText.fontSize = 26;
            girlDialogueText.color = Color.white;
            girlDialogueText.alignment = TextAnchor.MiddleCenter;
            girlDialogueText.raycastTarget = false;
            girlDialogueText.horizontalOverflow = HorizontalWrapMode.Wrap;
            girlDialogueText.verticalOverflow = VerticalWrapMode.Overflow;
            girlDialogueText.text = "";
            RectTransform girlTextRt = girlTextGo.GetComponent<RectTransform>();
            girlTextRt.anchorMin = new Vector2(0f, 0.05f);
            girlTextRt.anchorMax = new Vector2(1f, 0.72f);
            girlTextRt.offsetMin = new Vector2(16f, 0f);
            girlTextRt.offsetMax = new Vector2(-16f, 0f);
            
            // No boss text box in fallback; boss uses corner portrait + girl text only
            bossTextBoxObj = null;
            bossTextBoxImage = null;
            bossDialogueText = null;
            girlNameText = null;
            bossNameText = null;
            
            dialogueRoot.SetActive(false);
        }
        
        uiCreated = true;
    }
    
    /// <summary>
    /// Standalone dialogue canvas using talkbox-1.png (Character) and talkbox-2.png (Boss),
    /// matching ResultScreenUI layout but disabled by default.
    /// </summary>
    private void CreateTalkBoxDialogueUI()
    {
        // Root canvas
        GameObject canvasGo = new GameObject("DialogueCanvas");
        canvasGo.transform.SetParent(this.transform);
        Canvas canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 60;

        var scaler = canvasGo.AddComponent<UnityEngine.UI.CanvasScaler>();
        scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        // Panel root (disabled at end)
        dialogueRoot = new GameObject("DialoguePanel");
        dialogueRoot.transform.SetParent(canvasGo.transform, false);
        RectTransform rootRt = dialogueRoot.AddComponent<RectTransform>();
        rootRt.anchorMin = Vector2.zero;
        rootRt.anchorMax = Vector2.one;
        rootRt.offsetMin = Vector2.zero;
        rootRt.offsetMax = Vector2.zero;

        Image rootBg = dialogueRoot.AddComponent<Image>();
        rootBg.color = new Color(0f, 0f, 0.04f, 0.97f);
        rootBg.raycastTarget = true;

        // Exact match to ResultScreenUI Bottom Panel:
        // bottomPanel anchors 0-1 horizontal, 0-0.23 vertical, pivot (0.5, 0)
        // talkBox anchor (0,0), pivot (0,0)
        float screenW = 1920f;
        float screenH = 1080f;
        float boxH = 0.23f * screenH;         // 248.4
        float scaleFactor = boxH / 326f;       // actual sprite height
        float boxWidth = 1360f * scaleFactor;
        float boxHeight = 752f * scaleFactor;
        float yOffset = 0.02f * screenH - 188f * scaleFactor;

        // Talk Box 1 (Character, left)
        talkBox1Obj = new GameObject("TalkBox_Character");
        talkBox1Obj.transform.SetParent(dialogueRoot.transform, false);
        RectTransform talkBox1Rt = talkBox1Obj.AddComponent<RectTransform>();
        talkBox1Rt.anchorMin = Vector2.zero;
        talkBox1Rt.anchorMax = Vector2.zero;
        talkBox1Rt.pivot = Vector2.zero;
        talkBox1Rt.sizeDelta = new Vector2(boxWidth, boxHeight);
        talkBox1Rt.anchoredPosition = new Vector2(screenW * 0.5f - 834f * scaleFactor, yOffset);

        Image talkBox1Img = talkBox1Obj.AddComponent<Image>();
        talkBox1Img.sprite = talkBox1Sprite;
        talkBox1Img.raycastTarget = false;

        // Portrait 1 (Girl) — inside talkBox1
        GameObject portrait1Go = new GameObject("GirlPortrait");
        portrait1Go.transform.SetParent(talkBox1Obj.transform, false);
        girlPortraitImage = portrait1Go.AddComponent<Image>();
        girlPortraitImage.preserveAspect = true;
        girlPortraitImage.raycastTarget = false;
        if (girlPortrait != null)
            girlPortraitImage.sprite = girlPortrait;
        RectTransform portrait1Rt = portrait1Go.GetComponent<RectTransform>();
        portrait1Rt.anchorMin = new Vector2(0.096f, 0.255f);
        portrait1Rt.anchorMax = new Vector2(0.269f, 0.68f);
        portrait1Rt.offsetMin = Vector2.zero;
        portrait1Rt.offsetMax = Vector2.zero;

        // Talk Box 2 (Boss, right): same size/y as talkBox1, shifted x
        talkBox2Obj = new GameObject("TalkBox_Boss");
        talkBox2Obj.transform.SetParent(dialogueRoot.transform, false);
        RectTransform talkBox2Rt = talkBox2Obj.AddComponent<RectTransform>();
        talkBox2Rt.anchorMin = Vector2.zero;
        talkBox2Rt.anchorMax = Vector2.zero;
        talkBox2Rt.pivot = Vector2.zero;
        talkBox2Rt.sizeDelta = new Vector2(boxWidth, boxHeight);
        talkBox2Rt.anchoredPosition = new Vector2(screenW * 0.5f - 525f * scaleFactor, yOffset);

        Image talkBox2Img = talkBox2Obj.AddComponent<Image>();
        talkBox2Img.sprite = talkBox2Sprite;
        talkBox2Img.raycastTarget = false;

        // Portrait 2 (Boss)
        GameObject portrait2Go = new GameObject("BossPortrait");
        portrait2Go.transform.SetParent(talkBox2Obj.transform, false);
        bossPortraitImage = portrait2Go.AddComponent<Image>();
        bossPortraitImage.preserveAspect = true;
        bossPortraitImage.raycastTarget = false;
        if (bossPortrait != null)
            bossPortraitImage.sprite = bossPortrait;
        RectTransform portrait2Rt = portrait2Go.GetComponent<RectTransform>();
        portrait2Rt.anchorMin = new Vector2(0.73f, 0.255f);
        portrait2Rt.anchorMax = new Vector2(0.904f, 0.68f);
        portrait2Rt.offsetMin = Vector2.zero;
        portrait2Rt.offsetMax = Vector2.zero;

        talkBox2Obj.SetActive(false);

        // Text area: x from 430-1238 (in talk box coords, scaled), y 201-500
        float textLeft = screenW * 0.5f - 834f * scaleFactor + 430f * scaleFactor;
        float textRight = screenW * 0.5f - 834f * scaleFactor + 1238f * scaleFactor;
        float textBottom = yOffset + 201f * scaleFactor;
        float textTop = yOffset + 500f * scaleFactor;

        // Text box parent
        girlTextBoxObj = new GameObject("DialogueTextArea");
        girlTextBoxObj.transform.SetParent(dialogueRoot.transform, false);
        RectTransform textBoxRt = girlTextBoxObj.AddComponent<RectTransform>();
        textBoxRt.anchorMin = new Vector2(textLeft / screenW, textBottom / screenH);
        textBoxRt.anchorMax = new Vector2(textRight / screenW, textTop / screenH);
        textBoxRt.offsetMin = Vector2.zero;
        textBoxRt.offsetMax = Vector2.zero;

        girlTextBoxImage = girlTextBoxObj.AddComponent<Image>();
        girlTextBoxImage.color = new Color(0f, 0f, 0f, 0f);
        girlTextBoxImage.raycastTarget = false;

        // Speaker name
        GameObject speakerGo = new GameObject("SpeakerName");
        speakerGo.transform.SetParent(girlTextBoxObj.transform, false);
        speakerNameText = speakerGo.AddComponent<Text>();
        speakerNameText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        speakerNameText.fontSize = 20;
        speakerNameText.fontStyle = FontStyle.Bold;
        speakerNameText.color = new Color(0.9f, 0.95f, 1f);
        speakerNameText.alignment = TextAnchor.MiddleLeft;
        speakerNameText.raycastTarget = false;
        RectTransform speakerRt = speakerGo.GetComponent<RectTransform>();
        speakerRt.anchorMin = new Vector2(0f, 0.75f);
        speakerRt.anchorMax = new Vector2(0.5f, 1f);
        speakerRt.offsetMin = new Vector2(12f, 0f);
        speakerRt.offsetMax = new Vector2(0f, -2f);

        // Dialogue text
        GameObject dialogueTextGo = new GameObject("DialogueText");
        dialogueTextGo.transform.SetParent(girlTextBoxObj.transform, false);
        girlDialogueText = dialogueTextGo.AddComponent<Text>();
        girlDialogueText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        girlDialogueText.fontSize = 22;
        girlDialogueText.color = Color.white;
        girlDialogueText.alignment = TextAnchor.MiddleCenter;
        girlDialogueText.raycastTarget = false;
        girlDialogueText.horizontalOverflow = HorizontalWrapMode.Wrap;
        girlDialogueText.verticalOverflow = VerticalWrapMode.Overflow;
        girlDialogueText.text = "";
        RectTransform diaRt = dialogueTextGo.GetComponent<RectTransform>();
        diaRt.anchorMin = new Vector2(0f, 0.05f);
        diaRt.anchorMax = new Vector2(1f, 0.75f);
        diaRt.offsetMin = new Vector2(12f, 0f);
        diaRt.offsetMax = new Vector2(-12f, 0f);

        // Clear unused girl/boss container refs
        girlPortraitObj = null;
        girlFrameImage = null;
        bossFrameImage = null;
        bossContainer = talkBox2Obj; // reuse variable for show/hide logic
        bossTextBoxObj = null;
        bossTextBoxImage = null;
        bossDialogueText = null;
        girlNameText = null;
        bossNameText = null;

        dialogueRoot.SetActive(false);
        uiCreated = true;
    }
    
    public void ShowBossSection()
    {
        bossHasAppeared = true;
        if (bossTextBoxObj != null) bossTextBoxObj.SetActive(true);
        if (bossContainer != null) bossContainer.SetActive(true);
    }

    public void HideBossSection()
    {
        if (bossTextBoxObj != null) bossTextBoxObj.SetActive(false);
        if (bossContainer != null) bossContainer.SetActive(false);
        ResetBossPortrait();
    }

    public void SetBossPortrait(Sprite portrait)
    {
        if (portrait == null) return;
        EnsureUICreated();
        if (bossPortraitImage != null)
            bossPortraitImage.sprite = portrait;
    }

    public void ResetBossPortrait()
    {
        EnsureUICreated();
        if (bossPortraitImage != null && bossPortrait != null)
            bossPortraitImage.sprite = bossPortrait;
    }

    private void DefineDialogues()
    {
        // ==================== Maria's STAGE INTROS ====================
        // 4 stage intros (one per stage, played at game start)
        this.stageIntros = new Dictionary<string, List<DialogueLine>>
        {
            { "Stage 1", new List<DialogueLine> {
                new DialogueLine(Speaker.Girl, "Maria", "♥~! O~! ...O~♥!", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "O!! ♥~!! O~♥~!!", 2.5f),
            }},
            { "Stage 2", new List<DialogueLine> {
                new DialogueLine(Speaker.Girl, "Maria", "O~♥.. ♥~! O~!!", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "♥~!! O!! ♥♥~!!", 2.5f),
            }},
            { "Stage 3", new List<DialogueLine> {
                new DialogueLine(Speaker.Girl, "Maria", "♥~~... O~..! ♥~!!", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "O~!! ♥~! O~♥~!!", 2.5f),
            }},
            { "Stage 4", new List<DialogueLine> {
                new DialogueLine(Speaker.Girl, "Maria", "O...♥~..! ♥~!! O!!", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "♥!! O~!! ♥♥~!! O~♥!!", 2.5f),
            }},
        };

        // ==================== BOSS ENTRANCE DIALOGUES ====================
        // Played when boss spawns for each stage (plays on dialogueRoot overlay)
        this.bossEntranceDialogues = new Dictionary<string, List<DialogueLine>>
        {
            { "Stage 1", new List<DialogueLine> {
                new DialogueLine(Speaker.Girl, "Maria", "O...?! ♥~..!! O!!", 2f),
                new DialogueLine(Speaker.Boss, "King Tako", "O.... O.... O......!!!", 3f),
                new DialogueLine(Speaker.Girl, "Maria", "♥!! O~! ...O!!", 2.5f),
                new DialogueLine(Speaker.Boss, "King Tako", "O!!! O!!! ...O!!!!!!", 2.5f),
            }},
            { "Stage 2", new List<DialogueLine> {
                new DialogueLine(Speaker.Girl, "Maria", "O..?! ♥~! O!!", 2.5f),
                new DialogueLine(Speaker.Boss, "Jacqueline", "♥~? O~♥~? ♥~~...!", 3f),
                new DialogueLine(Speaker.Girl, "Maria", "...O!! ♥! O~!!", 2.5f),
                new DialogueLine(Speaker.Boss, "Jacqueline", "♥~♥~! O~? ♥~~!! O~♥~!!", 2.5f),
            }},
            { "Stage 3", new List<DialogueLine> {
                new DialogueLine(Speaker.Boss, "Empress Levia", "O...... O...... O..........!!", 3f),
                new DialogueLine(Speaker.Girl, "Maria", "O...?! ♥~..! O!!", 3f),
                new DialogueLine(Speaker.Boss, "Empress Levia", "O~~... O~~... O~~!!!!!!", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "♥!! O~!! ...O!! ♥~!!", 2.5f),
            }},
            { "Stage 4", new List<DialogueLine> {
                new DialogueLine(Speaker.Boss, "Mistress Venom", "O! O!! O!!! ...♥~!!!", 3f),
                new DialogueLine(Speaker.Girl, "Maria", "O..?! ♥~! O~!!", 2.5f),
                new DialogueLine(Speaker.Boss, "Mistress Venom", "♥?!! O!! O!! ♥?!! O!!!!", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "♥!! O!! ♥~!! O~!!", 2.5f),
            }},
        };

        // ==================== BOSS DEFEAT DIALOGUES ====================
        this.bossDefeatDialogues = new Dictionary<string, List<DialogueLine>>
        {
            { "Stage 1", new List<DialogueLine> {
                new DialogueLine(Speaker.Boss, "King Tako", "O......O......O...!", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "O!! ♥♥~!! ♥!! O~!!", 3f),
            }},
            { "Stage 2", new List<DialogueLine> {
                new DialogueLine(Speaker.Boss, "Jacqueline", "♥~~...? O~~...?", 2.5f),
                new DialogueLine(Speaker.Girl, "Maria", "O!! ♥~!! O! ♥!!", 3f),
            }},
            { "Stage 3", new List<DialogueLine> {
                new DialogueLine(Speaker.Boss, "Empress Levia", "O~~......O~~......!", 3f),
                new DialogueLine(Speaker.Girl, "Maria", "♥~!! O!! ♥♥~!! O~♥!!", 3f),
            }},
            { "Stage 4", new List<DialogueLine> {
                new DialogueLine(Speaker.Boss, "Mistress Venom", "...O?!! ...♥...!", 3f),
                new DialogueLine(Speaker.Girl, "Maria", "O!! ♥~!! ♥♥~!! O~♥♥~!!", 3f),
                new DialogueLine(Speaker.Girl, "Maria", "♥♥♥~!!!!!", 2.5f),
            }},
        };

        // ==================== MARIA'S WAVE COMMENTS (spam on every 3rd wave) ====================
        this.girlWaveComments = new List<string>
        {
            "O! O! O!! ♥~!!",
            "♥~! O!! ♥! O!! ♥~!!",
            "OO!! ♥~!! OO!! ♥!!",
            "♥!! O~♥! O! ♥~! O!!",
            "O!! ♥~!! O!! ♥~!! O!!!",
            "♥~♥! O!! ♥! O~!!",
            "O! ♥~! O! ♥~! O!! ♥!!",
            "♥!! ♥~! O!!! O~♥!!",
            "O!! O~♥~!! ♥!! O!!",
            "♥~!! O!! ♥~♥~!! O!!!",
        };

        // Girl hit reactions
        this.girlHitReactions = new List<string>
        {
            "O..?!! ♥~~..!!",
            "...♥!! O~..?! ...!!",
            "♥?!! ..O~..!! ♥...!!",
            "O..!! ..♥~?!! O....!!",
            "..♥♥..!! O?!! ...♥~..!!",
            "♥~..?!! ...O!! ♥..!!",
            "O...♥~..!! ..?!!",
            "..!! ♥~?!! O~..♥..!!",
            "O~..!! ♥...?!! ..O..!!",
            "♥~..♥..!! ...?!! O~..!!",
        };

        // Girl lull comments (when no shots fired for a while)
        this.girlLullComments = new List<string>
        {
            "♥~~... O~~... ♥~~...?",
            "O... ♥~~...? ♥~~... O~~...?",
            "♥... ♥~... O~~... ♥~~...!",
            "O~~..♥... ♥~~... O~~...?",
            "♥~~..♥~~..♥~~...!",
        };

        // Girl at 50 power
        this.girlPower50Comments = new List<string>
        {
            "♥~... ♥~..! ♥~.!! ♥~!!!",
            "O~..♥.. O~.♥! O~♥!! O♥!!!",
            "♥..♥~.. ♥.♥~! ♥♥~!! ♥♥!!!",
            "O~.♥. O~♥~! O♥♥~!! O♥♥!!!",
            "♥~♥.. ♥~♥! ♥♥~!! ♥♥♥~!!!",
        };

        // Girl Power active comments
        this.girlPowerActiveComments = new List<string>
        {
            "♥♥♥~!! O~!! ♥♥~!! O~♥♥~!!!!",
            "O~♥!! ♥♥~!! ♥♥♥~!! O~♥♥!!!!",
            "♥~!! ♥♥~!! ♥♥♥~!!! O~♥♥♥~!!!!",
            "O~♥♥~!! ♥♥♥~!! O~!! ♥♥♥♥~!!!!",
            "♥♥~!! ♥♥♥~!! ♥♥♥♥~!! O~♥♥♥~!!!!!",
        };

        // ==================== INFINITY MODE ====================
        this.infinityModeIntro = new List<DialogueLine> {
            new DialogueLine(Speaker.Girl, "Maria", "♥~... O~... ♥~~...!!", 3f),
            new DialogueLine(Speaker.Girl, "Maria", "O!! ♥~!! O~♥!! ♥♥~!!", 3f),
            new DialogueLine(Speaker.Girl, "Maria", "♥♥~!! O~!! ♥!! O~♥♥~!!!", 3f),
        };
    }
    
    // Public API methods
    public void PlayStageIntro(string stageName)
    {
        if (stageIntros.TryGetValue(stageName, out List<DialogueLine> lines))
        {
            PlayDialogueSequence(lines);
        }
    }
    
    public void PlayBossEntrance(string stageName)
    {
        if (bossEntranceDialogues.TryGetValue(stageName, out List<DialogueLine> lines))
        {
            PlayDialogueSequence(lines);
        }
    }
    
    public void PlayBossDefeat(string stageName)
    {
        if (bossDefeatDialogues.TryGetValue(stageName, out List<DialogueLine> lines))
        {
            PlayDialogueSequenceAndHideBoss(lines);
        }
    }

    /// <summary>
    /// Plays boss defeat dialogue, then hides the boss section
    /// 1 second after the last line finishes.
    /// </summary>
    private void PlayDialogueSequenceAndHideBoss(List<DialogueLine> lines)
    {
        EnsureUICreated();
        
        if (dialogueCoroutine != null)
            StopCoroutine(dialogueCoroutine);
        
        if (autoHideCoroutine != null)
            StopCoroutine(autoHideCoroutine);
        
        dialogueCoroutine = StartCoroutine(DialogueSequenceAndHideBossRoutine(lines));
    }

    private IEnumerator DialogueSequenceAndHideBossRoutine(List<DialogueLine> lines)
    {
        isShowingDialogue = true;
        ShowDialogueOverlay();
        
        foreach (var line in lines)
        {
            SetSpeaker(line.speaker, line.name);
            
            var textTarget = GetCurrentDialogueText();
            if (textTarget != null) textTarget.text = "";
            yield return TypewriterEffect(line.text, 0.03f);
            
            lineFullyShown = true;
            advanceRequested = false;
            
            float elapsed = 0f;
            while (elapsed < line.duration && !advanceRequested)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            lineFullyShown = false;
        }
        
        isShowingDialogue = false;
        
        // Wait 1 second after last line finishes, then hide boss. The handle is kept until then,
        // so a new sequence or HideDialogue stops this wait.
        yield return new WaitForSecondsRealtime(1f);
        
        HideBossSection();
        HideDialogueOverlay();
        dialogueCoroutine = null;
    }
    
    public void PlayInfinityIntro()
    {
        PlayDialogueSequence(infinityModeIntro);
    }

    public void PlayInfinityBossEntrance(int bossCount)
    {
        var lines = new List<DialogueLine> {
            new DialogueLine(Speaker.Girl, "Maria", "Another boss incoming!", 2f),
            new DialogueLine(Speaker.Boss, "King Tako", bossCount <= 3 ? "You can't keep this up forever!" : "I am ETERNAL! You will fall!", 2.5f),
            new DialogueLine(Speaker.Girl, "Maria", "Here we go again! Stay sharp!", 2f),
        };
        PlayDialogueSequence(lines);
    }
    
    public void PlayWaveComment(int waveNumber)
    {
        if (waveNumber % 3 != 0 || waveNumber == 0) return;
        if (girlWaveComments == null || girlWaveComments.Count == 0) return;
        string comment = girlWaveComments[UnityEngine.Random.Range(0, girlWaveComments.Count)];
        ShowSingleLine(Speaker.Girl, "Maria", comment, 2.5f);
    }
    
    public void PlayHitReaction()
    {
        if (girlHitReactions == null || girlHitReactions.Count == 0) return;
        string reaction = girlHitReactions[UnityEngine.Random.Range(0, girlHitReactions.Count)];
        ShowSingleLine(Speaker.Girl, "Maria", reaction, 2f);
    }
    
    public void PlayBossWarning()
    {
        ShowSingleLine(Speaker.Girl, "Maria", "WARNING! Boss incoming!", 2.5f);
    }
    
    public void PlayLullComment()
    {
        if (girlLullComments == null || girlLullComments.Count == 0) return;
        string comment = girlLullComments[UnityEngine.Random.Range(0, girlLullComments.Count)];
        ShowSingleLine(Speaker.Girl, "Maria", comment, 3f);
    }
    
    public void PlayPower50Comment()
    {
        if (girlPower50Comments == null || girlPower50Comments.Count == 0) return;
        string comment = girlPower50Comments[UnityEngine.Random.Range(0, girlPower50Comments.Count)];
        ShowSingleLine(Speaker.Girl, "Maria", comment, 2.5f);
    }
    
    public void PlayPowerActiveComment()
    {
        if (girlPowerActiveComments == null || girlPowerActiveComments.Count == 0) return;
        string comment = girlPowerActiveComments[UnityEngine.Random.Range(0, girlPowerActiveComments.Count)];
        ShowSingleLine(Speaker.Girl, "Maria", comment, 3f);
    }
    
    public void ShowSingleLine(Speaker speaker, string name, string text, float duration)
    {
        UnityEngine.Debug.Log($"[DialogueSystem] ShowSingleLine: \"{text}\" (BattleUI={BattleUILayout.Instance != null})");
        // Route ALL realtime lines (wave comments, lulls, etc.) through BattleUILayout's
        // corner companion text — NEVER show on girl portrait overlay (freezes gameplay + resets timeScale).
        if (BattleUILayout.Instance != null)
        {
            BattleUILayout.Instance.ShowRealtimeLine(text, duration);
        }
        // Intentionally do NOT call PlayDialogueSequence or ShowDialogueOverlay here.
        // Overlay is reserved for intro & boss entrance cutscenes via PlayDialogueSequence.
    }
    
    /// <summary>
    /// Ensures the dialogue UI is created (self-initializes if needed).
    /// </summary>
    private void EnsureUICreated()
    {
        if (!uiCreated)
        {
            LoadSprites();
            CreateDialogueUI();
        }
    }
    
    /// <summary>
    /// Immediately hides the dialogue overlay and stops any running dialogue coroutines.
    /// Used when boss is defeated to close the girl's dialogue frame.
    /// </summary>
    public void HideDialogue()
    {
        if (dialogueCoroutine != null)
        {
            StopCoroutine(dialogueCoroutine);
            dialogueCoroutine = null;
        }
        
        if (autoHideCoroutine != null)
        {
            StopCoroutine(autoHideCoroutine);
            autoHideCoroutine = null;
        }
        
        if (girlDialogueText != null)
            girlDialogueText.text = "";
            
        isShowingDialogue = false;
        HideDialogueOverlay();
    }

    private void ShowDialogueOverlay()
    {
        EnsureUICreated();
        dialogueRoot.SetActive(true);
        Time.timeScale = 0f;
        if (RightUIDecorator.Instance != null) RightUIDecorator.Instance.SetHUDVisible(false);
    }
    
    private void HideDialogueOverlay()
    {
        if (dialogueRoot != null)
            dialogueRoot.SetActive(false);
        Time.timeScale = 1f;
        if (RightUIDecorator.Instance != null) RightUIDecorator.Instance.SetHUDVisible(true);
    }

    private void SetSpeaker(Speaker speaker, string name)
    {
        if (!uiCreated) return;
        currentSpeaker = speaker;
        if (speakerNameText != null)
            speakerNameText.text = name;
        
        // Preferred: toggle talkbox-1 vs talkbox-2 panels
        if (talkBox1Obj != null && talkBox2Obj != null)
        {
            if (speaker == Speaker.Girl)
            {
                talkBox1Obj.SetActive(true);
                talkBox2Obj.SetActive(false);
                if (girlPortraitImage != null) girlPortraitImage.color = Color.white;
            }
            else
            {
                bossHasAppeared = true;
                talkBox1Obj.SetActive(false);
                talkBox2Obj.SetActive(true);
                if (bossPortraitImage != null) bossPortraitImage.color = Color.white;
            }
            return;
        }
        
        // Fallback: boss portrait in corner container
        if (speaker == Speaker.Girl)
        {
            if (girlPortraitImage != null) girlPortraitImage.color = Color.white;
            if (girlFrameImage != null) girlFrameImage.color = new Color(0.4f, 0.9f, 1f, 1f);
            if (girlTextBoxImage != null) girlTextBoxImage.color = new Color(0.08f, 0.22f, 0.55f, 0.93f);
            if (bossHasAppeared)
            {
                if (bossPortraitImage != null) bossPortraitImage.color = new Color(1f, 1f, 1f, 0.3f);
                if (bossFrameImage != null) bossFrameImage.color = new Color(1f, 0.5f, 0.4f, 0.3f);
            }
        }
        else
        {
            ShowBossSection();
            if (bossPortraitImage != null) bossPortraitImage.color = Color.white;
            if (bossFrameImage != null) bossFrameImage.color = new Color(1f, 0.6f, 0.5f, 1f);
            if (girlTextBoxImage != null) girlTextBoxImage.color = new Color(0.45f, 0.07f, 0.07f, 0.93f);
            if (girlPortraitImage != null) girlPortraitImage.color = new Color(1f, 1f, 1f, 0.3f);
            if (girlFrameImage != null) girlFrameImage.color = new Color(0.4f, 0.8f, 1f, 0.3f);
        }
    }
    
    private Text GetCurrentDialogueText()
    {
        return girlDialogueText;
    }
    
    private void PlayDialogueSequence(List<DialogueLine> lines)
    {
        EnsureUICreated();
        
        if (dialogueCoroutine != null)
            StopCoroutine(dialogueCoroutine);
        
        if (autoHideCoroutine != null)
            StopCoroutine(autoHideCoroutine);
        
        dialogueCoroutine = StartCoroutine(DialogueSequenceRoutine(lines));
    }

    private IEnumerator DialogueSequenceRoutine(List<DialogueLine> lines)
    {
        isShowingDialogue = true;
        ShowDialogueOverlay();
        
        foreach (var line in lines)
        {
            SetSpeaker(line.speaker, line.name);
            
            // Clear text and start typewriter effect; it runs nested, so stopping this sequence
            // also stops its typewriter
            var textTarget = GetCurrentDialogueText();
            if (textTarget != null) textTarget.text = "";
            yield return TypewriterEffect(line.text, 0.03f);
            
            // Mark line fully shown — now allow tap to advance
            lineFullyShown = true;
            advanceRequested = false;
            
            // Wait for remaining duration (tap can skip via advanceRequested)
            float elapsed = 0f;
            while (elapsed < line.duration && !advanceRequested)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            lineFullyShown = false;
        }
        
        isShowingDialogue = false;
        dialogueCoroutine = null; // Clear so next sequence can start immediately
        
        HideDialogueOverlay();
    }

    private IEnumerator TypewriterEffect(string fullText, float charDelay)
    {
        skipTypewriter = false;
        isTyping = true;
        
        // Get the appropriate text component
        Text targetText = GetCurrentDialogueText();
        if (targetText == null)
        {
            isTyping = false;
            yield break;
        }
        
        targetText.text = "";
        
        for (int i = 0; i < fullText.Length; i++)
        {
            if (skipTypewriter)
            {
                targetText.text = fullText;
                break;
            }
            
            targetText.text = fullText.Substring(0, i + 1);
            yield return new WaitForSecondsRealtime(charDelay);
        }
        
        isTyping = false;
    }
    
    public bool IsShowingDialogue()
    {
        return isShowingDialogue;
    }
    
    public bool HasBossAppeared()
    {
        return bossHasAppeared;
    }
    
    public void ResetDialogueSystem()
    {
        bossHasAppeared = false;
        HideBossSection();
        HideDialogueOverlay();
        
        // Clear the dialogue texts
        if (girlDialogueText != null)
            girlDialogueText.text = "";
        if (speakerNameText != null)
            speakerNameText.text = "";
            
        // Reset to the girl's talk box
        if (talkBox1Obj != null)
        {
            talkBox1Obj.SetActive(true);
            if (girlPortraitImage != null) girlPortraitImage.color = Color.white;
        }
        if (talkBox2Obj != null)
            talkBox2Obj.SetActive(false);
        if (girlFrameImage != null) girlFrameImage.color = new Color(0.4f, 0.9f, 1f, 1f);
        if (girlTextBoxImage != null) girlTextBoxImage.color = new Color(0.08f, 0.22f, 0.55f, 0.93f);
    }

    // Input handling for text advance
    private void Update()
    {
        if (!isShowingDialogue) return;
        
        bool tapped = false;
        
        // Space key
        var keyboard = Keyboard.current;
        if (keyboard != null && keyboard.spaceKey.wasPressedThisFrame)
            tapped = true;
        
        // Mouse click / touch
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.wasPressedThisFrame)
            tapped = true;
        
        if (!tapped) return;
        
        if (isTyping)
        {
            // First tap: skip typewriter to show full text
            skipTypewriter = true;
        }
        else if (lineFullyShown)
        {
            // Second tap: advance to next line
            advanceRequested = true;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
