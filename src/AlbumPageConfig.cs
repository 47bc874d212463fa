using UnityEngine;

/// <summary>
/// A single visual-novel story scene (one background + a range of dialogues).
/// </summary>
[System.Serializable]
public class StoryScene
{
    public Sprite artwork;
    /// <summary>
    /// Limited to 0-9, matching the ten reward slots on Album_Display.
    /// </summary>
    [Range(0, 9)] public int artworkIndex;
    public StoryDialogueLine[] dialogueLines;
}

/// <summary>
/// A single dialogue line with speaker name and text.
/// </summary>
[System.Serializable]
public class StoryDialogueLine
{
    public string speakerName;
    [TextArea(2, 5)]
    public string dialogueText;
}

/// <summary>
/// Data for a single album page.
/// Create instances via Create > Shooting Game > Album Page Config.
/// </summary>
[CreateAssetMenu(fileName = "NewAlbumPage", menuName = "Shooting Game/Album Page Config")]
public class AlbumPageConfig : ScriptableObject
{
    [Header("Page Info")]
    public string pageId;
    public string themeName;
    public int sortOrder;

    [Header("Story")]
    [TextArea(5, 15)]
    public string storyText;

    [Header("Visual Novel Story")]
    public StoryScene[] storyScenes;

    [Header("Story Sounds")]
    public StorySoundEntry[] storySounds;

    /// <summary>
    /// Slots past the tenth have nowhere to appear on Album_Display.
    /// </summary>
    [Header("Rewards (up to 10 slots on Album_Display)")]
    public RewardData[] rewards;
}
