using UnityEngine;

/// <summary>
/// Holds the Stage 1 story key art sprites.
///
/// Create via: Assets → Create → Shooting Game → Stage 1 Story Data
///
/// Fill in sprites in the Inspector:
///   introSprites[0] = 1-1_Last
///   introSprites[1] = 1-2_Last
///   introSprites[2] = 2-1
///   introSprites[3] = 2-2
///
///   outroSprites[0] = 3-2
///   outroSprites[1] = 4-1
///   outroSprites[2] = 5-last
/// </summary>
[CreateAssetMenu(fileName = "Stage1StoryData", menuName = "Shooting Game/Stage 1 Story Data")]
public class StageStoryData : ScriptableObject
{
    [Header("Pre-boss intro  (shown before Stage 1 starts)")]
    [Tooltip("Assign in order: 1-1_Last, 1-2_Last, 2-1, 2-2")]
    public Sprite[] introSprites = new Sprite[4];

    [Header("Post-boss outro  (shown after Stage 1 boss dies)")]
    [Tooltip("Assign in order: 3-2, 4-1, 5-last")]
    public Sprite[] outroSprites = new Sprite[3];
}
