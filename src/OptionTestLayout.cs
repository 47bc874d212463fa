/// <summary>
/// Pause flag of the upgrade overlay: while it is set the player neither moves nor fires.
/// </summary>
public static class OptionTestLayout
{
    public static bool IsPaused = false;
}
