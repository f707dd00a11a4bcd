namespace Game.Constant
{
    /// <summary>
    /// Kind of network service. The network manager keys its services by "{ServiceType}-{ServerType}",
    /// and every service of the game is an HTTP post service, so the names used for it
    /// (Http, Command for the game server's "/command" endpoint, GAME) are one value.
    /// </summary>
    public enum ServiceType
    {
        Http = 0,
        Command = Http,
        GAME = Http,
    }
}
