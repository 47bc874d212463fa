using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music on one AudioSource that survives scene loads: the stage's battle track,
/// context tracks (story, upgrade centre) and the BGM shop's previews. Clips load from Resources.
/// </summary>
public class BGMManager : MonoBehaviour
{
    private const string VolumeKey = "BGMVolume";
    private const string OwnedKeyPrefix = "BGMOwned_";
    private const string TrackFolder = "Sounds/BGM2/";
    // Unowned previews stop here, matching BGMShopUI's 10 s countdown.
    private const float PreviewLimit = 10f;

    // Battle track of stages 1-4; the player always owns these.
    private static readonly string[] StageTracks =
    {
        TrackFolder + "この私は最強宇宙魔法美少女！",
        TrackFolder + "森の中のインフィニティーダンス",
        TrackFolder + "宇宙天気晴れ！",
        TrackFolder + "インフィニティー砂漠"
    };

    // Every battle track, in the CD player's order (FlopCDPlayerDisplay.originalTrackOrder).
    private static readonly string[] TrackNames =
    {
        "アップグレードセンター", "イントロな登場", "インフィニティー砂漠", "オープニング", "グロのお節介",
        "グロの気持ち", "ココの誓い", "この私は最強宇宙魔法美少女！", "シマの怒り", "ダイチの笑顔",
        "チワワ宇宙ダンス", "ムンクのルーチン", "レトロなショッピング", "レトロな気持ち", "レトロな宇宙船",
        "レトロな朝", "登場！インフィニティータコキング", "登場！タコキング", "砂漠のオアシス",
        "森の中のインフィニティーダンス", "蛾の魅惑1", "蛾の魅惑2", "宇宙は今日も平和", "宇宙天気晴れ！",
        "真夜中のたこ焼き", "最強！無敵！必殺！宇宙魔法美少女"
    };

    public static BGMManager Instance { get; private set; }

    /// <summary>Resources path of the current battle track.</summary>
    public string BattleBGMPath { get; private set; }
    public bool IsPreviewing { get; private set; }
    public string PreviewingPath { get; private set; }

    private AudioSource source;
    private string contextPath;
    private Coroutine previewRoutine;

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
        source.loop = true;
        source.volume = PlayerPrefs.GetFloat(VolumeKey, 0.5f);
    }

    public void PlayStageBGM(int stage)
    {
        PlayBattleTrackNow(StageTracks[Mathf.Clamp(stage, 1, StageTracks.Length) - 1]);
    }

    /// <summary>Makes the path the battle track and plays it at once, replacing any other music.</summary>
    public void PlayBattleTrackNow(string path)
    {
        StopPreview();
        contextPath = null;
        BattleBGMPath = path;
        Play(path, true);
    }

    /// <summary>Plays a scene's own music (story, upgrade centre) in place of the battle track.</summary>
    public void PlayContextBGM(string path)
    {
        StopPreview();
        if (contextPath == path && source.isPlaying) return;
        contextPath = path;
        Play(path, true);
    }

    public void StopContextBGM()
    {
        if (contextPath == null) return;
        contextPath = null;
        source.Stop();
        Debug.Log("[BGMManager] Context BGM stopped");
    }

    /// <summary>
    /// A shop preview: an owned track plays once in full, any other is cut at PreviewLimit seconds
    /// of real time (the shop may have stopped time).
    /// </summary>
    public void PreviewBGM(string path, bool isOwned)
    {
        StopPreview();
        if (!Play(path, false)) return;
        contextPath = null;
        IsPreviewing = true;
        PreviewingPath = path;
        float length = isOwned ? source.clip.length : Mathf.Min(PreviewLimit, source.clip.length);
        previewRoutine = StartCoroutine(EndPreviewAfter(length));
    }

    public void StopPreview()
    {
        if (previewRoutine != null) StopCoroutine(previewRoutine);
        previewRoutine = null;
        if (!IsPreviewing) return;
        IsPreviewing = false;
        PreviewingPath = null;
        source.Stop();
    }

    private IEnumerator EndPreviewAfter(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        previewRoutine = null;
        StopPreview();
    }

    public float GetBGMVolume()
    {
        return source.volume;
    }

    public void SetBGMVolume(float volume)
    {
        source.volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(VolumeKey, source.volume);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Every track saved as bought ("BGMOwned_" + path = 1), in the CD player's order.
    /// </summary>
    public string[] GetOwnedBattleTracks()
    {
        List<string> owned = new List<string>();
        foreach (string name in TrackNames)
        {
            string path = TrackFolder + name;
            if (PlayerPrefs.GetInt(OwnedKeyPrefix + path, 0) == 1)
                owned.Add(path);
        }
        return owned.ToArray();
    }

    public AudioSource GetAudioSource()
    {
        return source;
    }

    public string GetCurrentClipName()
    {
        return source.clip != null ? source.clip.name : "";
    }

    private bool Play(string path, bool loop)
    {
        AudioClip clip = Resources.Load<AudioClip>(path);
        source.Stop();
        source.clip = clip;
        if (clip == null)
        {
            Debug.LogWarning($"[BGMManager] Clip not found: {path}");
            return false;
        }
        source.loop = loop;
        source.Play();
        Debug.Log($"[BGMManager] Playing {path}");
        return true;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
