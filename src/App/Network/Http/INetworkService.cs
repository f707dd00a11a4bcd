using System.Threading;
using Cysharp.Threading.Tasks;

namespace Game.Network.Http
{
    /// <summary>
    /// A connection to one server endpoint that carries serialized requests.
    /// </summary>
    public interface INetworkService
    {
        /// <summary>
        /// True until the service is closed.
        /// </summary>
        bool Connected();

        /// <summary>
        /// Stops the service: calls in flight are cancelled and later calls fail with
        /// RPCStatusCode.Closed.
        /// </summary>
        void Close();

        /// <summary>
        /// Sends the request bytes and returns the server's answer.
        /// </summary>
        UniTask<RPCResponse> RemoteCall(byte[] data, CancellationToken cancellationToken);

        /// <summary>
        /// Completes once no call of this service is in flight.
        /// </summary>
        UniTask WaitForCommunicationComplete(CancellationToken cancellationToken);
    }
}
