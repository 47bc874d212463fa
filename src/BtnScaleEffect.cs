using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scale feedback for the CD player buttons: larger on hover, smaller while pressed. Scales are
/// multiples of the initial localScale, so BtnPrev keeps its mirrored (negative) x.
/// </summary>
public class BtnScaleEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    private const float HoverScale = 1.1f;
    private const float PressScale = 0.9f;

    private Vector3 baseScale;
    private float target = 1f;
    private float current = 1f;
    private bool hovered;

    void Awake()
    {
        baseScale = transform.localScale;
    }

    void Update()
    {
        if (current == target) return;
        // Unscaled, so the buttons still react while the game is paused.
        current = Mathf.MoveTowards(current, target, Time.unscaledDeltaTime * 3f);
        transform.localScale = baseScale * current;
    }

    void OnDisable()
    {
        hovered = false;
        target = current = 1f;
        transform.localScale = baseScale;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
        target = HoverScale;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovered = false;
        target = 1f;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        target = PressScale;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        target = hovered ? HoverScale : 1f;
    }
}
