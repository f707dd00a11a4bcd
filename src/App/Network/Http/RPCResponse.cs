namespace Game.Network.Http
{
    /// <summary>
    /// Result of one remote call: the status and, on success, the raw body the server sent.
    /// </summary>
    public class RPCResponse
    {
        public RPCStatusCode StatusCode { get; }

        /// <summary>
        /// The HTTP status the server answered with, 0 when there was no answer.
        /// </summary>
        public int HttpStatusCode { get; }

        /// <summary>
        /// The response body; empty unless the call succeeded.
        /// </summary>
        public byte[] RawData { get; }

        public RPCResponse(RPCStatusCode statusCode, int httpStatusCode, byte[] rawData)
        {
            StatusCode = statusCode;
            HttpStatusCode = httpStatusCode;
            RawData = rawData ?? System.Array.Empty<byte>();
        }

        public bool Ok => StatusCode == RPCStatusCode.Ok;

        public static RPCResponse Failed(RPCStatusCode statusCode, int httpStatusCode = 0)
        {
            return new RPCResponse(statusCode, httpStatusCode, null);
        }
    }
}
