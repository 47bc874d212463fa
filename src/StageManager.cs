/*
 * Runs a game session as a scene singleton. It builds four stage definitions and creates helper
 * systems over several frames. It then plays one chosen stage's waves until an enemy quota is
 * reached, spawns and configures that stage's boss, and afterwards loops for good in an infinity
 * mode with random waves and a boss every tenth wave. A master coroutine drives this order, while
 * flags such as bossSpawned, bossDefeatedFlag and deferredSystemsReady pass state between
 * coroutines and boss-defeat callbacks. Enemy spawning goes through EnemyManager, which this class
 * switches to stage control, and the quota is counted from that manager's own spawn total. A
 * test-mode loop replaces the whole flow when TestModeManager asks for it, and ResetStage restarts
 * everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StageManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; other components reach the stage flow and the accessors
    /// at the end of the class through it.
    /// </summary>
    public static StageManager Instance { get; private set; }
    /// <summary>
    /// Read by both Start and AllStagesRoutine; a value from 1 to the stage count makes the run
    /// play only that stage's boss sequence and then stop, with no clear banner and no infinity
    /// mode.
    /// </summary>
    private readonly int debugSkipToBoss = 0;   // 1~4: 해당 스테이지 보스, 0: 비활성
    /// <summary>
    /// Consulted only when SelectedStage is out of range; a value from 2 to the stage count starts
    /// that stage instead of stage 1 and also keeps Start from holding the black intro screen.
    /// </summary>
    private readonly int debugSkipToStage = 0;  // 2~4: 해당 스테이지부터, 0: 비활성

    /// <summary>
    /// Filled by DefineAllStages in Start so that index i holds stage number i + 1; infinity bosses
    /// also read it by slot.
    /// </summary>
    private List<StageData> allStages = new List<StageData>();
    [Header("Stage Settings")]
    public float initialDelay = 0f;

    [Header("Runtime Info")]
    [SerializeField] private int currentStageIndex = 0;
    /// <summary>
    /// Zero-based count of finished waves in the stage; it keeps rising past the wave list length
    /// and is wrapped with modulo when a wave is picked.
    /// </summary>
    [SerializeField] private int currentWaveIndex = 0;
    /// <summary>
    /// Sum of enemies EnemyManager reported spawning for formations started here; compared with
    /// enemiesToSpawnBoss to decide when the boss comes.
    /// </summary>
    [SerializeField] private int totalEnemiesSpawned = 0;
    [SerializeField] private bool stageActive = false;
    /// <summary>
    /// Guards SpawnBossSequence against running twice and ends the stage wave loop; RunInfinityMode
    /// clears it again.
    /// </summary>
    [SerializeField] private bool bossSpawned = false;
    [SerializeField] private bool stageComplete = false;
    [SerializeField] private bool infinityMode = false;
    /// <summary>
    /// Incremented once per infinity wave; every tenth value triggers an infinity boss.
    /// </summary>
    [SerializeField] private int infinityWaveCount = 0;
    [SerializeField] private int infinityBossCount = 0;
    // Infinity 보스 순환: 누적 노드 인덱스
    [SerializeField] private int infinityCycleIndex = 0;
    [SerializeField] private int infinityCycleCount = 0; // 순환 횟수 (HP 배율용)

    /// <summary>
    /// Handle to the running AllStagesRoutine; ResetStage checks it only to decide whether to stop
    /// coroutines before starting a new one.
    /// </summary>
    private Coroutine masterCoroutine;
    private float stageStartTime;
    /// <summary>
    /// True at the start of each stage and cleared by OnPlayerDamaged; OnBossDefeated grants the
    /// perfect-stage reward only while it is still true.
    /// </summary>
    private bool stagePerfect = true;
    /// <summary>
    /// Set by the boss-defeat callbacks and polled frame by frame by SpawnBossSequence and
    /// TestBossSequence.
    /// </summary>
    private bool bossDefeatedFlag = false;

    // Runtime UI
    private Canvas bannerCanvas;
    private GameObject bannerRoot;
    private UnityEngine.UI.Text bannerText;
    /// <summary>
    /// Lets ShowStageClearBanner and ShowBossWarning build the banner themselves if they run before
    /// DeferredSystemInit has done so.
    /// </summary>
    private bool bannerCreated = false;
    /// <summary>
    /// Added to this GameObject the first time a siren clip loads, then reused by later warnings.
    /// </summary>
    private AudioSource sirenAudioSource;

    // Stage map selection
    public static int SelectedStage = 0; // 0 = start from Stage 1, 1-4 = specific stage

    // ==================== TEST MODE ====================
    private bool testBossActive = false;

    // ==================== INPUT BLOCK ====================
    public static bool IsInputBlocked { get; private set; } = true;

    // ==================== DEFERRED SYSTEM INIT ====================
    // 무거운 시스템을 여러 프레임에 걸쳐 초기화하여 초기 메모리 할당을 분산.
    private bool deferredSystemsReady = false;
    /// <summary>
    /// Parent for every system MakeSystem creates, so they share one hierarchy entry.
    /// </summary>
    private GameObject runtimeRoot;

    // ==================== LIFECYCLE ====================

    void Awake()
    {
        // Keeps the first instance as the singleton; any later StageManager destroys its own
        // GameObject, so only one drives the stage flow.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Input stays blocked until RunSingleStage finishes its intro steps, or until RunTestMode
        // releases it at once.
        IsInputBlocked = true;
        // Stage data must exist before AllStagesRoutine runs, because that routine indexes
        // allStages right after initialDelay.
        DefineAllStages();

        // Runtime 시스템 GO
        runtimeRoot = new GameObject("[ Runtime Systems ]");

        // StageStoryViewer를 가장 먼저 생성 — 이미 있으면 재사용한다.
        if (StageStoryViewer.Instance == null)
            MakeSystem<StageStoryViewer>("StageStoryViewer", runtimeRoot);

        // 인트로 재생 조건 충족 시 흑색 유지, 아니면 흑색 화면 해제
        bool introWillPlay = !TestModeManager.IsTestMode
                          && debugSkipToBoss < 1
                          && (SelectedStage == 0 || SelectedStage == 1)
                          && !(debugSkipToStage >= 2)
                          && !GameSettings.SkipOpening
                          // 옵션의 SkipOpening 항목이 켜져 있으면 항상 스킵
                          && !StageStoryViewer.ShouldSkipIntro(1);
        // This condition has to agree with the intro check in AllStagesRoutine. When no intro will
        // play, the story viewer's black screen is lifted here; otherwise it is left up for
        // ShowStage1Intro.
        if (!introWillPlay && StageStoryViewer.Instance != null)
            StageStoryViewer.Instance.HideBlackScreen();

        // EnemyManager 생성
        if (EnemyManager.Instance == null)
            MakeSystem<EnemyManager>("EnemyManager", runtimeRoot);
        // EnemyManager를 StageManager가 제어
        EnemyManager.Instance.autoSpawn = false;
        // With autoSpawn off and stage control on, enemies appear only through the formation calls
        // this class makes.
        EnemyManager.Instance.stageManagerControlled = true;

        // 무거운 시스템(DialogueSystem 등)은 다음 프레임에 초기화
        StartCoroutine(DeferredSystemInit());

        // Runs alongside DeferredSystemInit; AllStagesRoutine later waits on deferredSystemsReady
        // before it starts the stage.
        masterCoroutine = StartCoroutine(AllStagesRoutine());
    }

    // ==================== 지연된 시스템 초기화 ====================
    // 프레임을 분산하여 할당 스파이크 방지
    IEnumerator DeferredSystemInit()
    {
        // --- Frame 1: 배너 UI ---
        CreateBannerUI();
        // Camera에 TestRatio 컴포넌트 부착
        if (TestRatio.Instance == null)
        {
            // Adds TestRatio to the main camera once; it is skipped when no camera is tagged main
            // or the camera already has one.
            var cam = Camera.main;
            if (cam != null && cam.GetComponent<TestRatio>() == null)
                cam.gameObject.AddComponent<TestRatio>();
        }

        // Each yield return null ends the frame, so the next group of systems is created one frame
        // later.
        yield return null;

        // --- Frame 2: DialogueSystem ---
        if (DialogueSystem.Instance == null)
            MakeSystem<DialogueSystem>("DialogueSystem", runtimeRoot);

        yield return null;

        // --- Frame 3: RightUIDecorator ---
        if (FindFirstObjectByType<RightUIDecorator>() == null)
            MakeSystem<RightUIDecorator>("RightUIDecorator", runtimeRoot);

        yield return null;

        // --- Frame 4: 폭탄 + 캐릭터 표정 ---
        if (BombSystem.Instance == null)
            MakeSystem<BombSystem>("BombSystem", runtimeRoot);
        if (CharacterExpressionSystem.Instance == null)
            MakeSystem<CharacterExpressionSystem>("CharacterExpressionSystem", runtimeRoot);

        yield return null;

        // --- Frame 5: 아이템 + 업그레이드 ---
        if (ItemDropSystem.Instance == null)
            MakeSystem<ItemDropSystem>("ItemDropSystem", runtimeRoot);
        if (UpgradeSystem.Instance == null)
            MakeSystem<UpgradeSystem>("UpgradeSystem", runtimeRoot);

        yield return null;

        // --- Frame 6: UpgradeShopUI ---
        if (UpgradeShopUI.Instance == null)
            MakeSystem<UpgradeShopUI>("UpgradeShopUI", runtimeRoot);

        // AllStagesRoutine polls this flag, and it becomes true only after all six frame groups
        // have run.
        deferredSystemsReady = true;
        Debug.Log("[StageManager] Deferred system init complete.");
    }

    /// <summary>
    /// Creates a named GameObject under the parent without keeping world position, adds a component
    /// of type T and returns it.
    /// </summary>
    private static T MakeSystem<T>(string name, GameObject parent) where T : MonoBehaviour
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Rebuilds the list from scratch in order, so allStages[0] to allStages[3] hold stages 1 to 4.
    /// </summary>
    void DefineAllStages()
    {
        allStages.Clear();
        allStages.Add(DefineStage1());
        allStages.Add(DefineStage2());
        allStages.Add(DefineStage3());
        allStages.Add(DefineStage4());
        Debug.Log($"StageManager: Defined {allStages.Count} stages");
    }

    // ===================== STAGE DEFINITIONS =====================

    StageData DefineStage1()
    {
        // Stage 1 sets no prefab override and no texture folder, so its boss is EnemyManager's
        // default boss with its own sprites. bossCanTackle stays false, so no tackle is
        // configured.
        StageData stage = new StageData();
        stage.stageName = "Stage 1";
        stage.stageNumber = 1;
        stage.enemiesToSpawnBoss = 100;

        // Boss config for Stage 1
        stage.bossHP = 50;
        stage.bossFireRate = 1.11f;
        stage.bossSpeed = 0.5f;
        stage.bossRange = 1f;
        stage.bossScale = 5.85f;
        stage.bossEnterSpeed = 1.0f;
        stage.bossPatternInterval = 10f;
        stage.bossBonusScore = 10000;

        stage.waves = new List<WaveData>();
        // Each call to BuildBaseWaves makes new WaveData objects, so ApplyWaveDifficulty can
        // rewrite this stage's waves without touching another stage's.
        stage.waves = BuildBaseWaves();
        return stage;
    }

    /// <summary>
    /// Returns fifteen waves that run in order and repeat by index. ApplyWaveDifficulty later
    /// overwrites enemiesPerFormation and waveEndDelay for every wave, and formationDelay for every
    /// wave whose delay is above zero. What survives from here are the names, formation lists and
    /// fire patterns, plus which waves have no delay between formations.
    /// </summary>
    List<WaveData> BuildBaseWaves()
    {
        List<WaveData> waves = new List<WaveData>();

        // Wave 1: Simple intro
        waves.Add(new WaveData {
            waveName = "Wave 1 - Scouts",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.Line },
            firePattern = EnemyManager.FirePattern.Single,
            enemiesPerFormation = 5,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 2: V-Attack
        waves.Add(new WaveData {
            waveName = "Wave 2 - V-Attack",
            formations = new EnemyManager.FormationType[] {
                EnemyManager.FormationType.VShape,
                EnemyManager.FormationType.VShape
            },
            firePattern = EnemyManager.FirePattern.Single,
            enemiesPerFormation = 5,
            formationDelay = 2f,
            waveEndDelay = 4.3f
        });

        // Wave 3: Encirclement
        waves.Add(new WaveData {
            waveName = "Wave 3 - Encirclement",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.Circle },
            firePattern = EnemyManager.FirePattern.Spread,
            enemiesPerFormation = 7,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 4: Serpent
        waves.Add(new WaveData {
            waveName = "Wave 4 - Serpent",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.SineWave },
            firePattern = EnemyManager.FirePattern.Single,
            enemiesPerFormation = 5,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 5: Arrowhead
        waves.Add(new WaveData {
            waveName = "Wave 5 - Arrowhead",
            formations = new EnemyManager.FormationType[] {
                EnemyManager.FormationType.Arrow,
                EnemyManager.FormationType.Arrow
            },
            firePattern = EnemyManager.FirePattern.Aimed,
            enemiesPerFormation = 5,
            formationDelay = 2.5f,
            waveEndDelay = 4.3f
        });

        // Wave 6: Heavy Assault
        waves.Add(new WaveData {
            waveName = "Wave 6 - Heavy Assault",
            formations = new EnemyManager.FormationType[] {
                EnemyManager.FormationType.Diamond,
                EnemyManager.FormationType.DoubleLine
            },
            firePattern = EnemyManager.FirePattern.Spread,
            enemiesPerFormation = 6,
            formationDelay = 2f,
            waveEndDelay = 4.3f
        });

        // Wave 7: Cyclone
        waves.Add(new WaveData {
            waveName = "Wave 7 - Cyclone",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.RotatingCircle },
            firePattern = EnemyManager.FirePattern.Single,
            enemiesPerFormation = 6,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 8: Zigzag
        waves.Add(new WaveData {
            waveName = "Wave 8 - Zigzag",
            formations = new EnemyManager.FormationType[] {
                EnemyManager.FormationType.ZigZag,
                EnemyManager.FormationType.ZigZag
            },
            firePattern = EnemyManager.FirePattern.Aimed,
            enemiesPerFormation = 4,
            formationDelay = 1.5f,
            waveEndDelay = 4.3f
        });

        // Wave 9: Grid Lock
        waves.Add(new WaveData {
            waveName = "Wave 9 - Grid Lock",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.Grid },
            firePattern = EnemyManager.FirePattern.Spread,
            enemiesPerFormation = 9,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 10: Pincer Attack
        waves.Add(new WaveData {
            waveName = "Wave 10 - Pincer",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.Pincer },
            firePattern = EnemyManager.FirePattern.Aimed,
            enemiesPerFormation = 6,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 11: Cross Fire
        waves.Add(new WaveData {
            waveName = "Wave 11 - Cross Fire",
            formations = new EnemyManager.FormationType[] {
                EnemyManager.FormationType.Cross,
                EnemyManager.FormationType.Spiral
            },
            firePattern = EnemyManager.FirePattern.Spread,
            enemiesPerFormation = 5,
            formationDelay = 2f,
            waveEndDelay = 4.3f
        });

        // Wave 12: Infinity
        waves.Add(new WaveData {
            waveName = "Wave 12 - Infinity",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.Figure8 },
            firePattern = EnemyManager.FirePattern.Aimed,
            enemiesPerFormation = 5,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 13: Pendulum
        waves.Add(new WaveData {
            waveName = "Wave 13 - Pendulum",
            formations = new EnemyManager.FormationType[] { EnemyManager.FormationType.Pendulum },
            firePattern = EnemyManager.FirePattern.Spread,
            enemiesPerFormation = 5,
            formationDelay = 0f,
            waveEndDelay = 4.3f
        });

        // Wave 14: Pulse
        waves.Add(new WaveData {
            waveName = "Wave 14 - Pulse",
            formations = new EnemyManager.FormationType[] {
                EnemyManager.FormationType.Pulse,
                EnemyManager.FormationType.RotatingEllipse
            },
            firePattern = EnemyManager.FirePattern.Aimed,
            enemiesPerFormation = 5,
            formationDelay = 2f,
            waveEndDelay = 2.9f
        });

        // Wave 15: Final Assault
        waves.Add(new WaveData {
            waveName = "Wave 15 - Final Assault",
            formations = new EnemyManager.FormationType[] {
                EnemyManager.FormationType.VShape,
                EnemyManager.FormationType.Arrow,
                EnemyManager.FormationType.VShape
            },
            firePattern = EnemyManager.FirePattern.Spread,
            enemiesPerFormation = 4,
            formationDelay = 1.5f,
            waveEndDelay = 2.9f
        });

        return waves;
    }

    // ===================== STAGE BOSS DEFINITIONS =====================

    StageData DefineStage2()
    {
        // Pumpkin boss: it tackles with its own cooldown and speed and fires at a bullet speed
        // multiplier below 1. Its texture folder is used for sprites only if the prefab below
        // fails to load.
        StageData stage = new StageData
        {
            stageName = "Stage 2",
            stageNumber = 2,
            enemiesToSpawnBoss = 100,

            bossHP = 80,
            bossFireRate = 1.44f,
            bossSpeed = 0.75f,
            bossRange = 1.25f,
            bossScale = 9.75f,             // 1.5배 (base 6.5)
            bossEnterSpeed = 1.0f,
            bossPatternInterval = 8f,
            bossBonusScore = 20000,

            bossTextureFolder = "BossSprites/Pumpkin",
            bossCanTackle = true,
            bossTackleCooldown = 16f,  // 돌진 쿨다운 16s
            bossTackleSpeed = 10.5f,   // 돌진 속도
            bossBulletSpeedMult = 0.975f,

            waves = new List<WaveData>()
        };

        // Resources.Load returns null when no asset is at the path. The spawn code then calls
        // SpawnBoss without a prefab and dresses the default boss with sprites from
        // bossTextureFolder.
        stage.bossPrefabOverride = Resources.Load<GameObject>("Prefabs/PumpkinBoss");
        if (stage.bossPrefabOverride != null)
            Debug.Log("Stage 2: PumpkinBoss prefab loaded");
        else
            Debug.Log("Stage 2: PumpkinBoss prefab not found, will use default boss + runtime sprites");

        // Stage 2 normal waves = base wave pattern (normal enemies identical to Stage 1)
        stage.waves = BuildBaseWaves();

        return stage;
    }

    StageData DefineStage3()
    {
        // Whale boss: zero speed and range, charge-and-return tackling, and a collider set by
        // separate X and Y scales plus an offset. With no prefab override and a folder whose last
        // part is Whale, its sprites come from LoadWhaleBossSprites.
        StageData stage = new StageData();
        stage.stageName = "Stage 3";
        stage.stageNumber = 3;
        stage.enemiesToSpawnBoss = 100;

        // Whale Boss config
        stage.bossHP = 120;
        stage.bossFireRate = 0.6f;
        stage.bossSpeed = 0f;               // 이동 없음
        stage.bossRange = 0f;               // 이동 없음
        stage.bossScale = 9f;
        stage.bossEnterSpeed = 1.0f;
        stage.bossPatternInterval = 6f;
        stage.bossBonusScore = 30000;

        stage.bossTextureFolder = "BossSprites/Whale";
        stage.bossColliderScale      = 0.43968f;
        // A Y scale of zero or above makes ApplyBossStageConfig call SetColliderScaleY; the
        // StageData default of -1 skips that call.
        stage.bossColliderScaleY     = 0.1680314f;
        stage.bossColliderOffset     = new Vector2(0.08f, -0.09f);
        stage.bossCanTackle          = true;
        // With bossChargeAndReturn set, ConfigureChargeAndReturn is used instead of
        // ConfigureTackle and also receives bossReturnSpeed.
        stage.bossChargeAndReturn    = true;
        stage.bossTackleCooldown     = 12f;   // 12s 쿨다운
        stage.bossTackleSpeed        = 7f;    // 느린 돌진 (무게감)
        stage.bossReturnSpeed        = 3.5f;  // 복귀

        stage.waves = new List<WaveData>();

        // Stage 3 normal waves = base wave pattern (normal enemies identical to Stage 1)
        stage.waves = BuildBaseWaves();

        return stage;
    }

    StageData DefineStage4()
    {
        // Scorpion boss: no texture folder and no tackle, so if its prefab fails to load, the
        // default boss spawns with its own sprites and only these numbers apply.
        StageData stage = new StageData
        {
            stageName = "Stage 4",
            stageNumber = 4,
            enemiesToSpawnBoss = 100,

            bossHP = 60,
            bossFireRate = 0.4f,
            bossSpeed = 2.0f,
            bossRange = 3.5f,
            bossScale = 4.5f,
            bossEnterSpeed = 2.5f,
            bossPatternInterval = 3.5f,
            bossBonusScore = 40000,
            bossColliderScale = 0.55f,

            waves = new List<WaveData>()
        };

        stage.bossPrefabOverride = Resources.Load<GameObject>("Prefabs/ScorpionBoss");
        if (stage.bossPrefabOverride != null)
            Debug.Log("Stage 4: ScorpionBoss prefab loaded");
        else
            Debug.LogWarning("Stage 4: ScorpionBoss prefab not found. Run Tools > Create Scorpion Boss Prefab first.");

        // Stage 4 normal waves = base wave pattern (normal enemies identical to Stage 1)
        stage.waves = BuildBaseWaves();
        Debug.Log($"Stage 4: Defined {stage.waves.Count} waves");

        return stage;
    }

    // ==================== MAIN COROUTINE ====================

    IEnumerator AllStagesRoutine()
    {
        // Waits initialDelay seconds of scaled time before choosing between test mode, a boss skip
        // and the normal flow.
        yield return new WaitForSeconds(initialDelay);

        // ==================== TEST MODE ====================
        if (TestModeManager.IsTestMode)
        {
            // RunTestMode loops without end, so the normal stage flow below does not run in test
            // mode.
            yield return StartCoroutine(RunTestMode());
            yield break;
        }

        // Boss debug skip — spawn boss directly at that stage
        if (debugSkipToBoss >= 1 && debugSkipToBoss <= allStages.Count)
        {
            // Converts the 1-based setting to an index, so 3 gives allStages[2], and runs only
            // that boss sequence.
            int bossStageIdx = debugSkipToBoss - 1;
            currentStageIndex = bossStageIdx;
            stageActive = true;
            stageComplete = false;
            bossSpawned = false;
            Debug.Log($"=== DEBUG: Skipping to {allStages[bossStageIdx].stageName} Boss ===");
            yield return StartCoroutine(SpawnBossSequence(allStages[bossStageIdx]));
            yield break;
        }

        // Determine starting stage: SelectedStage (from menu) takes priority over debugs
        int startStage = 0;
        // A menu choice from 1 to the stage count wins over debugSkipToStage. A value of 0 or one
        // out of range falls through, leaving startStage at 0 for stage 1.
        if (SelectedStage >= 1 && SelectedStage <= allStages.Count)
        {
            startStage = SelectedStage - 1;
            Debug.Log($"=== Stage map: starting from {allStages[startStage].stageName} ===");
        }
        else if (debugSkipToStage >= 2 && debugSkipToStage <= allStages.Count)
        {
            startStage = debugSkipToStage - 1;
            Debug.Log($"=== DEBUG: Skipping to {allStages[startStage].stageName} ===");
        }

        // === Run from selected/skipped stage, then continue to infinity ===
        int i = startStage;
        // Only the chosen stage is played; after it the run goes straight to infinity mode, not to
        // the next stage.
        currentStageIndex = i;
        stageActive = true;
        stageComplete = false;

        ApplyStageVisualConfig(allStages[i]);
        Debug.Log($"=== Starting {allStages[i].stageName} ===");

        // Stage 1 시작: 검은화면 유지 — StageStoryViewer에서 스토리 재생
        // 옵션의 SkipOpening 항목이 true면 인트로를 건너뜀.
        if (i == 0 && StageStoryViewer.Instance != null
            && !TestModeManager.IsTestMode && !GameSettings.SkipOpening
            && !StageStoryViewer.ShouldSkipIntro(1))
        {
            // The intro plays only for stage 1, under the same skip rules Start used when deciding
            // whether to hide the black screen.
            yield return StartCoroutine(StageStoryViewer.Instance.ShowStage1Intro());
        }

        // 지연 초기화된 시스템이 준비될 때까지 대기
        while (!deferredSystemsReady) yield return null;

        // RunSingleStage relies on the dialogue system and the other deferred systems, so the wait
        // just above holds the stage until DeferredSystemInit has finished.
        yield return StartCoroutine(RunSingleStage(allStages[i]));

        // Stage 1 클리어: 아웃트로 스킵 설정이 아니면 아웃트로 재생
        if (i == 0 && StageStoryViewer.Instance != null && !StageStoryViewer.ShouldSkipOutro(1))
        {
            yield return StartCoroutine(StageStoryViewer.Instance.ShowStage1Outro());
        }

        // Stage clear banner for stage X ("CLEAR!" text)
        yield return StartCoroutine(ShowStageClearBanner(allStages[i].stageNumber));

        // Show infinity transition banner, then enter infinity mode
        yield return StartCoroutine(ShowStageClearBanner(0)); // 0 = "INFINITY MODE"

        // === INFINITY MODE ===
        int infinityStageNum = allStages[i].stageNumber;
        // Infinity mode takes the number of the stage just cleared. That number picks the
        // background speed, which extra enemy types spawn and how many boss slots are cycled, and
        // the mode never returns.
        yield return StartCoroutine(RunInfinityMode(infinityStageNum));
    }

    // ==================== SINGLE STAGE RUNNER ====================

    IEnumerator RunSingleStage(StageData stageData)
    {
        // Resets per-stage counters and flags so the wave loop starts at the first wave with an
        // empty enemy count.
        currentWaveIndex = 0;
        totalEnemiesSpawned = 0;
        bossSpawned = false;
        stageComplete = false;
        stagePerfect = true;
        // Stored in scaled time; GetStageElapsedTime subtracts it from Time.time.
        stageStartTime = Time.time;

        // BGM
        if (BGMManager.Instance != null)
            BGMManager.Instance.PlayStageBGM(stageData.stageNumber);

        // Apply wave difficulty (fire interval reduction + enemies per formation)
        ApplyWaveDifficulty(stageData,
            DifficultySettings.NormalStage(stageData.stageNumber));

        // Background base speed (Stage 2 slower)
        if (ParallaxBackground.Instance != null)
        {
            // Stage 2 runs the background at 3.6 instead of 6.
            float baseSpeed = stageData.stageNumber == 2 ? 3.6f : 6f;
            ParallaxBackground.Instance.SetBaseSpeed(baseSpeed);
        }

        // EnemyManager stage-specific spawning
        if (EnemyManager.Instance != null)
        {
            // The manager's counter is cleared at stage start; SpawnFormationAndTrack measures
            // spawns as before-and-after differences of it.
            EnemyManager.Instance.ResetEnemyCounter();
            // Stage 2만 박쥐 소환
            EnemyManager.Instance.SetBatSpawning(stageData.stageNumber == 2);
            // Passing false for other stages switches off any bat or ghost spawning left running,
            // so each extra enemy type runs only in its own stage.
            EnemyManager.Instance.SetGhostSpawning(stageData.stageNumber == 2);
            if (stageData.stageNumber == 2)
            {
                EnemyManager.Instance.batSpawnInterval = 5f;
                EnemyManager.Instance.ghostSpawnInterval = 6f;
            }

            // Piranha & Jellyfish — Stage 3 only
            EnemyManager.Instance.SetPiranhaSpawning(stageData.stageNumber == 3);
            EnemyManager.Instance.SetJellyfishSpawning(stageData.stageNumber == 3);
            if (stageData.stageNumber == 3)
            {
                EnemyManager.Instance.piranhaSpawnInterval = 5f;
                EnemyManager.Instance.jellyfishSpawnInterval = 6f;
            }
        }

        // Stage intro dialogue
        if (DialogueSystem.Instance != null)
        {
            // Waits frame by frame until the intro dialogue is gone; the null check ends the loop
            // if the dialogue system is destroyed.
            DialogueSystem.Instance.PlayStageIntro(stageData.stageName);
            while (DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue())
                yield return null;
        }

        // BattleUI: show items + power gauge sliding in (right panel)
        if (BattleUILayout.Instance != null)
        {
            // The WaitUntil also ends if the layout object is destroyed, so a missing panel cannot
            // stall the stage.
            BattleUILayout.Instance.StartPowerBarSlide();
            // Wait until power bar slide animation completes
            yield return new WaitUntil(() =>
                BattleUILayout.Instance == null || BattleUILayout.Instance.IsPowerBarSlideComplete);
        }

        // 인트로 완료 → 조작 활성화
        IsInputBlocked = false;

        // === WAVE LOOP ===
        while (stageActive && !bossSpawned && !stageComplete)
        {
            // Checked before each wave, with a quota of 100 for each stage. The wave that brings
            // the count to 100 still finishes and waits its end delay, and the boss starts at the
            // top of the next pass.
            if (totalEnemiesSpawned >= stageData.enemiesToSpawnBoss)
            {
                yield return StartCoroutine(SpawnBossSequence(stageData));
                yield break;
            }

            // Wraps the index so waves repeat; with 15 waves, index 15 picks the first wave again.
            WaveData currentWave = stageData.waves[currentWaveIndex % stageData.waves.Count];

            Debug.Log($"[{stageData.stageName}] Starting {currentWave.waveName} (Enemies: {totalEnemiesSpawned}/{stageData.enemiesToSpawnBoss})");

            // Passing the quota lets the wave stop spawning formations once the count reaches it.
            yield return StartCoroutine(SpawnWaveFormations(currentWave, stageData.enemiesToSpawnBoss));

            // Reward: wave complete check
            if (RewardManager.Instance != null)
                RewardManager.Instance.OnWaveComplete(currentWaveIndex + 1);

            // Dialogue comment
            if (DialogueSystem.Instance != null)
            {
                // Multiples of 3 get a wave comment first. Waves 5 and 10 get a lull comment,
                // while wave 15 is taken by the multiple-of-3 branch.
                int waveNum = currentWaveIndex + 1;
                if (waveNum % 3 == 0 && waveNum != 0)
                    DialogueSystem.Instance.PlayWaveComment(waveNum);
                else if (waveNum % 5 == 0)
                    DialogueSystem.Instance.PlayLullComment();
            }

            // The wave's end delay runs in scaled time, and the quota is checked only after this
            // pause.
            yield return new WaitForSeconds(currentWave.waveEndDelay);
            currentWaveIndex++;
        }
    }

    /// <summary>
    /// Spawns the wave's formations in order, capping each at the enemies still needed to reach the
    /// threshold. With 97 counted, a threshold of 100 and 6 per formation, the next formation is
    /// asked for 3, and the wave stops before any further one.
    /// </summary>
    IEnumerator SpawnWaveFormations(WaveData wave, int enemyThreshold)
    {
        if (EnemyManager.Instance == null) yield break;

        // Set defaults once per wave
        EnemyManager.Instance.defaultFirePattern = wave.firePattern;
        // Sets the wave defaults once; each formation below may lower the count temporarily and
        // then put it back.
        EnemyManager.Instance.enemiesPerFormation = wave.enemiesPerFormation;

        foreach (EnemyManager.FormationType formationType in wave.formations)
        {
            if (totalEnemiesSpawned >= enemyThreshold) yield break;

            int remaining = enemyThreshold - totalEnemiesSpawned;
            int perForm = Mathf.Min(wave.enemiesPerFormation, remaining);
            if (perForm <= 0) yield break;

            // Temporarily override enemiesPerFormation for this formation
            int saved = EnemyManager.Instance.enemiesPerFormation;
            EnemyManager.Instance.enemiesPerFormation = perForm;
            // The count is restored right after the spawn, so EnemyManager keeps the wave's value
            // between formations.
            SpawnFormationAndTrack(formationType, perForm);
            EnemyManager.Instance.enemiesPerFormation = saved;

            // Waits after every formation, the last included, when the wave's delay is above zero.
            if (wave.formationDelay > 0f)
                yield return new WaitForSeconds(wave.formationDelay);
        }
    }

    /// <summary>
    /// Counts spawns as the change in EnemyManager's total across SpawnFormation, so the stage
    /// quota follows what the manager actually created rather than the requested number.
    /// </summary>
    void SpawnFormationAndTrack(EnemyManager.FormationType formationType, int count)
    {
        if (EnemyManager.Instance == null) return;

        int prevSpawned = EnemyManager.Instance.GetTotalEnemiesSpawned();
        EnemyManager.Instance.SpawnFormation(formationType);
        int currentSpawned = EnemyManager.Instance.GetTotalEnemiesSpawned();

        int actualSpawned = currentSpawned - prevSpawned;
        totalEnemiesSpawned += actualSpawned;
        Debug.Log($"Spawned {formationType}: {actualSpawned} enemies (Total: {totalEnemiesSpawned})");
    }

    // ==================== TEST MODE IMPLEMENTATIONS ====================

    // Test boss: clears enemies, shows warning, spawns the selected stage boss.
    IEnumerator TestBossSequence()
    {
        // Clearing the request first means the next RunTestMode pass will not start this sequence
        // again.
        testBossActive = true;
        TestModeManager.BossRequested = false;

        // Kill all existing enemies via Die()
        if (EnemyManager.Instance != null)
        {
            // Stop additional spawns first
            EnemyManager.Instance.SetPiranhaSpawning(false);
            EnemyManager.Instance.SetJellyfishSpawning(false);
            EnemyManager.Instance.SetBatSpawning(false);
            EnemyManager.Instance.SetGhostSpawning(false);

            var enemies = EnemyManager.Instance.GetActiveEnemies();
            // Walks each list from the end, so that if Die removes an entry from its list, the
            // indices still to visit stay valid.
            for (int i = enemies.Count - 1; i >= 0; i--) enemies[i].Die();

            var piranhas = EnemyManager.Instance.GetActivePiranhas();
            for (int i = piranhas.Count - 1; i >= 0; i--) piranhas[i].Die();

            var jellies = EnemyManager.Instance.GetActiveJellyfish();
            for (int i = jellies.Count - 1; i >= 0; i--) jellies[i].Die();

            var bats = EnemyManager.Instance.GetActiveBats();
            for (int i = bats.Count - 1; i >= 0; i--) bats[i].Die();

            var ghosts = EnemyManager.Instance.GetActiveGhosts();
            for (int i = ghosts.Count - 1; i >= 0; i--) ghosts[i].Die();
        }

        yield return StartCoroutine(ShowBossWarning());
        // A scaled half-second pause after the warning, which itself runs on unscaled time.
        yield return new WaitForSeconds(0.5f);

        // Clamps the requested index to a real stage, so 7 with four stages picks index 3.
        int bossStageIdx = Mathf.Clamp(TestModeManager.BossIndex, 0, allStages.Count - 1);
        StageData stageData = allStages[bossStageIdx];
        bossSpawned = false;
        bossDefeatedFlag = false;

        if (EnemyManager.Instance != null)
        {
            if (stageData.bossPrefabOverride != null)
                EnemyManager.Instance.SpawnBoss(stageData.bossPrefabOverride);
            else
                EnemyManager.Instance.SpawnBoss();

            // Takes the first BaseBoss found in the scene as the one just spawned. Stages 1 to 3
            // get a display name here, and stage 4 keeps the name it has.
            var bossObj = FindFirstObjectByType<BaseBoss>();
            if (bossObj != null)
            {
                Boss b = bossObj as Boss;
                if (b != null)
                {
                    switch (stageData.stageNumber)
                    {
                        case 1: b.bossName = "Tako Boss"; break;
                        case 2: b.bossName = "Pumpkin Boss"; break;
                        case 3: b.bossName = "Whale Boss"; break;
                    }
                }
            }

            // Wait a frame for boss initialization
            yield return null;

            // One frame passes before configuring; the scene is searched again only if the first
            // search found nothing.
            var boss = bossObj != null ? bossObj : FindFirstObjectByType<BaseBoss>();
            if (boss != null)
            {
                boss.ConfigureForStage(stageData.bossHP, stageData.bossFireRate,
                    stageData.bossSpeed, stageData.bossRange, stageData.bossScale,
                    stageData.bossEnterSpeed, stageData.bossPatternInterval);

                boss.SetColliderScale(stageData.bossColliderScale);
                Boss bsWithOffset = boss as Boss;
                if (bsWithOffset != null)
                {
                    bsWithOffset.colliderOffset = stageData.bossColliderOffset;
                    // A negative Y scale, the StageData default, leaves the collider's Y scale as
                    // set by SetColliderScale.
                    if (stageData.bossColliderScaleY >= 0f)
                        bsWithOffset.SetColliderScaleY(stageData.bossColliderScaleY);
                }

                Boss bs = boss as Boss;
                if (bs != null)
                {
                    bs.bulletSpeedMult = stageData.bossBulletSpeedMult;
                    if (stageData.bossPrefabOverride == null && !string.IsNullOrEmpty(stageData.bossTextureFolder))
                        LoadBossSprites(bs, stageData.bossTextureFolder);

                    if (stageData.bossCanTackle)
                    {
                        if (stageData.bossChargeAndReturn)
                            bs.ConfigureChargeAndReturn(true, stageData.bossTackleCooldown, stageData.bossTackleSpeed, stageData.bossReturnSpeed);
                        else
                            bs.ConfigureTackle(true, stageData.bossTackleCooldown, stageData.bossTackleSpeed);
                    }
                }

                // Update dialogue portrait
                Sprite idleSprite = boss.GetIdleSprite();
                if (idleSprite != null && DialogueSystem.Instance != null)
                    DialogueSystem.Instance.SetBossPortrait(idleSprite);

                // Defeat arrives through this event; the loop below polls bossDefeatedFlag, which
                // OnTestBossDefeated sets.
                boss.OnBossDefeated += OnTestBossDefeated;
            }
        }

        while (!bossDefeatedFlag)
            yield return null;

        yield return new WaitForSeconds(1f);

        // Extra enemy types were all switched off before the boss, and they come back only for the
        // checkboxes still ticked.
        testBossActive = false;

        // Restore continuous spawns per checkbox states
        if (EnemyManager.Instance != null)
        {
            if (TestModeManager.SpawnPiranha)
            {
                EnemyManager.Instance.SetPiranhaSpawning(true);
                EnemyManager.Instance.piranhaSpawnInterval = 4f;
            }
            if (TestModeManager.SpawnJellyfish)
            {
                EnemyManager.Instance.SetJellyfishSpawning(true);
                EnemyManager.Instance.jellyfishSpawnInterval = 4f;
            }
            if (TestModeManager.SpawnBat)
            {
                EnemyManager.Instance.SetBatSpawning(true);
                EnemyManager.Instance.batSpawnInterval = 5f;
            }
            if (TestModeManager.SpawnGhost)
            {
                EnemyManager.Instance.SetGhostSpawning(true);
                EnemyManager.Instance.ghostSpawnInterval = 6f;
            }
        }
    }

    void OnTestBossDefeated()
    {
        bossDefeatedFlag = true;

        // Clear portrait to default, hide boss health bar
        if (DialogueSystem.Instance != null)
            DialogueSystem.Instance.HideBossSection();
    }

    /// <summary>
    /// Runs the test sandbox without end. Each pass either runs a requested boss fight to its
    /// finish, or syncs the extra-enemy checkboxes, possibly spawns one random formation and then
    /// waits 3 seconds.
    /// </summary>
    IEnumerator RunTestMode()
    {
        Debug.Log("=== TEST MODE STARTED ===");

        // 테스트 모드에서는 시작부터 조작 가능
        IsInputBlocked = false;

        if (EnemyManager.Instance != null)
        {
            EnemyManager.Instance.autoSpawn = false;

            // Start in Manual mode — no auto enemy spawning
            EnemyManager.Instance.SetPiranhaSpawning(false);
            EnemyManager.Instance.SetJellyfishSpawning(false);
            EnemyManager.Instance.SetBatSpawning(false);
            EnemyManager.Instance.SetGhostSpawning(false);
        }

        EnemyManager.FormationType[] allFormations =
        {
            EnemyManager.FormationType.Line,
            EnemyManager.FormationType.VShape,
            EnemyManager.FormationType.Circle,
            EnemyManager.FormationType.Diamond,
            EnemyManager.FormationType.Arrow,
            EnemyManager.FormationType.DoubleLine,
            EnemyManager.FormationType.Grid,
            EnemyManager.FormationType.Cross,
            EnemyManager.FormationType.Spiral,
            EnemyManager.FormationType.Pincer,
            EnemyManager.FormationType.RotatingCircle,
            EnemyManager.FormationType.RotatingEllipse,
            EnemyManager.FormationType.SineWave,
            EnemyManager.FormationType.ZigZag,
            EnemyManager.FormationType.Pulse,
            EnemyManager.FormationType.Figure8,
            EnemyManager.FormationType.Pendulum
        };

        // Track previous checkbox states for change detection
        bool prevPiranha = false, prevJellyfish = false, prevBat = false, prevGhost = false;

        while (true)
        {
            if (TestModeManager.BossRequested && !testBossActive)
            {
                yield return StartCoroutine(TestBossSequence());
            }
            else
            {
                // Sync continuous spawn pipelines with checkbox states
                if (TestModeManager.SpawnPiranha != prevPiranha)
                {
                    // Each checkbox is acted on only when it differs from the value seen on the
                    // last pass, and the spawn interval is set again on every change.
                    prevPiranha = TestModeManager.SpawnPiranha;
                    if (EnemyManager.Instance != null) { EnemyManager.Instance.SetPiranhaSpawning(prevPiranha); EnemyManager.Instance.piranhaSpawnInterval = 4f; }
                }
                if (TestModeManager.SpawnJellyfish != prevJellyfish)
                {
                    prevJellyfish = TestModeManager.SpawnJellyfish;
                    if (EnemyManager.Instance != null) { EnemyManager.Instance.SetJellyfishSpawning(prevJellyfish); EnemyManager.Instance.jellyfishSpawnInterval = 4f; }
                }
                if (TestModeManager.SpawnBat != prevBat)
                {
                    prevBat = TestModeManager.SpawnBat;
                    if (EnemyManager.Instance != null) { EnemyManager.Instance.SetBatSpawning(prevBat); EnemyManager.Instance.batSpawnInterval = 5f; }
                }
                if (TestModeManager.SpawnGhost != prevGhost)
                {
                    prevGhost = TestModeManager.SpawnGhost;
                    if (EnemyManager.Instance != null) { EnemyManager.Instance.SetGhostSpawning(prevGhost); EnemyManager.Instance.ghostSpawnInterval = 6f; }
                }

                // Enemies only spawn when SpawnEnemies flag is set
                if (TestModeManager.SpawnEnemies && !testBossActive && EnemyManager.Instance != null)
                {
                    // Test formations always use aimed fire and five enemies. The type is drawn
                    // uniformly from the seventeen listed, since the integer Random.Range excludes
                    // its upper bound.
                    EnemyManager.Instance.defaultFirePattern = EnemyManager.FirePattern.Aimed;
                    EnemyManager.Instance.enemiesPerFormation = 5;
                    var randomType = allFormations[Random.Range(0, allFormations.Length)];
                    EnemyManager.Instance.SpawnFormation(randomType);
                }

                yield return new WaitForSeconds(3f);
            }
        }
    }

    // ==================== NORMAL MODE BOSS ====================

    // Shared boss config + behavior setup used by both SpawnBossSequence and SpawnInfinityBoss
    void ApplyBossStageConfig(BaseBoss boss, StageData sd, int hp)
    {
        // HP comes from the caller so infinity bosses can pass a scaled value, while every other
        // setting comes from the stage data.
        boss.ConfigureForStage(hp, sd.bossFireRate,
            sd.bossSpeed, sd.bossRange, sd.bossScale,
            sd.bossEnterSpeed, sd.bossPatternInterval);

        Boss bs = boss as Boss;
        if (bs != null)
            bs.colliderOffset = sd.bossColliderOffset;
        boss.SetColliderScale(sd.bossColliderScale);
        // Only a Y scale of zero or above is applied; the -1 default leaves it alone.
        if (bs != null && sd.bossColliderScaleY >= 0f)
            bs.SetColliderScaleY(sd.bossColliderScaleY);

        if (bs != null)
        {
            bs.bulletSpeedMult = sd.bossBulletSpeedMult;
            // Sprites are loaded from the folder only when the stage has no prefab override and
            // does name a folder.
            if (sd.bossPrefabOverride == null && !string.IsNullOrEmpty(sd.bossTextureFolder))
                LoadBossSprites(bs, sd.bossTextureFolder);

            if (sd.bossCanTackle)
            {
                if (sd.bossChargeAndReturn)
                    bs.ConfigureChargeAndReturn(true, sd.bossTackleCooldown, sd.bossTackleSpeed, sd.bossReturnSpeed);
                else
                    bs.ConfigureTackle(true, sd.bossTackleCooldown, sd.bossTackleSpeed);
            }
        }
    }

    IEnumerator SpawnBossSequence(StageData stageData)
    {
        // bossSpawned is set before the first yield, so a second call while this one runs returns
        // at once.
        if (bossSpawned) yield break;

        Debug.Log($"=== BOSS INCOMING ({stageData.stageName}) ===");
        bossSpawned = true;
        bossDefeatedFlag = false;

        // Stop enemy continuous spawns during boss
        if (EnemyManager.Instance != null)
        {
            EnemyManager.Instance.SetPiranhaSpawning(false);
            EnemyManager.Instance.SetJellyfishSpawning(false);
            EnemyManager.Instance.SetBatSpawning(false);
            EnemyManager.Instance.SetGhostSpawning(false);
        }

        // Pause game for intro sequence (warning + dialogue + boss entrance)
        Time.timeScale = 0f;

        // Character expression: boss appears
        if (CharacterExpressionSystem.Instance != null)
            CharacterExpressionSystem.Instance.OnBossAppear();

        // ShowBossWarning steps on unscaled time, so it plays while timeScale is 0. This method
        // sets timeScale back to 1 itself only in the branch without a dialogue system.
        yield return StartCoroutine(ShowBossWarning());

        // Pre-load boss portrait BEFORE dialogue so it shows during talk
        if (DialogueSystem.Instance != null)
        {
            // The portrait is set before the entrance dialogue starts so the conversation shows
            // the boss.
            PreLoadBossPortrait(stageData);
            DialogueSystem.Instance.PlayBossEntrance(stageData.stageName);
            yield return new WaitUntil(() => DialogueSystem.Instance == null || !DialogueSystem.Instance.IsShowingDialogue());
        }
        else
        {
            // No dialogue system — resume immediately
            Time.timeScale = 1f;
        }

        if (EnemyManager.Instance != null)
        {
            if (stageData.bossPrefabOverride != null)
                EnemyManager.Instance.SpawnBoss(stageData.bossPrefabOverride);
            else
                EnemyManager.Instance.SpawnBoss();

            var bossObj = FindFirstObjectByType<BaseBoss>();
            if (bossObj != null)
            {
                Boss b = bossObj as Boss;
                if (b != null)
                {
                    switch (stageData.stageNumber)
                    {
                        case 1: b.bossName = "Tako Boss"; break;
                        case 2: b.bossName = "Pumpkin Boss"; break;
                        case 3: b.bossName = "Whale Boss"; break;
                    }
                }
            }

            // One frame is given for the boss to initialize before its stage settings are applied.
            yield return null;

            var boss = bossObj != null ? bossObj : FindFirstObjectByType<BaseBoss>();
            if (boss != null)
            {
                ApplyBossStageConfig(boss, stageData, stageData.bossHP);
                // The lambda captures this stage's data, so OnBossDefeated records and rewards the
                // matching stage number.
                boss.OnBossDefeated += () => OnBossDefeated(stageData);
            }
        }

        // Waits for the defeat callback, then for the defeat dialogue that callback starts, then
        // 1.5 scaled seconds before RunSingleStage returns.
        while (!bossDefeatedFlag)
            yield return null;

        // Wait for boss defeated dialogue to finish
        while (DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue())
            yield return null;

        yield return new WaitForSeconds(1.5f);
    }

    void OnBossDefeated(StageData stageData)
    {
        Debug.Log($"=== {stageData.stageName} COMPLETE ===");
        // Clearing stageActive and setting stageComplete also stops the stage wave loop from
        // taking another pass.
        stageComplete = true;
        stageActive = false;
        bossDefeatedFlag = true;

        // Save stage boss clear
        PlayerPrefs.SetInt("StageBossBeaten_" + stageData.stageNumber.ToString(), 1);
        // Stores a per-stage key such as StageBossBeaten_2 with value 1 and writes the preferences
        // out at once.
        PlayerPrefs.Save();

        if (GameUIManager.Instance != null)
            GameUIManager.Instance.AddScore(stageData.bossBonusScore);

        // Reward: stage complete
        if (RewardManager.Instance != null)
        {
            RewardManager.Instance.OnStageComplete(stageData.stageNumber);
            if (stagePerfect)
                RewardManager.Instance.OnPerfectStageComplete(stageData.stageNumber);
        }

        // Character expression: boss defeated
        if (CharacterExpressionSystem.Instance != null)
            CharacterExpressionSystem.Instance.OnBossDefeated();

        // Dialogue: boss defeated
        if (DialogueSystem.Instance != null)
            DialogueSystem.Instance.PlayBossDefeat(stageData.stageName);
    }

    // ==================== INFINITY MODE ====================

    IEnumerator RunInfinityMode(int stageNumber = 0)
    {
        // Counters start from zero each time infinity mode begins.
        infinityMode = true;
        infinityWaveCount = 0;
        infinityBossCount = 0;
        infinityCycleIndex = 0;
        infinityCycleCount = 0;
        // The stage boss is gone; the HUD shows "Wave N" again instead of "BOSS".
        bossSpawned = false;

        // Allow enemy spawning during boss
        if (EnemyManager.Instance != null)
        {
            // Formations keep spawning while an infinity boss is up, and the enemy firing chance
            // is set to 0.15.
            EnemyManager.Instance.allowSpawnDuringBoss = true;
            EnemyManager.Instance.firingChance = 0.15f;
        }

        Debug.Log($"=== INFINITY MODE STARTED (Stage {stageNumber}) ===");

        // Background speeds up using stage multipliers
        if (ParallaxBackground.Instance != null)
        {
            // Target background multiplier per stage, 1 for any number outside 1 to 4, reached
            // through RampSpeed with 10 as its second argument.
            float infinityTargetMult = stageNumber switch
            {
                1 => 1.3f,
                2 => 1.6667f,
                3 => 1.6f,
                4 => 1.3f,
                _ => 1f
            };
            ParallaxBackground.Instance.RampSpeed(infinityTargetMult, 10f);
        }

        // Restart Stage X enemy systems
        if (EnemyManager.Instance != null)
        {
            // Turns back on the cleared stage's extra enemies, which SpawnBossSequence switched
            // off. Stage 4 and any other number enable all four types.
            switch (stageNumber)
            {
                case 1:
                    // No additional enemy types
                    break;
                case 2:
                    // Bat + Ghost only
                    EnemyManager.Instance.SetBatSpawning(true);
                    EnemyManager.Instance.batSpawnInterval = 5f;
                    EnemyManager.Instance.SetGhostSpawning(true);
                    EnemyManager.Instance.ghostSpawnInterval = 7f;
                    break;
                case 3:
                    // Piranha + Jellyfish only
                    EnemyManager.Instance.SetPiranhaSpawning(true);
                    EnemyManager.Instance.piranhaSpawnInterval = 5f;
                    EnemyManager.Instance.SetJellyfishSpawning(true);
                    EnemyManager.Instance.jellyfishSpawnInterval = 6f;
                    break;
                case 4:
                    // Piranha + Jellyfish + Bat + Ghost
                    EnemyManager.Instance.SetPiranhaSpawning(true);
                    EnemyManager.Instance.piranhaSpawnInterval = 5f;
                    EnemyManager.Instance.SetJellyfishSpawning(true);
                    EnemyManager.Instance.jellyfishSpawnInterval = 6f;
                    EnemyManager.Instance.SetBatSpawning(true);
                    EnemyManager.Instance.batSpawnInterval = 5f;
                    EnemyManager.Instance.SetGhostSpawning(true);
                    EnemyManager.Instance.ghostSpawnInterval = 7f;
                    break;
                default:
                    EnemyManager.Instance.SetPiranhaSpawning(true);
                    EnemyManager.Instance.piranhaSpawnInterval = 5f;
                    EnemyManager.Instance.SetJellyfishSpawning(true);
                    EnemyManager.Instance.jellyfishSpawnInterval = 6f;
                    EnemyManager.Instance.SetBatSpawning(true);
                    EnemyManager.Instance.batSpawnInterval = 5f;
                    EnemyManager.Instance.SetGhostSpawning(true);
                    EnemyManager.Instance.ghostSpawnInterval = 7f;
                    break;
            }
        }

        if (DialogueSystem.Instance != null)
        {
            DialogueSystem.Instance.PlayInfinityIntro();
            yield return new WaitUntil(() => DialogueSystem.Instance == null || !DialogueSystem.Instance.IsShowingDialogue());
        }

        EnemyManager.FormationType[] allFormations =
        {
            EnemyManager.FormationType.Line,
            EnemyManager.FormationType.VShape,
            EnemyManager.FormationType.Circle,
            EnemyManager.FormationType.Diamond,
            EnemyManager.FormationType.Arrow,
            EnemyManager.FormationType.DoubleLine,
            EnemyManager.FormationType.Grid,
            EnemyManager.FormationType.Cross,
            EnemyManager.FormationType.Spiral,
            EnemyManager.FormationType.Pincer,
            EnemyManager.FormationType.RotatingCircle,
            EnemyManager.FormationType.RotatingEllipse,
            EnemyManager.FormationType.SineWave,
            EnemyManager.FormationType.ZigZag,
            EnemyManager.FormationType.Pulse,
            EnemyManager.FormationType.Figure8,
            EnemyManager.FormationType.Pendulum
        };

        EnemyManager.FirePattern[] normalPatterns =
        {
            EnemyManager.FirePattern.Single,
            EnemyManager.FirePattern.Spread,
            EnemyManager.FirePattern.Aimed
        };

        // Profile bonuses become multipliers. A SpeedBonus of 0.5 gives 1.5, shortening delays,
        // and an EnemyBonus of 0.2 gives 1.2, enlarging formations.
        DifficultySettings.WaveProfile wp = DifficultySettings.InfinityStage(stageNumber);
        float infSpeedMult = 1f + wp.SpeedBonus;
        float infEnemyMult = 1f + wp.EnemyBonus;
        Debug.Log($"[DifficultySettings] Infinity Stage {stageNumber}: " +
            $"speed +{wp.SpeedBonus * 100f:0}%  enemy +{wp.EnemyBonus * 100f:0}%");

        while (true)
        {
            infinityWaveCount++;

            int baseEnemies = 6;
            // The integer Random.Range excludes its upper bound, so the base is 5, 6 or 7 before
            // scaling; for example 7 × 1.2 = 8.4 rounds to 8.
            int enemiesPerForm = Mathf.RoundToInt(Random.Range(baseEnemies - 1, baseEnemies + 2) * infEnemyMult);
            // Delays shrink with the speed multiplier down to fixed floors: 4.3 / 1.5 ≈ 2.87 s
            // between waves and 2 / 1.5 ≈ 1.33 s between formations, never below 0.5 and 0.3.
            float waveDelay = Mathf.Max(0.5f, 4.3f / infSpeedMult);
            float formDelay = Mathf.Max(0.3f, 2f / infSpeedMult);
            // One or two formations per wave; the formation delay is waited only between them, not
            // after the last.
            int formationCount = Random.Range(1, 3);
            EnemyManager.FirePattern pattern = normalPatterns[Random.Range(0, normalPatterns.Length)];

            if (EnemyManager.Instance != null)
            {
                EnemyManager.Instance.defaultFirePattern = pattern;
                EnemyManager.Instance.enemiesPerFormation = enemiesPerForm;
            }

            for (int f = 0; f < formationCount; f++)
            {
                EnemyManager.FormationType randomType = allFormations[Random.Range(0, allFormations.Length)];
                SpawnFormationAndTrack(randomType, enemiesPerForm);
                if (f < formationCount - 1)
                    yield return new WaitForSeconds(formDelay);
            }

            // Boss every 10 waves — sequential cycle
            if (infinityWaveCount % 10 == 0)
            {
                infinityBossCount++;
                // Started without yielding, so waves keep coming while the boss enters and fights.
                // The count is raised first, so the boss spawn and its dialogue see the new
                // number.
                StartCoroutine(SpawnInfinityBoss(stageNumber));
            }

            // Reward: wave complete check
            if (RewardManager.Instance != null)
                RewardManager.Instance.OnWaveComplete(infinityWaveCount);

            // Dialogue
            if (DialogueSystem.Instance != null)
            {
                // Same rule as in stage waves: multiples of 3 take priority over multiples of 5.
                if (infinityWaveCount % 3 == 0)
                    DialogueSystem.Instance.PlayWaveComment(infinityWaveCount);
                else if (infinityWaveCount % 5 == 0)
                    DialogueSystem.Instance.PlayLullComment();
            }

            yield return new WaitForSeconds(waveDelay);
        }
    }

    IEnumerator SpawnInfinityBoss(int stageNumber = 0)
    {
        // Sequential cycle: slots 1..stageNumber, then loop around
        int bossSlot = infinityCycleIndex + 1;
        // Slots run from 1 to stageNumber in turn. With stageNumber 3, bosses take slots 1, 2, 3,
        // 1 and so on, and the wrap happens when the third boss is chosen, so infinityCycleCount
        // is already 1 when that boss's HP is computed. With stageNumber 1, every boss is slot 1
        // and the count rises each time.
        infinityCycleIndex++;
        if (infinityCycleIndex >= stageNumber)
        {
            infinityCycleIndex = 0;
            infinityCycleCount++;
        }

        // Index 0 is unused; slots 1 to 4 map to base HP, and any other slot falls back to 30.
        int[] infinityBossBaseHP = { 0, 30, 30, 60, 40 };
        int baseHP = bossSlot >= 1 && bossSlot <= 4
            ? infinityBossBaseHP[bossSlot] : 30;
        // Each counted cycle adds 10% of base HP, rounded. Slot 3 with a cycle count of 1 gives 60
        // + 6 = 66, and slot 1 with a count of 2 gives 30 + 6 = 36.
        int hp = baseHP + Mathf.RoundToInt(baseHP * 0.1f * infinityCycleCount);

        Debug.Log($"=== INFINITY BOSS #{infinityBossCount} — Slot {bossSlot}, Cycle {infinityCycleCount}, HP {hp} ===");

        // Infinity boss: pre-set portrait BEFORE dialogue
        if (DialogueSystem.Instance != null)
        {
            // The portrait comes from the stage matching the slot; slots outside the stage list
            // reset it instead.
            if (bossSlot >= 1 && bossSlot <= allStages.Count)
            {
                PreLoadBossPortrait(allStages[bossSlot - 1]);
            }
            else
            {
                DialogueSystem.Instance.ResetBossPortrait();
            }

            DialogueSystem.Instance.PlayInfinityBossEntrance(infinityBossCount);
            yield return new WaitUntil(() => DialogueSystem.Instance == null || !DialogueSystem.Instance.IsShowingDialogue());
        }
        else
        {
            // No dialogue — brief unscaled wait
            yield return new WaitForSecondsRealtime(2f);
        }

        if (EnemyManager.Instance == null) yield break;

        EnemyManager.Instance.ResetBossSpawnFlag();
        // Slots 2 and 4 load their prefabs from Resources on every spawn and fall back to the
        // default boss when one is missing. Slots 1 and 3 use the default boss, and slot 3's whale
        // look comes from the sprite loading in ApplyBossStageConfig.
        switch (bossSlot)
        {
            case 1: EnemyManager.Instance.SpawnBoss(); break;
            case 2:
                GameObject pumpkinPrefab = Resources.Load<GameObject>("Prefabs/PumpkinBoss");
                if (pumpkinPrefab != null) EnemyManager.Instance.SpawnBoss(pumpkinPrefab); else EnemyManager.Instance.SpawnBoss();
                break;
            case 3: EnemyManager.Instance.SpawnBoss(); break;
            case 4:
                GameObject scorpionPrefab = Resources.Load<GameObject>("Prefabs/ScorpionBoss");
                if (scorpionPrefab != null) EnemyManager.Instance.SpawnBoss(scorpionPrefab); else EnemyManager.Instance.SpawnBoss();
                break;
            default: EnemyManager.Instance.SpawnBoss(); break;
        }

        yield return null; // wait one frame for boss initialization

        // Uses the manager's active boss instead of a scene search; if none is found, the boss
        // gets no stage settings and no defeat handler.
        var boss = EnemyManager.Instance.GetActiveBoss(); if (boss == null) yield break;

        if (bossSlot >= 1 && bossSlot <= allStages.Count)
        {
            StageData sd = allStages[bossSlot - 1];
            ApplyBossStageConfig(boss, sd, hp);

            Boss bs = boss as Boss;
            if (bs != null)
            {
                // Unlike the stage boss sequence, slot 4 is given a name here too.
                string[] bossNames = { "Tako Boss", "Pumpkin Boss", "Whale Boss", "Scorpion Boss" };
                if (bossSlot - 1 < bossNames.Length)
                    bs.bossName = bossNames[bossSlot - 1];
            }
        }

        // Infinity bosses do not touch bossDefeatedFlag, so nothing in the wave loop waits on
        // them.
        boss.OnBossDefeated += OnInfinityBossDefeated;
    }

    void OnInfinityBossDefeated()
    {
        // Increasing bonus for each boss
        int bonus = 10000 + (infinityBossCount * 5000);
        // The bonus grows with the number of bosses spawned so far, so the first pays 15000 and
        // the second 20000. It reads infinityBossCount at defeat time, which a later spawn may
        // already have raised.
        Debug.Log($"Infinity Boss #{infinityBossCount} defeated! Bonus: {bonus}");

        if (GameUIManager.Instance != null)
            GameUIManager.Instance.AddScore(bonus);

        // The boss kill reward is given by the boss's own Die.

        // Clear portrait to default
        if (DialogueSystem.Instance != null)
            DialogueSystem.Instance.HideBossSection();
    }

    // ==================== PORTRAIT PRE-LOADING ====================

    void PreLoadBossPortrait(StageData stageData)
    {
        // Does nothing without a dialogue system, since the portrait lives there.
        if (DialogueSystem.Instance == null) return;

        Sprite idleSprite = null;

        // 1. Check prefab override
        if (stageData.bossPrefabOverride != null)
        {
            // A prefab's own BaseBoss supplies the idle sprite first; the folder is tried only if
            // that gives nothing.
            var bs = stageData.bossPrefabOverride.GetComponent<BaseBoss>();
            if (bs != null)
                idleSprite = bs.GetIdleSprite();
        }

        // 2. Fallback: load from sprite folder
        if (idleSprite == null && !string.IsNullOrEmpty(stageData.bossTextureFolder))
        {
            string folder = stageData.bossTextureFolder;
            // Takes the folder's last path part in lower case, so BossSprites/Pumpkin gives
            // pumpkin, and builds the sheet names from it.
            string baseName = folder.Substring(folder.LastIndexOf('/') + 1).ToLower();

            if (baseName == "whale")
            {
                // Whale uses _idle, row 1 (float animation) for portrait
                string idlePath = folder + "/" + baseName + "_idle";
                Sprite[] allIdle = LoadAndSortSprites(idlePath);
                // Row 1 of a 4-wide sheet holds indices 4 to 7, so the portrait is sprite 4 when
                // it exists.
                Sprite[] floatRow = ExtractRowCustom(allIdle, 1, 4);
                if (floatRow.Length > 0) idleSprite = floatRow[0];
            }
            else
            {
                // Standard: try _move4x first, then _move
                string movePath = folder + "/" + baseName + "_move4x";
                Sprite[] allMove = LoadAndSortSprites(movePath);
                if (allMove.Length == 0)
                {
                    movePath = folder + "/" + baseName + "_move";
                    allMove = LoadAndSortSprites(movePath);
                }
                // Row 2 of an 8-wide sheet holds indices 16 to 23; a portrait is found only when
                // the sheet has at least 17 sprites.
                Sprite[] idleRow = ExtractRow(allMove, 2); // Row 2 = idle
                if (idleRow.Length > 0) idleSprite = idleRow[0];
            }
        }

        // With no sprite found, the portrait is reset rather than left showing a previous boss.
        if (idleSprite != null)
            DialogueSystem.Instance.SetBossPortrait(idleSprite);
        else
            DialogueSystem.Instance.ResetBossPortrait();
    }

    // ==================== SPRITE LOADING ====================

    void LoadBossSprites(Boss boss, string folder)
    {
        // Whale folders branch off to their own loader because their sheets have different names
        // and row widths.
        string baseName = folder.Substring(folder.LastIndexOf('/') + 1).ToLower();

        // Whale uses different sprite naming and layout
        if (baseName == "whale")
        {
            LoadWhaleBossSprites(boss, folder, baseName);
            return;
        }

        // Prefers the _move4x sheet and falls back to _move only when the first load finds
        // nothing; the _enable sheets follow the same rule.
        string movePath = folder + "/" + baseName + "_move4x";
        Sprite[] allMove = LoadAndSortSprites(movePath);
        if (allMove.Length == 0)
        {
            movePath = folder + "/" + baseName + "_move";
            allMove = LoadAndSortSprites(movePath);
        }
        Sprite[] allDie = LoadAndSortSprites(folder + "/" + baseName + "_die");
        Sprite[] allSpawn = LoadAndSortSprites(folder + "/" + baseName + "_spawn");
        string enablePath = folder + "/" + baseName + "_enable4x";
        Sprite[] allEnable = LoadAndSortSprites(enablePath);
        if (allEnable.Length == 0)
        {
            enablePath = folder + "/" + baseName + "_enable";
            allEnable = LoadAndSortSprites(enablePath);
        }

        // Row 2 (indices 16 to 23) is taken as idle and row 1 (8 to 15) as movement; the die and
        // spawn sheets are passed whole.
        Sprite[] idleSprites = ExtractRow(allMove, 2);     // Row 2 = idle
        Sprite[] moveDirSprites = ExtractRow(allMove, 1);  // Row 1 = moving
        Sprite[] enableSprites = ExtractRow(allEnable, 2); // Row 2 = idle
        Sprite[] spawnSprites = allSpawn;

        Debug.Log($"LoadBossSprites ({baseName}): idle={idleSprites.Length}, moveDir={moveDirSprites.Length}, die={allDie.Length}, spawn={spawnSprites.Length}, enable={enableSprites.Length}");

        // A missing sheet arrives here as an empty array, not null, because LoadAndSortSprites and
        // ExtractRow never return null.
        boss.SetSprites(idleSprites, moveDirSprites, allDie, spawnSprites, enableSprites, true);
    }

    void LoadWhaleBossSprites(Boss boss, string folder, string baseName)
    {
        // Whale idle sheet: 4 frames per row, row 1 = float animation
        // Whale move sheet: 6 frames per row, row 1 = attack animation

        Sprite[] idleRow = LoadAndSortSprites(folder + "/" + baseName + "_idle");
        Sprite[] moveRow = LoadAndSortSprites(folder + "/" + baseName + "_move");

        // Extract float animation (row 1, 4 frames)
        Sprite[] idleSprites = ExtractRowCustom(idleRow, 1, 4);
        // Extract attack animation (row 1, 6 frames)
        Sprite[] attackSprites = ExtractRowCustom(moveRow, 1, 6);

        Debug.Log($"LoadWhaleBossSprites: idle={idleSprites.Length}, attack={attackSprites.Length}");

        // Only the idle frames are set through SetSprites; the other four arrays are passed as
        // null, and the attack frames go in separately.
        boss.SetSprites(idleSprites, null, null, null, null, true);
        boss.SetAttackSprites(attackSprites);

        boss.ConfigureAttackAnimation(3, 5);

        // Try to load water attack sprites for shockwave effect
        Sprite[] waterStartup = LoadAndSortSprites("BossSkill/WhaleSkill/WaterStartUp");
        Sprite[] waterNotification = LoadAndSortSprites("BossSkill/WhaleSkill/WaterStartUp2");
        Sprite[] waterSplash = LoadAndSortSprites("BossSkill/WhaleSkill/WaterSplash");
        Debug.Log($"Water sprites: notification={waterNotification.Length}, startup={waterStartup.Length}, splash={waterSplash.Length}");
        // The water attack needs both the startup and splash sheets; the notification sheet is
        // optional and set on its own.
        if (waterStartup.Length > 0 && waterSplash.Length > 0)
            boss.SetWaterAttackSprites(waterStartup, waterSplash);
        else
            boss.useShockwave = true; // fallback to ring shockwave
        if (waterNotification.Length > 0)
            boss.SetWaterNotificationSprites(waterNotification);

        // Shark attack sprites
        // Roar animation comes from moveRow (already loaded above)
        Sprite[] sharkRoar = ExtractRowCustom(moveRow, 1, 6);
        // The roar frames are the same row 1 slice of the move sheet used for attackSprites, and
        // the shark sprites are set only when both slices are non-empty.
        Sprite[] sharkSprites = LoadAndSortSprites("BossSkill/WhaleSkill/SharkAttack");
        Sprite[] sharkEntrance = ExtractRowCustom(sharkSprites, 1, 6);
        Debug.Log($"Shark sprites: roar={sharkRoar.Length}, shark={sharkEntrance.Length}");
        if (sharkRoar.Length > 0 && sharkEntrance.Length > 0)
            boss.SetSharkAttackSprites(sharkRoar, sharkEntrance);
    }

    /// <summary>
    /// Extracts a custom-sized row from a spritesheet (for non-8-wide sheets like whale)
    /// </summary>
    Sprite[] ExtractRowCustom(Sprite[] allSprites, int rowIndex, int spritesPerRow)
    {
        // Starts at rowIndex × spritesPerRow and takes at most one row. With 10 sprites, row 1 and
        // 6 per row gives indices 6 to 9, four sprites; a start past the end gives an empty array.
        int startIndex = rowIndex * spritesPerRow;
        int count = Mathf.Min(spritesPerRow, allSprites.Length - startIndex);
        if (count <= 0) return new Sprite[0];

        Sprite[] row = new Sprite[count];
        System.Array.Copy(allSprites, startIndex, row, 0, count);
        return row;
    }

    /// <summary>
    /// Extracts a specific animation row (8 sprites per row) from a multi-row spritesheet.
    /// </summary>
    Sprite[] ExtractRow(Sprite[] allSprites, int rowIndex)
    {
        // Same slicing with a fixed width of 8: 32 sprites give a full row 2 (16 to 23), 20 give
        // four, and 10 give none.
        int spritesPerRow = 8;
        int startIndex = rowIndex * spritesPerRow;
        int count = Mathf.Min(spritesPerRow, allSprites.Length - startIndex);

        if (count <= 0)
        {
            return new Sprite[0];
        }

        Sprite[] row = new Sprite[count];
        System.Array.Copy(allSprites, startIndex, row, 0, count);
        return row;
    }

    /// <summary>
    /// Loads sprites from Resources path and sorts by underscore-number suffix.
    /// e.g. "Tako_move4x_0".."Tako_move4x_31" sorted 0..31
    /// </summary>
    Sprite[] LoadAndSortSprites(string resourcePath)
    {
        // Returns an empty array with a warning when nothing loads, so callers can rely on Length
        // instead of null checks.
        Sprite[] raw = Resources.LoadAll<Sprite>(resourcePath);
        if (raw == null || raw.Length == 0)
        {
            Debug.LogWarning($"No sprites found at Resources/{resourcePath}");
            return new Sprite[0];
        }

        // Orders by the trailing number so frame 10 follows 9 instead of following 1 as a name
        // sort would; names without a numeric suffix sort as 0.
        System.Array.Sort(raw, (a, b) =>
        {
            int numA = ExtractSpriteNumber(a.name);
            int numB = ExtractSpriteNumber(b.name);
            return numA.CompareTo(numB);
        });

        return raw;
    }

    /// <summary>
    /// Extracts number after last underscore: "Tako_move4x_12" → 12
    /// </summary>
    int ExtractSpriteNumber(string spriteName)
    {
        int lastUnderscore = spriteName.LastIndexOf('_');
        // Needs at least one character after the last underscore. No underscore, a trailing
        // underscore or a non-numeric suffix all give 0.
        if (lastUnderscore >= 0 && lastUnderscore < spriteName.Length - 1)
        {
            string numStr = spriteName.Substring(lastUnderscore + 1);
            if (int.TryParse(numStr, out int num))
                return num;
        }
        return 0;
    }

    // ==================== UI CREATION ====================

    void CreateBannerUI()
    {
        GameObject bannerCanvasObj = new GameObject("BannerCanvas");
        // The canvas is parented to this StageManager, not to runtimeRoot.
        bannerCanvasObj.transform.SetParent(transform);
        bannerCanvas = bannerCanvasObj.AddComponent<Canvas>();
        bannerCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // An overlay canvas at sorting order 110 draws over canvases with a lower order.
        bannerCanvas.sortingOrder = 110;

        UnityEngine.UI.CanvasScaler scaler = bannerCanvasObj.AddComponent<UnityEngine.UI.CanvasScaler>();
        scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Scales from a 1920 × 1080 reference, weighting width and height equally.
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        // Banner centered within the play area
        bannerRoot = new GameObject("StageClearBanner");
        bannerRoot.transform.SetParent(bannerCanvas.transform, false);
        RectTransform bannerRect = bannerRoot.AddComponent<RectTransform>();
        // The anchors span 45% of the screen width and 20% of its height, both centred at 0.5;
        // zero offsets make the rect fill exactly that box.
        bannerRect.anchorMin = new Vector2(0.275f, 0.40f);
        bannerRect.anchorMax = new Vector2(0.725f, 0.60f);
        bannerRect.offsetMin = Vector2.zero;
        bannerRect.offsetMax = Vector2.zero;
        UnityEngine.UI.Image bannerBG = bannerRoot.AddComponent<UnityEngine.UI.Image>();
        bannerBG.color = new Color(0.05f, 0.08f, 0.12f, 1f);
        // Neither the background nor the text is a raycast target, so the banner does not catch
        // pointer input.
        bannerBG.raycastTarget = false;

        // Banner text
        GameObject textObj = new GameObject("BannerText");
        textObj.transform.SetParent(bannerRoot.transform, false);
        bannerText = textObj.AddComponent<UnityEngine.UI.Text>();
        bannerText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        bannerText.fontSize = 48;
        bannerText.fontStyle = FontStyle.Bold;
        bannerText.color = UITheme.BannerColor;
        bannerText.alignment = TextAnchor.MiddleCenter;
        bannerText.raycastTarget = false;
        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        // Starts hidden; the banner coroutines show and hide it.
        bannerRoot.SetActive(false);
        bannerCreated = true;
    }

    IEnumerator ShowStageClearBanner(int stageNumber)
    {
        // Builds the banner on demand if this runs before DeferredSystemInit.
        if (!bannerCreated) CreateBannerUI();
        if (bannerRoot == null) yield break;

        // Stage number 0 selects the infinity text; positive numbers show the stage clear text.
        if (stageNumber > 0)
            bannerText.text = $"STAGE {stageNumber} CLEAR!";
        else
            bannerText.text = "INFINITY MODE";

        bannerRoot.SetActive(true);
        // Shown for 3 scaled seconds, then hidden.
        yield return new WaitForSeconds(3f);
        bannerRoot.SetActive(false);
    }

    IEnumerator ShowBossWarning()
    {
        if (!bannerCreated) CreateBannerUI();
        if (bannerRoot == null) yield break;

        bannerText.text = "WARNING";
        // The warning enlarges and recolours the shared text; the end of this coroutine restores
        // size 48 and the theme colour so the clear banner looks as before.
        bannerText.fontSize = 64;
        bannerRoot.SetActive(true);

        // Play warning siren
        AudioClip sirenClip = Resources.Load<AudioClip>("Sounds/freesound_community-siren-alert-96052");
        if (sirenClip != null)
        {
            if (sirenAudioSource == null)
                sirenAudioSource = gameObject.AddComponent<AudioSource>();
            sirenAudioSource.clip = sirenClip;
            // Volume is 0.3 scaled by the effects volume setting.
            sirenAudioSource.volume = 0.3f * UISound.EffectsVolume;
            sirenAudioSource.loop = false;
            sirenAudioSource.Play();
        }

        // Red flashing effect
        UnityEngine.UI.Image bg = bannerRoot.GetComponent<UnityEngine.UI.Image>();
        // Keeps the background colour so it can be put back after flashing.
        Color origBgColor = bg != null ? bg.color : Color.clear;

        float elapsed = 0f;
        float duration = 2.5f;
        float flashSpeed = 6f;

        while (elapsed < duration)
        {
            // t swings between 0 and 1 along a sine of elapsed × 6, one full swing about every
            // 1.05 s, so the 2.5 s warning flashes a little over twice.
            float t = Mathf.Sin(elapsed * flashSpeed) * 0.5f + 0.5f;
            bannerText.color = Color.Lerp(Color.red, Color.yellow, t);

            if (bg != null)
                bg.color = Color.Lerp(
                    new Color(0.15f, 0.02f, 0.02f, 0.95f),
                    new Color(0.10f, 0.08f, 0.02f, 0.95f),
                    t);

            // Unscaled time lets the flash run while SpawnBossSequence holds timeScale at 0.
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // Clean up
        if (sirenAudioSource != null && sirenAudioSource.isPlaying)
            sirenAudioSource.Stop();

        bannerRoot.SetActive(false);
        bannerText.fontSize = 48;
        bannerText.color = UITheme.BannerColor;
        if (bg != null)
            bg.color = origBgColor;
    }

    void ApplyStageVisualConfig(StageData stage)
    {
        // Stages without a visual config leave the frame and right panel unchanged.
        if (stage.visualConfig == null) return;

        if (GameAreaFrame.Instance != null)
            GameAreaFrame.Instance.ApplyStageVisual(stage.visualConfig);

        if (RightUIDecorator.Instance != null)
            RightUIDecorator.Instance.ApplyStageVisual(stage.visualConfig);
    }

    /// <summary>
    /// Rewrites every wave of the stage to one shared formation size and end delay taken from the
    /// profile. Each call starts from fixed base values, so applying it again does not compound.
    /// For example, EnemyBonus 0.5 with SpeedBonus 1 gives 9 enemies per formation, a 2.15 s wave
    /// end delay and a 1 s formation delay.
    /// </summary>
    void ApplyWaveDifficulty(StageData stage, DifficultySettings.WaveProfile profile)
    {
        float speedMult = 1f + profile.SpeedBonus;
        float enemyMult = 1f + profile.EnemyBonus;

        // === 속도 + 적 수 배율 ===
        int baseEnemies = 6;
        float baseWaveDelay = 4.3f;    // wave 종료 후 대기 기준
        float baseFormDelay = 2f;      // 편대 간 기준

        int enemiesPerForm = Mathf.RoundToInt(baseEnemies * enemyMult);
        // The floors of 0.5 s and 0.3 s keep large speed bonuses from shrinking delays toward
        // zero.
        float waveDelay = Mathf.Max(0.5f, baseWaveDelay / speedMult);
        float formDelay = Mathf.Max(0.3f, baseFormDelay / speedMult);

        foreach (WaveData wave in stage.waves)
        {
            wave.enemiesPerFormation = enemiesPerForm;
            wave.waveEndDelay = waveDelay;
            // Only waves that already had a formation delay get the new one, so zero-delay waves
            // still spawn their formations back to back.
            if (wave.formationDelay > 0f)
                wave.formationDelay = formDelay;
        }

        Debug.Log($"[DifficultySettings] {stage.stageName}: " +
            $"enemies/formation={enemiesPerForm} (base {baseEnemies} ×{enemyMult:F1}), " +
            $"waveDelay={waveDelay:F2}s (base {baseWaveDelay} ÷{speedMult:F1})");
    }

    // ==================== PUBLIC ACCESSORS ====================

    public int GetCurrentWave() => currentWaveIndex + 1;
    public int GetTotalEnemiesSpawned() => totalEnemiesSpawned;
    public bool IsBossSpawned() => bossSpawned;
    public bool IsStageComplete() => stageComplete;

    public float GetStageProgress()
    {
        // Fraction of the quota, so 50 of 100 gives 0.5. In infinity mode the count keeps rising
        // through SpawnFormationAndTrack, so the ratio can pass 1.
        if (allStages.Count > 0 && currentStageIndex < allStages.Count)
            return (float)totalEnemiesSpawned / allStages[currentStageIndex].enemiesToSpawnBoss;
        return 0f;
    }

    public string GetCurrentStageName()
    {
        if (infinityMode) return "Infinity Mode";
        if (currentStageIndex < allStages.Count)
            return allStages[currentStageIndex].stageName;
        return "Unknown";
    }

    public int GetEnemiesToSpawnBoss()
    {
        // Infinity mode has no quota and reports 0; an index past the list reports 100.
        if (infinityMode) return 0;
        if (currentStageIndex < allStages.Count)
            return allStages[currentStageIndex].enemiesToSpawnBoss;
        return 100;
    }

    public bool IsInfinityMode() => infinityMode;
    public float GetStageElapsedTime() => Time.time - stageStartTime;
    public int GetInfinityWaveCount() => infinityWaveCount;
    public int GetStageCount() => allStages.Count;

    public string GetStageBossName(int index)
    {
        if (index < 0 || index >= allStages.Count) return "Unknown";
        // Indices 0 to 3 get fixed labels; the bounds check uses the stage count, and an index
        // past the label array would fall back to the stage name.
        string[] names = { "S1 Tako Boss", "S2 Pumpkin Boss", "S3 Whale Boss", "S4 Scorpion Boss", "Scorpion Boss" };
        return index < names.Length ? names[index] : allStages[index].stageName + " Boss";
    }

    public void OnPlayerDamaged()
    {
        // Only affects the perfect-stage reward for the stage being played.
        stagePerfect = false;
    }

    public void ResetStage()
    {
        // StopAllCoroutines ends every coroutine on this component, boss and banner routines
        // included, not just the master one; it runs only when a master coroutine was started.
        if (masterCoroutine != null)
            StopAllCoroutines();

        currentStageIndex = 0;
        currentWaveIndex = 0;
        totalEnemiesSpawned = 0;
        bossSpawned = false;
        stageComplete = false;
        stageActive = false;
        infinityMode = false;
        infinityWaveCount = 0;
        infinityBossCount = 0;
        infinityCycleIndex = 0;
        infinityCycleCount = 0;
        bossDefeatedFlag = false;

        if (bannerRoot != null)
            bannerRoot.SetActive(false);

        if (EnemyManager.Instance != null)
        {
            EnemyManager.Instance.ResetEnemyCounter();
            // Turns off the spawning-during-boss setting that infinity mode switched on.
            EnemyManager.Instance.allowSpawnDuringBoss = false;
        }

        // Character expression reset
        if (CharacterExpressionSystem.Instance != null)
            CharacterExpressionSystem.Instance.ResetExpression();

        // Item system reset
        if (ItemDropSystem.Instance != null)
            ItemDropSystem.Instance.ResetItems();
        if (UpgradeShopUI.Instance != null && UpgradeShopUI.Instance.IsOpen())
            UpgradeShopUI.Instance.CloseShop(true);
        if (BombSystem.Instance != null)
            BombSystem.Instance.ResetBombs();
        if (RightUIDecorator.Instance != null)
            RightUIDecorator.Instance.SetPowerGauge(0f);

        // Starts the flow again from AllStagesRoutine, which reads SelectedStage and the test-mode
        // flag anew.
        masterCoroutine = StartCoroutine(AllStagesRoutine());
    }

    void OnDestroy()
    {
        // Stops this component's coroutines so none keeps stepping after the object is destroyed.
        StopAllCoroutines();
    }

    // ==================== DATA ====================

    [System.Serializable]
    public class WaveData
    {
        public string waveName;
        public EnemyManager.FormationType[] formations;
        public EnemyManager.FirePattern firePattern;
        /// <summary>
        /// For stage waves this value, like waveEndDelay, is replaced by ApplyWaveDifficulty before
        /// the stage runs.
        /// </summary>
        public int enemiesPerFormation;
        public float formationDelay;
        public float waveEndDelay;
    }

    [System.Serializable]
    public class StageData
    {
        public string stageName;
        public int stageNumber;
        /// <summary>
        /// Number of tracked enemies that must spawn before RunSingleStage starts the boss
        /// sequence.
        /// </summary>
        public int enemiesToSpawnBoss;
        public List<WaveData> waves;
        public int bossHP;
        public float bossFireRate;
        public float bossSpeed;
        public float bossRange;
        public float bossScale;
        public float bossEnterSpeed;
        public float bossPatternInterval;
        public int bossBonusScore;
        public StageVisualConfig visualConfig;
        public GameObject bossPrefabOverride;
        public string bossTextureFolder;
        public bool bossCanTackle;
        public bool bossChargeAndReturn;
        /// <summary>
        /// Used when a stage turns on tackling without giving its own numbers; stages 2 and 3 set
        /// their own cooldown and speed.
        /// </summary>
        public float bossTackleCooldown = 8f;
        public float bossTackleSpeed = 12f;
        public float bossReturnSpeed = 3.5f;
        public float bossColliderScale = 0.6f;
        /// <summary>
        /// The -1 default means no separate Y scale; the boss setup applies this only when it is
        /// zero or above.
        /// </summary>
        public float bossColliderScaleY = -1f;
        public Vector2 bossColliderOffset = Vector2.zero;
        public float bossBulletSpeedMult = 1f;
    }
}
