/*
 * Builds the stage-selection map at startup. It spawns one rotating globe per entry in the planets
 * table, a semi-transparent crosshair that follows the mouse in place of the hidden system cursor,
 * a full-screen frame, a space backdrop and a BACK button, all parented to this object. Clicking a
 * planet passes it to a PlanetZoomTransition, or raises OnPlanetClicked at once if there is none.
 * OnPlanetClicked is wired to StartSelectedStage, which loads the chosen scene. BACK and Escape
 * both raise OnBackPressed, which quits the application. Update polls mouse and keyboard but does
 * nothing while GlobeButton reports a zoom in progress, and OnDestroy undoes the cursor and camera
 * changes and clears the static events.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class StageSelectionSetup : MonoBehaviour
{
    /// <summary>
    /// These are static events shared across instances. Start adds handlers to them every time the
    /// scene starts, so OnDestroy sets them to null to stop handlers from piling up across reloads.
    /// </summary>
    public static System.Action<string> OnPlanetClicked;
    public static System.Action<string> OnZoomStarted;
    public static System.Action OnBackPressed;

    /// <summary>
    /// Captured in Start and restored in OnDestroy, so the z change made in Start does not outlast
    /// this scene.
    /// </summary>
    private Vector3 savedCamPos;
    private PlanetZoomTransition zoomTransition;
    private GameObject backBtnObj;
    private SpriteRenderer backBtnSR;
    /// <summary>
    /// Update swaps between these sprites as the cursor enters or leaves the BACK button.
    /// backIsHovered holds whether the cursor was inside on the previous frame.
    /// </summary>
    private Sprite backNormal, backHover;
    private bool backIsHovered;

    private const string SETTINGS_PATH = "ShootingTextures/OPTION Asset/SETTINGS Asset/";

    /// <summary>
    /// One planet's layout. Position is a local x/y under this object; size, rotationSpeed and
    /// axialTilt go straight to GlobeDisplay; a non-empty shaderOverride also changes the quad
    /// aspect.
    /// </summary>
    [System.Serializable]
    public struct PlanetDef
    {
        public string name;
        public string texturePath;
        public Vector2 position;
        public float size;
        public float rotationSpeed;
        public float axialTilt;
        public string shaderOverride;
        public Color outlineColor;
    }

    /// <summary>
    /// NonSerialized keeps Unity from saving this array with the scene, so Start always iterates
    /// the initializer below.
    /// </summary>
    [System.NonSerialized]
    public PlanetDef[] planets = new PlanetDef[]
    {
        new PlanetDef { name = "Stage1", texturePath = "ShootingTextures/StageSelection/Stage1",
            position = new Vector2(-5.2f, 1.7f),   size = 2.8f, rotationSpeed = 0.04f, axialTilt = -12f,
            outlineColor = new Color(0.9f, 0.4f, 0.1f, 1f) },
        new PlanetDef { name = "Stage2", texturePath = "ShootingTextures/StageSelection/Stage2",
            position = new Vector2(-1.2f, 2.3f),   size = 2.5f, rotationSpeed = 0.06f, axialTilt = 18f,
            outlineColor = new Color(0.2f, 0.8f, 0.3f, 1f) },
        new PlanetDef { name = "Stage3", texturePath = "ShootingTextures/StageSelection/Stage3",
            position = new Vector2(-5.5f, -1.7f),  size = 2.3f, rotationSpeed = 0.12f, axialTilt = -25f,
            outlineColor = new Color(0.3f, 0.5f, 0.9f, 1f) },
        new PlanetDef { name = "Stage4", texturePath = "ShootingTextures/StageSelection/Stage4",
            position = new Vector2(-2f, -2.3f),    size = 1.8f, rotationSpeed = 0.2f, axialTilt = 8f,
            outlineColor = new Color(0.9f, 0.7f, 0.2f, 1f) },
        new PlanetDef { name = "MotherPlanet", texturePath = "ShootingTextures/StageSelection/motherplanet1",
            position = new Vector2(7, -5f),      size = 13f, rotationSpeed = -0.01f, axialTilt = -5f,
            outlineColor = new Color(0.4f, 0.8f, 0.9f, 1f) },
        new PlanetDef { name = "Blackhole", texturePath = "ShootingTextures/StageSelection/Milky",
            position = new Vector2(5.5f, 3.5f),  size = 1.08f, rotationSpeed = 0.03f, axialTilt = -20f, shaderOverride = "Custom/BlackholeCompositeShader",
            outlineColor = new Color(0.6f, 0.1f, 0.8f, 1f) }
    };

    void Start()
    {
        // The system cursor is hidden because the Raider sprite built below follows the mouse
        // instead; OnDestroy shows the cursor again.
        Cursor.visible = false;
        OnPlanetClicked += StartSelectedStage;
        // BACK quits the application. These handlers are added on every Start, which is why
        // OnDestroy clears the events.
        OnBackPressed += Application.Quit;

        // Pre-warm shaders by loading them from Resources first
        PreWarmShader("Shaders/GlobeShader");
        PreWarmShader("Shaders/BlackholeCompositeShader");

        // Save camera state and reset
        Camera cam = Camera.main;
        if (cam != null)
        {
            savedCamPos = cam.transform.position;
            // Everything here sits around z = 0, with the background at 10 and the frame at -1. A
            // camera at or in front of that plane is pulled back to -10 to keep it all in view,
            // and its x and y are kept.
            if (cam.transform.position.z >= 0)
                cam.transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y, -10f);
        }

        // Added at runtime. The click handlers below check it for null and, if it is missing,
        // raise OnPlanetClicked directly.
        zoomTransition = gameObject.AddComponent<PlanetZoomTransition>();

        foreach (PlanetDef def in planets)
        {
            PlanetDef d = def;
            Texture2D tex = Resources.Load<Texture2D>(d.texturePath);
            // A missing texture skips only that planet; the rest of the map is still built.
            if (tex == null)
            {
                Debug.LogError($"StageSelectionSetup: Texture not found at '{d.texturePath}'");
                continue;
            }

            GameObject go = new GameObject(d.name);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = new Vector3(d.position.x, d.position.y, 0f);

            GlobeDisplay globe = go.AddComponent<GlobeDisplay>();
            globe.planetTexture = tex;
            globe.globeSize = d.size;
            globe.rotationSpeed = d.rotationSpeed;
            globe.axialTilt = d.axialTilt;
            // Any override shader also sets quadAspect to 2.5, not only the black hole's.
            if (!string.IsNullOrEmpty(d.shaderOverride))
            {
                globe.shaderOverride = d.shaderOverride;
                globe.quadAspect = 2.5f;
                Debug.Log($"[StageSelection] {d.name}: shaderOverride = {d.shaderOverride}");
            }
            globe.outlineColor = d.outlineColor;
            // The black hole gets no outline; every other planet gets a width of 0.015.
            globe.outlineWidth = d.shaderOverride == "Custom/BlackholeCompositeShader" ? 0f : 0.015f;
            globe.Init();
            Debug.Log($"[StageSelection] {d.name}: mat={globe.GetMaterial()}, shader={globe.GetMaterial()?.shader?.name}");
            // These values go on the material that GlobeDisplay returns, so they are set after
            // Init. A null material skips them all, and a missing band texture skips only
            // _BandTex.
            if (d.shaderOverride == "Custom/BlackholeCompositeShader")
            {
                Material bh = globe.GetMaterial();
                if (bh != null)
                {
                    Texture2D midTex = Resources.Load<Texture2D>("ShootingTextures/StageSelection/BlackholeMiddle");
                    if (midTex != null)
                    {
                        // Repeat lets the band texture tile when the shader samples outside the 0
                        // to 1 UV range.
                        midTex.wrapMode = TextureWrapMode.Repeat;
                        bh.SetTexture("_BandTex", midTex);
                    }
                    bh.SetFloat("_DiskInner", 0.02f);
                    bh.SetFloat("_SphereRadius", 0.4f);
                    bh.SetFloat("_DiskThickness", 15f);
                    Debug.Log($"[Blackhole] SET _DiskThickness={bh.GetFloat("_DiskThickness")}, _DiskInner={bh.GetFloat("_DiskInner")}, shader={bh.shader.name}");
                }
            }

            GlobeButton btn = go.AddComponent<GlobeButton>();
            // Per-planet copies captured by the listener, so each click reports its own planet's
            // name and object.
            string planetName = d.name;
            GameObject planetGO = go;
            btn.onClick.AddListener(() => {
                Debug.Log($"[StageSelection] Clicked: {planetName}");
                if (zoomTransition != null)
                    zoomTransition.StartZoom(planetGO, planetName);
                else
                    OnPlanetClicked?.Invoke(planetName);
            });
        }

        // --- RAIDER crosshair sprite (cursor) ---
        Texture2D raiderTex = Resources.Load<Texture2D>("ShootingTextures/StageSelection/Raider");
        if (raiderTex != null)
        {
            float raiderW = 623f;
            float raiderH = 462f;
            // The pivot is a fraction of the texture size, so the pixel 623 from the left and 462
            // from the bottom sits at the object's position.
            Vector2 raiderPivot = new Vector2(raiderW / raiderTex.width, raiderH / raiderTex.height);
            Sprite raiderSprite = Sprite.Create(raiderTex, new Rect(0, 0, raiderTex.width, raiderTex.height), raiderPivot, 100);
            GameObject raiderGO = new GameObject("Raider");
            raiderGO.transform.SetParent(transform, false);
            raiderGO.transform.localPosition = new Vector3(0f, 0f, -0.5f);
            SpriteRenderer raiderSR = raiderGO.AddComponent<SpriteRenderer>();
            raiderSR.sprite = raiderSprite;
            raiderSR.sortingOrder = 50;
            raiderSR.color = new Color(1f, 1f, 1f, 0.5f);
            Camera raidCam = Camera.main;
            if (raidCam != null)
            {
                float orthoSize = raidCam.orthographicSize;
                float camH = orthoSize * 2f;
                float camW = camH * raidCam.aspect;
                float texW = raiderSprite.bounds.size.x;
                float texH = raiderSprite.bounds.size.y;
                float scaleFromWidth = camW / texW;
                float scaleFromHeight = camH / texH;
                // Min of the two ratios fits the whole sprite inside the view, and 0.5 halves
                // that. Example: orthographic size 5 at 16:9 gives a 17.78 by 10 view; a 10 by 5
                // unit sprite gives ratios 1.778 and 2, so the scale is 0.889.
                float raiderScale = Mathf.Min(scaleFromWidth, scaleFromHeight) * 0.50f;
                raiderGO.transform.localScale = new Vector3(raiderScale, raiderScale, 1f);
            }
            FollowMouse follower = raiderGO.AddComponent<FollowMouse>();
            follower.zPos = -0.5f;
        }

        // --- Screen frame setup ---
        Sprite frameSprite = Resources.Load<Sprite>("ShootingTextures/TITLE Asset/2/back -4");
        // If the asset was not imported as a Sprite, a centred sprite is built from the raw
        // texture instead; if neither loads, no frame is made.
        if (frameSprite == null)
        {
            Texture2D frameTex = Resources.Load<Texture2D>("ShootingTextures/TITLE Asset/2/back -4");
            if (frameTex != null)
                frameSprite = Sprite.Create(frameTex, new Rect(0, 0, frameTex.width, frameTex.height), new Vector2(0.5f, 0.5f), 100);
        }
        if (frameSprite != null)
        {
            GameObject frameGO = new GameObject("ScreenFrame");
            frameGO.transform.SetParent(transform, false);
            frameGO.transform.localPosition = new Vector3(0f, 0f, -1f);
            SpriteRenderer frameSR = frameGO.AddComponent<SpriteRenderer>();
            frameSR.sprite = frameSprite;
            frameSR.sortingOrder = 100;
            // Scale frame to cover the camera view (fill screen, may crop)
            Camera frameCam = Camera.main;
            if (frameCam != null)
            {
                float frameOrtho = frameCam.orthographicSize;
                float camH = frameOrtho * 2f;
                float camW = camH * frameCam.aspect;
                float texW = frameSprite.bounds.size.x;
                float texH = frameSprite.bounds.size.y;
                float scaleFromWidth = camW / texW;
                // Example: with a 17.78 by 10 view and a 20 by 10 sprite, the ratios are 0.889 and
                // 1. Max picks 1, so 2.22 units of width fall outside the view.
                float scaleFromHeight = camH / texH;
                // Use larger scaling so the image covers the entire background
                float frameScale = Mathf.Max(scaleFromWidth, scaleFromHeight);
                frameGO.transform.localScale = new Vector3(frameScale, frameScale, 1f);
            }
        }

        // Space background behind everything
        Sprite spaceSprite = Resources.Load<Sprite>("ShootingTextures/StageSelection/Space_Background");
        // Same Sprite-then-Texture2D fallback as the frame; if neither loads, there is no
        // backdrop.
        if (spaceSprite == null)
        {
            Texture2D spaceTex = Resources.Load<Texture2D>("ShootingTextures/StageSelection/Space_Background");
            if (spaceTex != null)
                spaceSprite = Sprite.Create(spaceTex, new Rect(0, 0, spaceTex.width, spaceTex.height), new Vector2(0.5f, 0.5f), 100);
        }
        if (spaceSprite != null)
        {
            GameObject spaceGO = new GameObject("SpaceBackground");
            spaceGO.transform.SetParent(transform, false);
            spaceGO.transform.localPosition = new Vector3(0f, 0f, 10f);
            SpriteRenderer spaceSR = spaceGO.AddComponent<SpriteRenderer>();
            spaceSR.sprite = spaceSprite;
            // Sorting order -100 together with z = 10 keeps it behind the planets and everything
            // else built here.
            spaceSR.sortingOrder = -100;
            Camera spaceCam = Camera.main;
            if (spaceCam != null)
            {
                float spaceOrtho = spaceCam.orthographicSize;
                float camH = spaceOrtho * 2f;
                float camW = camH * spaceCam.aspect;
                float texW = spaceSprite.bounds.size.x;
                float texH = spaceSprite.bounds.size.y;
                float scaleW = camW / texW;
                float scaleH = camH / texH;
                // Max, as for the frame, so the backdrop covers the whole view with no gaps.
                float spaceScale = Mathf.Max(scaleW, scaleH);
                spaceGO.transform.localScale = new Vector3(spaceScale, spaceScale, 1f);
            }
        }

        CreateBackButton();
    }

    /// <summary>
    /// Crops the normal and hover BACK sprites from the settings sheets and places the button in
    /// the top-left corner, sized from the camera. If the normal sprite or the main camera is
    /// missing, it returns before any object is made; backBtnObj then stays null and Update skips
    /// the button.
    /// </summary>
    void CreateBackButton()
    {
        // BACK button (cropped from the settings button sheets)
        backNormal = CropSprite(SETTINGS_PATH + "Button 1", new Rect(624, 239, 219, 81));
        backHover = CropSprite(SETTINGS_PATH + "Button 2", new Rect(624, 239, 219, 81));
        Sprite backText = CropSprite(SETTINGS_PATH + "BACK text", new Rect(1132, 262, 127, 35));

        if (backNormal == null) return;

        Camera cam = Camera.main;
        if (cam == null) return;
        float camOrtho = cam.orthographicSize;
        // camW is half the view width, because the orthographic size is half the height.
        float camW = camOrtho * cam.aspect;

        backBtnObj = new GameObject("BackButton");
        backBtnObj.transform.SetParent(transform, false);
        backBtnSR = backBtnObj.AddComponent<SpriteRenderer>();
        backBtnSR.sprite = backNormal;
        backBtnSR.sortingOrder = 95;

        // Small button
        float btnSize = camW * 2f * 0.12f;
        float texW = backNormal.bounds.size.x;
        // btnSize is 12% of the full view width; at orthographic size 5 and 16:9 that is 2.13
        // units. s rescales the sprite's own width to that size.
        float s = btnSize / texW;
        backBtnObj.transform.localScale = new Vector3(s, s, 1f);

        // Position in top-left corner with padding
        float sWidth = texW * s;
        float sHeight = backNormal.bounds.size.y * s;
        float cornerPad = 0.4f;
        // Starting at -camW and adding half the button width plus the padding puts the button's
        // left side 0.4 units from the screen edge. The top is placed the same way, down from
        // +camOrtho. z -0.5 puts it in front of the planets.
        backBtnObj.transform.localPosition = new Vector3(-camW + sWidth * 0.5f + cornerPad, camOrtho - sHeight * 0.5f - cornerPad, -0.5f);

        // BACK text on top of button
        if (backText != null)
        {
            GameObject backTextGO = new GameObject("BackTextSprite");
            backTextGO.transform.SetParent(backBtnObj.transform, false);
            // As a child of the button it inherits the button's scale and position. The slightly
            // smaller z and sorting order 96 draw it over the button.
            backTextGO.transform.localPosition = new Vector3(0f, 0f, -0.01f);
            SpriteRenderer backTextSR = backTextGO.AddComponent<SpriteRenderer>();
            backTextSR.sprite = backText;
            backTextSR.sortingOrder = 96;
        }
    }

    /// <summary>
    /// Loads a texture and cuts rect out of it as a centred sprite at 100 pixels per unit,
    /// returning null if the texture is missing. The rect is clamped to the texture: on a
    /// 700-pixel-wide sheet, x 624 with width 219 is cut to width 76.
    /// </summary>
    static Sprite CropSprite(string path, Rect rect)
    {
        Texture2D full = Resources.Load<Texture2D>(path);
        if (full == null) return null;
        rect.x = Mathf.Max(0, rect.x);
        rect.y = Mathf.Max(0, rect.y);
        rect.width = Mathf.Min(rect.width, full.width - rect.x);
        rect.height = Mathf.Min(rect.height, full.height - rect.y);
        return Sprite.Create(full, rect, new Vector2(0.5f, 0.5f), 100);
    }

    /// <summary>
    /// Uses the same Sprite-then-Texture2D fallback that Start uses for the frame and background,
    /// and returns null when neither loads.
    /// </summary>
    static Sprite LoadSpriteFromResources(string path)
    {
        Sprite s = Resources.Load<Sprite>(path);
        if (s != null) return s;
        Texture2D t = Resources.Load<Texture2D>(path);
        if (t != null)
            return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100);
        return null;
    }

    /// <summary>
    /// Polls input directly each frame. The BACK button is hit-tested against its sprite bounds in
    /// world space rather than through a collider.
    /// </summary>
    void Update()
    {
        // Skip inputs while zoom animation is playing
        if (GlobeButton.zoomInProgress) return;

        // Back button hover + click
        if (backBtnObj != null && backBtnSR != null)
        {
            Camera mainCam = Camera.main;
            Mouse mouse = Mouse.current;
            if (mainCam != null && mouse != null)
            {
                Vector2 mousePos = mouse.position.ReadValue();
                Vector3 mouseWorld = mainCam.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 0f));
                Bounds b = backBtnSR.bounds;
                // The test uses the button's own z, so only x and y decide whether the cursor is
                // inside.
                bool inside = b.Contains(new Vector3(mouseWorld.x, mouseWorld.y, b.center.z));

                if (inside)
                {
                    backBtnSR.sprite = backHover ?? backNormal;
                    // backIsHovered still holds last frame's state here. A release therefore
                    // counts only if the cursor was already over the button on the frame before,
                    // not on the frame it arrives.
                    if (mouse.leftButton.wasReleasedThisFrame && backIsHovered)
                    {
                        OnBackPressed?.Invoke();
                    }
                }
                else
                {
                    backBtnSR.sprite = backNormal;
                }
                backIsHovered = inside;
            }
        }

        // Escape key also triggers back
        if (OnBackPressed == null) return;
        // This return sits after the button code, so hover still updates when no back handler
        // exists, but Escape then does nothing.
        Keyboard kb = Keyboard.current;
        if (kb != null && kb.escapeKey.wasPressedThisFrame)
        {
            OnBackPressed.Invoke();
        }
    }

    /// <summary>
    /// Runs when this object is destroyed, for example on a scene load. It shows the cursor again,
    /// puts the camera back where Start found it, and resets GlobeButton's shared state so the next
    /// selection scene starts clean.
    /// </summary>
    void OnDestroy()
    {
        Cursor.visible = true;
        // Restore camera state
        Camera cam = Camera.main;
        if (cam != null)
            cam.transform.position = savedCamPos;
        GlobeButton.CleanupTalkBox();
        GlobeButton.zoomInProgress = false;
        OnPlanetClicked = null;
        OnZoomStarted = null;
        OnBackPressed = null;
    }

    // A stage planet ("Stage1".."Stage4") starts the battle scene at that stage; any other planet
    // reloads the map, since the zoom has hidden the planets and BACK.
    static void StartSelectedStage(string planetName)
    {
        // Substring(5) drops the "Stage" prefix, so "Stage3" gives 3 and sets SelectedStage.
        // "MotherPlanet" fails the prefix test, and "Stage" alone leaves an empty string that does
        // not parse, so both load MainMenuScene.
        if (!planetName.StartsWith("Stage") || !int.TryParse(planetName.Substring(5), out int stage))
        {
            SceneManager.LoadScene("MainMenuScene");
            return;
        }
        StageManager.SelectedStage = stage;
        SceneManager.LoadScene("ShootingScene");
    }

    /// <summary>
    /// Only loads the shader and logs whether it was found. The returned shader is not kept, so the
    /// load itself is the whole effect.
    /// </summary>
    static void PreWarmShader(string resourcePath)
    {
        Shader shader = Resources.Load<Shader>(resourcePath);
        if (shader != null)
            Debug.Log($"[StageSelection] Pre-warmed shader: {shader.name} from {resourcePath}");
        else
            Debug.LogWarning($"[StageSelection] Shader not found in Resources: {resourcePath}");
    }
}
