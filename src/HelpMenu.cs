using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Help overlay listing the controls. Opened from the pause menu (OpenHelp, which hands back to
/// the menu on close) or from the HUD help button (OpenHelpStandalone, which pauses play itself).
/// Esc closes it.
/// </summary>
public class HelpMenu : MonoBehaviour
{
    public static HelpMenu Instance { get; private set; }

    private static readonly string[,] Controls =
    {
        { "WASD / Arrow keys", "Move" },
        { "Space / Z", "Fire" },
        { "X", "Bomb" },
        { "T", "Upgrade shop" },
        { "PageUp / PageDown", "Change battle music" },
        { "Esc", "Pause / back" },
        { "F5", "Show colliders" },
    };

    private GameObject canvasRoot;
    private System.Action onClosed;
    // Set while the overlay is up, and for the rest of the frame it closed in, so the Esc that
    // closed it is not read again by PauseMenu.
    private bool open;
    private bool standalone;
    private float savedTimeScale;
    private bool savedOptionPaused;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        BuildUI();
        canvasRoot.SetActive(false);
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public bool IsOpen()
    {
        return open;
    }

    /// <summary>Opens help; onClosed runs once the overlay has closed.</summary>
    public void OpenHelp(System.Action onClosed)
    {
        // Opening while already open is ignored, so the first caller's onClosed is kept.
        if (open) return;
        this.onClosed = onClosed;
        standalone = false;
        Show();
    }

    /// <summary>Opens help outside the pause menu; play is stopped while it is up.</summary>
    public void OpenHelpStandalone()
    {
        // Ignored while open, so the time scale and pause flag saved by the first open are not
        // overwritten with the paused values.
        if (open) return;
        onClosed = null;
        standalone = true;
        // Saved before pausing and restored in Close. Any change made elsewhere while help is up
        // is overwritten on close.
        savedTimeScale = Time.timeScale;
        savedOptionPaused = OptionTestLayout.IsPaused;
        Time.timeScale = 0f;
        OptionTestLayout.IsPaused = true;
        Show();
    }

    void Show()
    {
        open = true;
        canvasRoot.SetActive(true);
        UISound.PlayClick();
        Debug.Log("[HelpMenu] Opened");
    }

    void Update()
    {
        // After Close, open stays true until the next frame but the canvas is already off. This
        // keeps the same Esc from being handled twice.
        if (!open || !canvasRoot.activeSelf) return;
        Keyboard kb = Keyboard.current;
        if (kb != null && kb.escapeKey.wasPressedThisFrame) Close();
    }

    void Close()
    {
        canvasRoot.SetActive(false);
        UISound.PlayClick();
        if (standalone)
        {
            Time.timeScale = savedTimeScale;
            OptionTestLayout.IsPaused = savedOptionPaused;
        }
        Debug.Log("[HelpMenu] Closed");
        // yield return null resumes next frame even at time scale 0, so closing finishes while
        // play is paused.
        StartCoroutine(FinishCloseNextFrame());
    }

    IEnumerator FinishCloseNextFrame()
    {
        yield return null;
        open = false;
        // Cleared before the call, so a callback that reopens help with a new onClosed is not
        // wiped out. open is already false by then, so reopening is allowed.
        System.Action callback = onClosed;
        onClosed = null;
        callback?.Invoke();
    }

    void BuildUI()
    {
        canvasRoot = new GameObject("HelpCanvas");
        canvasRoot.transform.SetParent(transform, false);
        Canvas canvas = canvasRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the pause menu and the upgrade shop (100), below the story viewer (200).
        canvas.sortingOrder = 150;
        CanvasScaler scaler = canvasRoot.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;
        canvasRoot.AddComponent<GraphicRaycaster>();

        // Full-screen dimmer; it also keeps clicks off the UI behind.
        Image dim = MakeImage(canvasRoot.transform, "Dim", UITheme.PanelOverlay, Vector2.zero, Vector2.one);
        // The only raycast target on this canvas. With the GraphicRaycaster, it catches clicks
        // over the whole screen.
        dim.raycastTarget = true;
        Image panel = MakeImage(canvasRoot.transform, "Panel", new Color(0.02f, 0.05f, 0.12f, 0.95f),
            new Vector2(0.3f, 0.2f), new Vector2(0.7f, 0.8f));

        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        MakeText(panel.transform, "Title", "HELP", font, 44, UITheme.TitleColor, TextAnchor.MiddleCenter,
            new Vector2(0f, 0.85f), new Vector2(1f, 0.97f));

        int rows = Controls.GetLength(0);
        float top = 0.82f, bottom = 0.16f;
        // Rows share the space evenly: 7 rows over 0.66 of the panel gives about 0.094 each.
        float step = (top - bottom) / rows;
        for (int i = 0; i < rows; i++)
        {
            float yMax = top - i * step;
            float yMin = yMax - step;
            // Keys are right-aligned and actions left-aligned on either side of a gap from 0.47 to
            // 0.53.
            MakeText(panel.transform, "Key_" + i, Controls[i, 0], font, 26, UITheme.CyanBright, TextAnchor.MiddleRight,
                new Vector2(0.05f, yMin), new Vector2(0.47f, yMax));
            MakeText(panel.transform, "Action_" + i, Controls[i, 1], font, 26, UITheme.TextColor, TextAnchor.MiddleLeft,
                new Vector2(0.53f, yMin), new Vector2(0.95f, yMax));
        }

        MakeText(panel.transform, "Hint", "ESC to close", font, 20, UITheme.TextDim, TextAnchor.MiddleCenter,
            new Vector2(0f, 0.03f), new Vector2(1f, 0.12f));
    }

    static Image MakeImage(Transform parent, string name, Color color, Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Image img = go.AddComponent<Image>();
        img.color = color;
        img.raycastTarget = false;
        SetAnchors(go.GetComponent<RectTransform>(), anchorMin, anchorMax);
        return img;
    }

    static Text MakeText(Transform parent, string name, string text, Font font, int size, Color color,
        TextAnchor align, Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        Text t = go.AddComponent<Text>();
        t.text = text;
        t.font = font;
        t.fontSize = size;
        t.color = color;
        t.alignment = align;
        t.raycastTarget = false;
        SetAnchors(go.GetComponent<RectTransform>(), anchorMin, anchorMax);
        return t;
    }

    static void SetAnchors(RectTransform rt, Vector2 anchorMin, Vector2 anchorMax)
    {
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }
}
