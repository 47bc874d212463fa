using UnityEngine;

/// <summary>
/// Chứa toàn bộ dữ liệu Sprite của Penguin Boss.
/// Tạo asset bằng: Assets ▶ Create ▶ Shooting Game ▶ Penguin Boss Data
///
/// Panels:
///  [Idle]        Winter_Penguin_Idle.png        — 16 frames, 4/row  (4 rows)
///  [Move]        Winter_Penguin_Move.png         — 24 frames, 6/row  (4 rows)
///  [Slide Start] Winter_Penguin_Slide_Start.png  — 24 frames, 6/row  (4 rows)
///  [Slide Loop]  Winter_Penguin_Slide_Loop.png   — 24 frames, 6/row  (4 rows)
///  [Slide End]   Winter_Penguin_Slide_End.png    — 24 frames, 6/row  (4 rows)
/// </summary>
[CreateAssetMenu(fileName = "PenguinBossData", menuName = "Shooting Game/Penguin Boss Data")]
public class PenguinBossData : ScriptableObject
{
    // ---- Idle: 16 sprites (4 rows × 4 columns) ----
    [Header("Idle  (Winter_Penguin_Idle.png — 16 sprites, 4 per row)")]
    [Tooltip("Assign all 16 sliced sprites in order 0-15")]
    public Sprite[] idleSheet = new Sprite[16];

    // ---- Move: 24 sprites (4 rows × 6 columns) ----
    [Header("Move  (Winter_Penguin_Move.png — 24 sprites, 6 per row)")]
    [Tooltip("Assign all 24 sliced sprites in order 0-23")]
    public Sprite[] moveSheet = new Sprite[24];

    // ---- Slide Start: 24 sprites (4 rows × 6 columns) ----
    [Header("Slide Start  (Winter_Penguin_Slide_Start.png — 24 sprites, 6 per row)")]
    [Tooltip("Assign all 24 sliced sprites in order 0-23")]
    public Sprite[] slideStartSheet = new Sprite[24];

    // ---- Slide Loop: 24 sprites (4 rows × 6 columns) ----
    [Header("Slide Loop  (Winter_Penguin_Slide_Loop.png — 24 sprites, 6 per row)")]
    [Tooltip("Assign all 24 sliced sprites in order 0-23")]
    public Sprite[] slideLoopSheet = new Sprite[24];

    // ---- Slide End: 24 sprites (4 rows × 6 columns) ----
    [Header("Slide End  (Winter_Penguin_Slide_End.png — 24 sprites, 6 per row)")]
    [Tooltip("Assign all 24 sliced sprites in order 0-23")]
    public Sprite[] slideEndSheet = new Sprite[24];
}
