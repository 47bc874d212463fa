/*
 * Holds one gallery page's settings as an asset: id, name and sort position, optional per-image
 * overrides, story scenes and sounds, legacy intro and outro scenes, and where its images are
 * found.
 */
using UnityEngine;

/// <summary>
/// Data for a gallery page that loads images from Resources/ folder.
/// Create instances via Create > Shooting Game > Gallery Page Data.
/// </summary>
[CreateAssetMenuAttribute(fileName = "NewGalleryPage", menuName = "Shooting Game/Gallery Page Data")]
public class GalleryPageData : ScriptableObject
{
    [Header("Page Info")]
    public string pageId;
    public string pageName;
    public int sortOrder;

    [Header("Per-Image Settings (optional)")]
    [Tooltip("Override name/description/cost per image. Array index matches image index.")]
    public GalleryImageInfo[] images;

    [Header("Visual Novel Story")]
    public StoryScene[] storyScenes;

    [Header("Story Sounds")]
    public StorySoundEntry[] storySounds;

    [Header("Legacy Story Text (optional)")]
    [TextArea(5, 15)]
    public string storyText;
    public StoryScene[] introStoryScenes;
    public StoryScene[] outroStoryScenes;

    [Header("Images")]
    [Tooltip("Resource folder path under Resources/ (e.g. GalleryImages/FirstScene)")]
    public string imageResourceFolder = "GalleryImages/FirstScene";
    [Tooltip("Number of images to load (1.png, 2.png, ... N.png)")]
    public int imageCount = 5;

    [Header("Stage Story Trigger (leave stageId = -1 if not a stage story)")]
    public int stageId = -1;
}
