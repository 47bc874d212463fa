using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

/// <summary>
/// The screen shown after the player's ship is destroyed: "GAME OVER" and the final score.
/// It closes the run and stops time; Space, Enter or a click returns to the map.
/// </summary>
public class GameOverScreen : MonoBehaviour
{
    /// <summary>True while the screen is up; the pause menu ignores input then.</summary>
    public static bool IsGameOver { get; private set; }

    public static void Show()
    {
        if (IsGameOver) return;
        IsGameOver = true;
        if (RewardManager.Instance != null)
        {
            // Sets the "killed by" flag (DeathBy_...) that the KilledBy rewards check, then closes
            // the run as the pause menu's To Title does.
            RewardManager.Instance.RecordKilledBy(PlayerController.LastKilledBy);
            RewardManager.Instance.EndRun();
        }
        // Stops waves, bullets and scoring behind the screen.
        Time.timeScale = 0f;
        new GameObject("GameOverScreen").AddComponent<GameOverScreen>();
        Debug.Log("[GameOverScreen] Game over");
    }

    private void Start()
    {
        GameObject canvasObj = new GameObject("GameOverCanvas");
        canvasObj.transform.SetParent(transform, false);
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the pause menu (100).
        canvas.sortingOrder = 200;
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        GameObject dim = new GameObject("Dim");
        dim.transform.SetParent(canvasObj.transform, false);
        dim.AddComponent<Image>().color = UITheme.PanelOverlay;
        RectTransform dimRect = dim.GetComponent<RectTransform>();
        dimRect.anchorMin = Vector2.zero;
        dimRect.anchorMax = Vector2.one;
        dimRect.offsetMin = Vector2.zero;
        dimRect.offsetMax = Vector2.zero;

        CreateText(canvasObj.transform, "GAME OVER", new Vector2(0, 80), 96, UITheme.HealthBarCritical);
        if (GameUIManager.Instance != null)
            CreateText(canvasObj.transform, "SCORE: " + GameUIManager.Instance.GetScore(), new Vector2(0, -30), 44, UITheme.TextColor);
        CreateText(canvasObj.transform, "PRESS SPACE TO RETURN TO THE MAP", new Vector2(0, -130), 32, UITheme.TextColor);
    }

    private void Update()
    {
        var kb = Keyboard.current;
        var mouse = Mouse.current;
        if ((kb != null && (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame))
            || (mouse != null && mouse.leftButton.wasPressedThisFrame))
        {
            Time.timeScale = 1f;
            SceneManager.LoadScene("MainMenuScene");
        }
    }

    private void CreateText(Transform parent, string text, Vector2 position, int fontSize, Color color)
    {
        GameObject textObj = new GameObject("Text_" + text);
        textObj.transform.SetParent(parent, false);
        Text t = textObj.AddComponent<Text>();
        t.text = text;
        t.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        t.fontSize = fontSize;
        t.fontStyle = FontStyle.Bold;
        t.color = color;
        t.alignment = TextAnchor.MiddleCenter;
        RectTransform rect = textObj.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = new Vector2(1000, 120);
    }

    private void OnDestroy()
    {
        // Leaving the scene destroys the screen and ends the game-over state with it.
        IsGameOver = false;
    }
}
