/*
 * Restricts the camera to a centered 16:9 viewport and covers the unused screen area with black UI
 * bars. Awake computes the viewport rect and then builds the bar canvas, and Update redoes both
 * whenever the screen size differs from the size cached at the last computation. viewportRect is
 * the shared state: ApplyAspectRatio writes it, and UpdateLetterboxBars, GetViewportRect and
 * HasLetterboxing read it. The bars are found by name, so the names given in CreateLetterboxBars
 * and looked up in UpdateLetterboxBars must match.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fixes screen aspect ratio to 16:9 by applying letterboxing.
/// Attach to the main camera to restrict all rendering to a 16:9 area.
/// </summary>
public class TestRatio : MonoBehaviour
{
    /// <summary>
    /// First instance wins; later ones remove only this component, not their GameObject.
    /// </summary>
    public static TestRatio Instance { get; private set; }

    private Camera cam;
    private Rect viewportRect;
    /// <summary>
    /// Screen size at the last ApplyAspectRatio call, compared in Update to detect resizes.
    /// </summary>
    private int lastScreenWidth;
    private int lastScreenHeight;
    
    // Letterbox bars
    private Canvas barCanvas;
    private const float TARGET_ASPECT = 16f / 9f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this);
            return;
        }
        
        cam = GetComponent<Camera>();
        ApplyAspectRatio();
        // ApplyAspectRatio runs first because CreateLetterboxBars sizes the bars from
        // viewportRect.
        CreateLetterboxBars();
    }

    private void Update()
    {
        // Check for screen resolution changes
        if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
        {
            ApplyAspectRatio();
            UpdateLetterboxBars();
        }
    }

    private void ApplyAspectRatio()
    {
        if (cam == null) return;
        
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
        
        // Calculate current screen aspect
        float screenAspect = (float)Screen.width / (float)Screen.height;
        
        // Calculate viewport rect to maintain 16:9
        viewportRect = new Rect(0, 0, 1, 1);
        
        // Example: a 4:3 screen has aspect 1.333, so scaleHeight is 1.333 / 1.778 = 0.75 and y is
        // 0.125, leaving 12.5% bars above and below. A 21:9 screen (2.333) gives width 0.762 and x
        // 0.119. An exact 16:9 screen keeps the full rect.
        if (screenAspect < TARGET_ASPECT)
        {
            // Screen is too tall - letterbox top and bottom
            float scaleHeight = screenAspect / TARGET_ASPECT;
            viewportRect.height = scaleHeight;
            viewportRect.y = (1f - scaleHeight) / 2f;
        }
        else if (screenAspect > TARGET_ASPECT)
        {
            // Screen is too wide - letterbox left and right
            float scaleWidth = TARGET_ASPECT / screenAspect;
            viewportRect.width = scaleWidth;
            viewportRect.x = (1f - scaleWidth) / 2f;
        }
        
        cam.rect = viewportRect;
    }
    
    private void CreateLetterboxBars()
    {
        // Create a canvas for the letterbox bars
        GameObject canvasObj = new GameObject("LetterboxBars");
        canvasObj.transform.SetParent(transform);
        
        barCanvas = canvasObj.AddComponent<Canvas>();
        barCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws these bars above overlay canvases with lower orders.
        barCanvas.sortingOrder = 9999;
        
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        
        // Create bars
        CreateBar("TopBar", canvasObj.transform);
        CreateBar("BottomBar", canvasObj.transform);
        CreateBar("LeftBar", canvasObj.transform);
        CreateBar("RightBar", canvasObj.transform);
        
        UpdateLetterboxBars();
    }
    
    private void CreateBar(string name, Transform parent)
    {
        GameObject bar = new GameObject(name);
        bar.transform.SetParent(parent, false);
        
        Image img = bar.AddComponent<Image>();
        img.color = Color.black;
        // Bars ignore raycasts, so UI clicks are not blocked by them.
        img.raycastTarget = false;
        
        RectTransform rect = bar.AddComponent<RectTransform>();
    }
    
    private void UpdateLetterboxBars()
    {
        if (barCanvas == null) return;
        
        Transform canvas = barCanvas.transform;
        
        // Top bar
        Transform topBar = canvas.Find("TopBar");
        if (topBar != null)
        {
            RectTransform rt = topBar.GetComponent<RectTransform>();
            // Top bar spans from the viewport's top edge to the screen top; for the 4:3 case that
            // is 1 − (0.125 + 0.75) = 0.125.
            float topBarHeight = 1f - (viewportRect.y + viewportRect.height);
            rt.anchorMin = new Vector2(0, 1f - topBarHeight);
            rt.anchorMax = new Vector2(1, 1f);
            // Zero offsets make each bar fill exactly the anchor region, expressed as a fraction
            // of the screen.
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            // Bars thinner than 0.1% of the screen are hidden, which avoids slivers caused by
            // float rounding.
            topBar.gameObject.SetActive(topBarHeight > 0.001f);
        }
        
        // Bottom bar
        Transform bottomBar = canvas.Find("BottomBar");
        if (bottomBar != null)
        {
            RectTransform rt = bottomBar.GetComponent<RectTransform>();
            float bottomBarHeight = viewportRect.y;
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, bottomBarHeight);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            bottomBar.gameObject.SetActive(bottomBarHeight > 0.001f);
        }
        
        // Left bar
        Transform leftBar = canvas.Find("LeftBar");
        if (leftBar != null)
        {
            RectTransform rt = leftBar.GetComponent<RectTransform>();
            float leftBarWidth = viewportRect.x;
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(leftBarWidth, 1);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            leftBar.gameObject.SetActive(leftBarWidth > 0.001f);
        }
        
        // Right bar
        Transform rightBar = canvas.Find("RightBar");
        if (rightBar != null)
        {
            RectTransform rt = rightBar.GetComponent<RectTransform>();
            // The right bar starts at the viewport's right edge; for the 21:9 case that is 0.119 +
            // 0.762 = 0.881.
            float rightBarStart = viewportRect.x + viewportRect.width;
            rt.anchorMin = new Vector2(rightBarStart, 0);
            rt.anchorMax = new Vector2(1, 1);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rightBar.gameObject.SetActive(rightBarStart < 0.999f);
        }
    }
    
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    /// <summary>
    /// Gets the effective game area viewport rect.
    /// </summary>
    public Rect GetViewportRect()
    {
        // Normalized 0–1 screen rect, the same value assigned to cam.rect.
        return viewportRect;
    }
    
    /// <summary>
    /// Checks if letterboxing is currently applied.
    /// </summary>
    public bool HasLetterboxing()
    {
        // True when either dimension was scaled, using the same tolerance as the bar visibility
        // checks.
        return viewportRect.width < 0.999f || viewportRect.height < 0.999f;
    }
}
