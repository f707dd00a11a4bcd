using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Network.Http;

namespace Game.Network.Decorator
{
    /// <summary>
    /// Wraps a remote call. A service runs its decorators in the order given, the first one
    /// outermost; each one calls next to go on with the call.
    /// </summary>
    public interface IRPCDecorator
    {
        UniTask<RPCResponse> Invoke(RPCContext context, byte[] data, CancellationToken cancellationToken,
            RPCInvoker next);
    }
}
