using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlanetZoomTransition : MonoBehaviour
{
    public float duration = 1.2f;
    public float lockOnDuration = 1f;

    private bool isZooming;
    private Material speedLineMat;
    private GameObject speedLineCanvas;
    private Vector2 speedLineCenterUV;
    private GameObject lockOnCanvas;
    private RectTransform lockOnBracketsRT;
    private Camera lockOnCam;

    public void StartZoom(GameObject planet, string planetName)
    {
        // Rejects a second selection while a zoom is running. The flag is cleared only at the very
        // end of ZoomCoroutine.
        if (isZooming) return;
        isZooming = true;

        StartCoroutine(ZoomCoroutine(planet, planetName));
    }

    private void CreateSpeedLineOverlay()
    {
        var shader = Resources.Load<Shader>("Shaders/SpeedLineShader");
        // Falls back to a shader lookup by name if the Resources asset is absent.
        if (shader == null) shader = Shader.Find("UI/SpeedLineShader");
        // With no shader, no overlay is built and speedLineMat stays null. The zoom loop checks
        // for that and runs without speed lines.
        if (shader == null) return;

        speedLineMat = new Material(shader);
        speedLineMat.SetFloat("_Intensity", 0f);
        // Reads speedLineCenterUV, so the caller must set it first.
        speedLineMat.SetVector("_Center", new Vector4(speedLineCenterUV.x, speedLineCenterUV.y, 0, 0));

        speedLineCanvas = new GameObject("SpeedLineCanvas");
        var speedLineCv = speedLineCanvas.AddComponent<Canvas>();
        speedLineCv.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sort order 99 is one above the lock-on canvas (98), so the speed lines draw over the
        // brackets.
        speedLineCv.sortingOrder = 99;

        var speedLineScaler = speedLineCanvas.AddComponent<CanvasScaler>();
        speedLineScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        speedLineScaler.referenceResolution = new Vector2(1920, 1080);

        var speedLineQuad = new GameObject("SpeedLines");
        speedLineQuad.transform.SetParent(speedLineCanvas.transform, false);
        var speedLineImg = speedLineQuad.AddComponent<Image>();
        speedLineImg.material = speedLineMat;
        speedLineImg.color = Color.white;
        speedLineImg.raycastTarget = false;
        var speedLineRT = speedLineQuad.GetComponent<RectTransform>();
        speedLineRT.anchorMin = Vector2.zero;
        speedLineRT.anchorMax = Vector2.one;
        speedLineRT.offsetMin = Vector2.zero;
        speedLineRT.offsetMax = Vector2.zero;
    }

    private IEnumerator ZoomCoroutine(GameObject planet, string planetName)
    {
        // Suppress hover phase changes from other planets while zooming
        GlobeButton.zoomInProgress = true;

        // Notify systems that a planet zoom has started (before blur so boss mode can cancel)
        StageSelectionSetup.OnZoomStarted?.Invoke(planetName);

        Camera cam = Camera.main;
        if (cam == null) yield break;

        // Stop cursor following and hide the cursor and crosshair
        var raider = transform.Find("Raider");
        if (raider != null)
        {
            var follow = raider.GetComponent<FollowMouse>();
            if (follow != null) follow.disabled = true;
            raider.gameObject.SetActive(false);
            var chH = transform.Find("CrosshairH");
            var chV = transform.Find("CrosshairV");
            if (chH != null) chH.gameObject.SetActive(false);
            if (chV != null) chV.gameObject.SetActive(false);
        }

        // Hide back button
        var backBtn = transform.Find("BackButton");
        if (backBtn != null) backBtn.gameObject.SetActive(false);

        // Make sure no talk box stays on screen during the zoom
        GlobeButton.CleanupTalkBox();

        // Lock-on targeting phase (before speed line zoom)
        yield return StartCoroutine(LockOnEffect(planet, cam));

        var disp = planet.GetComponent<GlobeDisplay>();
        var btn = planet.GetComponent<GlobeButton>();

        // Stop globe rotation and remove outline
        if (disp != null)
        {
            disp.rotationSpeed = 0f;
            disp.outlineWidth = 0f;
        }

        // Speed line overlay — zoom toward planet's screen position
        var planetScreen = cam.WorldToViewportPoint(planet.transform.position);
        // This must be assigned before CreateSpeedLineOverlay, which reads it for the initial
        // _Center.
        speedLineCenterUV = new Vector2(planetScreen.x, planetScreen.y);
        CreateSpeedLineOverlay();

        // Hide other planets and UI but keep BGM alive
        foreach (Transform child in transform)
        {
            if (child.gameObject == planet) continue;
            if (child.name == "ScreenFrame" || child.name == "SpaceBackground") continue;
            // Only objects with a GlobeDisplay are hidden. Other children, such as audio, keep
            // running.
            if (child.GetComponent<GlobeDisplay>() != null)
                child.gameObject.SetActive(false);
        }

        // Find the visible GlobeQuad child
        var quadT = planet.transform.Find("GlobeQuad");
        if (quadT == null) yield break;

        var startPos = planet.transform.position;
        // The target is the camera's XY on the Z = 0 plane. Depth is driven separately through
        // startZ.
        var endPos = new Vector3(cam.transform.position.x, cam.transform.position.y, 0f);
        float startSize = disp != null ? disp.globeSize : 2f;
        if (btn != null)
        {
            // For textured GlobeButtons, read current size from GlobeQuad
            startSize = quadT.localScale.y;
        }

        // Quad X scale must preserve texture aspect ratio
        float quadAspect = disp != null ? disp.quadAspect : 1f;

        // End size: large enough to cover the viewport diagonal, with margin at edges
        float camHeight = cam.orthographicSize * 2f;
        float camWidth = camHeight * cam.aspect;
        float diag = Mathf.Sqrt(camHeight * camHeight + camWidth * camWidth);
        // End size is twice the view diagonal, e.g. ortho size 5 at 16:9 gives height 10, width
        // 17.78, diagonal about 20.4, end size about 40.8.
        float endSize = diag * 2f;

        float startZ = planet.transform.position.z;
        Vector3 camOrigPos = cam.transform.position;

        // Shake config
        float shakeMax = 0.15f;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float rawT = Mathf.Clamp01(elapsed / duration);
            // Quadratic ease-in: at half the duration t is 0.25, so most of the movement happens
            // late.
            float t = rawT * rawT;     // quadratic: accelerates into the approach

            // Move planet toward center and forward (negative Z = closer to camera)
            var pos = Vector3.Lerp(startPos, endPos, t);
            // Depth moves toward -2, nearer the camera, so the growing planet stays in front of
            // the other scene objects.
            pos.z = Mathf.Lerp(startZ, -2f, t);
            planet.transform.position = pos;

            // Scale up the visible quad
            float s = Mathf.Lerp(startSize, endSize, t);
            // X is scaled by quadAspect so the texture keeps its proportions at every size.
            quadT.localScale = new Vector3(s * quadAspect, s, 1f);

            // Update speed line overlay — fade in with sqrt envelope, same as camera shake
            float lineIntensity = Mathf.Sqrt(rawT);
            if (speedLineMat != null)
            {
                speedLineMat.SetFloat("_Intensity", lineIntensity);
                // The center is re-projected each frame because the planet moves toward screen
                // center.
                var screenPos = cam.WorldToViewportPoint(planet.transform.position);
                speedLineMat.SetVector("_Center",
                    new Vector4(screenPos.x, screenPos.y, 0, 0));
            }

            // Camera shake: same sqrt envelope as speed lines
            float shakeAmount = Mathf.Sqrt(rawT) * shakeMax;
            // PerlinNoise returns roughly 0..1. Subtracting 0.5 and doubling gives ±shakeAmount.
            // The swapped arguments give X and Y independent noise.
            float nx = (Mathf.PerlinNoise(Time.time * 25f, 0f) - 0.5f) * 2f * shakeAmount;
            float ny = (Mathf.PerlinNoise(0f, Time.time * 25f) - 0.5f) * 2f * shakeAmount;
            // The offset is applied from the saved position, not the previous frame's, so shake
            // never accumulates drift.
            cam.transform.position = camOrigPos + new Vector3(nx, ny, 0f);

            // Keep lock-on brackets tracking the planet
            UpdateLockOnPosition(planet);

            // Shrink brackets and fade as planet gets bigger
            if (lockOnBracketsRT != null)
            {
                float bracketAlpha = 1f - t;
                // Brackets end at 70% size and fully transparent when t reaches 1.
                lockOnBracketsRT.localScale = Vector3.one * (1f - t * 0.3f);
                SetLockOnAlpha(bracketAlpha);
            }

            yield return null;
        }

        // Reset camera position
        cam.transform.position = camOrigPos;

        // Ensure final state: centered, fills screen
        planet.transform.position = new Vector3(endPos.x, endPos.y, -2f);
        quadT.localScale = new Vector3(endSize * quadAspect, endSize, 1f);

        // Brief comic panel pause before fade
        yield return new WaitForSeconds(0.15f);

        // Remove lock-on canvas
        if (lockOnCanvas != null) { Destroy(lockOnCanvas); lockOnCanvas = null; }
        lockOnBracketsRT = null;

        // Remove speed line overlay and its material
        if (speedLineCanvas != null) Destroy(speedLineCanvas);
        if (speedLineMat != null) Destroy(speedLineMat);

        // Notify systems that the planet was selected
        StageSelectionSetup.OnPlanetClicked?.Invoke(planetName);

        GlobeButton.zoomInProgress = false;
        isZooming = false;
    }

    private void OnDestroy()
    {
        // Both canvases are root objects, not children of this one, so they must be destroyed by
        // hand if this component goes away mid-zoom.
        if (lockOnCanvas != null) { Destroy(lockOnCanvas); lockOnCanvas = null; }
        if (speedLineCanvas != null) { Destroy(speedLineCanvas); speedLineCanvas = null; }
        if (speedLineMat != null) Destroy(speedLineMat);
    }

    // ===== Lock-on Targeting Effect =====
    // Red targeting brackets converge on the planet with a wobble while the lock-on frame scales
    private IEnumerator LockOnEffect(GameObject planet, Camera cam)
    {
        // Stored for UpdateLockOnPosition, which is also called from the zoom loop without a
        // camera argument.
        lockOnCam = cam;

        // Lock-on frame scaling
        var frameT = transform.Find("ScreenFrame");
        // Without a ScreenFrame, the scaling steps are skipped.
        Vector3 frameStartScale = frameT != null ? frameT.localScale : Vector3.one;
        float frameEndMultiplier = 2.5f;

        // Create a UI Canvas for brackets (pixel-perfect, no pixelation)
        lockOnCanvas = new GameObject("LockOnCanvas");
        var loCv = lockOnCanvas.AddComponent<Canvas>();
        loCv.renderMode = RenderMode.ScreenSpaceOverlay;
        loCv.sortingOrder = 98;

        var loScaler = lockOnCanvas.AddComponent<CanvasScaler>();
        loScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        loScaler.referenceResolution = new Vector2(1920, 1080);
        // A match of 0.5 blends width and height scaling. The position math in
        // UpdateLockOnPosition assumes the 1920x1080 reference space.
        loScaler.matchWidthOrHeight = 0.5f;

        Color red = new Color(1f, 0.15f, 0.15f, 0.9f);
        Color redDim = new Color(1f, 0.15f, 0.15f, 0.35f);

        var brackets = new GameObject("Brackets");
        brackets.transform.SetParent(lockOnCanvas.transform, false);
        lockOnBracketsRT = brackets.AddComponent<RectTransform>();

        // Track the planet's screen position for bracket alignment
        UpdateLockOnPosition(planet);

        float startSpread = 120f;
        float endSpread = 28f;
        float bracketLen = 16f;
        float bracketThick = 2f;

        // 4 corner brackets
        var corners = new int[][] {
            new int[]{-1, 1}, new int[]{1, 1}, new int[]{-1, -1}, new int[]{1, -1}
        };

        // Create 8 lines (2 per corner) using Image components
        var hLines = new RectTransform[4];
        var vLines = new RectTransform[4];

        for (int i = 0; i < 4; i++)
        {
            hLines[i] = CreateLine(brackets.transform, bracketLen, bracketThick, red);
            vLines[i] = CreateLine(brackets.transform, bracketThick, bracketLen, red);
        }

        // Center crosshair
        var crossH = CreateLine(brackets.transform, 12f, 1f, redDim);
        var crossV = CreateLine(brackets.transform, 1f, 12f, redDim);

        // Tick marks on each side
        var ticks = new RectTransform[4];
        ticks[0] = CreateLine(brackets.transform, 6f, 1.5f, red);  // right
        ticks[1] = CreateLine(brackets.transform, 6f, 1.5f, red);  // left
        ticks[2] = CreateLine(brackets.transform, 1.5f, 6f, red);  // top
        ticks[3] = CreateLine(brackets.transform, 1.5f, 6f, red);  // bottom

        // Center dot (diamond)
        var dotObj = new GameObject("Dot");
        dotObj.transform.SetParent(brackets.transform, false);
        var dotImg = dotObj.AddComponent<Image>();
        dotImg.color = red;
        dotImg.raycastTarget = false;
        var dotRT = dotObj.GetComponent<RectTransform>();
        dotRT.sizeDelta = new Vector2(4f, 4f);
        dotRT.localRotation = Quaternion.Euler(0, 0, 45f);

        // === Phase 1: Converge (70% of lockOnDuration) ===
        float convergeTime = lockOnDuration * 0.7f;
        // Converge and hold together always add up to lockOnDuration, e.g. 0.7 s and 0.3 s for the
        // default 1 s.
        float holdTime = lockOnDuration * 0.3f;

        float elapsed = 0f;
        while (elapsed < convergeTime)
        {
            elapsed += Time.deltaTime;
            float rawT = Mathf.Clamp01(elapsed / convergeTime);

            // Ease-out quadratic for snappy convergence
            float t = 1f - (1f - rawT) * (1f - rawT);

            float spread = Mathf.Lerp(startSpread, endSpread, t);
            float alpha = Mathf.Lerp(0.2f, 1f, t);

            UpdateBrackets(hLines, vLines, corners, spread, bracketLen, bracketThick, alpha, red);
            UpdateTicks(ticks, spread);
            // The crosshair stays at 40% of the bracket alpha so it reads as secondary.
            Color dimColor = new Color(red.r, red.g, red.b, alpha * 0.4f);
            crossH.GetComponent<Image>().color = dimColor;
            crossV.GetComponent<Image>().color = dimColor;
            dotImg.color = new Color(red.r, red.g, red.b, alpha);

            // Slight tilt wobble
            float wobble = Mathf.Sin(elapsed * 8f) * 2f;
            lockOnBracketsRT.localRotation = Quaternion.Euler(0, 0, wobble);

            // Scale the lock-on frame along the same curve as the brackets' converge
            if (frameT != null)
            {
                frameT.localScale = Vector3.Lerp(frameStartScale, frameStartScale * frameEndMultiplier, t);
            }

            UpdateLockOnPosition(planet);
            yield return null;
        }

        // === Phase 2: Lock-on hold with subtle pulse ===
        // Snap to final converged state
        if (frameT != null)
        {
            frameT.localScale = frameStartScale * frameEndMultiplier;
        }
        // Applies the exact end values, since the converge loop's last frame may not land on t =
        // 1.
        UpdateBrackets(hLines, vLines, corners, endSpread, bracketLen, bracketThick, 1f, red);
        UpdateTicks(ticks, endSpread);
        lockOnBracketsRT.localRotation = Quaternion.identity;
        dotImg.color = red;

        elapsed = 0f;
        while (elapsed < holdTime)
        {
            elapsed += Time.deltaTime;

            // Gentle breathe effect on bracket scale
            float breathe = 1f + Mathf.Sin(elapsed * 24f) * 0.015f;
            lockOnBracketsRT.localScale = Vector3.one * breathe;

            // Pulse center dot opacity
            float dotAlpha = Mathf.Sin(elapsed * 18f) > 0f ? 1f : 0.4f;
            dotImg.color = new Color(red.r, red.g, red.b, dotAlpha);

            UpdateLockOnPosition(planet);
            yield return null;
        }

        // Reset scale for zoom
        lockOnBracketsRT.localScale = Vector3.one;
    }

    private void UpdateLockOnPosition(GameObject planet)
    {
        if (lockOnBracketsRT == null || lockOnCam == null) return;
        var screenPos = lockOnCam.WorldToViewportPoint(planet.transform.position);
        // Convert viewport (0..1) to canvas position (centered at 0,0)
        float x = (screenPos.x - 0.5f) * 1920f;
        float y = (screenPos.y - 0.5f) * 1080f;
        lockOnBracketsRT.anchoredPosition = new Vector2(x, y);
    }

    private void SetLockOnAlpha(float alpha)
    {
        if (lockOnBracketsRT == null) return;
        foreach (var img in lockOnBracketsRT.GetComponentsInChildren<Image>())
        {
            var c = img.color;
            // Min keeps each image's own lower alpha, e.g. the crosshair at 0.4 stays at 0.4 until
            // the fade drops below it.
            c.a = Mathf.Min(c.a, alpha);
            img.color = c;
        }
    }

    private RectTransform CreateLine(Transform parent, float width, float height, Color color)
    {
        var obj = new GameObject("Line");
        obj.transform.SetParent(parent, false);
        var img = obj.AddComponent<Image>();
        img.color = color;
        img.raycastTarget = false;
        var rt = obj.GetComponent<RectTransform>();
        // Width and height are in reference-canvas pixels, since the lines live under the scaled
        // canvas.
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    private void UpdateBrackets(RectTransform[] hLines, RectTransform[] vLines, int[][] corners,
        float spread, float len, float thick, float alpha, Color baseColor)
    {
        // Alpha multiplies the base colour's own alpha, so full alpha still gives red's 0.9.
        Color c = new Color(baseColor.r, baseColor.g, baseColor.b, alpha * baseColor.a);
        for (int i = 0; i < 4; i++)
        {
            int sx = corners[i][0];
            int sy = corners[i][1];

            // Horizontal stroke of the corner
            hLines[i].anchoredPosition = new Vector2(sx * (spread - len * 0.5f), sy * spread);
            hLines[i].GetComponent<Image>().color = c;

            // Vertical stroke of the corner
            vLines[i].anchoredPosition = new Vector2(sx * spread, sy * (spread - len * 0.5f));
            vLines[i].GetComponent<Image>().color = c;
        }
    }

    private void UpdateTicks(RectTransform[] ticks, float spread)
    {
        ticks[0].anchoredPosition = new Vector2(spread, 0f);   // right
        ticks[1].anchoredPosition = new Vector2(-spread, 0f);  // left
        ticks[2].anchoredPosition = new Vector2(0f, spread);    // top
        ticks[3].anchoredPosition = new Vector2(0f, -spread);   // bottom
    }
}
