namespace Game.Network
{
    /// <summary>
    /// Time spans of the game clock (server stamps are in seconds).
    /// </summary>
    public static class GameTimeDef
    {
        public const long OneHourTotalSecond = 60 * 60;
    }
}
