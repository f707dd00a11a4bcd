namespace Game.Constant
{
    /// <summary>
    /// Which server a request goes to. There are two: the platform (account) server, registered at
    /// start from platformUrl + "/account", and the game server whose address the platform answers
    /// (registered as GAME). The other names are the ones callers use for the same two servers:
    /// WEBHALL for the platform, Normal/Game/Auth for the game server.
    /// </summary>
    public enum ServerType
    {
        Normal = 0,
        Game = Normal,
        GAME = Normal,
        Auth = Normal,
        Platform = 1,
        WEBHALL = Platform,
    }
}
