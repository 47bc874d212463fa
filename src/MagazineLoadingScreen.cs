using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The component of "MagazineLoadingScene": shows the loading screen for a moment, then loads
/// the scene that MagazineLoader.LoadWithAnimation named.
/// </summary>
public class MagazineLoadingScreen : MonoBehaviour
{
    private const float LoadingSeconds = 1.5f;

    private Text loadingText;

    void Start()
    {
        GameObject canvasObj = new GameObject("LoadingCanvas");
        canvasObj.transform.SetParent(transform, false);
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        GameObject bg = new GameObject("Background");
        bg.transform.SetParent(canvasObj.transform, false);
        bg.AddComponent<Image>().color = Color.black;
        RectTransform bgRect = bg.GetComponent<RectTransform>();
        bgRect.anchorMin = Vector2.zero;
        bgRect.anchorMax = Vector2.one;
        bgRect.offsetMin = Vector2.zero;
        bgRect.offsetMax = Vector2.zero;

        GameObject textObj = new GameObject("LoadingText");
        textObj.transform.SetParent(canvasObj.transform, false);
        loadingText = textObj.AddComponent<Text>();
        loadingText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        loadingText.fontSize = 48;
        loadingText.color = Color.white;
        loadingText.alignment = TextAnchor.MiddleCenter;
        // An 800x100 box at the default centre anchors, so the text sits in the middle of the
        // screen.
        textObj.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 100);

        StartCoroutine(LoadTarget());
    }

    private IEnumerator LoadTarget()
    {
        // The target is read once, when loading starts.
        string target = MagazineLoader.TargetScene;
        Debug.Log($"[MagazineLoadingScreen] Loading {target}");
        // Counts scaled time, so the 1.5 s stretches or shrinks with Time.timeScale.
        for (float t = 0f; t < LoadingSeconds; t += Time.deltaTime)
        {
            // Dots cycle 1, 2, 3 every quarter second. At t = 0.6, (int)2.4 = 2, and 1 + 2 % 3 = 3
            // dots.
            loadingText.text = "NOW LOADING" + new string('.', 1 + (int)(t * 4f) % 3);
            yield return null;
        }
        SceneManager.LoadScene(target);
    }
}
