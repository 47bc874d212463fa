using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Makes a planet of the stage map clickable. GlobeDisplay removes its quad's collider, so the
/// mouse is hit-tested against the planet's disc. While no zoom runs, hovering grows the planet
/// and shows a small talk box with its name; a left click fires onClick.
/// </summary>
public class GlobeButton : MonoBehaviour
{
    public UnityEvent onClick = new UnityEvent();

    /// <summary>Set by PlanetZoomTransition while a planet zoom runs; hover and clicks are ignored then.</summary>
    public static bool zoomInProgress;

    private const float HoverScale = 1.12f;

    private static GameObject talkBox;
    private static GlobeButton talkBoxOwner;

    private GlobeDisplay display;
    private Transform quad;
    private float scale = 1f;
    private bool hovered;

    void Start()
    {
        display = GetComponent<GlobeDisplay>();
        if (display != null) display.externalScaleControl = true;
    }

    void Update()
    {
        // The zoom owns the quad's scale while it runs.
        if (zoomInProgress) return;
        if (display == null) return;
        if (quad == null)
        {
            quad = transform.Find("GlobeQuad");
            if (quad == null) return;
        }

        hovered = IsMouseOver();
        float target = hovered ? HoverScale : 1f;
        scale = Mathf.MoveTowards(scale, target, Time.unscaledDeltaTime * 1.5f);
        float size = display.globeSize * scale;
        quad.localScale = new Vector3(size * display.quadAspect, size, 1f);

        if (hovered && talkBoxOwner != this) ShowTalkBox();
        else if (!hovered && talkBoxOwner == this) CleanupTalkBox();

        Mouse mouse = Mouse.current;
        if (hovered && mouse != null && mouse.leftButton.wasPressedThisFrame)
        {
            UISound.PlayClick();
            onClick.Invoke();
        }
    }

    bool IsMouseOver()
    {
        Mouse mouse = Mouse.current;
        Camera cam = Camera.main;
        if (mouse == null || cam == null) return false;
        Vector2 screen = mouse.position.ReadValue();
        Vector3 world = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
        Vector3 center = transform.position;
        // The sphere fills the quad's height, so its radius is half the shown size.
        float radius = display.globeSize * scale * 0.5f * transform.lossyScale.y;
        Vector2 d = new Vector2(world.x - center.x, world.y - center.y);
        return d.sqrMagnitude <= radius * radius;
    }

    void ShowTalkBox()
    {
        CleanupTalkBox();
        Camera cam = Camera.main;
        if (cam == null) return;

        talkBox = new GameObject("GlobeTalkBox");
        Canvas canvas = talkBox.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Under the lock-on (98) and speed-line (99) canvases of the zoom.
        canvas.sortingOrder = 90;
        CanvasScaler scaler = talkBox.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        // Just above the top of the planet.
        float top = display.globeSize * scale * 0.5f * transform.lossyScale.y;
        Vector3 vp = cam.WorldToViewportPoint(transform.position + new Vector3(0f, top, 0f));
        GameObject box = new GameObject("Box");
        box.transform.SetParent(talkBox.transform, false);
        Image bg = box.AddComponent<Image>();
        bg.color = new Color(0f, 0.05f, 0.12f, 0.85f);
        bg.raycastTarget = false;
        RectTransform rt = box.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(Mathf.Clamp(vp.x, 0.08f, 0.92f), Mathf.Clamp(vp.y, 0.05f, 0.93f));
        rt.pivot = new Vector2(0.5f, 0f);
        rt.anchoredPosition = new Vector2(0f, 8f);
        rt.sizeDelta = new Vector2(240f, 48f);

        GameObject label = new GameObject("Text");
        label.transform.SetParent(box.transform, false);
        Text text = label.AddComponent<Text>();
        text.text = DisplayName(gameObject.name);
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = 26;
        text.fontStyle = FontStyle.Bold;
        text.color = UITheme.CyanBright;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        RectTransform lrt = label.GetComponent<RectTransform>();
        lrt.anchorMin = Vector2.zero;
        lrt.anchorMax = Vector2.one;
        lrt.offsetMin = Vector2.zero;
        lrt.offsetMax = Vector2.zero;

        talkBoxOwner = this;
    }

    /// <summary>Removes the hover talk box, if any.</summary>
    public static void CleanupTalkBox()
    {
        if (talkBox != null) Destroy(talkBox);
        talkBox = null;
        talkBoxOwner = null;
    }

    void OnDisable()
    {
        if (talkBoxOwner == this) CleanupTalkBox();
    }

    /// <summary>"Stage1" → "STAGE 1", "MotherPlanet" → "MOTHER PLANET".</summary>
    static string DisplayName(string name)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (i > 0 && char.IsLower(name[i - 1]) && (char.IsUpper(c) || char.IsDigit(c))) sb.Append(' ');
            sb.Append(char.ToUpperInvariant(c));
        }
        return sb.ToString();
    }
}
