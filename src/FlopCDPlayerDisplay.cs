/*
 * Builds and animates a music-player panel on a Unity UI canvas from sprites loaded out of
 * Resources, laid out in the 256x80 pixel space of the player art. Either CreateInParent embeds it
 * in a caller's rect, in which case the build waits one frame for the parent size and reads the
 * BGMManager's audio source, or Start gives it its own overlay canvas and plays a clip itself.
 * BuildUI creates the background, 20 EQ bars, labels, volume digits, playback buttons and
 * track-name images once, and stores their Images in fields. Each Update then refreshes the volume
 * digits, track images and play/pause buttons, each skipping work when its value is unchanged, and
 * turns the audio spectrum into a 0-7 sprite level per EQ bar.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// フロップCDプレイヤー (FlopCDPlayer) の映像部分。
/// Flop-CD Player.png (256x80) をベースに UI構築する。
/// 20バンド EQ ビジュアライザー、アニメーション EQ、ボリューム表示、コントロールボタンUI。
/// </summary>
public class FlopCDPlayerDisplay : MonoBehaviour
{
    // ── 定数 (Original pixel space 256x80) ──
    private const float PLAYER_W = 256f;
    /// <summary>
    /// Every layout position here is a pixel coordinate in the 256x80 art, measured from the
    /// top-left. Dividing x by PLAYER_W and y by PLAYER_H, with y flipped as 1 - y/PLAYER_H, turns
    /// it into an anchor fraction, so the whole UI scales with whatever rect it is built into.
    /// </summary>
    private const float PLAYER_H = 80f;

    // スケール
    private const float EMBEDDED_SCALE = 1.00f;

    // EQ 位置
    private const float EQ_X_FROM_LEFT = 13f;
    /// <summary>
    /// Top-left corner of the first EQ box. The bars run right from here, one per STEP_PX.
    /// </summary>
    private const float EQ_Y_FROM_TOP = 41f;

    private const float BOX_W_PX = 10f;       // EQ ボックス幅 (10px)
    private const float BOX_H_PX = 20f;       // EQ ボックス最大高さ (20px)
    private const int EQ_COUNT = 20;
    private const float GAP_PX = 1.5f;          // EQ間隔
    /// <summary>
    /// With 20 boxes the last one ends at 13 + 19 * 11.5 + 10 = 241.5px, inside the 256px width.
    /// </summary>
    private const float STEP_PX = BOX_W_PX + GAP_PX;  // EQ配置間隔 (11.5px)

    private const int SPECTRUM_SIZE = 512;  // GetSpectrumData のサンプル数
    private const int EQ_LEVELS = 8;         // 0〜7 の 8 段階

    /// <summary>
    /// Filled by GetSpectrumData only on frames where the source is playing. On other frames Update
    /// ignores its stale contents.
    /// </summary>
    private float[] spectrumData;

    // ── アタック/デケイ速度 ──
    private const float ATTACK_SPEED = 15f;  // 上昇時の追従速度 (秒^-1)
    private const float DECAY_SPEED = 5f;    // 下降時の追従速度 (秒^-1, グラビティ)
    /// <summary>
    /// One smoothed 0-1 height per bar. It persists between frames, so the attack/decay filter has
    /// a previous value to move from.
    /// </summary>
    private float[] smoothedValues;

    // ── 内部データ ──
    private Image[] eqImages;
    private Sprite[] eqSprites;
    private AudioSource audioSource;
    /// <summary>
    /// Set only by CreateInParent, before Start runs. It decides whether Start builds its own
    /// canvas and whether the audio comes from BGMManager or the local audioSource.
    /// </summary>
    private bool isEmbedded; // パネル内に埋め込まれる場合はtrue

    // ── ボリューム表示 ──
    private Sprite[] digitSprites;     // 0-9 の数字スプライト
    private Sprite percentSprite;      // %スプライト
    private Image[] volDigitImages;    // 3桁分のImage
    private Image volPercentImage;     // %のImage
    /// <summary>
    /// -1 can never equal a clamped 0-100 volume, so the first UpdateVolumeDisplay always draws.
    /// </summary>
    private int lastDisplayedVol = -1; // 前回表示したボリューム値 (ダーティチェック)

    // ── コントロールボタン ──
    private const float BTN_PREV_X = 17f;
    private const float BTN_PLAY_X = 34f;
    private const float BTN_NEXT_X = 50f;
    private const float BTN_Y = 71f;

    private Image prevBtnImage, playBtnImage, pauseBtnImage1, pauseBtnImage2, nextBtnImage;
    private Sprite playSprite, pauseSprite;
    /// <summary>
    /// Remembers the last drawn play/pause state, so the buttons are only toggled when the state
    /// flips.
    /// </summary>
    private bool lastPlayingState;

    // ── トラックリスト表示 ──
    private const float TRACK_ANCHOR_X = 17f;  // list folder: (0,0) = (17,117)
    private const float TRACK_ANCHOR_Y = 117f;  // list folder: (0,0) = (17,117)
    private const float TRACK_NUM_X = 24f;     // Track numbers: anchor (24,29)
    private const float TRACK_NUM_Y = 29f;
    private const float SONG_NAME_X = 99f;     // Song names: anchor (99,29)
    private const float SONG_NAME_Y = 29f;
    /// <summary>
    /// Band i takes the peak of spectrum bins bandMinBin[i] through bandMaxBin[i], inclusive.
    /// Together the bands cover bins 1 to 70 contiguously with no overlap. Bin 0 is never read,
    /// bands 0-5 read one bin each, and later bands widen to six or eight bins.
    /// </summary>
    private static readonly int[] bandMinBin = new[]
    {
        1, 2, 3, 4, 5, 6, 7, 9, 11, 13, 16, 19, 23, 27, 32, 38, 44, 52, 60, 65
    };
    private static readonly int[] bandMaxBin = new[]
    {
        1, 2, 3, 4, 5, 6, 8, 10, 12, 15, 18, 22, 26, 31, 37, 43, 51, 59, 64, 70
    };
    /// <summary>
    /// Per-band gain applied before the 0.8 power curve. It rises from 50 for the lowest bands to
    /// 170 for band 19, so the wider, higher bands are amplified more.
    /// </summary>
    private static readonly float[] bandMultiplier = new[]
    {
        50f, 50f, 50f, 50f, 55f, 55f, 60f, 60f,
        65f, 70f, 75f, 80f, 85f, 90f, 100f, 110f,
        120f, 135f, 150f, 170f
    };

    // ── 元のトラック順 ──
    private static readonly string[] originalTrackOrder = new[]
    {
        "アップグレードセンター", "イントロな登場", "インフィニティー砂漠", "オープニング", "グロのお節介",
        "グロの気持ち", "ココの誓い", "この私は最強宇宙魔法美少女！", "シマの怒り", "ダイチの笑顔",
        "チワワ宇宙ダンス", "ムンクのルーチン", "レトロなショッピング", "レトロな気持ち", "レトロな宇宙船",
        "レトロな朝", "登場！インフィニティータコキング", "登場！タコキング", "砂漠のオアシス",
        "森の中のインフィニティーダンス", "蛾の魅惑1", "蛾の魅惑2", "宇宙は今日も平和", "宇宙天気晴れ！",
        "真夜中のたこ焼き", "最強！無敵！必殺！宇宙魔法美少女"
    };

    /// <summary>
    /// Both Images are created hidden by CreateTrackDisplay. SetTrackSprite gives them sprites and
    /// anchors once a track is known.
    /// </summary>
    private Image trackNumImage, songNameImage;
    /// <summary>
    /// Holds the file name without extension. Starting at "" means no track path and the first
    /// empty path look unchanged, so nothing is rebuilt until a real track appears.
    /// </summary>
    private string lastDisplayedClip = "";
    /// <summary>
    /// Maps a song name to its 1-based track number among the owned tracks. It is rebuilt whenever
    /// the displayed track changes.
    /// </summary>
    private Dictionary<string, int> ownedTrackNumbers;

    // ── Play/Pause グループ ──
    private RectTransform pauseGroupRT;

    /// <summary>
    /// Creates a child object stretched over the parent, then adds this component to it. Setting
    /// isEmbedded right after AddComponent still comes before Start, so Start takes the embedded
    /// path.
    /// </summary>
    public static FlopCDPlayerDisplay CreateInParent(RectTransform parent)
    {
        GameObject playerObj = new GameObject("FlopCDPlayer");
        playerObj.transform.SetParent(parent, false);

        RectTransform rt = playerObj.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        FlopCDPlayerDisplay fp = playerObj.AddComponent<FlopCDPlayerDisplay>();
        fp.isEmbedded = true;

        return fp;
    }

    // ================================================================
    // Start: 初期化
    // ================================================================

    void Start()
    {
        // In embedded mode the parent's rect may not be laid out yet, so sizing and building are
        // deferred to a coroutine.
        if (isEmbedded)
        {
            StartCoroutine(InitEmbedded());
        }
        else
        {
            // ── 単体テスト用モード（自前Canvasを持つ） ──
            Canvas canvas = gameObject.AddComponent<Canvas>();
            // Sorting order 50 draws this overlay above canvases with a lower order.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 50;

            CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);

            GameObject panel = new GameObject("PlayerPanel");
            panel.transform.SetParent(transform, false);
            RectTransform panelRT = panel.AddComponent<RectTransform>();

            // At 3x the panel is 768x240 reference pixels, centred on a 1920x1080 reference
            // screen.
            float panelScale = 3.0f;
            float panelW = PLAYER_W * panelScale;
            float panelH = PLAYER_H * panelScale;

            panelRT.anchorMin = new Vector2(0.5f, 0.5f);
            panelRT.anchorMax = new Vector2(0.5f, 0.5f);
            panelRT.sizeDelta = new Vector2(panelW, panelH);
            panelRT.anchoredPosition = Vector2.zero;

            BuildUI(panelRT);

            // スタンドアロン版はスタンドアロン側でオーディオを再生する
            AudioClip clip = Resources.Load<AudioClip>("Sounds/BGM/260115-01");
            // Falls back to a second clip path. If neither loads, no AudioSource is created, and
            // the EQ and buttons see a null source and treat it as not playing.
            if (clip == null)
            {
                clip = Resources.Load<AudioClip>("Sounds/BGM2/オープニング");
            }
            if (clip != null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.clip = clip;
                audioSource.loop = true;
                audioSource.volume = 0.5f;
                audioSource.Play();
            }
        }
    }

    // ================================================================
    // InitEmbedded: フレーム後にサイズ確定して再ビルド
    // ================================================================

    System.Collections.IEnumerator InitEmbedded()
    {
        // 1 フレーム待ち、親のサイズを確定させる
        yield return null;

        // 再レイアウトを強制
        Canvas.ForceUpdateCanvases();

        // The component assumes it sits under a RectTransform parent, as CreateInParent arranges.
        RectTransform rt = GetComponent<RectTransform>();
        RectTransform parentRT = transform.parent as RectTransform;

        float parentH = parentRT.rect.height;
        float parentW = parentRT.rect.width;

        // 256:80 のアスペクト比を維持しつつ、親枠の大きさに収める
        float h = parentH;
        // Fits 256:80 by height first. A 800x200 parent gives h=200, w=640, which fits. A 400x200
        // parent gives w=640 > 400, so the width is used instead: w=400, h=125.
        float w = h * (PLAYER_W / PLAYER_H);

        // もし幅が枠からはみ出すなら、幅基準で計算
        if (w > parentW)
        {
            w = parentW;
            h = w / (PLAYER_W / PLAYER_H);
        }

        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = Vector2.zero;

        // Changing anchors from stretch to centred and setting sizeDelta replaces the full-parent
        // size that CreateInParent set.
        Debug.Log($"[FlopCDPlayer] InitEmbedded: parent=({parentW},{parentH}), target=({w},{h})");

        BuildUI(rt);
    }

    // ================================================================
    // BuildUI: 方形EQバーアニメーション版
    // ================================================================

    void BuildUI(RectTransform container)
    {
        // 背景
        RectTransform bgRT = LoadPlayerSprite(container);

        // EQ sprites must be loaded before the bars are created, because every bar starts on
        // eqSprites[0].
        LoadEQSprites();

        if (eqSprites == null || eqSprites.Length == 0)
        {
            Debug.LogError("[FlopCDPlayerDisplay] EQ sprites not found!");
            return;
        }

        // 配列初期化
        spectrumData = new float[SPECTRUM_SIZE];
        smoothedValues = new float[EQ_COUNT];
        eqImages = new Image[EQ_COUNT];

        // The vertical centre of the EQ boxes: 41 + 20/2 = 51px from the top.
        float centerFromTop = EQ_Y_FROM_TOP + BOX_H_PX / 2; // 51

        for (int i = 0; i < EQ_COUNT; i++)
        {
            GameObject barObj = new GameObject($"EQ_{i}");
            barObj.transform.SetParent(container, false);

            Image img = barObj.AddComponent<Image>();
            img.sprite = eqSprites[0];
            img.raycastTarget = false;
            img.preserveAspect = false;

            RectTransform rt = barObj.GetComponent<RectTransform>();
            // Bar 0 centres at (13 + 5)/256 = 0.0703. Vertically every bar centres at 1 - 51/80 =
            // 0.3625 and spans 20/80 = 0.25, so from 0.2375 to 0.4875.
            float cx = (EQ_X_FROM_LEFT + i * STEP_PX + BOX_W_PX / 2) / PLAYER_W;
            float cy = 1f - centerFromTop / PLAYER_H;
            float sw = BOX_W_PX / PLAYER_W;
            float sh = BOX_H_PX / PLAYER_H;

            // Anchors alone set the box and the offsets are zero. Each bar is therefore always
            // exactly its pixel box scaled to the container, and the sprite stretches to fill it
            // because preserveAspect is off.
            rt.anchorMin = new Vector2(cx - sw / 2, cy - sh / 2);
            rt.anchorMax = new Vector2(cx + sw / 2, cy + sh / 2);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            eqImages[i] = img;
        }

        // ── プレイリスト表示ラベル ──
        if (bgRT != null)
        {
            // Everything below is parented to the background rect. If the background sprite fails
            // to load, only the EQ bars exist, and the volume, button and track fields stay null,
            // so their update methods return early.
            CreatePlaylistLabel(bgRT);
            CreateNowPlayingLabel(bgRT);

            // スピーカー/ボリュームアイコン
            CreateSpriteIcon(bgRT, "Audio 13-9_0", 82f, BTN_Y);
            CreateSpriteIcon(bgRT, "VOL21-9_0", 100f, BTN_Y);
            CreateVolumeDisplay(bgRT);

            // ── コントロールボタン ──
            CreatePlaybackButtons(bgRT);

            // ── トラックリスト表示 ──
            CreateTrackDisplay(bgRT);
        }
    }

    /// <summary>
    /// Loads every sprite in the asset folder on each call and takes the first whose name matches
    /// exactly. The sprite's own pixel size becomes its size in the 256x80 space, centred on (cx,
    /// cy).
    /// </summary>
    void CreateSpriteIcon(RectTransform parent, string spriteName, float cx, float cy)
    {
        // ── ファイル読み込み ──
        Sprite[] allSprites = Resources.LoadAll<Sprite>("ShootingTextures/MusicPlayer/Flop-CD Player Asset");
        Sprite icon = null;
        foreach (var s in allSprites)
            if (s.name == spriteName) { icon = s; break; }

        if (icon == null) { Debug.LogWarning($"[FlopCDPlayer] Sprite '{spriteName}' not found"); return; }

        float iconW = icon.rect.width;
        float iconH  = icon.rect.height;

        // ── アンカー計算 ──
        float cx1 = (cx - iconW / 2) / PLAYER_W;
        float cx2 = (cx + iconW / 2) / PLAYER_W;
        // Because y is flipped, cy1 derived from the upper pixel edge is the larger anchor value
        // and becomes anchorMax.y, while cy2 becomes anchorMin.y.
        float cy1 = 1f - (cy - iconH / 2) / PLAYER_H;
        float cy2 = 1f - (cy + iconH / 2) / PLAYER_H;

        // ── オブジェクト生成（親の下に直接配置） ──
        GameObject sprObj = new GameObject(spriteName);
        sprObj.transform.SetParent(parent, false);
        Image img = sprObj.AddComponent<Image>();
        img.sprite = icon;
        img.raycastTarget = false;
        img.preserveAspect = true;

        var rt = sprObj.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(cx1, cy2);
        rt.anchorMax = new Vector2(cx2, cy1);
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    // ================================================================
    // CreateVolumeDisplay: ボリューム表示UIを構築
    // ================================================================

    void CreateVolumeDisplay(RectTransform parent)
    {
        // ── 数字・%スプライトを明示的に読み込み ──
        Sprite[] allSprites = Resources.LoadAll<Sprite>("ShootingTextures/MusicPlayer/Flop-CD Player Asset");
        // Digit d is the sprite whose name ends in _d, and the percent sign is matched by its own
        // name. Digits that are absent stay null in the array.
        digitSprites = new Sprite[10];
        for (int j = 0; j < allSprites.Length; j++)
        {
            for (int d = 0; d < 10; d++)
                if (allSprites[j].name == $"No 6-9_{d}") digitSprites[d] = allSprites[j];
            if (allSprites[j].name == "% 9-9_0") percentSprite = allSprites[j];
        }

        // Only digit 0 is checked. If it is absent the method returns before volDigitImages is
        // assigned, which disables UpdateVolumeDisplay entirely.
        if (digitSprites[0] == null)
        {
            Debug.LogWarning("[FlopCDPlayer] Digit sprites not found");
            return;
        }

        // ── 3桁分のImageを作成 ──
        volDigitImages = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject digObj = new GameObject($"VolDigit_{i}");
            digObj.transform.SetParent(parent, false);
            Image img = digObj.AddComponent<Image>();
            img.sprite = digitSprites[0]; // 初期値は "0"
            img.raycastTarget = false;
            img.preserveAspect = true;
            // The digits stay hidden until UpdateVolumeDisplay decides which of the three slots
            // are in use.
            digObj.SetActive(false); // 初期は非表示

            RectTransform rt = digObj.GetComponent<RectTransform>();
            // アイコンと同じ y=71 中心、高さ 9px
            float digH = 9f;
            // A 9px-tall row centred on y=71 spans 66.5 to 75.5px, giving anchors 0.16875 (top)
            // and 0.05625 (bottom). The x anchors stay at 0 until UpdateVolumeDisplay sets them
            // per digit.
            float digTop = 1f - (BTN_Y - digH / 2) / PLAYER_H;
            float digBot = 1f - (BTN_Y + digH / 2) / PLAYER_H;
            rt.anchorMin = new Vector2(0, digBot);
            rt.anchorMax = new Vector2(0, digTop);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            volDigitImages[i] = img;
        }

        // ── %記号 ──
        if (percentSprite != null)
        {
            GameObject pctObj = new GameObject("VolPercent");
            pctObj.transform.SetParent(parent, false);
            volPercentImage = pctObj.AddComponent<Image>();
            volPercentImage.sprite = percentSprite;
            volPercentImage.raycastTarget = false;
            volPercentImage.preserveAspect = true;
            pctObj.SetActive(false); // 初期は非表示

            RectTransform rt = pctObj.GetComponent<RectTransform>();
            float pctH = 9f;
            float pctTop = 1f - (BTN_Y - pctH / 2) / PLAYER_H;
            float pctBot = 1f - (BTN_Y + pctH / 2) / PLAYER_H;
            rt.anchorMin = new Vector2(0, pctBot);
            rt.anchorMax = new Vector2(0, pctTop);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        // Resetting to -1 makes the next Update redraw even if the volume equals the last value
        // shown before a rebuild.
        lastDisplayedVol = -1; // 強制更新
    }

    // ================================================================
    // UpdateVolumeDisplay: ボリューム値を画像に反映
    // ================================================================

    void UpdateVolumeDisplay()
    {
        // Both arrays are null if the background or digit sprites failed to load.
        if (volDigitImages == null || digitSprites == null) return;

        // ── BGM ボリュームを取得 (0-100) ──
        int vol = 0;
        // Without a BGMManager the display shows 0%. A volume of 0.504 rounds to 50.
        if (BGMManager.Instance != null)
            vol = Mathf.RoundToInt(BGMManager.Instance.GetBGMVolume() * 100f);

        vol = Mathf.Clamp(vol, 0, 100);

        // ── ダーティチェック: 値が変わっていなければスキップ ──
        if (vol == lastDisplayedVol) return;
        lastDisplayedVol = vol;

        // ── 文字列化して各桁の画像を更新 ──
        string volStr = vol.ToString(); // 例: "0", "50", "100"

        // 右寄せ: 3桁の空きスロットに右詰めで割り当て
        // 例: "0" → [_, _, "0"], "50" → [_, "5", "0"], "100" → ["1", "0", "0"]
        int padLen = 3 - volStr.Length;

        // Example with 50: padLen=1. Slot 0 gets charIdx -1 and is hidden. Slot 1 shows '5' at
        // x=126-132 and slot 2 shows '0' at x=133-139. The digits are left-aligned at x=126 while
        // the slots are filled from the right.
        for (int i = 0; i < 3; i++)
        {
            int charIdx = i - padLen; // -1 なら空白
            if (charIdx >= 0 && charIdx < volStr.Length)
            {
                // Subtracting '0' turns the character into 0-9, which indexes digitSprites
                // directly.
                int digit = volStr[charIdx] - '0';
                volDigitImages[i].sprite = digitSprites[digit];
                volDigitImages[i].gameObject.SetActive(true);

                // 桁の位置: x=126 から 7px 間隔、幅 6px
                float digX = 126f + charIdx * 7f;
                var rt = volDigitImages[i].GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(digX / PLAYER_W, rt.anchorMin.y);
                rt.anchorMax = new Vector2((digX + 6f) / PLAYER_W, rt.anchorMax.y);
            }
            else
            {
                volDigitImages[i].gameObject.SetActive(false); // 空白スロット
            }
        }

        // %の位置: 最後の桁の右隣
        if (volPercentImage != null)
        {
            var pctRT = volPercentImage.GetComponent<RectTransform>();
            // Placed right after the last used digit: 126 + 2*7 = 140 for "50", spanning
            // 140-149px. For "100" it starts at 147.
            float pctX = 126f + volStr.Length * 7f;
            pctRT.anchorMin = new Vector2(pctX / PLAYER_W, pctRT.anchorMin.y);
            pctRT.anchorMax = new Vector2((pctX + 9f) / PLAYER_W, pctRT.anchorMax.y);

            volPercentImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Adds a cyan bold Text title in the 15-125px by 5.5-16.5px band at the top of the frame,
    /// squeezed horizontally.
    /// </summary>
    void CreatePlaylistLabel(RectTransform container)
    {
        // プレイリストラベルの位置: (15, 5.5) ～ (125, 16.5)
        float ax = 15f / PLAYER_W;
        float ax2 = 125f / PLAYER_W;
        float ay2 = 1f - 5.5f / PLAYER_H;   // 0.93125
        float ay1 = 1f - 16.5f / PLAYER_H;  // 0.79375

        // プレイリストラベル
        GameObject plLabel = new GameObject("PlaylistLabel");
        plLabel.transform.SetParent(container, false);
        Text plText = plLabel.AddComponent<Text>();
        plText.text = "CYVINOR  PLAYLIST";
        plText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        // Best fit shrinks the text from 300 down to as little as 1 until it fits the 11px-tall
        // box at the current scale, so the large start size only sets the upper limit.
        plText.fontSize = 300;
        plText.fontStyle = FontStyle.Bold;
        plText.alignment = TextAnchor.MiddleCenter;
        plText.horizontalOverflow = HorizontalWrapMode.Wrap;
        plText.verticalOverflow = VerticalWrapMode.Truncate;
        plText.resizeTextForBestFit = true;
        plText.resizeTextMinSize = 1;
        plText.resizeTextMaxSize = 300;
        plText.color = new Color(0f, 1f, 1f, 1f); // シアン #00FFFF
        plText.raycastTarget = false;

        // 横方向に 75% でレンダリング
        plLabel.transform.localScale = new Vector3(0.75f, 1f, 1f);

        // The 75% x scale acts around the default centre pivot, so the text narrows toward the
        // middle of its box rather than toward the left edge.
        RectTransform plRT = plLabel.GetComponent<RectTransform>();
        plRT.anchorMin = new Vector2(ax, ay1);
        plRT.anchorMax = new Vector2(ax2, ay2);
        plRT.offsetMin = Vector2.zero;
        plRT.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Builds Prev and Next from one sprite, a Play button, and a two-sprite Pause group in the
    /// same slot. Only one of Play or the Pause group is visible at a time. If any of the three
    /// sprites is missing, no buttons are created and UpdatePlaybackButtons returns early.
    /// </summary>
    void CreatePlaybackButtons(RectTransform parent)
    {
        // ── スプライト読み込み ──
        Sprite[] allSprites = Resources.LoadAll<Sprite>("ShootingTextures/MusicPlayer/Flop-CD Player Asset");
        Sprite prevSprite = null;
        playSprite = null;
        pauseSprite = null;

        foreach (var s in allSprites)
        {
            // Prev and Next share this sprite. Prev is made by mirroring it.
            if (s.name == "R 13-9_0") prevSprite = s; // Prev / Next
            else if (s.name == "S 13-9_0") playSprite = s; // Play
            else if (s.name == "S 13-9_1") pauseSprite = s; // Pause
        }

        if (prevSprite == null || playSprite == null || pauseSprite == null)
        {
            Debug.LogWarning("[FlopCDPlayer] Playback button sprites not found");
            return;
        }

        float prevW = prevSprite.rect.width;
        float prevH = prevSprite.rect.height;

        // Prev ボタン (左 ⏮ ボタン、水平反転)
        prevBtnImage = CreateButtonImage(parent, "BtnPrev", prevSprite, BTN_PREV_X, BTN_Y, prevW, prevH);
        RectTransform prevRT = prevBtnImage.GetComponent<RectTransform>();
        // A -1 x scale mirrors around the centre pivot, so the button flips in place without
        // moving off its 17px centre.
        prevRT.localScale = new Vector3(-1f, 1f, 1f); // 水平反転
        AddButtonBehavior(prevBtnImage.gameObject, OnPrevClick);

        // Next ボタン (右 ⏭ ボタン)
        nextBtnImage = CreateButtonImage(parent, "BtnNext", prevSprite, BTN_NEXT_X, BTN_Y, prevW, prevH);
        AddButtonBehavior(nextBtnImage.gameObject, OnNextClick);

        // Play ボタン
        float plW = playSprite.rect.width;
        float plH = playSprite.rect.height;
        playBtnImage = CreateButtonImage(parent, "BtnPlay", playSprite, BTN_PLAY_X, BTN_Y, plW, plH);
        AddButtonBehavior(playBtnImage.gameObject, OnPlayPauseClick);

        // ── Pause グループ (二重 ⏸ ボタン) ──
        float p12W = pauseSprite.rect.width;
        float p12H = pauseSprite.rect.height;
        float p12Overlap = -1f;                       // 重なる px 数
        // The two pause sprites overlap by 1px. With a 5px-wide sprite the group is 9px wide, gX =
        // 34 - 4.5 = 29.5, and the centres fall at 32 and 36.
        float pauseGroupW = p12W * 2 + p12Overlap;   // 二つの ⏸ を合わせた幅
        float gX = BTN_PLAY_X - pauseGroupW / 2;     // グループ左端
        float pause1CX = gX + p12W / 2;              // ⏸ 1 センタ x
        float pause2CX = gX + pauseGroupW - p12W / 2; // ⏸ 2 センタ x
        // グループの当たり判定を左右に 2px、上下に 1px 広げる
        float pGrpLeft = (BTN_PLAY_X - pauseGroupW / 2 - 2f) / PLAYER_W;
        float pGrpRight = (BTN_PLAY_X + pauseGroupW / 2 + 2f) / PLAYER_W;
        float pGrpTop = 1f - (BTN_Y - p12H / 2 - 1f) / PLAYER_H;
        float pGrpBot = 1f - (BTN_Y + p12H / 2 + 1f) / PLAYER_H;

        // Pause グループの当たり判定 (透明)
        GameObject pGrpObj = new GameObject("BtnPauseGroup");
        pGrpObj.transform.SetParent(parent, false);
        RectTransform pGrpRT = pGrpObj.AddComponent<RectTransform>();
        pGrpRT.anchorMin = new Vector2(pGrpLeft, pGrpBot);
        pGrpRT.anchorMax = new Vector2(pGrpRight, pGrpTop);
        pGrpRT.offsetMin = pGrpRT.offsetMax = Vector2.zero;
        Image pGrpBg = pGrpObj.AddComponent<Image>();
        // A fully transparent Image is still a raycast target, which gives the otherwise invisible
        // group its click area.
        pGrpBg.color = new Color(0, 0, 0, 0);
        pGrpBg.raycastTarget = true;
        AddButtonBehavior(pGrpObj, OnPlayPauseClick);
        pauseGroupRT = pGrpRT;

        pauseBtnImage1 = CreateButtonImage(parent, "BtnPause1", pauseSprite,
            pause1CX, BTN_Y, p12W, p12H);
        // With raycasts off on both pause sprites, clicks fall through to the group rect behind
        // them, whose Button toggles playback.
        pauseBtnImage1.raycastTarget = false; // pause グループの子として親クリックに含める
        pauseBtnImage1.transform.SetParent(pGrpObj.transform, true);
        pauseBtnImage2 = CreateButtonImage(parent, "BtnPause2", pauseSprite,
            pause2CX, BTN_Y, p12W, p12H);
        pauseBtnImage2.raycastTarget = false;
        pauseBtnImage2.transform.SetParent(pGrpObj.transform, true);

        // The pause group starts visible and Play hidden, matching lastPlayingState = true. If
        // playback is actually stopped, the first UpdatePlaybackButtons sees the change and swaps
        // them.
        playBtnImage.gameObject.SetActive(false); // 初期は再生状態
        lastPlayingState = true;
    }

    /// <summary>
    /// Positions an Image by its centre and pixel size in player space. With preserveAspect off,
    /// the sprite stretches to exactly w x h there.
    /// </summary>
    Image CreateButtonImage(RectTransform parent, string name, Sprite sprite, float cx, float cy, float w, float h)
    {
        float cx1 = (cx - w / 2) / PLAYER_W;
        float cx2 = (cx + w / 2) / PLAYER_W;
        float cy1 = 1f - (cy - h / 2) / PLAYER_H;
        float cy2 = 1f - (cy + h / 2) / PLAYER_H;

        GameObject btnObj = new GameObject(name);
        btnObj.transform.SetParent(parent, false);
        Image img = btnObj.AddComponent<Image>();
        img.sprite = sprite;
        img.raycastTarget = true;
        img.preserveAspect = false;

        RectTransform rt = btnObj.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(cx1, cy2);
        rt.anchorMax = new Vector2(cx2, cy1);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        return img;
    }

    void AddButtonBehavior(GameObject obj, UnityEngine.Events.UnityAction onClick)
    {
        var btn = obj.AddComponent<Button>();
        // With transition None the Button never tints or swaps the Image; it only relays clicks to
        // onClick.
        btn.transition = Selectable.Transition.None; // ボタンの状態遷移による画像切替を無効化
        btn.onClick.AddListener(onClick);
        obj.AddComponent<BtnScaleEffect>();
    }

    void OnPrevClick()
    {
        if (BGMManager.Instance == null) return;

        var playlist = BGMManager.Instance.GetOwnedBattleTracks();
        if (playlist.Length == 0) return;

        // IndexOf returns -1 when the current path is not in the owned list. It is taken as index
        // 0, so Prev wraps to the last track, as Next goes to index 0.
        string currentClip = BGMManager.Instance.BattleBGMPath;
        int currentIndex = Array.IndexOf(playlist, currentClip);
        if (currentIndex < 0) currentIndex = 0;

        // Stepping back wraps around. With 5 owned tracks, index 0 gives (0 - 1 + 5) % 5 = 4, the
        // last track.
        currentIndex = (currentIndex - 1 + playlist.Length) % playlist.Length;
        BGMManager.Instance.PlayBattleTrackNow(playlist[currentIndex]);
    }

    void OnNextClick()
    {
        if (BGMManager.Instance == null) return;

        var playlist = BGMManager.Instance.GetOwnedBattleTracks();
        if (playlist.Length == 0) return;

        string currentClip = BGMManager.Instance.BattleBGMPath;
        int currentIndex = Array.IndexOf(playlist, currentClip);

        // An unknown current track gives IndexOf = -1 and so index 0. With 5 tracks, index 4 wraps
        // to 0.
        currentIndex = (currentIndex + 1) % playlist.Length;
        BGMManager.Instance.PlayBattleTrackNow(playlist[currentIndex]);
    }

    /// <summary>
    /// Pause and UnPause keep the playback position, so toggling resumes where the track stopped.
    /// Embedded mode acts on BGMManager's source, and standalone mode acts on the clip this
    /// component started.
    /// </summary>
    void OnPlayPauseClick()
    {
        AudioSource src = audioSource;
        if (isEmbedded && BGMManager.Instance != null)
        {
            src = BGMManager.Instance.GetAudioSource();
        }
        if (src == null) return;

        if (src.isPlaying)
        {
            src.Pause();
        }
        else
        {
            src.UnPause();
        }
    }

    void UpdatePlaybackButtons()
    {
        if (playBtnImage == null || pauseBtnImage1 == null) return;

        AudioSource src = audioSource;
        if (isEmbedded && BGMManager.Instance != null)
        {
            src = BGMManager.Instance.GetAudioSource();
        }

        bool isPlaying = src != null && src.isPlaying;
        // Returns early unless the state changed. A null source counts as not playing.
        if (isPlaying == lastPlayingState) return;
        lastPlayingState = isPlaying;

        playBtnImage.gameObject.SetActive(!isPlaying);
        pauseBtnImage1.gameObject.SetActive(isPlaying);
        pauseBtnImage2.gameObject.SetActive(isPlaying);
        // The pause sprites are children of the group, so hiding the group also removes its click
        // area while Play is shown.
        if (pauseGroupRT != null) pauseGroupRT.gameObject.SetActive(isPlaying);
    }

    // ================================================================
    // CreateNowPlayingLabel: NOW PLAYING ラベルを構築
    // ================================================================

    void CreateNowPlayingLabel(RectTransform container)
    {
        // NOW PLAYING ラベルの位置: (190, 5.5) ～ (250, 16.5)
        float nax = 190f / PLAYER_W;
        // Occupies 190-250px across, in the same 5.5-16.5px band as the playlist title. It is
        // left-aligned, so after the 0.75 squeeze it still starts near its left anchor.
        float nax2 = 250f / PLAYER_W;

        // 上下はプレイリストラベルと同じ
        float nay2 = 1f - 5.5f / PLAYER_H;   // 0.93125
        float nay1 = 1f - 16.5f / PLAYER_H;  // 0.79375

        // NOW PLAYING ラベル
        GameObject npLabel = new GameObject("NowPlayingLabel");
        npLabel.transform.SetParent(container, false);
        Text npText = npLabel.AddComponent<Text>();
        npText.text = "NOW PLAYING";
        npText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        npText.fontSize = 300;  // BestFit でリサイズ
        npText.fontStyle = FontStyle.Bold;
        npText.alignment = TextAnchor.MiddleLeft;
        npText.horizontalOverflow = HorizontalWrapMode.Wrap;
        npText.verticalOverflow = VerticalWrapMode.Truncate;
        npText.resizeTextForBestFit = true;
        npText.resizeTextMinSize = 1;
        npText.resizeTextMaxSize = 300;
        npText.color = new Color(253f / 255f, 109f / 255f, 21f / 255f, 1f); // 橙 #FD6D15
        npText.raycastTarget = false;

        // 横方向に 75% でレンダリング
        npLabel.transform.localScale = new Vector3(0.75f, 1f, 1f);

        RectTransform npRT = npLabel.GetComponent<RectTransform>();
        npRT.anchorMin = new Vector2(nax, nay1);
        npRT.anchorMax = new Vector2(nax2, nay2);
        npRT.offsetMin = Vector2.zero;
        npRT.offsetMax = Vector2.zero;
    }

    // ================================================================
    // CreateTrackDisplay: トラックリスト表示UIを構築
    // ================================================================

    void CreateTrackDisplay(RectTransform parent)
    {
        // ── 所有トラック＆トラック番号対応テーブルを構築 ──
        BuildOwnedTrackNumbers();

        // ── トラック番号表示 Image ──
        GameObject numObj = new GameObject("TrackNum");
        numObj.transform.SetParent(parent, false);
        trackNumImage = numObj.AddComponent<Image>();
        trackNumImage.raycastTarget = false;
        // Both images start hidden and get sprites and anchors only from SetTrackSprite, once
        // UpdateTrackDisplay finds a known owned track.
        numObj.SetActive(false); // 初期は非表示（曲選択後に表示）

        RectTransform numRT = numObj.GetComponent<RectTransform>();
        // アンカーは SetTrackSprite で設定する
        numRT.anchorMin = numRT.anchorMax = Vector2.zero;
        numRT.offsetMin = numRT.offsetMax = Vector2.zero;

        // ── 曲名表示 Image ──
        GameObject nameObj = new GameObject("SongName");
        nameObj.transform.SetParent(parent, false);
        songNameImage = nameObj.AddComponent<Image>();
        songNameImage.raycastTarget = false;
        nameObj.SetActive(false);

        RectTransform nameRT = nameObj.GetComponent<RectTransform>();
        // アンカーは SetTrackSprite で設定する
        nameRT.anchorMin = nameRT.anchorMax = Vector2.zero;
        nameRT.offsetMin = nameRT.offsetMax = Vector2.zero;

        // Clearing this sends the next UpdateTrackDisplay through the change path if a track is
        // already playing.
        lastDisplayedClip = "";
    }

    // ================================================================
    // BuildOwnedTrackNumbers: 所有トラックのトラック番号テーブルを構築
    // ================================================================

    void BuildOwnedTrackNumbers()
    {
        // The map is always replaced by a new empty one first, so with no BGMManager, or no owned
        // paths, every lookup misses and the track images stay hidden.
        ownedTrackNumbers = new Dictionary<string, int>();

        // Numbering follows the order of originalTrackOrder, not the order of the owned list. If
        // only the 3rd, 5th and 10th names are owned, they become tracks 1, 2 and 3.
        if (BGMManager.Instance == null) return;

        string[] ownedPaths = BGMManager.Instance.GetOwnedBattleTracks();

        // 名前配列から所有トラックを抽出
        List<string> ownedNames = new List<string>();
        foreach (string name in originalTrackOrder)
        {
            foreach (string path in ownedPaths)
            {
                // Takes the text after the last '/'; a path with no '/' gives LastIndexOf -1 and
                // so the whole string. It must equal the name exactly, and the break stops a name
                // from being added twice when several paths share it.
                string pathFileName = path.Substring(path.LastIndexOf('/') + 1);
                if (pathFileName == name)
                {
                    ownedNames.Add(name);
                    break;
                }
            }
        }

        // Track 01 始まりで番号を振る
        for (int i = 0; i < ownedNames.Count; i++)
        {
            // Track numbers are contiguous from 1 up to the number of owned names that appear in
            // originalTrackOrder.
            ownedTrackNumbers[ownedNames[i]] = i + 1;
        }
    }

    // ================================================================
    // UpdateTrackDisplay: トラック表示画像を更新
    // ================================================================

    void UpdateTrackDisplay()
    {
        // Null when the background failed to load, because CreateTrackDisplay never ran.
        if (trackNumImage == null || songNameImage == null) return;
        if (BGMManager.Instance == null) return;

        // A null path becomes "", and GetFileNameWithoutExtension then yields "", which the empty
        // check below hides.
        string currentClip = BGMManager.Instance.BattleBGMPath ?? "";
        string fileName = System.IO.Path.GetFileNameWithoutExtension(currentClip);

        if (fileName == lastDisplayedClip) return;
        lastDisplayedClip = fileName;

        // 曲が変わったときだけ所有トラックテーブルを再構築
        BuildOwnedTrackNumbers();

        // Hides both images for no track, or for a track not in the owned table, such as one
        // missing from originalTrackOrder.
        if (string.IsNullOrEmpty(fileName) || ownedTrackNumbers == null || !ownedTrackNumbers.ContainsKey(fileName))
        {
            trackNumImage.gameObject.SetActive(false);
            songNameImage.gameObject.SetActive(false);
            return;
        }

        int trackNum = ownedTrackNumbers[fileName];

        // トラック番号画像
        string numPath = string.Format("ShootingTextures/MusicPlayer/list/Track {0:D2}", trackNum);
        SetTrackSprite(trackNumImage, numPath, TRACK_NUM_X, TRACK_NUM_Y);

        // 曲名画像
        string namePath = "ShootingTextures/MusicPlayer/list/" + fileName;
        SetTrackSprite(songNameImage, namePath, SONG_NAME_X, SONG_NAME_Y);
    }

    /// <summary>
    /// Resources からスプライトを読み込んで Image に設定し、指定座標にアンカーを合わせる。
    /// </summary>
    void SetTrackSprite(Image img, string resourcePath, float targetX, float targetY)
    {
        // Loads a plain texture, not a sprite asset, so a Sprite is built from it below. A missing
        // texture hides only this one image.
        Texture2D tex = Resources.Load<Texture2D>(resourcePath);
        if (tex == null)
        {
            Debug.LogWarning("[FlopCDPlayer] Track texture not found: " + resourcePath);
            img.gameObject.SetActive(false);
            return;
        }

        float texW = tex.width;
        float texH = tex.height;

        // A new Sprite is created each time the track changes; the previous one, made here too, is
        // destroyed.
        if (img.sprite != null) Destroy(img.sprite);
        // The sprite covers the whole texture. Its pivot and 100 pixels-per-unit have no effect on
        // layout here, because the anchors below set the on-screen size.
        Sprite spr = Sprite.Create(tex, new Rect(0, 0, texW, texH), new Vector2(0.5f, 0.5f), 100f);
        img.sprite = spr;
        img.preserveAspect = false;

        float offsetX = targetX - TRACK_ANCHOR_X;  // 24 - 17 = 7 (track), 99 - 17 = 82 (song)
        float offsetY = targetY - TRACK_ANCHOR_Y;  // 29 - 117 = -88 (both)

        // The texture's pixels map 1:1 onto player pixels, so a texW-wide texture spans texW/256
        // of the width. With offsetY = -88 the top anchor is 1 + 88/80 = 2.1, which is above the
        // top edge of the 80px frame, and the image extends texH pixels down from there.
        float cx = offsetX / PLAYER_W;
        float cx2 = (offsetX + texW) / PLAYER_W;
        float cy = 1f - offsetY / PLAYER_H;
        float cy2 = 1f - (offsetY + texH) / PLAYER_H;

        RectTransform rt = img.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(cx, cy2);
        rt.anchorMax = new Vector2(cx2, cy);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        img.gameObject.SetActive(true);
    }

    // ================================================================
    // LoadPlayerSprite: 背景スプライト読み込み
    // ================================================================

    RectTransform LoadPlayerSprite(RectTransform container)
    {
        // Tries the base asset folder first and then the subfolder for the sprite named ..._0. If
        // neither has it, it takes the subfolder's first sprite, then a single sprite loaded at
        // that path. It returns null only if all of these fail.
        Sprite spr = null;
        string folder = "ShootingTextures/MusicPlayer/Flop-CD Player Asset/Flop-CD Player 2";

        // Load 1: same folder
        Sprite[] srcSprites = Resources.LoadAll<Sprite>("ShootingTextures/MusicPlayer/Flop-CD Player Asset");
        for (int i = 0; i < srcSprites.Length; i++)
        {
            if (srcSprites[i].name == "Flop-CD Player 1_0")
            {
                spr = srcSprites[i];
                break;
            }
        }

        // Load 2: original folder path
        if (spr == null)
        {
            Sprite[] allSprites = Resources.LoadAll<Sprite>(folder);
            for (int i = 0; i < allSprites.Length; i++)
            {
                if (allSprites[i].name == "Flop-CD Player 1_0")
                {
                    spr = allSprites[i];
                    break;
                }
            }
            // This fallback depends on the order LoadAll returns, so it is only a last resort when
            // the expected name is missing.
            if (spr == null && allSprites.Length > 0) spr = allSprites[0];
        }

        if (spr == null) spr = Resources.Load<Sprite>(folder);
        if (spr == null)
        {
            Debug.LogWarning("[FlopCDPlayer] Player sprite not found");
            return null;
        }

        GameObject bg = new GameObject("PlayerBG");
        bg.transform.SetParent(container, false);
        // Making the background the first sibling draws it behind every other child of the
        // container, including any added before it.
        bg.transform.SetAsFirstSibling();

        Image img = bg.AddComponent<Image>();
        img.sprite = spr;
        img.raycastTarget = false;
        img.preserveAspect = false;

        RectTransform rt = bg.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return rt;
    }

    // ================================================================
    // Update: EQアニメーション制御
    // ================================================================

    void Update()
    {
        // These stay null until BuildUI has run, so nothing updates during the embedded one-frame
        // wait or after a failed sprite load.
        if (eqImages == null || eqSprites == null) return;

        // ── ボリューム表示更新 ──
        UpdateVolumeDisplay();

        // ── トラック表示更新 ──
        UpdateTrackDisplay();

        // ── Play/Pauseボタン表示更新 ──
        UpdatePlaybackButtons();

        // ── 再生状態・音量の取得 ──
        AudioSource src = audioSource;
        // The source is looked up every frame, so a source swapped inside BGMManager is picked up
        // at once.
        if (isEmbedded && BGMManager.Instance != null)
        {
            src = BGMManager.Instance.GetAudioSource();
        }

        bool isPlaying = src != null && src.isPlaying;
        float vol = (src != null) ? src.volume : 0f;

        // 再生中はスペクトラムを取得
        if (isPlaying)
        {
            // Fills all 512 bins from channel 0 using a Blackman-Harris window. When playback is
            // stopped, the bars fall toward zero instead.
            src.GetSpectrumData(spectrumData, 0, FFTWindow.BlackmanHarris);
        }

        // Attack lerps by 15 * dt: at 60 fps that is 0.25 of the remaining gap per frame. Decay
        // falls at most 5 units per second, about 0.083 per frame, so a full bar empties in about
        // 0.2s. Values below 0.06 snap to 0 so bars settle fully.
        float deltaTime = Time.deltaTime;

        // The level is floor(value * 8) clamped to 0-7: 0.5 gives 4, 0.124 gives 0, and 1.0 gives
        // 8, clamped to 7.
        for (int i = 0; i < EQ_COUNT; i++)
        {
            float targetValue = 0f;

            // The volume guard keeps the division by vol below away from zero. A muted or stopped
            // source gives a target of 0.
            if (isPlaying && vol > 0.001f)
            {
                // バンドのビン範囲から最大振幅を取得（ピーク方式）
                int minBin = bandMinBin[i];
                // Example for band 0: a peak of 0.002 at volume 0.5 becomes 0.004, times 50 gives
                // 0.2, and 0.2^0.8 ≈ 0.276, which settles at level 2. Dividing by vol keeps the
                // bar height independent of the volume setting.
                int maxBin = Mathf.Min(bandMaxBin[i], SPECTRUM_SIZE - 1);
                float maxAmp = 0f;
                for (int b = minBin; b <= maxBin; b++)
                {
                    if (spectrumData[b] > maxAmp) maxAmp = spectrumData[b];
                }

                // ノイズフロア調整
                if (maxAmp < 0.0001f) maxAmp = 0f;

                // volume 補正
                maxAmp /= vol;

                // バンド倍率適用 + べき乗カーブ
                targetValue = Mathf.Pow(maxAmp * bandMultiplier[i], 0.8f);
            }

            // 値のクランプ
            targetValue = Mathf.Clamp01(targetValue);

            // アタック/デケイ フィルタリング
            if (targetValue > smoothedValues[i])
            {
                // アタック: 素早く上昇
                smoothedValues[i] = Mathf.Lerp(smoothedValues[i], targetValue, ATTACK_SPEED * deltaTime);
            }
            else
            {
                // デケイ: ゆっくり下降
                smoothedValues[i] = Mathf.MoveTowards(smoothedValues[i], targetValue, DECAY_SPEED * deltaTime);
            }

            // 微小値をゼロスナップ
            if (smoothedValues[i] < 0.06f) smoothedValues[i] = 0f;

            // レベル算出 (0～7 に量子化)
            // 0.5f (四捨五入) ではなく、8 段階に対して適切に区切る
            int level = Mathf.Clamp(Mathf.FloorToInt(smoothedValues[i] * EQ_LEVELS), 0, EQ_LEVELS - 1);

            // スプライト差し替え
            eqImages[i].sprite = eqSprites[level];
        }
    }

    // ================================================================
    // LoadEQSprites: EQスプライト読み込み
    // ================================================================

    void LoadEQSprites()
    {
        // Load all sprites from the "Normal" folder
        Sprite[] allSprites = Resources.LoadAll<Sprite>("ShootingTextures/MusicPlayer/Flop-CD Player Asset/EQ 10-20/Normal");

        // スプライトをnameから取得(名前が数値となっている想定)
        eqSprites = new Sprite[EQ_LEVELS];

        // Counts only sprites whose names matched n_0. It is used to choose a fallback, not to
        // check that all eight were found.
        int foundCount = 0;
        for (int i = 0; i < allSprites.Length; i++)
        {
            for (int n = 0; n < EQ_LEVELS; n++)
            {
                // The first matching level wins for each sprite. If two sprites share a name, the
                // later one overwrites eqSprites[n] and is counted again.
                if (allSprites[i].name == $"{n}_0")  // 0_0, 1_0, ..., 7_0
                {
                    eqSprites[n] = allSprites[i];
                    foundCount++;
                    break;
                }
            }
        }

        // ── スプライトが見つからない場合は最初の8個を使用 ──
        if (foundCount == 0 && allSprites.Length >= EQ_LEVELS)
        {
            // With no name matches but at least eight sprites, levels 0-7 take the first eight in
            // LoadAll order.
            for (int i = 0; i < EQ_LEVELS; i++)
            {
                eqSprites[i] = allSprites[i];
            }
            foundCount = EQ_LEVELS;
        }
        else if (foundCount == 0 && allSprites.Length > 0)
        {
            // それでも見つからなければ全スプライトを使用 (the last one also serves the higher levels)
            for (int i = 0; i < EQ_LEVELS; i++)
                eqSprites[i] = allSprites[Mathf.Min(i, allSprites.Length - 1)];
            // With fewer than eight sprites, the last one fills the upper levels: 3 sprites give
            // levels [0,1,2,2,2,2,2,2]. With no sprites at all, every entry stays null.
            foundCount = allSprites.Length;
        }

        // The count logged is a number of matches or fallbacks, not a number of distinct filled
        // levels.
        Debug.Log($"[FlopCDPlayerDisplay] Loaded {foundCount} EQ sprites");
    }
}
