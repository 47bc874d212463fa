/*
 * Drives the stage-selection map and the magazine gallery through simulated mouse moves, clicks
 * and keys at fixed screen points. Scenes that a click leads to are registered before the first
 * scene loads. J18 covers quitting, a planet that only zooms and reloads the map, and a planet
 * that starts stage 2. J19 covers buying a locked gallery picture from its popup with saved coins,
 * then viewing it fullscreen and leaving with Escape.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MapAndGalleryTests : EngineTest
{
    [Fact]
    public void J18_EscQuitsAPlanetThatIsNoStageReloadsTheMapAndTheStage2PlanetStartsStage2()
    {
        // The Stage2 click further down loads this scene, so it has to be registered first.
        RegisterScene<ShootingSceneSetup>("ShootingScene");
        LoadScene<StageSelectionSetup>("MainMenuScene");
        Frames(2);
        // On the map, Escape quits the application instead of opening a menu.
        Tap("Escape");
        Assert.True(StandIn.HasQuit);
        Click(1600, 250);                       // MotherPlanet: the zoom, then the map again
        Frames(240);
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
        Frames(2);
        // Stage2 sits at world (-1.2, 2.3): screen (830, 788) for the host's camera.
        StandIn.MoveMouse(830, 788);
        Frames(2);
        Assert.True(Shows("STAGE 2"));
        Click(830, 788);
        Frames(240);
        Assert.Equal("ShootingScene", SceneManager.GetActiveScene().name);
        // The map passes the chosen stage to the battle through this static.
        Assert.Equal(2, StageManager.SelectedStage);
        // The static outlives the test, so it is set back to 0 for the next one.
        StageManager.SelectedStage = 0;
    }

    [Fact]
    public void J19_ALockedCellIsBoughtFromItsPopupThenOpensFullscreenAndEscReturnsToTheMap()
    {
        // This flag marks the first-launch wipe as done, so the 5000 coins set next survive the
        // load.
        PlayerPrefs.SetInt("FORCE_RESET_V1", 1);
        PlayerPrefs.SetInt("TotalCoins", 5000);
        // A RewardManager made before the load carries the coins into the gallery, as the battle's
        // one does.
        Make<RewardManager>();                  // the battle's RewardManager follows into the gallery
        RegisterScene<StageSelectionSetup>("MainMenuScene");
        LoadScene<MagazineGalleryUI>("GalleryScene");
        Frames(2);
        // Only active LOCKED labels are counted, so cells that hide their label once bought drop
        // out of the count.
        int Locked() => Object.FindObjectsOfType<Text>().Count(t => t.text == "LOCKED" && t.gameObject.activeInHierarchy);
        Assert.Equal(9, Locked());
        Assert.True(Shows("2,000G") && Shows("10,000G"));       // each locked cell shows its price
        // This point is the cell checked below as Cell_0_0. While it is locked, a click opens its
        // purchase popup instead of the picture.
        Click(635, 790);
        Assert.True(Shows("Your gold: 5,000G") && Shows("2,000G"));
        Tap("Escape");
        // Escape closes only the popup and leaves the gallery open.
        Assert.False(Shows("Your gold: 5,000G"));
        Click(635, 790);
        Click(Object.FindObjectsOfType<Text>().First(t => t.text == "BUY"));
        // The purchase costs 2000: 5000 - 2000 = 3000.
        Assert.Equal(3000, RewardManager.Instance.GetCoins());
        Assert.True(GameObject.Find("GoldDisplay").GetComponent<Text>().text == "3,000G" && !Shows("BUY"));
        // Buying takes one cell off the locked count, from 9 to 8.
        Assert.Equal(8, Locked());
        Image cell = GameObject.Find("Cell_0_0").GetComponent<Image>();
        Assert.Equal(Color.white, cell.color);                  // the bought picture, no longer a silhouette
        // The 2,000G price label is gone, so it belonged to the cell just bought.
        Assert.False(Shows("2,000G"));
        // Once the cell is unlocked, the same click opens the fullscreen view with the cell's own
        // sprite.
        Click(635, 790);
        Assert.True(GameObject.Find("FullscreenPanel").activeInHierarchy);
        Image full = GameObject.Find("FS_Image").GetComponent<Image>();
        Assert.True(full.sprite == cell.sprite && full.color == Color.white);
        // The first Escape closes the fullscreen view, and the second leaves the gallery for the
        // map.
        Tap("Escape");
        Tap("Escape");
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
    }
}
