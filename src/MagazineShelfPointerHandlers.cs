/*
 * Pointer handlers for a magazine shelf UI. Clicks on the dim background or the popup overlay
 * close them, shelf covers grow on hover and open a popup through the static MagazineShelfUI, and
 * two button components swap visuals on enter, exit, down and up. Components with an Init method
 * keep all their references in fields set only by Init, so Init has to run before any pointer
 * event. An isHovering flag lets pointer-up choose between the hover look and the normal look.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// --- 딤 배경 클릭 시 팝업 닫기 ---
public class ShelfDimmerCloser : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        // 딤 배경 자체를 클릭했을 때만 닫기
        if (eventData.pointerCurrentRaycast.gameObject == gameObject)
        {
            MagazineShelfUI.HideShelf();
        }
    }
}

// --- 표지 hover & 클릭 이벤트 ---
public class MagazineHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    private string magazineId;
    private string url;
    private float hoverScale;
    private Vector3 targetScale;
    private int savedSiblingIndex;

    public void Init(string id, float scale, string linkUrl = null)
    {
        magazineId = id;
        hoverScale = scale;
        url = linkUrl;
        // Starting at one makes Update ease the cover back to normal size until a hover changes
        // the target.
        targetScale = Vector3.one;
    }

    void Update()
    {
        if (transform.localScale != targetScale)
        {
            // Unscaled time keeps the animation running while timeScale is zero. At 60 fps the
            // factor is about 0.2, so each frame covers roughly a fifth of the remaining gap, and
            // Unity's approximate Vector3 comparison stops the updates once the scale is close
            // enough.
            transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.unscaledDeltaTime * 12f);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        targetScale = Vector3.one * hoverScale;
        // UI siblings draw in order, so moving to last draws this cover on top. The old index is
        // kept so exit can put it back.
        savedSiblingIndex = transform.GetSiblingIndex();
        transform.SetAsLastSibling(); // 맨 앞쪽으로 올라오게 (다른 표지 가림)
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        targetScale = Vector3.one;
        transform.SetSiblingIndex(savedSiblingIndex); // 원래 순서로 복귀
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log($"[MagazineShelf] Clicked: {magazineId}");
        MagazineShelfUI.ShowPopup(magazineId, url);
    }
}

// --- 팝업 오버레이 배경 클릭 시 닫기 ---
public class PopupCloser : MonoBehaviour, IPointerClickHandler
{
    private GameObject overlay;

    public void Init(GameObject overlayObj)
    {
        overlay = overlayObj;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.pointerCurrentRaycast.gameObject == gameObject)
        {
            // The overlay is only deactivated, not destroyed, so it can be shown again later.
            overlay.SetActive(false);
        }
    }
}

// --- Buy Magazine 버튼 팝업 표지 클릭 효과 ---
public class PopupButtonEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    private Image border;
    private RectTransform rt;
    private float baseSize;
    private string url;
    private const float CLICK_SCALE = 0.92f; // 클릭 시 줄어드는 비율
    private bool isHovering;

    public void Init(Image borderImg, RectTransform rectTransform, float size)
    {
        border = borderImg;
        rt = rectTransform;
        baseSize = size;
    }

    public void SetUrl(string linkUrl)
    {
        url = linkUrl;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
        border.enabled = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
        border.enabled = false;
        rt.sizeDelta = new Vector2(baseSize, baseSize);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        border.enabled = false;
        // With baseSize 200 the pressed size is 184 by 184.
        float shrink = baseSize * CLICK_SCALE;
        rt.sizeDelta = new Vector2(shrink, shrink);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // The size is restored on release even if the pointer has left. The border only comes back
        // while the pointer is still over the cover.
        rt.sizeDelta = new Vector2(baseSize, baseSize);
        if (isHovering)
        {
            border.enabled = true; // 호버 중이면 테두리 복귀
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("[MagazineShelf] Popup clicked");
        // If SetUrl was never called, url is null and the click only logs.
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }
}

// --- Buy Magazine 버튼 클릭 효과 (3가지 상태 전환) ---
public class BuyMagazineEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    private Image btnNormal;
    private Image btnHover;
    private Text buyText;
    private bool isHovering;

    private static readonly Color COLOR_NORMAL = Color.white;
    private static readonly Color COLOR_HOVER = new Color(1f, 0.6f, 0.85f, 1f); // 파스텔 핑크
    private static readonly Color COLOR_CLICK = Color.cyan;

    public void Init(Image btnN, Image btnH, Text txt)
    {
        btnNormal = btnN;
        btnHover = btnH;
        buyText = txt;
        SetNormal();
    }

    void SetNormal()
    {
        btnNormal.enabled = true;
        btnHover.enabled = false;
        buyText.color = COLOR_NORMAL;
    }

    void SetHover()
    {
        btnNormal.enabled = false;
        btnHover.enabled = true;
        buyText.color = COLOR_HOVER;
    }

    void SetClick()
    {
        btnNormal.enabled = false;
        btnHover.enabled = true;
        // This shows the same image as SetHover; only the text colour differs.
        buyText.color = COLOR_CLICK;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
        SetHover();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
        SetNormal();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        SetClick();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release outside the button drops back to normal instead of hover.
        if (isHovering)
        {
            SetHover();
        }
        else
        {
            SetNormal();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("[MagazineShelf] Clicked: Buy Magazine");
        // The null-conditional call makes a click with no subscribers a no-op.
        MagazineShelfUI.OnBuyMagazineClicked?.Invoke();
    }
}
