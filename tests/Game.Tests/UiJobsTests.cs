/*
 * Drives the battle scene through simulated keys, clicks, scrolls and frames, checking cut-ins,
 * the pause and help menus, the shops, the CD player and saved progress. LoadBattle is the common
 * entry: it sets prefs, loads the scene and, when the story is skipped, taps Space until input is
 * unblocked, so most tests start in live play. Named and Shown find UI by object name or by exact
 * text, and Advance and OpenShop wrap the cut-in and shop steps with their checks.
 * PauseMenu.IsPaused, StageManager.IsInputBlocked and Time.timeScale are read as the scene's
 * shared state.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The battle scene's UI jobs (J10-J16), run through the scene ShootingSceneSetup builds.</summary>
public class UiJobsTests : EngineTest, IDisposable
{
    /// <summary>
    /// This resource path is the track the stage starts with; J13 asserts it as the opening battle
    /// track.
    /// </summary>
    private const string StageTrack = "Sounds/BGM2/この私は最強宇宙魔法美少女！";

    // The battle scene as the host loads it, past the first-launch wipe; with skipStory the saved
    // skip flag skips the story and Space taps end the intro dialogue.
    private static void LoadBattle(bool skipStory = true)
    {
        // Without this flag the first-launch wipe would clear the prefs that tests set before
        // loading.
        PlayerPrefs.SetInt("FORCE_RESET_V1", 1);
        if (skipStory) PlayerPrefs.SetInt("SkipStory_Stage1", 1);
        StandIn.MoveMouse(100, 100);
        LoadScene<ShootingSceneSetup>("ShootingScene");
        Frames(1);
        if (!skipStory) return;
        // The taps stop as soon as input is unblocked. The cap of 300 makes a dialogue that never
        // ends fail the assert below instead of looping forever.
        for (int i = 0; i < 300 && StageManager.IsInputBlocked; i++) Tap("Space");
        Assert.False(StageManager.IsInputBlocked);
    }

    // The shop's pause flag is a static that outlives the world; a new process starts with it clear.
    public new void Dispose()
    {
        // J15 checks that this flag is false after leaving the shop, so a value left from an
        // earlier test would corrupt that check.
        OptionTestLayout.IsPaused = false;
        base.Dispose();
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, and First throws when none has the name, so a
    /// hidden or missing element fails the test at the lookup.
    /// </summary>
    private static RectTransform Named(string name) =>
        UnityEngine.Object.FindObjectsOfType<RectTransform>().First(r => r.name == name);

    /// <summary>
    /// Returns null when no active Text matches, which lets tests check for absence with
    /// Assert.NotNull or assert on what was found.
    /// </summary>
    private static Text Shown(string text) =>
        UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.text == text);

    // Advances a cut-in with Space or clicks, far faster than its lines would pass on their own;
    // time runs again once it is gone (the defeat cut-in lingers a second after its last line).
    private static void Advance(Action input)
    {
        Assert.True(DialogueSystem.Instance.IsShowingDialogue());
        Assert.Equal(0f, Time.timeScale);
        // At most 20 inputs are sent, so a cut-in that never closes fails the next assert.
        for (int i = 0; i < 20 && DialogueSystem.Instance.IsShowingDialogue(); i++) input();
        Assert.False(DialogueSystem.Instance.IsShowingDialogue());
        // 61 frames cover the one-second linger at the 60 frames per second the tests assume,
        // after which time must be running again.
        Frames(61);
        Assert.Equal(1f, Time.timeScale);
    }

    private static void OpenShop()
    {
        Tap("T");
        Assert.True(UpgradeShopUI.Instance.IsOpen());
    }

    [Fact]
    public void J10_StorySkipToggleCutInsAdvanceWithTimeStoppedIgnoreEscAndCompanionLinesDoNot()
    {
        // Without skipStory the story viewer plays first and stops time.
        LoadBattle(skipStory: false);
        Frames(4);
        Assert.True(StageStoryViewer.Instance.IsActive);
        Assert.Equal(0f, Time.timeScale);
        // Clicking the unchecked toggle saves the skip flag for stage 1 at once.
        Click(Shown("Skip Story [ ]"));
        Assert.Equal(1, PlayerPrefs.GetInt("SkipStory_Stage1"));
        // Waits up to 120 frames for the intro cut-in. The null check covers the time before the
        // DialogueSystem exists.
        for (int i = 0; i < 120 && !(DialogueSystem.Instance != null && DialogueSystem.Instance.IsShowingDialogue()); i++) Frames(1);
        Assert.False(StageStoryViewer.Instance.IsActive);
        Tap("Escape");                                          // no pause during a cut-in
        Assert.False(PauseMenu.IsPaused);
        Advance(() => Tap("Space"));                          // stage intro
        // Each cut-in kind is started directly and advanced the same way, checking that every one
        // stops time.
        DialogueSystem.Instance.PlayBossEntrance("Stage 1");
        Frames(1);
        Advance(() => Tap("Space"));
        DialogueSystem.Instance.PlayBossDefeat("Stage 1");
        Frames(1);
        // The defeat cut-in is advanced by clicks on the status canvas instead of Space.
        Advance(() => Click(Named("StatusCanvas")));
        // A wave comment is a companion line: no cut-in opens and time keeps running, but its
        // text, marked with ♥, appears in the battle UI.
        DialogueSystem.Instance.PlayWaveComment(3);
        Frames(1);
        Assert.False(DialogueSystem.Instance.IsShowingDialogue());
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains(BattleUILayout.Instance.GetComponentsInChildren<Text>(), t => t.text.Contains("♥"));
    }

    [Fact]
    public void J10_StoryScenesWithoutLinesShowTheirArtworkAndTheStoryGoesOn()
    {
        StoryScene[] intro = Resources.LoadAll<GalleryPageData>("Data/GalleryPages").Single(p => p.stageId == 1).introStoryScenes;
        // Empties the lines of the first two stage 1 intro scenes, so they have artwork only.
        intro[0].dialogueLines = intro[1].dialogueLines = null;
        LoadBattle(skipStory: false);
        Frames(4);
        Assert.True(StageStoryViewer.Instance.IsActive);
        // Taps until input is unblocked, showing that scenes with no lines still let the story
        // finish.
        TapUntil(() => !StageManager.IsInputBlocked);
        Assert.False(StageStoryViewer.Instance.IsActive);       // else the ship stays frozen
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void J10_ACutInStartedInTheSecondAfterTheBossDefeatCutInKeepsItsOverlay()
    {
        LoadBattle();
        // The defeat cut-in lingers a second after its last line, so the next cut-in below starts
        // inside that second.
        DialogueSystem.Instance.PlayBossDefeat("Stage 1");
        Frames(1);
        TapUntil(() => !DialogueSystem.Instance.IsShowingDialogue());
        DialogueSystem.Instance.PlayInfinityIntro();
        // 90 frames passes the end of the linger. The infinity intro must still be showing its
        // line, with time stopped.
        Frames(90);
        Assert.True(DialogueSystem.Instance.IsShowingDialogue() && Shows("♥~... O~... ♥~~...!!"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void J11_EscPausesClicksOnResumeHelpAndToTitleWork()
    {
        // To Title loads the map, so the map scene is registered first.
        RegisterScene<StageSelectionSetup>("MainMenuScene");
        LoadBattle();
        Tap("Escape");
        Assert.True(PauseMenu.IsPaused);
        // Clicking Resume unpauses and sets the time scale back to 1.
        Click(Shown("Resume"));
        Assert.False(PauseMenu.IsPaused);
        Assert.Equal(1f, Time.timeScale);

        Tap("Escape");
        Click(Shown("Help"));
        Assert.True(HelpMenu.Instance.IsOpen());
        // Escape closes only the help menu and leaves the game paused.
        Tap("Escape");
        Assert.False(HelpMenu.Instance.IsOpen());
        Assert.True(PauseMenu.IsPaused);
        // Leaving for the title also restores the time scale the pause had set to 0.
        Click(Shown("To Title"));
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        // The battle's systems (EnemyManager, the CD player, ...) do not follow into the map.
        Assert.Null(UnityEngine.Object.FindObjectOfType<FlopCDPlayerDisplay>());
        Assert.Null(UnityEngine.Object.FindObjectOfType<EnemyManager>());
    }

    [Fact]
    public void J12_APriceClickBuysWithCoinsAnotherIsRefusedAndResetRestoresLevel0()
    {
        // 10600 coins pay for the 500 upgrade and the 10,000 upgrade, leaving 100, which is too
        // little for a second 500 upgrade.
        PlayerPrefs.SetInt("TotalCoins", 10600);
        LoadBattle();
        // The level-0 values are kept so the reset can be checked against them.
        float rate = PlayerFireSystem.Instance.fireRate, speed = PlayerController.Instance.moveSpeed;
        Assert.Equal(3.5f * 0.7f, speed, 3);                   // level 0
        OpenShop();
        Click(Named("Btn_0"));                                  // Fire Rate, 500 G
        Assert.Equal(1, PlayerPrefs.GetInt("Upgrade_FireRate"));
        // A lower fireRate value is the upgraded, faster rate.
        Assert.True(PlayerFireSystem.Instance.fireRate < rate);
        Click(Named("Btn_2"));                                  // Move Speed, 10,000 G
        Assert.Equal(100, RewardManager.Instance.GetCoins());
        Assert.True(PlayerController.Instance.moveSpeed > speed);
        // Declined: the level stays 0 and the 100 coins stay.
        Click(Named("Btn_1"));                                  // Damage, 500 G: not enough coins
        Assert.Equal(0, PlayerPrefs.GetInt("Upgrade_Damage"));
        Assert.Equal(100, RewardManager.Instance.GetCoins());
        // The reset refunds all 10,500 spent, back to 10600, and puts every stat back to its
        // level-0 value.
        Click(Shown("RESET SKILLS"));
        Assert.Equal(10600, RewardManager.Instance.GetCoins());
        Assert.Equal(0, UpgradeSystem.Instance.GetUpgradeLevel(UpgradeSystem.UpgradeType.FireRate));
        Assert.Equal(rate, PlayerFireSystem.Instance.fireRate);
        Assert.Equal(speed, PlayerController.Instance.moveSpeed);
    }

    [Fact]
    public void J13_StageMusicPlaysKeysAndCdButtonsChangeOrPauseItAndTheCdShowsTheVolume()
    {
        // The keys and CD buttons cycle only through bought tracks, so two are marked owned.
        PlayerPrefs.SetInt("BGMOwned_" + StageTrack, 1);      // keys and buttons go through the bought tracks
        PlayerPrefs.SetInt("BGMOwned_Sounds/BGM2/宇宙天気晴れ！", 1);
        LoadBattle();
        BGMManager bgm = BGMManager.Instance;
        Assert.Equal(StageTrack, bgm.BattleBGMPath);
        Assert.True(bgm.GetAudioSource().isPlaying);
        // PageDown moves to the other owned track and PageUp goes back. BtnNext and BtnPrev then
        // repeat this by click.
        Tap("PageDown");
        string next = bgm.BattleBGMPath;
        Assert.NotEqual(StageTrack, next);
        Tap("PageUp");
        Assert.Equal(StageTrack, bgm.BattleBGMPath);
        Click(Named("BtnNext"));
        Assert.Equal(next, bgm.BattleBGMPath);
        Click(Named("BtnPrev"));
        Assert.Equal(StageTrack, bgm.BattleBGMPath);
        // BtnPauseGroup stops playback and BtnPlay resumes it.
        Click(Named("BtnPauseGroup"));
        Assert.False(bgm.GetAudioSource().isPlaying);
        Click(Named("BtnPlay"));
        Assert.True(bgm.GetAudioSource().isPlaying);
        // After one frame the CD shows a volume of 0.8 as the digit sprites 8 and 0.
        bgm.SetBGMVolume(0.8f);
        Frames(1);
        Assert.Equal("No 6-9_8", Named("VolDigit_1").GetComponent<Image>().sprite.name);
        Assert.Equal("No 6-9_0", Named("VolDigit_2").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void J14_BgmShopScrollsShowsARowPlaysItsPreviewBuysItAndEscBringsBackTheShopMusic()
    {
        // 2000 coins is less than the 3000 price. The later 1000 makes exactly 3000, so the
        // purchase leaves 0.
        PlayerPrefs.SetInt("TotalCoins", 2000);
        LoadBattle();
        OpenShop();
        Click(Named("RightPanel_BGM"));
        Frames(60);                                             // the upgrade panel slides out first
        Assert.True(BuyBGMTestLayout.Instance.IsOpen);
        // After scrolling, the shop music's clip name, which is checked again at the end, is still
        // shown.
        StandIn.Scroll(-1);
        Frames(1);
        Assert.NotNull(Shown("アップグレードセンター"));
        // Selecting a track that is not owned shows its preview time as 0:00 / 0:15.
        Click(Named("Row_1"));                                  // イントロな登場, not owned, 3000G
        Assert.NotNull(Shown("0:00 / 0:15"));
        Click(Named("PreviewButton"));
        Assert.True(BuyBGMTestLayout.Instance.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(0f, Time.timeScale);
        // 16 seconds of frames pass with the time scale at 0. The preview must still stop at 15 s,
        // so its timing does not follow the time scale.
        Frames(16 * 60);                                        // cut at 15 s although the shop stops time
        Assert.False(BuyBGMTestLayout.Instance.GetComponent<AudioSource>().isPlaying);
        Assert.NotNull(Shown("0:15 / 0:15"));
        Click(Named("buyButton"));                              // 2000 coins: nothing changes
        Assert.Equal(2000, RewardManager.Instance.GetCoins());
        RewardManager.Instance.AddCoins(1000);
        Click(Named("buyButton"));
        Assert.Equal(0, RewardManager.Instance.GetCoins());
        // The prefs start with no owned tracks, so the list holds just the one bought.
        Assert.Equal(new[] { "Sounds/BGM2/イントロな登場" }, BGMManager.Instance.GetOwnedBattleTracks());
        // Once owned, the buy button is disabled.
        Assert.False(Named("buyButton").GetComponent<Button>().interactable);
        // Escape closes only the music shop. The upgrade shop stays open and its music plays
        // again.
        Tap("Escape");
        Assert.False(BuyBGMTestLayout.Instance.IsOpen);
        Assert.True(UpgradeShopUI.Instance.IsOpen());
        Assert.Equal("アップグレードセンター", BGMManager.Instance.GetCurrentClipName());
    }

    [Fact]
    public void J15_ACoverOpensItsFlyerAndBuyMagazineGoesThroughTheLoadingSceneToTheGallery()
    {
        RegisterScene<MagazineLoadingScreen>("MagazineLoadingScene");
        RegisterScene<MagazineGalleryUI>("GalleryScene");
        LoadBattle();
        OpenShop();
        Click(Named("RightPanel_Gallery"));
        Frames(60);
        Assert.True(MagazineShelfUI.IsOpen);
        // The click lands on the cover's HitArea child, which opens that magazine's flyer in a
        // popup.
        Click(Named("Btn_DL Magazine").Find("HitArea"));
        Assert.True(MagazineShelfUI.IsPopupOpen);
        Assert.Equal("DL Magazine -3", Named("Content").GetComponent<Image>().sprite.name);
        // Escape closes the flyer only, leaving the shelf open.
        Tap("Escape");
        Assert.False(MagazineShelfUI.IsPopupOpen);
        Assert.True(MagazineShelfUI.IsOpen);
        // Buying goes to the loading scene first, and 100 frames later the loading scene has moved
        // on to the gallery.
        Click(Named("Btn_BuyMagazine").Find("HitArea"));
        Assert.Equal("MagazineLoadingScene", SceneManager.GetActiveScene().name);
        Frames(100);
        Assert.Equal("GalleryScene", SceneManager.GetActiveScene().name);
        Assert.False(OptionTestLayout.IsPaused);                // the shop's pause does not follow
    }

    [Fact]
    public void J16_ProgressIsReadBackOnTheNextRunAndRewardsUnlockOnTheirConditions()
    {
        // Three hits, each after the invincibility frames: killed by a Tako.
        void Die()
        {
            for (int hit = 0; hit < 3; hit++)
            {
                PlayerController.Instance.TakeDamage("Tako");
                Frames(130);
            }
            Assert.True(GameOverScreen.IsGameOver);
        }
        RegisterScene<StageSelectionSetup>("MainMenuScene");
        LoadBattle();
        RewardManager rewards = RewardManager.Instance;
        // 10000 points and a combo of 20 meet the score and combo reward conditions in the first
        // run.
        rewards.OnEnemyKilled(10000);                           // ScoreMilestone 10000
        rewards.OnComboUpdate(20);                              // ComboReach 20
        Die();
        // Space on the game-over screen returns to the map, and the next battle runs in the same
        // process with the same RewardManager.
        Tap("Space");                                           // to the map, then the next battle in this process
        LoadBattle();
        rewards.OnEnemyKilled(6000);
        // A second run of 6000 leaves the high score at 10000, so it keeps the best run rather
        // than the sum of 16000.
        Assert.Equal(10000, rewards.GetHighScore());            // the best run, not the sum
        Assert.Equal(2, rewards.GetGamesPlayed());
        // The coins are recorded here and must be the same after the restart.
        int coins = rewards.GetCoins();
        Die();

        // Resetting with the same prefs file acts as a new process, so only saved prefs carry the
        // progress over.
        StandIn.Reset(prefsFile: PrefsFile, seed: 1);
        LoadBattle();
        rewards = RewardManager.Instance;
        Assert.Equal(coins, rewards.GetCoins());
        Assert.Equal(10000, rewards.GetHighScore());
        // Two kills were reported, one in each run.
        Assert.Equal(2, rewards.GetTotalKills());
        Assert.True(rewards.IsRewardUnlocked("reward_score_10000"));
        Assert.True(rewards.IsRewardUnlocked("reward_combo_20"));
        // Dying to a Tako unlocked this reward, and the check uses the overload that takes the
        // RewardData itself.
        Assert.True(rewards.IsRewardUnlocked(rewards.GetAllRewards().First(r => r.rewardId == "reward_killed_by_tako")));
    }
}
