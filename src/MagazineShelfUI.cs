using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Magazine shelf UI overlay.
/// Displays the magazine sheet, button overlays, and a popup flyer when clicked.
/// Flyer is shown via Canvas Image (no opaque full-screen sprite rendering).
/// </summary>
public class MagazineShelfUI : MonoBehaviour
{
    private static MagazineShelfUI instance;
    private const float SPRITE_SIZE = 600f;
    private const float DISPLAY_SIZE = 1200f;
    private const float HOVER_SCALE = 1.15f;

    // Popup flyer — Image on Canvas, centered at 512px
    private static GameObject popupOverlay;
    private static Image popupContent;
    private static Image popupBorder;
    private static RectTransform popupBtnRt;
    private static readonly float POPUP_SIZE = 512f;
    private static GraphicRaycaster[] blockedRaycasters;

    public static Action OnBuyMagazineClicked;

    private GameObject dimmerObj;
    private Canvas shelfCanvas;

    public static bool IsOpen
    {
        // Uses activeSelf, matching how Show and Hide toggle the root object.
        get { return instance != null && instance.gameObject.activeSelf; }
    }

    public static bool IsPopupOpen
    {
        get { return popupOverlay != null && popupOverlay.activeSelf; }
    }

    /// <summary>Hides the popup flyer if visible.</summary>
    public static void HidePopup()
    {
        if (popupOverlay != null)
            popupOverlay.SetActive(false);
    }

    /// <summary>
    /// Runs during AddComponent, before PreCreate deactivates the object. The full UI therefore
    /// exists before the first show.
    /// </summary>
    private void Awake() { instance = this; BuildUI(); }

    /// <summary>
    /// Builds all UI elements: root canvas overlay, dimmer, magazine sheet, and button overlays.
    /// </summary>
    private void BuildUI()
    {
        shelfCanvas = gameObject.AddComponent<Canvas>();
        shelfCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Below the popup canvas (200), so the flyer draws over the shelf and is hit first.
        shelfCanvas.sortingOrder = 150;
        var scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        gameObject.AddComponent<GraphicRaycaster>();

        // Uses InputSystemUIInputModule because the game uses the Input System. Without any
        // EventSystem, no UI clicks would be delivered.
        if (FindObjectOfType<EventSystem>() == null)
        {
            var esGo = new GameObject("EventSystem");
            esGo.AddComponent<EventSystem>();
            esGo.AddComponent<InputSystemUIInputModule>();
        }

        dimmerObj = new GameObject("Dimmer");
        dimmerObj.transform.SetParent(transform, false);
        var dimImg = dimmerObj.AddComponent<Image>();
        dimImg.color = new Color(0f, 0f, 0f, 0.5f);
        // Catches clicks anywhere outside the sheet's hit areas, so they go to ShelfDimmerCloser
        // rather than through the overlay.
        dimImg.raycastTarget = true;
        var dimRt = dimmerObj.GetComponent<RectTransform>();
        dimRt.anchorMin = Vector2.zero;
        dimRt.anchorMax = Vector2.one;
        dimRt.offsetMin = dimRt.offsetMax = Vector2.zero;
        dimmerObj.AddComponent<ShelfDimmerCloser>();
        var container = new GameObject("ShelfContainer");
        container.transform.SetParent(transform, false);
        var containerRt = container.AddComponent<RectTransform>();
        containerRt.anchorMin = containerRt.anchorMax = new Vector2(0.5f, 0.5f);
        containerRt.pivot = new Vector2(0.5f, 0.5f);
        // The container is exactly SPRITE_SIZE so the hit-area anchors computed from sheet pixels
        // line up one to one with the sheet art.
        containerRt.sizeDelta = new Vector2(SPRITE_SIZE, SPRITE_SIZE);

        var sheetSprite = Resources.Load<Sprite>("Magazine Asset/Magazine sheet");
        // On a missing sheet, no buttons or popup are built, so the popup fields stay null.
        if (sheetSprite == null)
        {
            Debug.LogError("[MagazineShelf] Magazine sheet sprite not found!");
            return;
        }

        // Magazine sheet render (no raycast — buttons handle interaction)
        var sheetImg = CreateFullOverlay(container.transform, "Sheet", sheetSprite);
        // The sheet is decoration only; clicks pass through to the hit areas.
        sheetImg.raycastTarget = false;

        // Button overlays
        // Row 1: x=134-293 (DL), x=312-460 (ci-em)
        // Row 2: x=133-296 (chabit)
        // Row 2: x=307-463 (COMICO)
        // Row 3: x=133-293 (ninjin)
        // Row 3: x=306-462 (violin)

        // DL
        CreateButton(container.transform, "DL Magazine",
            new[] { "Magazine Asset/s-DL Magazine" },
            134f, 121f, 293f, 195f, "https://ch.dlsite.com/matome?from=pc_globalheader_cien");
        // ci-em
        CreateButton(container.transform, "ci-em",
            new[] { "Magazine Asset/s-ci-em" },
            312f, 123f, 460f, 195f, "https://creator-page.example/");
        // chabit
        CreateButton(container.transform, "chabit",
            new[] { "Magazine Asset/s-chabit" },
            133f, 209f, 296f, 284f, "https://chobit.cc/");
        // COMICO
        CreateButton(container.transform, "COMICO",
            new[] { "Magazine Asset/s-COMICO" },
            307f, 209f, 463f, 284f, "https://www.comipo.app/?utm_campaign=dlsite&utm_content=pc_globalheader&utm_medium=inhouse&utm_source=dlsite");
        // ninjin
        CreateButton(container.transform, "ninjin GAME",
            new[] { "Magazine Asset/s-ninjin GAME -1", "Magazine Asset/s-ninjin GAME -2" },
            133f, 298f, 293f, 386f, "https://www.nijiyome.com/");
        // violin
        CreateButton(container.transform, "violin RED",
            new[] { "Magazine Asset/s-violin RED 1", "Magazine Asset/s-violin RED 2" },
            306f, 297f, 462f, 386f, "https://vivionblue.com/ko");
        // ── Buy Magazine 버튼 (x 138~456, y 435~488) ──
        CreateBuyButton(container.transform,
            138f, 435f, 456f, 488f);

        CreatePopupOverlay();
    }

    // ═══════════════════════ Public API ═══════════════════════

    /// <summary>
    /// Pre-creates the overlay disabled so no frame is missed during show.
    /// Call once (e.g., on gameplay scene start). ShowShelf() later just enables it.
    /// </summary>
    public static void PreCreate()
    {
        // Calling it again is a no-op while an instance exists.
        if (instance != null) return;
        var go = new GameObject("MagazineShelfOverlay");
        go.AddComponent<MagazineShelfUI>();
        // Awake already built UI — disable so no frame is missed during show
        go.SetActive(false);
    }

    public static void ShowShelf()
    {
        // Slide the upgrade layout out first, then show the shelf
        if (UpgradeTestLayout.Instance != null)
        {
            // The shelf appears only once the slide-out callback runs. BlockSlideIn then stays
            // true until HideShelf clears it.
            UpgradeTestLayout.Instance.ForceSlideOut(() =>
            {
                ActivateShelf();
            });
            UpgradeTestLayout.Instance.BlockSlideIn = true;
        }
        else
        {
            ActivateShelf();
        }
    }

    private static void ActivateShelf()
    {
        if (instance != null)
        {
            instance.gameObject.SetActive(true);
            BlockOtherRaycasters();
            return;
        }
        // Fallback when PreCreate was not called. AddComponent runs Awake at once, so instance is
        // set before BlockOtherRaycasters looks for the shelf's own raycaster.
        var go = new GameObject("MagazineShelfOverlay");
        go.AddComponent<MagazineShelfUI>();
        BlockOtherRaycasters();
    }

    public static void HideShelf()
    {
        // The popup lives on its own root canvas, not under the shelf, so it has to be hidden
        // separately.
        if (popupOverlay != null) popupOverlay.SetActive(false);
        if (instance != null) instance.gameObject.SetActive(false);
        RestoreRaycasters();
        if (UpgradeTestLayout.Instance != null)
            UpgradeTestLayout.Instance.BlockSlideIn = false;
    }

    public static void DestroyShelf()
    {
        // Restores before destroying, so the rest of the UI is clickable again even when there is
        // no instance.
        RestoreRaycasters();
        if (instance != null)
        {
            UnityEngine.Object.Destroy(instance.gameObject);
            instance = null;
            // The popup references are statics shared across instances. They are cleared so they
            // do not point at objects from the destroyed shelf. The popup is a root of its own.
            if (popupOverlay != null) UnityEngine.Object.Destroy(popupOverlay);
            popupOverlay = null;
            popupContent = null;
            popupBorder = null;
            popupBtnRt = null;
        }
    }

    // ═══════════════════════ Raycaster disable/enable (non-destructive) ═══════════════════════

    /// <summary>
    /// Disables all GraphicRaycaster on the scene EXCEPT the magazine overlay,
    /// preventing any UI click interference. Non-destructive — saves state.
    /// </summary>
    private static void BlockOtherRaycasters()
    {
        var all = FindObjectsOfType<GraphicRaycaster>();
        var blocked = new System.Collections.Generic.List<GraphicRaycaster>();
        foreach (var gr in all)
        {
            // Skip our own overlay raycasters
            if (instance != null && gr.gameObject == instance.gameObject) continue;
            // Only raycasters that were enabled are recorded. Restore therefore never turns on one
            // that was already off.
            if (gr.enabled)
            {
                gr.enabled = false;
                blocked.Add(gr);
            }
        }
        blockedRaycasters = blocked.ToArray();
    }

    private static void RestoreRaycasters()
    {
        if (blockedRaycasters == null) return;
        foreach (var gr in blockedRaycasters)
        {
            // A recorded raycaster may have been destroyed while the shelf was open. Unity's null
            // check skips it.
            if (gr != null) gr.enabled = true;
        }
        blockedRaycasters = null;
    }

    void OnDestroy()
    {
        // Clears the static only if this object is the registered instance, so an older copy being
        // destroyed cannot wipe a newer one.
        if (instance == this) instance = null;
    }

    // ═══════════════════════ Buttons ═══════════════════════

    /// <summary>
    /// Creates a single magazine link button from overlay sprites, positioned and scaled per hit area coordinates.
    /// Includes click URL handling and hover scale animation.
    /// </summary>
    private void CreateButton(Transform parent, string id, string[] spritePaths,
                              float left, float top, float right, float bottom, string url = null)
    {
        var btnGo = new GameObject("Btn_" + id);
        btnGo.transform.SetParent(parent, false);
        var rt = btnGo.AddComponent<RectTransform>();

        // Sets the pivot to the horizontal center and bottom edge of the item's rectangle, so any
        // scaling of this full-sheet object grows from that point. Sheet coordinates run top-down
        // in 600px space. For DL (134–293, bottom 195): pivotX = 427 × 0.5 / 600 ≈ 0.356, pivotY =
        // 1 − 195/600 = 0.675.
        float pivotX = (left + right) * 0.5f / SPRITE_SIZE;
        float pivotY = 1f - (bottom / SPRITE_SIZE);
        rt.pivot = new Vector2(pivotX, pivotY);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        foreach (var path in spritePaths)
        {
            var sprite = Resources.Load<Sprite>(path);
            if (sprite == null)
            {
                Debug.LogWarning("[MagazineShelf] Sprite not found: " + path);
                continue;
            }
            var ov = CreateFullOverlay(btnGo.transform, sprite.name, sprite);
            // The overlays stretch over the whole 600px container, so they must not catch
            // raycasts. Otherwise every item would cover the entire sheet.
            ov.raycastTarget = false;
        }

        // ── Hit area: transparent raycast catcher over the button's rectangle ──
        var hitGo = new GameObject("HitArea");
        hitGo.transform.SetParent(btnGo.transform, false);
        var hitImg = hitGo.AddComponent<Image>();
        // Fully transparent but still a raycast target, so only this rectangle receives pointer
        // events for the button.
        hitImg.color = new Color(0, 0, 0, 0f);
        hitImg.raycastTarget = true;
        var hitRt = hitGo.GetComponent<RectTransform>();
        // Converts top-down sheet pixels to bottom-up anchors. For DL: x 134/600 ≈ 0.223 to
        // 293/600 ≈ 0.488, and y 1 − 195/600 = 0.675 to 1 − 121/600 ≈ 0.798.
        hitRt.anchorMin = new Vector2(left / SPRITE_SIZE, 1f - bottom / SPRITE_SIZE);
        hitRt.anchorMax = new Vector2(right / SPRITE_SIZE, 1f - top / SPRITE_SIZE);
        hitRt.offsetMin = hitRt.offsetMax = Vector2.zero;

        // Hover effect
        btnGo.AddComponent<MagazineHoverEffect>().Init(id, HOVER_SCALE, url);
    }

    /// <summary>
    /// Creates the "Buy Magazine" button with normal/hover overlays and text.
    /// </summary>
    private void CreateBuyButton(Transform parent,
                                  float left, float top, float right, float bottom)
    {
        var btnGo = new GameObject("Btn_BuyMagazine");
        btnGo.transform.SetParent(parent, false);
        var rt = btnGo.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        // 배경 (Normal = -1, Hover = -2 덮어씌우기)
        var normalSprite = Resources.Load<Sprite>("Magazine Asset/Buy Magazine Button -1");
        var hoverSprite  = Resources.Load<Sprite>("Magazine Asset/Buy Magazine Button -2");

        var normalImg = CreateFullOverlay(btnGo.transform, "BtnNormal", normalSprite);
        var hoverImg  = CreateFullOverlay(btnGo.transform, "BtnHover", hoverSprite);

        // 텍스트
        var textGo = new GameObject("BuyText");
        textGo.transform.SetParent(btnGo.transform, false);
        var textRt = textGo.AddComponent<RectTransform>();
        // These anchors are fractions of the 600px container. x 150–450, and y ≈ 97–181 from the
        // bottom, which is ≈ 419–503 top-down. That band is centered on the buy rectangle
        // (435–488, center ≈ 461).
        textRt.anchorMin = new Vector2(0.25f, 0.1617f);
        textRt.anchorMax = new Vector2(0.75f, 0.3017f);
        textRt.offsetMin = textRt.offsetMax = Vector2.zero;

        var txt = textGo.AddComponent<Text>();
        txt.text = "BUY MAGAZINE";
        txt.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        txt.fontSize = 24;
        txt.fontStyle = FontStyle.Bold;
        txt.alignment = TextAnchor.MiddleCenter;
        // Overflow keeps the label from wrapping or being clipped when the text is wider or taller
        // than its anchor box.
        txt.horizontalOverflow = HorizontalWrapMode.Overflow;
        txt.verticalOverflow = VerticalWrapMode.Overflow;
        txt.color = Color.white;
        txt.raycastTarget = false;

        // Hit Area
        var hitGo = new GameObject("HitArea");
        hitGo.transform.SetParent(btnGo.transform, false);
        var hitImg = hitGo.AddComponent<Image>();
        hitImg.color = new Color(0, 0, 0, 0f);
        hitImg.raycastTarget = true;
        var hitRt = hitGo.GetComponent<RectTransform>();
        hitRt.anchorMin = new Vector2(left / SPRITE_SIZE, 1f - bottom / SPRITE_SIZE);
        hitRt.anchorMax = new Vector2(right / SPRITE_SIZE, 1f - top / SPRITE_SIZE);
        hitRt.offsetMin = hitRt.offsetMax = Vector2.zero;

        btnGo.AddComponent<BuyMagazineEffect>().Init(normalImg, hoverImg, txt);
    }

    // ═══════════════════════ Popup flyer ═══════════════════════

    /// <summary>
    /// Creates the blocking popup overlay with dimmer, flyer image, and border.
    /// </summary>
    private void CreatePopupOverlay()
    {
        popupOverlay = new GameObject("MagazinePopupCanvas");
        var popupCanvasObj = popupOverlay;
        var popupCanvas = popupCanvasObj.AddComponent<Canvas>();
        popupCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        popupCanvas.sortingOrder = 200;
        var sc = popupCanvasObj.AddComponent<CanvasScaler>();
        sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        sc.referenceResolution = new Vector2(1920, 1080);

        popupCanvasObj.AddComponent<GraphicRaycaster>();

        // Dimmer
        var dim = new GameObject("Dimmer");
        dim.transform.SetParent(popupCanvasObj.transform, false);
        var dimImg = dim.AddComponent<Image>();
        dimImg.color = new Color(0, 0, 0, 0.6f);
        dimImg.raycastTarget = true;
        var dimRt = dim.GetComponent<RectTransform>();
        dimRt.anchorMin = Vector2.zero;
        dimRt.anchorMax = Vector2.one;
        dimRt.offsetMin = dimRt.offsetMax = Vector2.zero;
        dim.AddComponent<PopupCloser>().Init(popupCanvasObj);

        // Flyer display + button (raycast covers only the flyer visual area)
        var btn = new GameObject("PopupBtn");
        btn.transform.SetParent(popupCanvasObj.transform, false);
        var btnImg = btn.AddComponent<Image>();
        // Transparent and sized to POPUP_SIZE, so clicks inside the flyer square go to the popup
        // button. Clicks outside it fall through to the popup dimmer.
        btnImg.color = new Color(0, 0, 0, 0f);
        btnImg.raycastTarget = true;

        popupBtnRt = btn.GetComponent<RectTransform>();
        popupBtnRt.anchorMin = popupBtnRt.anchorMax = new Vector2(0.5f, 0.5f);
        popupBtnRt.pivot = new Vector2(0.5f, 0.5f);
        popupBtnRt.anchoredPosition = Vector2.zero;
        popupBtnRt.sizeDelta = new Vector2(POPUP_SIZE, POPUP_SIZE);

        // Content image (flyer artwork) — no raycast, button handles clicks
        var contentGo = new GameObject("Content");
        contentGo.transform.SetParent(btn.transform, false);
        popupContent = contentGo.AddComponent<Image>();
        popupContent.preserveAspect = true;
        popupContent.raycastTarget = false;
        var contentRt = contentGo.GetComponent<RectTransform>();
        contentRt.anchorMin = Vector2.zero;
        contentRt.anchorMax = Vector2.one;
        contentRt.offsetMin = contentRt.offsetMax = Vector2.zero;

        // Border
        var borderGo = new GameObject("Border");
        borderGo.transform.SetParent(btn.transform, false);
        popupBorder = borderGo.AddComponent<Image>();
        popupBorder.preserveAspect = true;
        popupBorder.raycastTarget = false;
        // Starts hidden; ShowPopup also hides it each time a flyer opens.
        popupBorder.enabled = false;
        var borderRt = borderGo.GetComponent<RectTransform>();
        borderRt.anchorMin = Vector2.zero;
        borderRt.anchorMax = Vector2.one;
        borderRt.offsetMin = borderRt.offsetMax = Vector2.zero;

        // Popup button interaction
        btn.AddComponent<PopupButtonEffect>().Init(popupBorder, popupBtnRt, POPUP_SIZE);

        // The popup is built inactive and only appears through ShowPopup.
        popupCanvasObj.SetActive(false);
    }

    private static string GetSeparator(string id)
    {
        // The chabit asset names have no space before the suffix. With the space rule, other ids
        // resolve to names like "Magazine Asset/DL Magazine -3", while chabit resolves to
        // "Magazine Asset/chabit-3".
        return id == "chabit" ? "" : " ";
    }

    /// <summary>
    /// Shows the popup flyer for the given magazine and wires its URL.
    /// </summary>
    public static void ShowPopup(string magazineId, string url = null)
    {
        string sep = GetSeparator(magazineId);
        var flyer = Resources.Load<Sprite>("Magazine Asset/" + magazineId + sep + "-3");
        var border = Resources.Load<Sprite>("Magazine Asset/" + magazineId + sep + "-2");
        // A missing flyer leaves the popup unchanged and hidden. A missing border is tolerated,
        // since the border starts disabled.
        if (flyer == null)
        {
            Debug.LogWarning("[MagazineShelf] Popup sprite not found: Magazine Asset/" + magazineId + sep + "-3");
            return;
        }
        popupContent.sprite = flyer;
        popupBorder.sprite = border;
        popupBorder.enabled = false;

        // Reset popup button layout
        popupBtnRt.anchorMin = popupBtnRt.anchorMax = new Vector2(0.5f, 0.5f);
        popupBtnRt.pivot = new Vector2(0.5f, 0.5f);
        popupBtnRt.anchoredPosition = Vector2.zero;
        popupBtnRt.sizeDelta = new Vector2(POPUP_SIZE, POPUP_SIZE);

        var rt = popupOverlay.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        // Wire URL to the existing PopupButtonEffect (do NOT add a second one)
        var popupEffect = popupBtnRt.GetComponent<PopupButtonEffect>();
        if (popupEffect != null)
            popupEffect.SetUrl(url);

        popupOverlay.SetActive(true);
    }

    // ═══════════════════════ Helpers ═══════════════════════

    /// <summary>
    /// Creates an overlay image stretched over the whole parent.
    /// </summary>
    private Image CreateFullOverlay(Transform parent, string name, Sprite sprite)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var img = go.AddComponent<Image>();
        img.sprite = sprite;
        img.preserveAspect = false;
        img.raycastTarget = false;
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return img;
    }
}
