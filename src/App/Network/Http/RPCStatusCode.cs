namespace Game.Network.Http
{
    /// <summary>
    /// Outcome of a remote call as the network manager reads it: 0 is success, anything else a
    /// failure. Timeout keeps the number 13 that the network manager treats as a timeout (no error
    /// notification).
    /// </summary>
    public enum RPCStatusCode
    {
        Ok = 0,
        /// <summary>The server could not be reached or the connection broke.</summary>
        NetworkError = 1,
        /// <summary>The server answered with an HTTP status other than 2xx.</summary>
        HttpError = 2,
        /// <summary>The service was closed.</summary>
        Closed = 3,
        /// <summary>Any other failure while calling.</summary>
        Unknown = 4,
        /// <summary>No answer within the service's timeout.</summary>
        Timeout = 13,
    }
}
