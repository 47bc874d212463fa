/// <summary>
/// Test-mode settings read by StageManager, PauseMenu and PlayerController. Nothing in the game
/// turns test mode on; the flags keep their defaults until a test settings panel sets them.
/// </summary>
public static class TestModeManager
{
    public static bool IsTestMode = false;
    public static bool InfiniteLivesAndBombs = false;
    // Set to ask StageManager's test loop for a boss; the loop clears it when the boss spawns.
    public static bool BossRequested = false;
    // Index into StageManager's stage list; StageManager clamps it.
    public static int BossIndex = 0;
    public static bool SpawnEnemies = false;
    public static bool SpawnPiranha = false;
    public static bool SpawnJellyfish = false;
    public static bool SpawnBat = false;
    public static bool SpawnGhost = false;
}
