using UnityEngine;
using UnityEngine.UI;

// Attach to a Text whose parent (clipping container) has RectTransform + Mask behaviour.
// Inspector tuning:
//   viewportWidth — parent clipping width in px (e.g. 88)
//   scrollSpeed   — px/sec (default 35)
//   pauseDelay    — sec to wait before left panning starts (default 1.5)

[RequireComponent(typeof(Text))]
public class ScrollingText : MonoBehaviour
{
    [Tooltip("Clipping reference width (px). Parent container width.")]
    public float viewportWidth = 88f;
    [Tooltip("Scroll speed (px/sec)")]
    public float scrollSpeed = 35f;
    [Tooltip("Wait time before scrolling starts (sec)")]
    public float pauseDelay = 1.5f;

    private Text _text;
    private RectTransform _rt;
    private float _elapsed;
    private bool _scrolling;
    private float _scrollX;

    private void Awake()
    {
        _text = GetComponent<Text>();
        _rt = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        ResetScroll();
    }

    /// <summary>
    /// Puts the label back at its origin at its base width and restarts the pause.
    /// </summary>
    public void ResetScroll()
    {
        _elapsed = 0f;
        _scrolling = false;
        _scrollX = 0f;
        if (_rt != null)
        {
            _rt.anchoredPosition = new Vector2(0f, _rt.anchoredPosition.y);
            _rt.sizeDelta = new Vector2(viewportWidth, _rt.sizeDelta.y);
        }
    }

    private void Update()
    {
        if (_text == null || _rt == null) return;

        // Read every frame, so a text change takes effect without calling ResetScroll.
        float textWidth = _text.preferredWidth;

        // Fits without scrolling
        if (textWidth <= viewportWidth)
        {
            _rt.sizeDelta = new Vector2(viewportWidth, _rt.sizeDelta.y);
            _rt.anchoredPosition = new Vector2(0f, _rt.anchoredPosition.y);
            return;
        }

        // Width = text width
        _rt.sizeDelta = new Vector2(textWidth, _rt.sizeDelta.y);

        // Unscaled time keeps the label scrolling while the game is paused with timeScale 0.
        _elapsed += Time.unscaledDeltaTime;

        // Starting pause phase
        if (!_scrolling)
        {
            if (_elapsed >= pauseDelay)
            {
                _scrolling = true;
                _elapsed = 0f;
            }
            return;
        }

        // Pan left, then jump back to origin and pause again
        _scrollX -= scrollSpeed * Time.unscaledDeltaTime;

        // Loops once the text has moved past its own overflow plus 20% of the viewport. Example:
        // text 200, viewport 88 gives a limit of -(112 + 17.6) = -129.6.
        if (_scrollX < -(textWidth - viewportWidth + viewportWidth * 0.2f))
        {
            _scrollX = 0f;
            _scrolling = false;
            _elapsed = 0f;
        }

        _rt.anchoredPosition = new Vector2(_scrollX, _rt.anchoredPosition.y);
    }
}
