/*
 * Ties an audio clip to a span of story scene and dialogue indices, with volume and looping.
 */
using UnityEngine;

[System.Serializable]
public class StorySoundEntry
{
    public AudioClip clip;
    public int startSceneIndex;
    public int startDialogueIndex;
    public int endSceneIndex;
    public int endDialogueIndex;
    [Range(0f, 1f)]
    public float volume = 1f;
    public bool loop = true;
}
