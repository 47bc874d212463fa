using UnityEngine;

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
