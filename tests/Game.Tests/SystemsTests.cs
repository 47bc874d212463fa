using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Test mode off after each test.</summary>
public abstract class SystemsTest : EngineTest, IDisposable
{
    public new void Dispose()
    {
        TestModeManager.IsTestMode = false;
        base.Dispose();
    }
}

public class BombAndBossTests : SystemsTest
{
    // A Boss with one idle frame, configured as a stage does; x 0 is past its arrival point, so
    // it is active (hittable) after its first frame.
    private static Boss ActiveBoss(int hp)
    {
        Boss boss = Make<Boss>();
        Sprite idle = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 8f);
        boss.SetSprites(new[] { idle }, null, null, null, null, false);
        boss.ConfigureForStage(hp, 1f, 0f, 1f, 1f, 1f, 5f);
        Frames(1);
        return boss;
    }

    // The battle stage in test mode: StageManager makes the BombSystem and lifts the input block.
    private static BombSystem StageBombs()
    {
        TestModeManager.IsTestMode = true;
        Make<StageManager>();
        Frames(10);
        Assert.False(StageManager.IsInputBlocked);
        return BombSystem.Instance;
    }

    [Fact]
    public void BombKeyDoesNothingWithoutBombs()
    {
        BombSystem bombs = StageBombs();
        Tap("X");
        Assert.False(bombs.IsCutInPlaying);
    }

    [Fact]
    public void AHitDuringTheTackleWarningLetsTheTackleRunAndEnd()
    {
        Boss boss = ActiveBoss(10);
        boss.ConfigureChargeAndReturn(true, 1f, 10f, 10f);
        Frames(61);
        Assert.Equal(Boss.BossState.TackleWarning, boss.GetState());
        boss.TakeHit(1);
        Frames(125);                                            // the 2 s warning, then the charge and return
        Assert.Equal(Boss.BossState.Active, boss.GetState());
        Assert.False(boss.transform.Find("TackleWarning").gameObject.activeSelf);
    }

    // StageManager subscribes to OnBossDefeated only for a boss it spawned from a prefab, so the
    // rule is checked at the boss: its death sequence ends by invoking the handler once.
    [Fact]
    public void ABossKilledByHitsReportsItsDefeatOnceAfterItsDeathSequence()
    {
        Boss boss = ActiveBoss(3);
        int defeats = 0;
        boss.OnBossDefeated += () => defeats++;
        boss.TakeHit(2);
        boss.TakeHit(1);
        Assert.False(boss.IsHittable());
        Frames(60);
        Assert.Equal(0, defeats);
        Frames(120);
        Assert.Equal(1, defeats);
        Assert.True(boss == null);
    }
}

public class PauseMenuTests : SystemsTest
{
    // A battle scene holding only the sound managers; the menu attaches itself on load. The mouse
    // rests in a corner, off the menu's buttons.
    private static void LoadBattleScene()
    {
        StandIn.MoveMouse(0, 0);
        StandIn.RegisterScene("ShootingScene", () => { Make<BGMManager>(); Make<UISound>(); });
        StandIn.LoadScene("ShootingScene");
        Frames(1);
        Assert.True(PauseMenu.Instance != null);
    }

    [Fact]
    public void EscPausesAndInSettingsRightRaisesBgmAndShiftRightTheEffects()
    {
        LoadBattleScene();
        UISound.Instance.SetEffectsVolume(0.5f);
        Tap("Escape");
        Assert.True(PauseMenu.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Tap("DownArrow");
        Tap("Enter");
        Tap("RightArrow");
        StandIn.KeyDown("Shift");
        Tap("RightArrow");
        StandIn.KeyUp("Shift");
        Assert.Equal(0.6f, BGMManager.Instance.GetBGMVolume(), 3);
        Assert.Equal(0.6f, UISound.EffectsVolume, 3);
    }

    [Fact]
    public void PausingAgainHighlightsResumeAloneWhateverWasSelectedBefore()
    {
        LoadBattleScene();
        Tap("Escape");
        Tap("DownArrow");                                       // Settings
        Tap("Escape");                                          // back into play
        Tap("Escape");
        Sprite Button(string label) =>
            UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().First(t => t.text == label).transform.parent.GetComponent<UnityEngine.UI.Image>().sprite;
        Assert.Equal("Button_Hover", Button("Resume").name);
        Assert.Equal("Button_Normal", Button("Settings").name);
    }
}
