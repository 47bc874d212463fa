/*
 * Plays the battle scene end to end. Each test opens it with OpenBattle, then advances frames,
 * taps Space through dialogues and checks the game's singleton managers and the visible Text. Each
 * wait is a loop capped at a count of passes that stops as soon as its condition holds, so a
 * stalled game fails an assertion instead of hanging. Long stretches are fast-forwarded by raising
 * Time.timeScale, which multiplies the fixed 1/60 s step of each frame.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The battle's flow (J1 stage run, J5 special enemies, J6 bosses, J7 items) in the scene ShootingSceneSetup builds.</summary>
public class BattleFlowTests : EngineTest
{
    [Fact]
    public void J1_WavesFromTheStageDataLeadToTheBossWhoseDefeatClearsTheStageThenInfinity()
    {
        // Set before OpenBattle loads the scene, so the flag is already in PlayerPrefs when the
        // stage starts.
        PlayerPrefs.SetInt("SkipStory_Stage1", 1);
        // The ship is out of reach of the fast-forwarded waves: game over would stop time.
        OpenBattle().GetComponent<BoxCollider2D>().enabled = false;
        Frames(60);
        // One second in (60 frames of 1/60 s), the first wave is running with six enemies.
        Assert.Equal(1, StageManager.Instance.GetCurrentWave());
        Assert.Equal(6, EnemyManager.Instance.GetActiveEnemies().Count);
        // The minutes of waves pass at a raised time scale; the stage counts its 100 enemies itself.
        Time.timeScale = 20f;
        // At timeScale 20 each frame adds 20/60 = 1/3 s, so each pass of five frames covers 5/3 s,
        // and 400 passes allow about 667 s for the boss to spawn.
        for (int i = 0; i < 400 && !StageManager.Instance.IsBossSpawned(); i++) Frames(5);
        Assert.Equal(100, StageManager.Instance.GetTotalEnemiesSpawned());
        // Tapping Space until the boss exists also pages through any dialogue that comes with it.
        TapUntil(() => EnemyManager.Instance.GetActiveBoss() != null);
        BaseBoss boss = EnemyManager.Instance.GetActiveBoss();
        // The scale is raised again after the taps, so the wait for the boss to become hittable is
        // fast-forwarded whatever the taps left; 1000 frames are about 333 s.
        Time.timeScale = 20f;
        for (int i = 0; i < 1000 && !boss.IsHittable(); i++) Frames(1);
        Assert.Equal(50, boss.GetCurrentHP());
        int score = GameUIManager.Instance.GetScore();
        // A hit of exactly the boss's 50 HP defeats it at once; the score read just before lets
        // the 10000 bonus be checked on its own.
        boss.TakeHit(50);
        for (int i = 0; i < 60 && !StageManager.Instance.IsStageComplete(); i++) Frames(10);
        Assert.Equal(1, PlayerPrefs.GetInt("StageBossBeaten_1"));
        Assert.Equal(score + 10000, GameUIManager.Instance.GetScore());
        TapUntil(() => StageManager.Instance.IsInfinityMode());
        Assert.Equal(1, RewardManager.Instance.GetTotalBossKills());
        Time.timeScale = 20f;
        // Waits for the first infinity wave, then checks that its number is shown.
        for (int i = 0; i < 100 && StageManager.Instance.GetInfinityWaveCount() == 0; i++) Frames(10);
        Assert.True(Shows($"Wave {StageManager.Instance.GetInfinityWaveCount()}"));
        // Up to 20000 frames for an infinity boss to appear, then taps until it can be hit.
        for (int i = 0; i < 2000 && EnemyManager.Instance.GetActiveBoss() == null; i++) Frames(10);
        TapUntil(() => EnemyManager.Instance.GetActiveBoss().IsHittable());
        EnemyManager.Instance.GetActiveBoss().TakeHit(100000);
        // Tapping until the boss slot is empty, then two more seconds, lets its death and any
        // dialogue finish before the kills are counted.
        TapUntil(() => EnemyManager.Instance.GetActiveBoss() == null);
        Frames(120);
        Assert.Equal(2, RewardManager.Instance.GetTotalBossKills());  // one reward per boss
    }

    [Fact]
    public void J1_EveryMemberOfAPendulumFormationOfAnEvenCountMovesWithIt()
    {
        OpenBattle();
        EnemyManager em = EnemyManager.Instance;
        var earlier = em.GetActiveEnemies().ToList();
        // Only the enemies that are new since the snapshot count as members, so enemies from the
        // running wave are left out.
        em.enemiesPerFormation = 4;
        em.SpawnFormation(EnemyManager.FormationType.Pendulum);
        Enemy[] members = em.GetActiveEnemies().Except(earlier).ToArray();
        Assert.Equal(4, members.Length);
        Vector3 start = members[0].transform.position;          // all spawn on one point
        // Half a second at timeScale 1; every member, not only some, must have left the shared
        // spawn point.
        Frames(30);
        Assert.All(members, e => Assert.NotEqual(start, e.transform.position));
    }

    [Fact]
    public void J5_PiranhaJellyfishBatAndGhostSpawnersSpawnEnemiesThatMoveFireAndDie()
    {
        OpenBattle();
        EnemyManager em = EnemyManager.Instance;
        em.SetPiranhaSpawning(true);
        em.SetJellyfishSpawning(true);
        em.SetBatSpawning(true);
        em.SetGhostSpawning(true);
        // With every interval at 1 s, 61 frames are just over one second, enough for each spawner
        // to fire once; piranha and ghost must be exactly one, while jellyfish and bat take the
        // first of however many came.
        em.piranhaSpawnInterval = em.jellyfishSpawnInterval = em.batSpawnInterval = em.ghostSpawnInterval = 1f;
        em.firingChance = 1f;
        Frames(61);
        PiranhaEnemy piranha = em.GetActivePiranhas().Single();
        JellyfishEnemy jelly = em.GetActiveJellyfish().First();
        BatEnemy bat = em.GetActiveBats().First();
        GhostEnemy ghost = em.GetActiveGhosts().Single();
        Component[] four = { piranha, jelly, bat, ghost };
        Vector3[] start = four.Select(c => c.transform.position).ToArray();
        // A further 1.5 s for all four to move and for the bat, with firingChance 1, to fire.
        Frames(90);
        Assert.All(four, (c, i) => Assert.NotEqual(start[i], c.transform.position));
        Assert.Contains(em.GetActiveBullets(), b => b.ownerTag == "Bat (Bullet)");
        int score = GameUIManager.Instance.GetScore();
        piranha.TakeHit(99);
        jelly.TakeHit(99);
        bat.TakeHit(99);
        ghost.TakeHit(99);
        // Two seconds after the 99-damage hits, each of the four must be destroyed, which Unity's
        // overloaded == reports as null.
        Frames(120);
        Assert.True(GameUIManager.Instance.GetScore() > score);
        Assert.All(four, c => Assert.True(c == null));
    }
    [Fact]
    public void J6_TheScorpionBossFiresVenomShowsItsHpBarAndItsDefeatGivesCoinsAndDrops()
    {
        OpenBattle();
        EnemyManager.Instance.SpawnBoss(Resources.Load<GameObject>("Prefabs/ScorpionBoss"));
        BaseBoss boss = EnemyManager.Instance.GetActiveBoss();
        // Up to 10 s for the boss's entry to end, then 5 s for venom shots to appear.
        for (int i = 0; i < 600 && !boss.IsHittable(); i++) Frames(1);
        Frames(300);
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<ScorpionVenomProjectile>());
        boss.TakeHit(20);
        Frames(1);
        // 20 damage out of a maximum of 120 leaves 100, shown with the boss's name.
        Assert.True(Shows("Scorpion") && Shows("100 / 120"));
        int coins = RewardManager.Instance.GetCoins();
        // The other 100 brings HP to 0: the coins and the six items come within one frame, while
        // the boss object lasts up to 600 more frames.
        boss.TakeHit(100);
        Frames(1);
        Assert.Equal(coins + 500, RewardManager.Instance.GetCoins());
        Assert.Equal(6, UnityEngine.Object.FindObjectsOfType<DroppedItem>().Length);
        for (int i = 0; i < 600 && boss != null; i++) Frames(1);
        Assert.True(boss == null);
        Frames(1);
        Assert.False(Shows("Scorpion"));
    }

    [Fact]
    public void J7_AKillDropsAnItemAndTouchingEachKindAppliesItAndShowsItsText()
    {
        PlayerController player = OpenBattle();
        // A drop chance of 1 makes the kill below leave exactly one item.
        ItemDropSystem.Instance.baseDropChance = 1f;
        EnemyManager.Instance.SpawnEnemy(new Vector3(0f, 2f, 0f), EnemyManager.FirePattern.Single).TakeHit(99);
        Frames(1);
        DroppedItem drop = UnityEngine.Object.FindObjectsOfType<DroppedItem>().Single();
        player.transform.position = drop.transform.position;
        Frames(2);
        // The picked-up item is deactivated rather than destroyed, so drop can still be read.
        Assert.False(drop.gameObject.activeSelf);

        // Each kind is spawned on the ship, so it is collected within two frames and its text must
        // then be shown.
        void Touch(ItemDropSystem.ItemType type, string text)
        {
            ItemDropSystem.Instance.SpawnItem(player.transform.position, type);
            Frames(2);
            Assert.True(Shows(text));
        }
        int coins = RewardManager.Instance.GetCoins(), score = GameUIManager.Instance.GetScore();
        float power = RightUIDecorator.Instance.GetCurrentPower();
        Touch(ItemDropSystem.ItemType.Coin, "+10 COINS");
        Assert.Equal(coins + 10, RewardManager.Instance.GetCoins());
        Touch(ItemDropSystem.ItemType.Energy, "+ENERGY");
        Assert.Equal(power + 5f, RightUIDecorator.Instance.GetCurrentPower());
        Touch(ItemDropSystem.ItemType.ScoreBonus, "+500 SCORE");
        Assert.Equal(score + 500, GameUIManager.Instance.GetScore());
        Touch(ItemDropSystem.ItemType.PowerUp, "POWER UP!");
        Assert.True(PlayerFireSystem.Instance.IsPowerUpActive());
        // Lives go from 3 to 2 by the hit and back to 3 by the health item.
        player.TakeDamage();
        Touch(ItemDropSystem.ItemType.Health, "+1 HP");
        Assert.Equal(3, player.GetCurrentLives());
        Touch(ItemDropSystem.ItemType.Shield, "SHIELD!");
        Assert.True(player.transform.Find("ShieldOverlay").gameObject.activeSelf);
    }
}
