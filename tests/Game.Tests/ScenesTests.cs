using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MapAndGalleryTests : EngineTest
{
    [Fact]
    public void ClickingTheStage2PlanetStartsTheBattleAtStage2()
    {
        RegisterScene<ShootingSceneSetup>("ShootingScene");
        LoadScene<StageSelectionSetup>("MainMenuScene");
        Frames(2);
        // Stage2 sits at world (-1.2, 2.3): screen (830, 788) for the host's camera.
        StandIn.MoveMouse(830, 788);
        Frames(2);
        Assert.True(Shows("STAGE 2"));
        Click(830, 788);
        Frames(240);
        Assert.Equal("ShootingScene", SceneManager.GetActiveScene().name);
        Assert.Equal(2, StageManager.SelectedStage);
        StageManager.SelectedStage = 0;
    }

    [Fact]
    public void ALockedCellShowsThePurchasePopupAndEscReturnsToTheMap()
    {
        RegisterScene<StageSelectionSetup>("MainMenuScene");
        LoadScene<MagazineGalleryUI>("GalleryScene");
        Frames(2);
        Click(635, 790);
        Assert.True(Shows("Your gold: 0G"));
        Tap("Escape");
        Assert.False(Shows("Your gold: 0G"));
        Tap("Escape");
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
    }
}
