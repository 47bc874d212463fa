/*
 * Drives a heart-shaped power gauge with a character face on a screen-space UI. Start either
 * attaches to Images set in the Inspector or, when no heart Image is set, builds the whole
 * hierarchy at runtime through CreateUI. Both paths load the stage and skill face sprites. Each
 * frame, Update reads current and maximum power from RightUIDecorator.Instance and eases
 * displayFill toward their ratio. It pushes that value into the WavyHeartFill material or, without
 * one, into the Image's built-in fill. UpdateFace then picks a face sprite and shake from
 * displayFill, unless OnSkillUsed has started the timed excited and cooldown faces, which take
 * over until their timers run out.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatHeartGauge : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later instances destroy their own GameObject in Awake,
    /// and OnDestroy clears this only when the stored instance is the one being destroyed.
    /// </summary>
    public static CombatHeartGauge Instance { get; private set; }

    // ── 파일 이름은 _2 고정 ──
    private const string FRAME_PATH = "ShootingTextures/UIVectors/CombatVectors/CombatHeartFrame_2";
    private const string HEART_PATH = "ShootingTextures/UIVectors/CombatVectors/CombatHeart_2";
    private const string FRAME_SPRITE_NAME = "CombatHeartFrame_2_1";
    private const string HEART_SPRITE_NAME = "CombatHeart_2_0";

    // ── Layout ──
    private const float FRAME_REF_WIDTH = 300f;
    private const float FRAME_ASPECT = 445f / 299.5f;   // ≈ 1.4856662
    private const float HEART_SCALE = 0.6f;
    /// <summary>
    /// Sets the heart container width in CreateUI: 270 × 2.406 ≈ 649.6 units wide for a
    /// 270-unit-high heart.
    /// </summary>
    private const float HEART_ASPECT = 220f / 91.5f;    // ≈ 2.406015

    // ── Heart positioning (scene-relative) ──
    private const float HEART_CENTER_X = 0.5f;
    /// <summary>
    /// Anchor fractions of the HeartGaugeRoot rect, so the heart sits centred horizontally and 40%
    /// up the root.
    /// </summary>
    private const float HEART_CENTER_Y = 0.4f;

    // ── Percent text ──
    private const float PCT_CENTER_X = 0.5f;
    private const float PCT_CENTER_Y = 0.45f;
    /// <summary>
    /// Given in pixels; CreateUI divides it by the frame height in pixels to turn it into an anchor
    /// fraction.
    /// </summary>
    private const float PCT_OFFSET_Y = -20f;

    // ── Fill tuning ──
    private const float FILL_SPEED = 9f;
    /// <summary>
    /// These wave values are written into the material when it is created and again every frame in
    /// Update.
    /// </summary>
    private const float WAVE_FREQUENCY = 8f;
    private const float WAVE_AMPLITUDE = 0.04f;
    private const float WAVE_SPEED = 2f;

    // ── References ──
    [Header("Scene References (optional)")]
    [Tooltip("HeartGaugeRoot RectTransform. 연결 시 런타임 생성 생략.")]
    [SerializeField] private RectTransform heartGaugeRootRef;

    /// <summary>
    /// When set, Start attaches to this Image and skips CreateUI. Its material is reused if it has
    /// a _FillAmount property; otherwise a new WavyHeartFill material is made for it.
    /// </summary>
    [Tooltip("HeartColor Image (WavyHeartFill 셰이더 Material 필요)")]
    [SerializeField] private Image heartColorRef;

    /// <summary>
    /// The Image that shows the fill, taken from heartColorRef or made by CreateUI.
    /// </summary>
    private Image heartColor;
    /// <summary>
    /// Null when no WavyHeartFill shader was found; Update then drives heartColor.fillAmount
    /// instead. OnDestroy destroys whatever is held here.
    /// </summary>
    private Material wavyMat;
    /// <summary>
    /// Eased fill in 0..1. It drives both the heart fill and the face stage thresholds.
    /// </summary>
    private float displayFill;
    private Text percentText;

    // ── Face (MiddleCharacterFace2) ──
    [Tooltip("캐릭터 얼굴 Image")]
    [SerializeField] private Image faceImageRef;
    /// <summary>
    /// UpdateFace runs only when both faceImage and faceRect are non-null.
    /// </summary>
    private Image faceImage;
    private RectTransform faceRect;
    // 스테이지별 얼굴 배열 — 인덱스 0→1→2→3 순서로 전진
    private static readonly string[] FACE_STAGE_PATHS = {
        "ShootingTextures/MiddleCharacterFace2",
        "ShootingTextures/FaceStage2",
        "ShootingTextures/FaceStage3",
        "ShootingTextures/FaceStage4",
    };
    /// <summary>
    /// Matched to FACE_STAGE_PATHS by index, so both arrays must stay the same length and order.
    /// </summary>
    private static readonly string[] FACE_STAGE_SPRITE_NAMES = {
        "MiddleCharacterFace2_0",
        "FaceStage2_0",
        "FaceStage3_0",
        "FaceStage4_0",
    };
    /// <summary>
    /// Entries are null when a sprite fails to load; UpdateFace then keeps whatever sprite is
    /// already shown.
    /// </summary>
    private Sprite[] faceStageSprs;
    /// <summary>
    /// A value of -1 means no stage sprite is applied yet. It forces the next stage check to assign
    /// one, both after Start's attach path and after a skill ends.
    /// </summary>
    private int faceStageIdx = -1;
    private const float FACE_SCALE_X = 0.7f;
    private const float FACE_SCALE_Y = 0.7f;
    private const float FACE_CENTER_X = 0.5f;
    private const float FACE_CENTER_Y = 0.4f;   // = heart center
    /// <summary>
    /// Base upward offset of the face in anchored units; every shake is added on top of it.
    /// </summary>
    private const float FACE_OFFSET_Y = 9.5f;
    // 하트 채움 임계값: 이 비율을 넘으면 다음 stage 얼굴로 변함
    private const float FACE_THR2 = 0.25f;  // stage 1 → 2
    private const float FACE_THR3 = 0.50f;  // stage 2 → 3
    private const float FACE_THR4 = 0.70f;  // stage 3 → 4
    // 각 stage 흔들림 Y 오프셋 (stage 1=0 없음, 2=1, 3=2, 4=3.5)
    private const float VIB_Y2 = 1.0f;
    private const float VIB_Y3 = 2.0f;
    private const float VIB_Y4 = 3.5f;
    // 흔들림 진동수 (Hz)
    private const float VIB_FREQ = 8f;

    // ── 기술 사용 시 얼굴 교체 (FaceStage5AfterSkill series) ──
    private const string FACE_SKILL_EXCITED_PATH = "ShootingTextures/FaceStage5AfterSkillExcited";
    private const string FACE_SKILL_EXCITED_SPRITE_NAME = "FaceStage5AfterSkill (2)_0";
    private const string FACE_SKILL_PATH = "ShootingTextures/FaceStage5AfterSkill";
    private const string FACE_SKILL_SPRITE_NAME = "FaceStage5AfterSkill_0";
    private Sprite faceSkillExcitedSpr;
    private Sprite faceSkillSpr;
    // 스킬 상태: 0=일반, 1=Excited, 2=Cooldown
    private int skillPhase;
    /// <summary>
    /// Seconds left in the current skill phase, counted down by UpdateFace.
    /// </summary>
    private float skillTimer;
    private const float SKILL_EXCITED_DURATION = 4.0f;
    private const float SKILL_COOLDOWN_DURATION = 4.0f;
    /// <summary>
    /// Amplitudes in anchored units; the excited phase shakes on both axes, and the cooldown phase
    /// shakes only vertically and more slowly.
    /// </summary>
    private const float VIB_Y_SK = 4.5f;     // Excited: 강한 상하 진동
    private const float VIB_X_SK = 3.5f;     // Excited: 좌우 진동 (X만)
    private const float VIB_Y_COOLDOWN = 1.5f; // Cooldown: 약한 상하 진동
    private const float VIB_FREQ_COOLDOWN = 3f; // Cooldown: 느린 진동수

    // 스킬 사용 시 얼굴 변경
    public void OnSkillUsed()
    {
        // Calling this again during either skill phase restarts the excited phase with a full 4
        // seconds. The sprite swaps at once; if the image or sprite is missing, only the phase and
        // timer change, and the shake still runs when the face exists.
        skillPhase = 1;
        skillTimer = SKILL_EXCITED_DURATION;
        if (faceImage != null && faceSkillExcitedSpr != null)
        {
            faceImage.sprite = faceSkillExcitedSpr;
        }
    }


    private void Awake()
    {
        // Keeps one instance. A duplicate destroys its whole GameObject, not just this component.
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        Destroy(gameObject);
    }

    private void Start()
    {
        // A heart Image reference selects the attach path; without one, the UI is generated.
        if (heartColorRef != null)
        {
            heartColor = heartColorRef;
            // faceImageRef may be null; faceRect then stays null and Update never calls
            // UpdateFace.
            faceImage = faceImageRef;
            if (faceImage != null) faceRect = faceImage.GetComponent<RectTransform>();

            // Reuses the assigned material only if it exposes _FillAmount, which Update writes
            // every frame.
            if (heartColor.material != null && heartColor.material.HasProperty("_FillAmount"))
            {
                wavyMat = heartColor.material;
            }
            else
            {
                // Tries the Resources copy first, then a shader lookup by name. If both fail,
                // wavyMat stays null and the Image's own fill is used.
                Shader wavyShader = Resources.Load<Shader>("Shaders/WavyHeartFill")
                                    ?? Shader.Find("Custom/WavyHeartFill");
                if (wavyShader != null)
                {
                    wavyMat = new Material(wavyShader);
                    heartColor.material = wavyMat;
                }
            }
            // 얼굴 스프라이트 로드
            faceStageSprs = new Sprite[FACE_STAGE_PATHS.Length];
            // faceStageIdx stays -1 here, so the first UpdateFace assigns the sprite for the
            // current stage.
            for (int _i = 0; _i < FACE_STAGE_PATHS.Length; _i++)
                faceStageSprs[_i] = LoadSprite(FACE_STAGE_PATHS[_i], FACE_STAGE_SPRITE_NAMES[_i]);
            faceSkillExcitedSpr = LoadSprite(FACE_SKILL_EXCITED_PATH, FACE_SKILL_EXCITED_SPRITE_NAME);
            faceSkillSpr = LoadSprite(FACE_SKILL_PATH, FACE_SKILL_SPRITE_NAME);
            // Returning here keeps CreateUI from building a second hierarchy over the attached
            // one.
            return;
        }

        CreateUI();
    }

    private void Update()
    {
        // With no RightUIDecorator, neither the fill nor the face is updated.
        if (RightUIDecorator.Instance == null) return;

        // Current power over maximum power, clamped to 0..1; for example, 30 of 120 gives 0.25.
        float target = Mathf.Clamp01(RightUIDecorator.Instance.GetCurrentPower() / RightUIDecorator.Instance.GetMaxPower());
        // Moves a fraction FILL_SPEED × deltaTime of the remaining gap each frame. At 60 fps that
        // is 9/60 = 0.15, so from 0 toward 1 the value reads 0.15, then about 0.28. When the
        // factor reaches 1 or more, Lerp lands on the target.
        displayFill = Mathf.Lerp(displayFill, target, FILL_SPEED * Time.deltaTime);

        if (wavyMat != null)
        {
            wavyMat.SetFloat("_FillAmount", displayFill);
            wavyMat.SetFloat("_WaveFrequency", WAVE_FREQUENCY);
            wavyMat.SetFloat("_WaveAmplitude", WAVE_AMPLITUDE);
            wavyMat.SetFloat("_WaveSpeed", WAVE_SPEED);
        }
        else if (heartColor != null)
        {
            // Without the shader the built-in vertical fill shows the power.
            heartColor.fillAmount = displayFill;
        }
        // The face needs both the Image, for sprite swaps, and its RectTransform, for the shake.
        if (faceImage != null && faceRect != null)
        {
            UpdateFace();
        }
    }

    private void CreateUI()
    {
        // Parented under this object by this exact name, which BakeHeartGaugeToScene searches for
        // when it removes and rebuilds the UI.
        GameObject canvasObj = new GameObject("CombatHeartGaugeCanvas");
        canvasObj.transform.SetParent(transform);

        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 97;

        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Scales from a 1920×1080 reference, blending width and height equally.
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        Sprite frameSpr = LoadSprite(FRAME_PATH, FRAME_SPRITE_NAME);
        Sprite heartSpr = LoadSprite(HEART_PATH, HEART_SPRITE_NAME);

        ShootingSceneSetup ss = ShootingSceneSetup.Instance;
        // These fallbacks are used when no ShootingSceneSetup instance exists.
        float bombMaxX = ss != null ? ss.bombMaxX : 0.36f;
        float powerMaxX = ss != null ? ss.powerMaxX : 0.62f;
        float barMinY = ss != null ? ss.hudBarMinY : 0.11f;

        // Centres the heart between the two bar edges; the defaults give (0.36 + 0.62) / 2 = 0.49.
        float heartAnchorX = (bombMaxX + powerMaxX) * 0.5f;
        const float FRAME_HALF = 0.1171875f;   // 150 px half-width in 2560 canvas
        const float FRAME_H = 0.18697186f;     // frame height fraction
        const float ROOT_H = FRAME_H * 1.5f;  // root 높이 (canvas-height fraction)
        float heartAnchorBottom = barMinY - 0.03f;  // 비박스 하단 고정
        // With the defaults, the bottom is 0.11 − 0.03 = 0.08 and the top is 0.08 + 0.187 ≈ 0.267
        // of the canvas height.
        float heartAnchorTop = heartAnchorBottom + FRAME_H;

        // 비박스 UI 래퍼: PowerGaugeFrame/HeartGaugeRoot와 동일한 앵커 사용
        GameObject rootObj = new GameObject("HeartGaugeRoot");
        rootObj.transform.SetParent(canvasObj.transform, false);

        RectTransform rootRect = rootObj.AddComponent<RectTransform>();
        // Horizontally the root spans 0.49 ± 0.117 with the defaults. Vertically it hangs ROOT_H ≈
        // 0.280 below heartAnchorTop, reaching about −0.013, just under the canvas bottom.
        rootRect.anchorMin = new Vector2(heartAnchorX - FRAME_HALF, heartAnchorTop - ROOT_H);
        rootRect.anchorMax = new Vector2(heartAnchorX + FRAME_HALF, heartAnchorTop);
        // Zero offsets make the rect match its anchors exactly.
        rootRect.offsetMin = Vector2.zero;
        rootRect.offsetMax = Vector2.zero;

        // anchoredPosition.y를 0으로 고정
        rootRect.anchoredPosition = new Vector2(rootRect.anchoredPosition.x, 0f);

        // Fixed unit sizes, independent of the root's anchored size; the face size is also derived
        // from heartH.
        float heartW = 270f * HEART_ASPECT;
        float heartH = 270f;

        GameObject holder = new GameObject("HeartContainer");
        holder.transform.SetParent(rootObj.transform, false);

        RectTransform rt = holder.AddComponent<RectTransform>();
        // A point anchor with a centred pivot, so sizeDelta is the actual size.
        rt.anchorMin = new Vector2(HEART_CENTER_X, HEART_CENTER_Y);
        rt.anchorMax = new Vector2(HEART_CENTER_X, HEART_CENTER_Y);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(heartW, heartH);
        rt.anchoredPosition = Vector2.zero;

        // Layer 1: dark gray base
        GameObject heartGrayObj = new GameObject("HeartGray");
        heartGrayObj.transform.SetParent(holder.transform, false);

        Image heartGray = heartGrayObj.AddComponent<Image>();
        heartGray.sprite = heartSpr;
        heartGray.preserveAspect = false;
        heartGray.raycastTarget = false;
        // A darkened copy of the heart sprite under the coloured layer shows the unfilled part.
        heartGray.color = new Color(0.28f, 0.26f, 0.28f, 1f);
        SetFullRect(heartGrayObj);

        // Layer 2: pink fill - WavyHeartFill 쉘더로 물결 애니메이션
        GameObject heartPinkObj = new GameObject("HeartColor");
        heartPinkObj.transform.SetParent(holder.transform, false);

        heartColor = heartPinkObj.AddComponent<Image>();
        heartColor.sprite = heartSpr;
        heartColor.preserveAspect = false;
        heartColor.raycastTarget = false;
        heartColor.color = Color.white;
        // Kept Simple so the shader does the filling; the fallback below switches it to Filled.
        heartColor.type = Image.Type.Simple;
        SetFullRect(heartPinkObj);

        // WavyHeartFill 쉘더 머티리얼 적용
        Shader wavyShader = Resources.Load<Shader>("Shaders/WavyHeartFill")
                            ?? Shader.Find("Custom/WavyHeartFill");

        // Without the shader, the heart falls back to a built-in bottom-up vertical fill, whose
        // amount Update sets.
        if (wavyShader != null)
        {
            wavyMat = new Material(wavyShader);
            wavyMat.SetFloat("_FillAmount", 0f);
            wavyMat.SetFloat("_WaveFrequency", WAVE_FREQUENCY);
            wavyMat.SetFloat("_WaveAmplitude", WAVE_AMPLITUDE);
            wavyMat.SetFloat("_WaveSpeed", WAVE_SPEED);
            // Measures the rows the heart actually covers, so a fill of 0..1 spans the visible
            // heart rather than the transparent margins of the sprite.
            var (uvBottom, uvTop) = ComputeFillUVBounds(heartSpr);
            wavyMat.SetFloat("_FillUVBottom", uvBottom);
            wavyMat.SetFloat("_FillUVTop", uvTop);
            heartColor.material = wavyMat;
        }
        else
        {
            Debug.LogWarning("[CombatHeartGauge] Shader 'Custom/WavyHeartFill' not found. "
                + "Make sure Assets/Shaders/WavyHeartFill.shader exists.");
            // Bottom-up vertical fill; Update writes displayFill into fillAmount when wavyMat is
            // null.
            heartColor.type = Image.Type.Filled;
            heartColor.fillMethod = Image.FillMethod.Vertical;
            heartColor.fillOrigin = (int)Image.OriginVertical.Bottom;
            heartColor.fillAmount = 0f;
        }

        // Layer 3: MiddleCharacterFace2 — root의 자식으로 배치
        // 먼저 스테이지 배열 로드
        faceStageSprs = new Sprite[FACE_STAGE_PATHS.Length];
        // Loaded before the face object is made, so its first sprite can be chosen.
        for (int _i = 0; _i < FACE_STAGE_PATHS.Length; _i++)
            faceStageSprs[_i] = LoadSprite(FACE_STAGE_PATHS[_i], FACE_STAGE_SPRITE_NAMES[_i]);
        faceSkillExcitedSpr = LoadSprite(FACE_SKILL_EXCITED_PATH, FACE_SKILL_EXCITED_SPRITE_NAME);
        faceSkillSpr = LoadSprite(FACE_SKILL_PATH, FACE_SKILL_SPRITE_NAME);

        // The face object exists only when the first stage sprite loaded; otherwise faceImage
        // stays null and no face logic runs.
        if (faceStageSprs[0] != null)
        {
            GameObject faceObj = new GameObject("MiddleCharacterFace2");
            faceObj.transform.SetParent(rootObj.transform, false);

            faceImage = faceObj.AddComponent<Image>();
            faceImage.sprite = faceStageSprs[0];
            faceImage.preserveAspect = false;
            faceImage.raycastTarget = false;
            faceImage.color = Color.white;

            faceRect = faceObj.GetComponent<RectTransform>();
            faceRect.anchorMin = new Vector2(FACE_CENTER_X, FACE_CENTER_Y);
            faceRect.anchorMax = new Vector2(FACE_CENTER_X, FACE_CENTER_Y);
            faceRect.pivot = new Vector2(0.5f, 0.5f);
            // A square 270 × 0.7 = 189 units per side, raised by FACE_OFFSET_Y from the heart
            // centre.
            faceRect.sizeDelta = new Vector2(heartH * FACE_SCALE_X, heartH * FACE_SCALE_Y);
            faceRect.anchoredPosition = new Vector2(0f, FACE_OFFSET_Y);

            // Matches the sprite just assigned, so the stage check swaps only when displayFill
            // crosses a threshold.
            faceStageIdx = 0;
        }

        // Layer 4: 하트 프레임
        GameObject frameObj = new GameObject("HeartFrame");
        frameObj.transform.SetParent(rootObj.transform, false);

        // Added after the heart container and the face, so it draws over both.
        Image heartFrame = frameObj.AddComponent<Image>();
        heartFrame.sprite = frameSpr;
        heartFrame.preserveAspect = false;
        heartFrame.raycastTarget = false;
        heartFrame.color = new Color(1f, 0.87f, 0.93f);
        SetFullRect(frameObj);

        GameObject pctObj = new GameObject("PercentText");
        pctObj.transform.SetParent(rootObj.transform, false);

        percentText = pctObj.AddComponent<Text>();
        percentText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        percentText.fontSize = 28;
        percentText.fontStyle = FontStyle.Bold;
        percentText.color = Color.white;
        percentText.alignment = TextAnchor.MiddleCenter;
        percentText.text = "0%";
        percentText.raycastTarget = false;
        // The percent label is created but left inactive.
        pctObj.SetActive(false);
        // PCT_OFFSET_Y(-20px) 오프셋 적용
        float heartAnchorH = FRAME_H * 1080f; // ≈ 201.93
        // Anchors are fractions of the parent, so the pixel offset is divided by the frame height
        // in pixels before being added.
        float pctAnchorY = PCT_CENTER_Y + PCT_OFFSET_Y / heartAnchorH; // 0.45 + (-20/201.93) ≈ 0.35
        RectTransform pctRect = pctObj.GetComponent<RectTransform>();
        pctRect.anchorMin = new Vector2(PCT_CENTER_X, pctAnchorY);
        pctRect.anchorMax = new Vector2(PCT_CENTER_X, pctAnchorY);
        pctRect.anchoredPosition = Vector2.zero;
        pctRect.sizeDelta = new Vector2(120, 40);
    }

    /// <summary>
    /// Edit-time menu action that rebuilds the generated UI and stores its Images in the serialized
    /// references, so the next Start takes the attach path.
    /// </summary>
    [ContextMenu("Bake Heart Gauge to Scene")]
    private void BakeHeartGaugeToScene()
    {
        // Destroy any previously baked CombatHeartGaugeCanvas children
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            // Iterates backwards because DestroyImmediate removes the child at once and shifts
            // later indices.
            Transform child = transform.GetChild(i);
            if (child.name == "CombatHeartGaugeCanvas")
                DestroyImmediate(child.gameObject);
        }

        // Clear refs so CreateUI runs without the Start() attach path
        heartColorRef = null;
        faceImageRef = null;
        heartColor = null;
        faceImage = null;

        CreateUI();

        // Saves the freshly created Images, so they are serialized with the scene.
        heartColorRef = heartColor;
        faceImageRef = faceImage;

        // Save the HeartGaugeRoot reference
        Transform canvasT = transform.Find("CombatHeartGaugeCanvas");
        if (canvasT != null)
        {
            // Stores the new root so the serialized heartGaugeRootRef points at the rebuilt
            // hierarchy.
            Transform rootT = canvasT.Find("HeartGaugeRoot");
            if (rootT != null) heartGaugeRootRef = rootT.GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// 스프라이트 텍스처에서 non-transparent 픽셀의 V UV 범위를 계산합니다.
    /// 수직(Vertical) 채움: 아래=0.0, 위=1.0
    /// v는 Unity 텍스처 좌표계 (V=0=바닥, V=1=천장)
    /// </summary>
    private static (float bottom, float top) ComputeFillUVBounds(Sprite sprite)
    {
        // A null sprite maps the fill onto the full 0..1 range.
        if (sprite == null) return (0f, 1f);

        Texture2D tex = sprite.texture;
        Rect r = sprite.rect;
        // The sprite's rect within its texture, rounded to whole pixels for ReadPixels.
        int w = Mathf.RoundToInt(r.width);
        int h = Mathf.RoundToInt(r.height);
        int sx = Mathf.RoundToInt(r.x);
        int sy = Mathf.RoundToInt(r.y);

        // GPU-safe readback via RenderTexture
        RenderTexture rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(tex, rt);
        // The previous active render texture is saved and restored after ReadPixels.
        RenderTexture prev = RenderTexture.active;
        RenderTexture.active = rt;

        Texture2D copy = new Texture2D(w, h, TextureFormat.RGBA32, false);
        // Copies only the sprite's sub-rect from the active render texture into the bottom-left of
        // the copy.
        copy.ReadPixels(new Rect(sx, sy, w, h), 0, 0);
        copy.Apply();
        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);

        // Pixels come back row by row from the bottom, so row lr, column cx is at lr × w + cx.
        Color[] px = copy.GetPixels();
        // The bake menu runs this in edit mode, where only DestroyImmediate frees the copy.
        if (Application.isPlaying) Object.Destroy(copy);
        else Object.DestroyImmediate(copy);

        // 스프라이트 로컬 픽셀 행 0=하단, h-1=상단
        int firstLR = -1, lastLR = -1;

        // Scans upward for the lowest row with any pixel whose alpha is above 0.05. The outer
        // condition stops once a row is found, and break leaves the inner scan.
        for (int lr = 0; lr < h && firstLR < 0; lr++)
            for (int cx = 0; cx < w; cx++)
                if (px[lr * w + cx].a > 0.05f) { firstLR = lr; break; }

        // Same scan from the top row down, finding the highest row that has a visible pixel.
        for (int lr = h - 1; lr >= 0 && lastLR < 0; lr--)
            for (int cx = 0; cx < w; cx++)
                if (px[lr * w + cx].a > 0.05f) { lastLR = lr; break; }

        // 스프라이트 높이 대비 비율로 환산
        if (firstLR < 0) firstLR = 0;
        // A fully transparent sprite leaves both rows unset and falls back to 0 and h − 1, that
        // is, 0..1.
        if (lastLR < 0)  lastLR  = h - 1;
        // Ensure bottom < top
        if (firstLR > lastLR) { int tmp = firstLR; firstLR = lastLR; lastLR = tmp; }

        // Fractions of the sprite rect's height; for example, h = 100 with rows 10..89 gives
        // bottom 0.10 and top 0.90.
        float uvBottom = (float)firstLR / h;
        float uvTop    = (float)(lastLR + 1) / h; // exclusive upper bound
        Debug.Log($"[CombatHeartGauge] Heart fill UV: bottom={uvBottom:F3}  top={uvTop:F3}");
        return (uvBottom, uvTop);
    }

    /// <summary>
    /// Stretches the object to fill its parent with no margin.
    /// </summary>
    private static void SetFullRect(GameObject go)
    {
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 0);
        rt.anchorMax = new Vector2(1, 1);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Three lookups in order: a path with the sub-sprite name, then a scan of all sprites at the
    /// path for a name match, then the file as a single sprite.
    /// </summary>
    private static Sprite LoadSprite(string resourcePath, string spriteName)
    {
        // Try fully-specified sub-object name first (Multiple mode)
        Sprite sub = Resources.Load<Sprite>(resourcePath + "/" + spriteName);
        if (sub != null) return sub;

        // Enumerate all Multiple-mode sprites and return by-name match (e.g. MiddleCharacterFace2_0)
        Sprite[] sprites = Resources.LoadAll<Sprite>(resourcePath);
        foreach (Sprite s in sprites)
            if (s.name == spriteName) return s;

        // Fall back to whole-file (Single mode)
        Sprite whole = Resources.Load<Sprite>(resourcePath);
        if (whole != null) return whole;

        Debug.LogWarning($"[CombatHeartGauge] '{spriteName}' not found at Resources/{resourcePath}. "
            + $"Copy the PNG into Assets/Resources/{resourcePath}.png and set Sprite Mode to Multiple in the Inspector.");
        // Callers handle null by skipping the sprite or the face object.
        return null;
    }

    private void OnDestroy()
    {
        // Clears the singleton only if it still points here, so a destroyed duplicate cannot clear
        // the live instance.
        if (Instance == this) Instance = null;

        if (wavyMat != null)
            Destroy(wavyMat);
    }

    /// <summary>
    /// Skill phases take priority and return early; the fill-based stage logic runs only in phase
    /// 0.
    /// </summary>
    private void UpdateFace()
    {
        // 기술 사용 시 특별 모드
        if (skillPhase == 1)
        {
            // Excited 페이즈: 4초간 얼굴 교체 + 상하좌우 흔들림
            skillTimer -= Time.deltaTime;
            // The vertical sine runs at 8 cycles per second and the horizontal one at 1.3× that,
            // 10.4, so the two axes drift out of step.
            float t = Time.time * VIB_FREQ * Mathf.PI * 2f;
            faceRect.anchoredPosition = new Vector2(
                Mathf.Sin(t * 1.3f) * VIB_X_SK,
                FACE_OFFSET_Y + Mathf.Sin(t) * VIB_Y_SK);
            // After 4 seconds the excited phase hands over to the 4-second cooldown face.
            if (skillTimer <= 0f)
            {
                skillPhase = 2;
                skillTimer = SKILL_COOLDOWN_DURATION;
                if (faceSkillSpr != null) faceImage.sprite = faceSkillSpr;
            }
            return;
        }
        if (skillPhase == 2)
        {
            skillTimer -= Time.deltaTime;
            float t = Time.time * VIB_FREQ_COOLDOWN * Mathf.PI * 2f;
            // The cooldown shake is vertical only, at 3 cycles per second with amplitude 1.5.
            faceRect.anchoredPosition = new Vector2(0f, FACE_OFFSET_Y + Mathf.Sin(t) * VIB_Y_COOLDOWN);
            if (skillTimer <= 0f)
            {
                skillPhase = 0;
                // The skill sprite is still showing, so -1 forces the next frame's stage check to
                // restore a stage sprite.
                faceStageIdx = -1; // 스킬 종료 후 현재 stage 얼굴로 복귀
            }
            return;
        }

        // 하트 채움 비율로 단계 계산
        int newIdx;
        // For example, displayFill 0.6 fails the 0.25 and 0.50 tests and passes the 0.70 test,
        // giving index 2, the third face.
        if (displayFill < FACE_THR2)      newIdx = 0;
        else if (displayFill < FACE_THR3) newIdx = 1;
        else if (displayFill < FACE_THR4) newIdx = 2;
        else                              newIdx = 3;

        // 단계가 바뀌면 스프라이트 교체
        if (newIdx != faceStageIdx)
        {
            // The index updates even when the sprite is null, so a missing sprite is not retried
            // each frame.
            faceStageIdx = newIdx;
            Sprite spr = faceStageSprs[newIdx];
            if (spr != null) faceImage.sprite = spr;
        }

        // 진동 Y 오프셋: 약한(2단) → 강한(4단)
        float vibY = 0f;
        // Stage 0 keeps vibY at 0, so the face stays still at low fill.
        if (faceStageIdx == 1) vibY = VIB_Y2;
        else if (faceStageIdx == 2) vibY = VIB_Y3;
        else if (faceStageIdx == 3) vibY = VIB_Y4;

        // A sine of ±vibY at 8 cycles per second around the base offset; at stage 3 it swings ±3.5
        // units.
        float vibOffset = vibY > 0f ? Mathf.Sin(Time.time * VIB_FREQ * Mathf.PI * 2f) * vibY : 0f;
        faceRect.anchoredPosition = new Vector2(0f, FACE_OFFSET_Y + vibOffset);
    }
}
