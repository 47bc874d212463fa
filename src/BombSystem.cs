using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Bomb stock and use. The X key uses a bomb: a short cut-in plays with time stopped (Esc pauses
/// and resumes it), then a hittable boss takes bombDamage and the use is recorded.
/// </summary>
public class BombSystem : MonoBehaviour
{
    private const float CutInDuration = 1.2f;

    public static BombSystem Instance { get; private set; }

    /// <summary>Damage dealt to the boss; the Bomb Power upgrade raises it.</summary>
    public int bombDamage = 20;

    public bool IsCutInPlaying { get; private set; }

    private int bombCount;
    private bool cutInPaused;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Update()
    {
        Keyboard kb = Keyboard.current;
        if (kb == null || !kb.xKey.wasPressedThisFrame) return;
        if (IsCutInPlaying || PauseMenu.IsPaused || OptionTestLayout.IsPaused || GameOverScreen.IsGameOver || StageManager.IsInputBlocked) return;
        if (DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue()) return;
        if (StageStoryViewer.Instance != null && StageStoryViewer.Instance.IsActive) return;
        UseBomb();
    }

    public void AddBomb()
    {
        bombCount++;
        Debug.Log($"[BombSystem] Bomb added ({bombCount})");
    }

    public int GetBombCount()
    {
        return bombCount;
    }

    public void ResetBombs()
    {
        bombCount = 0;
    }

    /// <summary>Esc during the cut-in pauses it, and a second Esc resumes it.</summary>
    public void ToggleCutInPause()
    {
        if (!IsCutInPlaying) return;
        cutInPaused = !cutInPaused;
        Debug.Log(cutInPaused ? "[BombSystem] Cut-in paused" : "[BombSystem] Cut-in resumed");
    }

    private void UseBomb()
    {
        bool infinite = TestModeManager.InfiniteLivesAndBombs;
        if (bombCount <= 0 && !infinite)
        {
            Debug.Log("[BombSystem] No bombs left");
            return;
        }
        if (!infinite) bombCount--;
        Debug.Log($"[BombSystem] Bomb used ({bombCount} left)");
        StartCoroutine(BombRoutine());
    }

    private IEnumerator BombRoutine()
    {
        IsCutInPlaying = true;
        cutInPaused = false;
        float previousTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        RectTransform banner = BuildCutIn();

        // Real time, since the game's time is stopped; a paused cut-in does not advance.
        for (float t = 0f; t < CutInDuration; )
        {
            if (!cutInPaused) t += Time.unscaledDeltaTime;
            // The banner sweeps in from the right, holds, then leaves to the left.
            float k = t / CutInDuration;
            banner.anchoredPosition = new Vector2(k < 0.25f ? Mathf.Lerp(1920f, 0f, k * 4f) : k > 0.75f ? Mathf.Lerp(0f, -1920f, (k - 0.75f) * 4f) : 0f, 0f);
            yield return null;
        }
        Destroy(banner.parent.gameObject);
        Time.timeScale = previousTimeScale;
        IsCutInPlaying = false;

        BaseBoss boss = EnemyManager.Instance?.GetActiveBoss();
        if (boss != null && boss.IsHittable())
        {
            boss.TakeHit(bombDamage);
            Debug.Log($"[BombSystem] Boss hit for {bombDamage}");
        }
        RewardManager.Instance?.OnBombUsed();
    }

    /// <summary>An overlay canvas with a "BOMB!" banner across the middle; returns the banner.</summary>
    private RectTransform BuildCutIn()
    {
        GameObject canvasObj = new GameObject("BombCutInCanvas");
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Below the pause menu (100).
        canvas.sortingOrder = 90;
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        GameObject band = new GameObject("Banner");
        band.transform.SetParent(canvasObj.transform, false);
        Image bandImage = band.AddComponent<Image>();
        bandImage.color = new Color(0.05f, 0.3f, 0.4f, 0.85f);
        bandImage.raycastTarget = false;
        RectTransform bandRect = band.GetComponent<RectTransform>();
        bandRect.anchorMin = new Vector2(0.5f, 0.5f);
        bandRect.anchorMax = new Vector2(0.5f, 0.5f);
        bandRect.sizeDelta = new Vector2(1920f, 220f);
        bandRect.anchoredPosition = new Vector2(1920f, 0f);

        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(band.transform, false);
        Text text = textObj.AddComponent<Text>();
        text.text = "BOMB!";
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = 120;
        text.fontStyle = FontStyle.Bold;
        text.color = UITheme.BannerColor;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        return bandRect;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
