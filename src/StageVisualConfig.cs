using UnityEngine;



/// <summary>

/// 스테이지별 비주얼 설정 ScriptableObject.

/// RightUIDecorator, GameAreaFrame 등의 HUD 비주얼을 Stage 1~5 별로 제어한다.

/// 기본값은 현재 프로젝트 스타일(Stage 1 전용)과 동일하다.

/// </summary>

[CreateAssetMenu(menuName = "ShootingGame/StageVisualConfig", fileName = "StageVisualConfig")]

public class StageVisualConfig : ScriptableObject

{

    /// <summary>
    /// Range limits the inspector value to 0–3, one per style listed in the tooltip; a value set
    /// from code is not clamped.
    /// </summary>
    [Header("HUD Style")]

    [Tooltip("RightUIDecorator 스타일 인덱스.\n0=Cyber Blue\n1=Battle Red\n2=Royal Gold\n3=Neon Green")]

    [Range(0, 3)]

    public int hudStyleIndex = 0;



    /// <summary>
    /// Alpha is 1, so by default the frame tint is fully opaque.
    /// </summary>
    [Header("Frame Overlay")]

    [Tooltip("전투 프레임 이미지의 색상. GameAreaFrame.cs의 기본값: (1.0, 0.87, 0.93) warm pink.")]

    public Color frameColor = new Color(1.0f, 0.87f, 0.93f, 1f);



    [Tooltip("HUD 바 배경색.")]

    public Color hudBgColor = new Color(0f, 0.02f, 0.08f, 1f);

}
