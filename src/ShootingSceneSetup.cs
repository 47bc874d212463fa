using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Start of the battle scene ("ShootingScene"). Holds the HUD layout fractions (screen-height
/// anchors for the bars, screen-width anchors for the bomb and power boxes) that RightUIDecorator
/// and CombatHeartGauge read; the defaults equal their fallbacks.
/// </summary>
public class ShootingSceneSetup : MonoBehaviour
{
    public static ShootingSceneSetup Instance { get; private set; }

    [Header("HUD Layout (screen fractions)")]
    public float hudBarMaxY = 0.22f;
    public float hudBarMinY = 0.15f;
    public float topBarMinY = 0.88f;
    public float bombMaxX = 0.36f;
    public float powerMaxX = 0.62f;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        BuildScene();
    }

    /// <summary>
    /// Creates what the battle scene holds and nothing else creates: the player, the managers, the
    /// HUD and the layouts. StageManager makes its own systems in Start, and PauseMenu attaches itself.
    /// </summary>
    private void BuildScene()
    {
        // Kept from an earlier scene (DontDestroyOnLoad) when there is one.
        if (RewardManager.Instance == null) Make<RewardManager>();
        RewardManager.Instance.StartNewRun();
        if (BGMManager.Instance == null) Make<BGMManager>();
        if (UISound.Instance == null) Make<UISound>();
        if (FindFirstObjectByType<EventSystem>() == null)
            new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<InputSystemUIInputModule>();

        Make<GameBoundary>();
        Make<GameBoundaryClipMask>();
        Make<ParallaxBackground>();
        Make<GameAreaFrame>();
        Make<CameraShake>();
        // F5 toggles the outlines of the 2D colliders, drawn from the main camera.
        if (Camera.main != null) Camera.main.gameObject.AddComponent<ColliderVisualizer>();
        GameUIManager ui = Make<GameUIManager>();
        BuildStatusTexts(ui);

        GameObject player = new GameObject("Player");
        player.tag = "Player";
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<PlayerController>();

        Make<StageManager>();
        Make<CombatHeartGauge>();
        Make<BattleUILayout>();
        Make<UpgradeTestLayout>();
        Make<BuyBGMTestLayout>();
        Make<HelpMenu>();
    }

    private static T Make<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    // The score, lives and wave texts that GameUIManager writes to, in the top-left corner.
    private static void BuildStatusTexts(GameUIManager ui)
    {
        GameObject canvasObj = new GameObject("StatusCanvas");
        canvasObj.transform.SetParent(ui.transform, false);
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 10;
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        ui.scoreText = StatusText(canvasObj.transform, "Score", 0, ui);
        ui.livesText = StatusText(canvasObj.transform, "Lives", 1, ui);
        ui.waveText = StatusText(canvasObj.transform, "Wave", 2, ui);
    }

    private static Text StatusText(Transform parent, string name, int row, GameUIManager ui)
    {
        GameObject textObj = new GameObject(name + "Text");
        textObj.transform.SetParent(parent, false);
        Text text = textObj.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = ui.fontSize;
        text.color = ui.textColor;
        text.alignment = TextAnchor.UpperLeft;
        RectTransform rt = textObj.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(20f, -20f - row * (ui.fontSize + 8f));
        rt.sizeDelta = new Vector2(400f, ui.fontSize + 8f);
        return text;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
