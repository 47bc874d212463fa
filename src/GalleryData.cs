using UnityEngine;

// One dialogue line within a scene
[System.Serializable]
public class StoryDialogueLine
{
    /// <summary>
    /// Null speakerName is shown as an empty speaker label, not an error.
    /// </summary>
    public string speakerName;
    /// <summary>
    /// Null dialogueText types out as an empty line; the typewriter waits 0.03 s of real time per
    /// character.
    /// </summary>
    [TextArea(2, 4)]
    public string dialogueText;
}

// One illustrated scene within the story
[System.Serializable]
public class StoryScene
{
    /// <summary>
    /// Null artwork makes the image fully transparent instead of hiding it, so the black overlay
    /// shows through.
    /// </summary>
    public Sprite artwork;
    /// <summary>
    /// Every scene needs at least one line, because playback indexes lines[0] on entering a scene.
    /// </summary>
    public StoryDialogueLine[] dialogueLines;
}

// Metadata for a single cinematic theater slot
[System.Serializable]
public class NSFWClipData
{
    public Sprite  thumbnail;
    public string  clipTitle;
    [TextArea(2, 4)]
    public string  description;
    public string  audioResourcePath;
    public Sprite[] frames;
    /// <summary>
    /// Frame rate for the slot, limited to 2–30 in the Inspector.
    /// </summary>
    [Range(2f, 30f)]
    public float fps = 10f;
}

// ScriptableObject that holds all content for one gallery node
[CreateAssetMenu(fileName = "GalleryPageData", menuName = "NSFW Social/Gallery Page Data")]
public class GalleryPageData : ScriptableObject
{
    [Header("Identity")]
    public string    pageTitle;
    public RewardType unlockReward;
    public int       loveIcons;
    [TextArea(2, 4)]
    public string    introText;

    [Header("Cutscene (Optional)")]
    public string videoFileName;   // e.g. "Stage1_Video.mp4" in StreamingAssets folder
    public bool   useVideo;        // toggle between video and image merge animation

    [Header("Stage Cutscene (Optional)")]
    public CutsceneSceneData cutsceneData;

    [Header("Stage Lore Data")]
    public int       stageId;          // maps to the stage number (1, 2, 3...)
    public string    stageName;        // e.g. "Shallow Reefs", "Sunken City"

    [Header("Stage Content - Story (Unlockable after Level Complete)")]
    [TextArea(3, 8)]
    public string storyText;           // Main story/lore text for completing the stage
    public Sprite storyBackground;     // Background image for story panel (optional)

    [Header("Stage Content - Artwork")]
    public Sprite artwork;             // Main stage artwork/character image
    public Sprite thumbnailImage;      // Small thumbnail for lore entry UI

    [Header("Stage Content - Metadata")]
    public string[] characters;        // Character names involved in this stage
    public string difficulty;          // "Easy", "Normal", "Hard", etc.
    public string environment;         // "Shallow Reefs", "Deep Ocean", "Coral Kingdom", etc.

    [Header("Stage Intro Story (plays once on Continue)")]
    public StoryScene[] introStoryScenes;

    [Header("Stage Outro Story (plays once on level complete)")]
    public StoryScene[] outroStoryScenes;

    [Header("Character History (kept for reference)")]
    [TextArea(2, 4)]
    public string characterHistoryText;
    public Sprite storyArtwork;

    [Header("NSFW Cinema Clips")]
    public NSFWClipData[] nsfwClips;
}
