using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Network.Http;

namespace Game.Network.Decorator
{
    /// <summary>
    /// The next step of a call: the following decorator, or the transfer itself.
    /// </summary>
    public delegate UniTask<RPCResponse> RPCInvoker(byte[] data, CancellationToken cancellationToken);

    /// <summary>
    /// What a decorator knows about the service it wraps.
    /// </summary>
    public class RPCContext
    {
        public string Url { get; }
        public TimeSpan Timeout { get; }

        public RPCContext(string url, TimeSpan timeout)
        {
            Url = url;
            Timeout = timeout;
        }
    }
}
