/*
 * Applies a UI/StyleUnify_PNG material to Images whose GameObject names exactly match a fixed
 * list, once, at the end of the first frame after Start. It makes two material instances: one
 * shared by most matches, and one for HeartFrame whose _MidColor is set halfway between its own
 * shadow and highlight colours. Both are destroyed with this component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CombatVectors 계열 UI에 UIStyleUnify(UI/StyleUnify_PNG) 셰이더 테스트 적용.
/// Play 모드 후 Scene에 존재하는 전투 UI에 일괄 적용합니다.
/// </summary>
public class CombatVectorsStyleTest : MonoBehaviour
{
    // ── 적용 대상 오브젝트 이름 ──
    private static readonly string[] TARGET_NAMES = new string[]
    {
        "HeartFrame",
        "CombatBottomUIFrame",
        "CombatWholeFrame",
        "SparksBg"
    };

    private Material sharedMat;      // 일반 대상용
    private Material heartFrameMat;  // HeartFrame용 (중간 색상 조정)

    private IEnumerator Start()
    {
        // Waiting until the end of the frame lets UI built during Start, such as the HeartFrame
        // that CombatHeartGauge generates, exist before the search.
        yield return new WaitForEndOfFrame();
        Apply();
    }

    private void Apply()
    {
        // If the shader is missing, no materials are created and nothing changes.
        Shader s = Shader.Find("UI/StyleUnify_PNG");
        if (s == null)
        {
            Debug.LogError("[CombatVectorsStyleTest] Shader 'UI/StyleUnify_PNG' not found. Make sure UIStyleUnify.shader is in Assets/Shaders/.");
            return;
        }

        sharedMat = new Material(s);
        sharedMat.name = "CombatVectorsStyle_Instance";

        heartFrameMat = new Material(s);
        heartFrameMat.name = "CombatVectorsStyle_HeartFrame";
        // Reads the shader's default colours from the new material.
        Color sc = heartFrameMat.GetColor("_ShadowColor");
        Color hc = heartFrameMat.GetColor("_HighlightColor");
        heartFrameMat.SetColor("_MidColor", Color.Lerp(sc, hc, 0.5f));

        int count = 0;
        // Searches every loaded Image, unsorted; inactive ones are not included.
        Image[] all = Object.FindObjectsByType<Image>(FindObjectsSortMode.None);
        foreach (Image img in all)
        {
            foreach (string target in TARGET_NAMES)
            {
                if (img.gameObject.name == target)
                {
                    // Each Image is counted once; break stops at its first matching name.
                    img.material = (target == "HeartFrame") ? heartFrameMat : sharedMat;
                    count++;
                    Debug.Log($"[CombatVectorsStyleTest] Applied to: {img.gameObject.name}");
                    break;
                }
            }
        }

        if (count == 0)
            Debug.LogWarning("[CombatVectorsStyleTest] No target Images found. Run this in Play mode after all UI is built.");
        else
            Debug.Log($"[CombatVectorsStyleTest] Applied to {count} Image(s).");
    }

    private void OnDestroy()
    {
        if (sharedMat != null) Object.Destroy(sharedMat);
        if (heartFrameMat != null) Object.Destroy(heartFrameMat);
    }
}
