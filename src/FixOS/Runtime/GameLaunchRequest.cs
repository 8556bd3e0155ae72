namespace FixOS.Runtime
{
    /// <summary>
    /// Carries the main menu's choice across the scene change: set before the menu unloads, read
    /// when the session builds the world.
    /// </summary>
    public static class GameLaunchRequest
    {
        public static bool ContinueSavedGame;
    }
}
