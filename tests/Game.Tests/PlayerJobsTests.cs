/*
 * Flies the player's ship in the battle scene with keyboard input and checks movement, firing,
 * damage and game over, combo and power, the bomb, the collider view and the letterbox. In Hold,
 * the keys all go down together, stay held for the given number of frames and come up with no
 * frame after, so the release takes effect in whatever frames the test runs next. Enemies and
 * bullets are placed directly through EnemyManager, so each hit lands where and when the test
 * needs it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The player's jobs (J2-J4, J8, J9, J17) in the battle scene as ShootingSceneSetup builds it.</summary>
public class PlayerJobsTests : EngineTest
{
    private static void Hold(int frames, params string[] keys)
    {
        foreach (string k in keys) StandIn.KeyDown(k);
        Frames(frames);
        foreach (string k in keys) StandIn.KeyUp(k);
    }

    [Fact]
    public void J2_HeldKeysFlyTheShipAndTheBoundaryStopsIt()
    {
        // Holding left and up for 200 frames (3.3 s) must carry the ship into the top-left corner,
        // within 0.3 of both bounds.
        Vector3 start = OpenBattle().transform.position;
        GameBoundary b = GameBoundary.Instance;
        Hold(200, "A", "UpArrow");
        Vector3 corner = PlayerController.Instance.transform.position;
        Assert.True(corner.x < start.x && corner.y > start.y + 3f);
        Assert.InRange(corner.x, b.LeftBound, b.LeftBound + 0.3f);
        Assert.InRange(corner.y, b.TopBound - 0.3f, b.TopBound);
        Hold(60, "RightArrow", "S");
        // One second diagonally at Move Speed level 0: 0.7 of 3.5 per second, over the square root of 2.
        Vector3 moved = PlayerController.Instance.transform.position - corner;
        // 2.45 per second divided by 1.414 is about 1.73 per axis for the 60 frames, inside both
        // windows; y is negative because S moves down.
        Assert.InRange(moved.x, 1.6f, 1.85f);
        Assert.InRange(moved.y, -1.85f, -1.6f);
    }

    [Fact]
    public void J3_SpaceAndZFireVolleysWhoseKillsAddScoreCoinsAndCombo()
    {
        Vector3 ship = OpenBattle().transform.position;
        RewardManager.Instance.coinDropChance = 1f;
        // A coin chance of 1 makes every kill drop coins; the three targets stand in a row 3, 4
        // and 5 units to the ship's right.
        Enemy first = EnemyManager.Instance.SpawnEnemy(ship + new Vector3(3f, 0f), EnemyManager.FirePattern.Single);
        for (int i = 1; i < 3; i++) EnemyManager.Instance.SpawnEnemy(ship + new Vector3(3f + i, 0f), EnemyManager.FirePattern.Single);
        Hold(60, "Space");
        Assert.Equal(Enemy.EnemyState.Death, first.GetState());
        Hold(120, "Z");
        int score = GameUIManager.Instance.GetScore();
        // The 300 score and 30 coins thresholds mean at least 100 score and 10 coins per kill on
        // average over the three kills.
        Assert.True(score >= 300);
        Assert.True(Shows("Score: " + score));
        Assert.True(RewardManager.Instance.GetCurrentRunKills() >= 3);
        Assert.True(RewardManager.Instance.GetCoins() >= 30);
        Assert.True(ComboSystem.Instance.GetCurrentCombo() >= 3);
    }

    [Fact]
    public void J4_BulletsAndBodiesCostLivesWithInvincibilityThenGameOverSavesStopsAndSpaceGoesToTheMap()
    {
        // Registered first, so the Space press at game over has a MainMenuScene to load.
        RegisterScene<StageSelectionSetup>("MainMenuScene");
        PlayerController player = OpenBattle();
        void Bullet()
        {
            // A bullet fired at the ship's own position hits it within the five frames.
            EnemyManager.Instance.FireBullet(player.transform.position, Vector3.left, 0f, "Test");
            Frames(5);
        }
        void WaitOutInvincibility()
        {
            for (int i = 0; i < 300 && player.IsInvincible(); i++) Frames(1);
            Assert.False(player.IsInvincible());
        }
        Bullet();
        Assert.True(Shows("Lives: 2") && player.IsInvincible());
        // A second bullet while the ship is invincible costs no life.
        Bullet();
        Assert.Equal(2, player.GetCurrentLives());
        WaitOutInvincibility();
        // An enemy spawned on the ship takes the next life by contact.
        EnemyManager.Instance.SpawnEnemy(player.transform.position, EnemyManager.FirePattern.Single);
        Frames(2);
        Assert.True(Shows("Lives: 1"));
        WaitOutInvincibility();
        PlayerPrefs.SetInt("TotalKills", -1);                   // only a save at game over rewrites it
        Bullet();
        Assert.True(Shows("Lives: 0"));
        Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name == "PlayerExplosion");
        Vector3 wreck = player.transform.position;
        Hold(30, "Z", "RightArrow");                            // the explosion plays: no flight, no shots
        Assert.Equal(wreck, player.transform.position);
        Assert.Empty(Object.FindObjectsOfType<PlayerBullet>());
        // One more second for the explosion to end: the ship is hidden, game over shows, the save
        // replaces -1 with the real kill total and timeScale is 0.
        Frames(60);
        Assert.False(player.gameObject.activeSelf);
        Assert.True(GameOverScreen.IsGameOver && Shows("GAME OVER"));
        Assert.Equal(RewardManager.Instance.GetTotalKills(), PlayerPrefs.GetInt("TotalKills"));
        Assert.Equal(0f, Time.timeScale);
        // Escape opens no pause during game over; Space then loads the map and sets timeScale back
        // to 1.
        Tap("Escape");
        Assert.False(PauseMenu.IsPaused);
        Tap("Space");
        Assert.Equal("MainMenuScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void J8_KillsBuildComboAndPowerAndAFullGaugePowersUpAndAddsABomb()
    {
        OpenBattle();
        RightUIDecorator power = RightUIDecorator.Instance;
        Image face = Object.FindObjectsOfType<Image>().First(i => i.name == "MiddleCharacterFace2");
        void Kill() => EnemyManager.Instance.SpawnEnemy(new Vector3(0f, 3f), EnemyManager.FirePattern.Single).TakeHit(1);
        for (int i = 0; i < 10; i++) Kill();
        Assert.Equal(10, ComboSystem.Instance.GetCurrentCombo());
        Assert.True(Shows("10 COMBO!"));
        // Ten kills give 10.5 power; adding 64.5 reaches 75, which after a second shows the
        // stage-4 face.
        Assert.Equal(10.5f, power.GetCurrentPower(), 3);
        Frames(60);
        Assert.Equal("MiddleCharacterFace2_0", face.sprite.name);
        power.AddPower(64.5f);
        Frames(60);
        Assert.Equal("FaceStage4_0", face.sprite.name);
        // 24 more makes 99 and the next kill fills the gauge: power returns to 0, the power-up
        // starts, fire rate falls below base, damage rises by 2 and one bomb is added.
        power.AddPower(24f);
        Kill();
        Frames(1);
        Assert.Equal(0f, power.GetCurrentPower());
        Assert.True(PowerGaugeSystem.Instance.IsPowerUpActive && PlayerFireSystem.Instance.IsPowerUpActive());
        Assert.True(PlayerFireSystem.Instance.fireRate < PlayerFireSystem.Instance.baseFireRate);
        Assert.Equal(PlayerFireSystem.Instance.baseDamage + 2, PlayerFireSystem.Instance.GetCurrentDamage());
        Assert.Equal(1, BombSystem.Instance.GetBombCount());
        Assert.Equal("FaceStage5AfterSkill (2)_0", face.sprite.name);
    }

    [Fact]
    public void J9_TheBombKeyPlaysTheCutInWhichEscPausesThenHitsTheBoss()
    {
        OpenBattle();
        EnemyManager.Instance.SpawnBoss();
        BaseBoss boss = EnemyManager.Instance.GetActiveBoss();
        for (int i = 0; i < 600 && !boss.IsHittable(); i++) Frames(1);
        BombSystem bombs = BombSystem.Instance;
        // One bomb is added so that X has one to use.
        bombs.AddBomb();
        int hp = boss.GetCurrentHP();
        Tap("X");
        Assert.True(bombs.IsCutInPlaying && Shows("BOMB!"));
        Assert.Equal(0, bombs.GetBombCount());
        // Escape during the cut-in is ignored: two seconds later it is still playing with no
        // pause, and 80 frames after a second Escape it is over and the boss has lost exactly
        // bombDamage.
        Tap("Escape");
        Frames(120);
        Assert.True(bombs.IsCutInPlaying);
        Assert.False(PauseMenu.IsPaused);
        Tap("Escape");
        Frames(80);
        Assert.False(bombs.IsCutInPlaying);
        Assert.Equal(hp - bombs.bombDamage, boss.GetCurrentHP());
        Assert.Equal(1, PlayerPrefs.GetInt("BombUses"));
    }

    [Fact]
    public void J17_F5TogglesTheColliderViewAndThe16By9ScreenNeedsNoLetterbox()
    {
        OpenBattle();
        Tap("F5");
        Assert.True(ColliderVisualizer.Instance.showColliders);
        Tap("F5");
        Assert.False(ColliderVisualizer.Instance.showColliders);
        Camera cam = Camera.main;
        TestRatio ratio = cam.GetComponent<TestRatio>();
        // With the screen at 16:9, the camera keeps the full viewport and all four letterbox bars
        // stay hidden.
        Assert.False(ratio.HasLetterboxing());
        Assert.Equal(new Rect(0, 0, 1, 1), cam.rect);
        Transform bars = cam.transform.Find("LetterboxBars");
        Assert.Equal(4, bars.childCount);
        Assert.All(bars.Cast<Transform>(), bar => Assert.False(bar.gameObject.activeSelf));
    }
}
