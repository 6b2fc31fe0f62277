public static class GamePlayMonitor
{
    /// <summary>What the game does when a level is complete.</summary>
    public static System.Action onCompleteGame;

    public static void CompleteGame()
    {
        if (onCompleteGame != null)
        {
            onCompleteGame();
        }
    }
}
