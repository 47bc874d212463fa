using UnityEngine;

/// <summary>
/// UI click sound and the saved effects volume that every sound effect is scaled by.
/// </summary>
public class UISound : MonoBehaviour
{
    private const string VolumeKey = "EffectsVolume";
    private const string ClickPath = "Sounds/Click";

    public static UISound Instance { get; private set; }

    /// <summary>Saved effects volume, 0..1; readable without an instance.</summary>
    public static float EffectsVolume => PlayerPrefs.GetFloat(VolumeKey, 1f);

    private static AudioClip clickClip;
    private AudioSource source;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
    }

    /// <summary>
    /// Plays the click through the instance's source, or at the camera when there is no instance.
    /// A missing clip plays nothing.
    /// </summary>
    public static void PlayClick()
    {
        if (clickClip == null) clickClip = Resources.Load<AudioClip>(ClickPath);
        if (clickClip == null) return;
        if (Instance != null && Instance.source != null)
        {
            Instance.source.PlayOneShot(clickClip, EffectsVolume);
        }
        else
        {
            Vector3 at = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
            AudioSource.PlayClipAtPoint(clickClip, at, EffectsVolume);
        }
    }

    public float GetEffectsVolume()
    {
        return EffectsVolume;
    }

    public void SetEffectsVolume(float volume)
    {
        PlayerPrefs.SetFloat(VolumeKey, Mathf.Clamp01(volume));
        PlayerPrefs.Save();
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
